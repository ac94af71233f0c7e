/*
 * Decodes a version-0 sound sample description. ProcessSampleData lets the base class read first,
 * then reads five more values from the same array at the shared Idx position. AppendDisplayData
 * likewise prints the base lines before its own five.
 */
using System;
using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms.SoundSampleDescriptor
{
    /// <summary>
    /// Sample Descriptor (sound version 0).
    /// </summary>
    /// <see href="https://developer.apple.com/library/content/documentation/QuickTime/QTFF/QTFFChap3/qtff3.html#//apple_ref/doc/uid/TP40000939-CH205-25691"/>
    public class SoundDescriptorV0Atom : BaseSoundAtom
    {
        public SoundDescriptorV0Atom(RawAtom parent, string name)
            : base(parent, name)
        {
        }

        public Int16 NumberOfChannels { get; set; }

        public Int16 SampleSize { get; set; }

        public Int16 CompressionId { get; set; }

        public Int16 PacketSize { get; set; }

        public UInt32 SampleRate { get; set; }

        protected override void ProcessSampleData(byte[] data)
        {
            // The base read must come first because the reads below continue from wherever Idx was
            // left.
            base.ProcessSampleData(data);
            // Channels, sample size, compression ID and packet size are 2 bytes each; the sample
            // rate that follows is read as 4 bytes.
            NumberOfChannels = data.ReadInt16(ref Idx);
            SampleSize = data.ReadInt16(ref Idx);
            CompressionId = data.ReadInt16(ref Idx);
            PacketSize = data.ReadInt16(ref Idx);
            SampleRate = data.ReadUInt32(ref Idx, 4);
        }

        protected override void AppendDisplayData(StringBuilder sb)
        {
            base.AppendDisplayData(sb);
            sb.AppendLine($"{"Number of Channels:",-20}{NumberOfChannels}");
            // Each label is left-aligned in 20 columns, so "Sample Size:" (12 characters) gets 8
            // trailing spaces before its value.
            sb.AppendLine($"{"Sample Size:",-20}{SampleSize}");
            sb.AppendLine($"{"Compression ID:",-20}{CompressionId}");
            sb.AppendLine($"{"Packet Size:",-20}{PacketSize}");
            // F4 on an integer adds four zero decimals, so 44100 prints as "44100.0000", using the
            // current culture's decimal separator.
            sb.AppendLine($"{"Sample Rate:",-20}{SampleRate:F4}");
        }

        public override string ToString()
        {
            // For example, a Name of "abcd" and a Size of 36 give "abcd v0 (36 bytes)".
            return $"{Name} v0 ({Size} bytes)";
        }
    }
}
