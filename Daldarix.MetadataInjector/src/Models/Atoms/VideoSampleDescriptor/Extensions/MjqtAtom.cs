/*
 * Keeps the whole sample data as QuantizationTable without decoding it, and adds no display lines.
 */
using System;
using System.Text;

namespace Daldarix.MetadataInjector.Models.Atoms.VideoSampleDescriptor.Extensions
{
    public class MjqtAtom : BaseSampleAtom
    {
        public Byte[] QuantizationTable { get; set; }

        public MjqtAtom(RawAtom parent) : base(parent, "mjqt")
        {
        }

        protected override void ProcessSampleData(byte[] data)
        {
            // The array is stored as given, not copied, so later changes to it show through the
            // property.
            QuantizationTable = data;
        }

        protected override void AppendDisplayData(StringBuilder sb)
        {
        }
    }
}
