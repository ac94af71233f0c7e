/*
 * Parses the "iods" atom body after version and flags as two 16-bit profile IDs. It optionally
 * renders them as labelled lines.
 */
using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms
{
    public class IodsAtom : VersionedAtom
    {
        public IodsAtom(RawAtom parent) : base(parent, "iods") {}
        public ushort AudioProfileId { get; set; }
        public ushort VideoProfileId { get; set; }

        protected override void ProcessInternalData(byte[] data)
        {
            var idx = 0;

            // Only the first four bytes are read; any further bytes are ignored.
            AudioProfileId = data.ReadUInt16(ref idx);
            VideoProfileId = data.ReadUInt16(ref idx);

            if (ShouldGenerateDisplayData)
            {
                var sb = new StringBuilder();

                sb.AppendLine($"{"Audio Profile ID:",-20}{AudioProfileId}");
                sb.AppendLine($"{"Metadata Profile ID:",-20}{VideoProfileId}");

                DisplayData = sb.ToString();
            }

        }
    }
}
