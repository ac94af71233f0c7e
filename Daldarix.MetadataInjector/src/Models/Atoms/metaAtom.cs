using System.IO;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms
{
    /// <summary>
    /// Metadata container. The MPEG-4 form starts with version and flags before its children, the
    /// QuickTime form holds children only; a first word of zero marks the MPEG-4 form.
    /// </summary>
    public class MetaAtom : HierarchicalAtom
    {
        public MetaAtom(RawAtom parent) : base(parent, "meta") {}

        /// <summary>
        /// Version and flags of the MPEG-4 form; null for the QuickTime form.
        /// </summary>
        public byte[] VersionAndFlags { get; set; }

        protected override void ProcessData(byte[] data)
        {
            // A QuickTime child cannot have a size of 0, so a zero first word is version and flags.
            if (data.Length >= 4 && data.SubArray(0, 4).ToUInt32() == 0)
            {
                VersionAndFlags = data.SubArray(0, 4);
                data = data.SubArray(4);
            }

            base.ProcessData(data);
        }

        protected override void WriteData(Stream stream)
        {
            if (VersionAndFlags != null)
            {
                stream.Write(VersionAndFlags, 0, VersionAndFlags.Length);
            }

            base.WriteData(stream);
        }

        protected override void RecalculateSize()
        {
            base.RecalculateSize();

            if (VersionAndFlags != null)
            {
                Size += (uint)VersionAndFlags.Length;
            }
        }
    }
}
