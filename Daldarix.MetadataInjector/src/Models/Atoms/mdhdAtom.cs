/*
 * Parses the "mdhd" fields that follow the two dates read by DatedAtom. It adds them to the
 * display text after the date lines.
 */
using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms
{
    public class MdhdAtom : DatedAtom
    {
        public MdhdAtom(RawAtom parent) : base(parent, "mdhd") {}
        public uint TimeScale { get; set; }
        public uint Duration { get; set; }
        public short Language { get; set; }
        public short Quality { get; set; }

        protected override void ProcessDatedInternalData(byte[] data)
        {
            var idx = 0;

            // Four fields follow in order: 32-bit time scale, 32-bit duration, 16-bit language,
            // 16-bit quality. A time scale of 600 and a duration of 1200 mean two seconds.
            TimeScale = data.ReadUInt32(ref idx);
            Duration = data.ReadUInt32(ref idx);
            Language = data.ReadInt16(ref idx);
            Quality = data.ReadInt16(ref idx);
        }

        protected override void AppendDatedInternalDisplayData(StringBuilder sb)
        {
            sb.AppendLine($"{"Time Scale:",-20}{TimeScale} units/second");
            sb.AppendLine($"{"Duration:",-20}{Duration} units");
            sb.AppendLine($"{"Language:",-20}{Language}");
            sb.AppendLine($"{"Quality:",-20}{Quality}");
        }
    }
}
