/*
 * Splits an esds box into a one-byte version, three flag bytes and the remaining bytes as the
 * elementary stream descriptor. The flags and the descriptor are printed as lowercase hex.
 */
using System;
using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms.VideoSampleDescriptor.Extensions
{
    public class EsdsAtom : BaseSampleAtom
    {
        public EsdsAtom(RawAtom parent) : base(parent, "esds")
        {
        }

        public Byte Version { get; set; }
        public Byte[] Flags { get; set; }
        public Byte[] ElementaryStreamDescriptor { get; set; }

        protected override void ProcessSampleData(byte[] data)
        {
            var idx = 0;
            Version = data[idx++];
            Flags = data.ReadSubArray(ref idx, 3);
            // Everything from offset 4 to the end is kept as raw bytes, without decoding the
            // descriptor.
            ElementaryStreamDescriptor = data.SubArray(idx);
        }

        protected override void AppendDisplayData(StringBuilder sb)
        {
            sb.AppendLine($"{"Version:",-20}{Version}");
            sb.AppendLine($"{"Flags:",-20}{ToHex(Flags)}");
            sb.AppendLine("Elementary Stream Descriptor:");
            sb.AppendLine($"{ToHex(ElementaryStreamDescriptor)}");
        }

        private static string ToHex(byte[] bytes)
        {
            // BitConverter gives "AB-01-FF"; removing the dashes and lowering the case yields
            // "ab01ff", and a null array prints as an empty string.
            return bytes == null ? string.Empty : BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }
    }
}
