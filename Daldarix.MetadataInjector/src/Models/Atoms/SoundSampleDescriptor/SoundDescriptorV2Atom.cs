/*
 * Parses the version 2 sound sample description fields that follow the base sound atom's fields,
 * and adds the varying ones to the display text. The fields are read in a fixed order through the
 * shared Idx cursor, and multi-byte values are converted as big-endian.
 */
using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms.SoundSampleDescriptor
{
    public class SoundDescriptorV2Atom : BaseSoundAtom
    {
        public SoundDescriptorV2Atom(RawAtom parent, string name)
            : base(parent, name)
        {
        }

        public short Always3 { get; set; } ///< Always 3

        public short Always16 { get; set; } ///< Always 16

        public short Always0 { get; set; } ///< Always 0

        public int Always65536 { get; set; } ///< Always 65536

        public int SizeOfStructOnly { get; set; }

        public double AudioSampleRate { get; set; }

        public int NumberOfAudioChannels { get; set; }

        public int Always7F000000 { get; set; } ///< Always 0x7F000000

        public int ConstBitsPerChannel { get; set; }

        public int FormatSpecificFlags { get; set; }

        public uint ConstBytesPerAudioPacket { get; set; }

        public uint ConstLpcmFramesPerAudioPacket { get; set; }

        /// <summary>
        /// The base must run first: these reads continue from wherever the base left Idx, and
        /// together they consume 48 more bytes. Reordering any line shifts every field after it.
        /// </summary>
        protected override void ProcessSampleData(byte[] data)
        {
            base.ProcessSampleData(data);

            Always3 = data.ReadInt16(ref Idx);
            Always16 = data.ReadInt16(ref Idx);
            // This value is read only to move Idx past two bytes, so the later fields stay
            // aligned.
            _ = data.ReadInt16(ref Idx); // Always -2
            Always0 = data.ReadInt16(ref Idx);
            Always65536 = data.ReadInt32(ref Idx);
            SizeOfStructOnly = data.ReadInt32(ref Idx);
            // This is an eight-byte IEEE double whose bytes are reversed on little-endian hosts
            // before conversion.
            AudioSampleRate = data.ReadFloat64(ref Idx);
            NumberOfAudioChannels = data.ReadInt32(ref Idx);
            Always7F000000 = data.ReadInt32(ref Idx);
            ConstBitsPerChannel = data.ReadInt32(ref Idx);
            FormatSpecificFlags = data.ReadInt32(ref Idx);
            ConstBytesPerAudioPacket = data.ReadUInt32(ref Idx);
            ConstLpcmFramesPerAudioPacket = data.ReadUInt32(ref Idx);
        }

        /// <summary>
        /// Only the fields that vary are listed; the Always* constants are parsed but never shown.
        /// </summary>
        protected override void AppendDisplayData(StringBuilder sb)
        {
            base.AppendDisplayData(sb);

            // The -20 is a minimum width, so labels longer than 20 characters are not cut and push
            // their values further right.
            sb.AppendLine($"{"Size of Struct:", -20}{SizeOfStructOnly}");
            sb.AppendLine($"{"Audio Sample Rate:", -20}{AudioSampleRate}");
            sb.AppendLine($"{"Number of Audio Channels:", -20}{NumberOfAudioChannels}");
            sb.AppendLine($"{"Const Bits per Channel:", -20}{ConstBitsPerChannel}");
            // The flags print as eight lowercase hex digits; e.g. 12 shows as 0000000c.
            sb.AppendLine($"{"Format Specific Flags:", -20}{FormatSpecificFlags:x8}");
            sb.AppendLine($"{"Const Bytes per Audio Packet:", -20}{ConstBytesPerAudioPacket}");
            sb.AppendLine($"{"Const LPCM Frames per Audio Packet:", -20}{ConstLpcmFramesPerAudioPacket}");
        }

        public override string ToString()
        {
            // For example, name "abcd" with Size 100 gives "abcd v2 (100 bytes)".
            return $"{Name} v2 ({Size} bytes)";
        }
    }
}
