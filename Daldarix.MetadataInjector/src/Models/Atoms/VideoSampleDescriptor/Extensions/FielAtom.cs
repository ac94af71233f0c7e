using System;
using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms.VideoSampleDescriptor.Extensions
{
    /// <summary>
    /// Decodes a "fiel" box into a field count and a detail value, each stored in one byte.
    /// </summary>
    public class FielAtom : BaseSampleAtom
    {
        public FielAtom(RawAtom parent) : base(parent, "fiel")
        {
        }

        public UInt16 Fields { get; set; }

        public UInt16 Details { get; set; }

        /// <summary>
        /// Fields comes first and Details second, 2 bytes in all.
        /// </summary>
        protected override void ProcessSampleData(byte[] data)
        {
            var idx = 0;
            Fields = data[idx++];
            Details = data[idx++];
        }

        /// <summary>
        /// A Fields value of 1 is shown as progressive and 2 as interlaced; any other value is
        /// printed as unknown with its number.
        /// </summary>
        protected override void AppendDisplayData(StringBuilder sb)
        {
            // Progressive Scan
            if (1 == Fields)
            {
                sb.AppendLine($"{"Fields:",-20}Progressive Scan ({Fields})");
            }

            // Interlaced
            else if (2 == Fields)
            {
                sb.AppendLine($"{"Fields:",-20}Interlaced ({Fields})");
            }

            // Unknown
            else
            {
                sb.AppendLine($"{"Fields:",-20}Unknown ({Fields})");
            }

            // Details is printed in hexadecimal, so a value of 14 shows as E.
            sb.AppendLine($"{"Details:",-20}{Details:X}");
        }
    }
}
