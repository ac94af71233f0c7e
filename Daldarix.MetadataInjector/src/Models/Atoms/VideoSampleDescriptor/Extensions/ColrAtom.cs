/*
 * Decodes a colr extension. ProcessSampleData reads a four-character parameter type and then three
 * 16-bit indexes, in that order, and AppendDisplayData prints them as padded label-value lines.
 */
using System;
using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms.VideoSampleDescriptor.Extensions
{
    public class ColrAtom : BaseSampleAtom
    {
        public ColrAtom(RawAtom parent) : base(parent, "colr")
        {
        }

        public string ColorParameterType { get; set; }

        public ushort PrimariesIndex { get; set; }

        public ushort TransferFunctionIndex { get; set; }

        public ushort MatrixIndex { get; set; }

        protected override void ProcessSampleData(byte[] data)
        {
            // Reading starts at offset 0 of the given array, so the type sits in bytes 0-3 and the
            // indexes in bytes 4-5, 6-7 and 8-9.
            var idx = 0;

            // Read text format
            ColorParameterType = data.ReadAscii(ref idx, 4, true);

            // Read indexes
            PrimariesIndex = data.ReadUInt16(ref idx);
            TransferFunctionIndex = data.ReadUInt16(ref idx);
            MatrixIndex = data.ReadUInt16(ref idx);
        }

        protected override void AppendDisplayData(StringBuilder sb)
        {
            sb.AppendLine($"{"Color Param. Type:",-20}{ColorParameterType}");
            sb.AppendLine($"{"Primaries Index:",-20}{PrimariesIndex}");
            // This 24-character label is longer than the 20-column pad, so no spaces are added and
            // the value follows the colon directly.
            sb.AppendLine($"{"Transfer Function Index:",-20}{TransferFunctionIndex}");
            sb.AppendLine($"{"Matrix Index:",-20}{MatrixIndex}");
        }
    }
}
