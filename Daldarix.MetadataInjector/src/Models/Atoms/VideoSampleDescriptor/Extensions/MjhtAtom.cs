/*
 * Keeps the whole sample data as HuffmanTable without decoding it, and adds no display lines.
 */
using System;
using System.Text;

namespace Daldarix.MetadataInjector.Models.Atoms.VideoSampleDescriptor.Extensions
{
    public class MjhtAtom : BaseSampleAtom
    {
        public Byte[] HuffmanTable { get; set; }

        public MjhtAtom(RawAtom parent) : base(parent, "mjht")
        {
        }

        protected override void ProcessSampleData(byte[] data)
        {
            // The array is stored as given, not copied, so later changes to it show through the
            // property.
            HuffmanTable = data;
        }

        protected override void AppendDisplayData(StringBuilder sb)
        {
        }
    }
}
