/*
 * Reads horizontal and vertical spacing as two 4-byte unsigned values from the start of the sample
 * data and prints each value on its own padded line.
 */
using System;
using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms.VideoSampleDescriptor.Extensions
{
    public class PaspAtom : BaseSampleAtom
    {
        public PaspAtom(RawAtom parent) : base(parent, "pasp")
        {
        }

        public UInt32 HSpacing { get; set; }

        public UInt32 VSpacing { get; set; }

        protected override void ProcessSampleData(byte[] data)
        {
            var idx = 0;
            // Bytes 0-3 become HSpacing and bytes 4-7 become VSpacing; the code keeps both values
            // as read.
            HSpacing = data.ReadUInt32(ref idx, 4);
            VSpacing = data.ReadUInt32(ref idx, 4);
        }

        protected override void AppendDisplayData(StringBuilder sb)
        {
            sb.AppendLine($"{"Horizontal Spacing:",-20}{HSpacing}");
            sb.AppendLine($"{"Vertical Spacing:",-20}{VSpacing}");
        }
    }
}
