/*
 * Extends the version-0 sound description with four 32-bit values, read after all base processing
 * and continuing from the shared Idx position. It adds no display lines of its own, so these
 * values reach only its properties.
 */
using System;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms.SoundSampleDescriptor
{
    public class SoundDescriptorV1Atom : SoundDescriptorV0Atom
    {
        public SoundDescriptorV1Atom(RawAtom parent, string name)
            : base(parent, name)
        {
        }

        public Int32 SamplesPerPacket { get; set; }

        public Int32 BytesPerPacket { get; set; }

        public Int32 BytesPerFrame { get; set; }
        
        public Int32 BytesPerSample { get; set; }

        protected override void ProcessData(byte[] data)
        {
            // This overrides ProcessData rather than ProcessSampleData, so the four reads run only
            // after the base ProcessData has returned; together they take 16 bytes in the order
            // listed.
            base.ProcessData(data);

            SamplesPerPacket = data.ReadInt32(ref Idx, 4);
            BytesPerPacket = data.ReadInt32(ref Idx, 4);
            BytesPerFrame = data.ReadInt32(ref Idx, 4);
            BytesPerSample = data.ReadInt32(ref Idx, 4);
        }

        public override string ToString()
        {
            return $"{Name} v1 ({Size} bytes)";
        }
    }
}
