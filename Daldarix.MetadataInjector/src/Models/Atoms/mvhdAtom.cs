using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms
{
    /// <summary>
    /// Movie header. Like mdhd, all fields are read in their 32-bit layout; Duration divided by
    /// TimeScale gives seconds.
    /// </summary>
    public class MvhdAtom : DatedAtom
    {
        public MvhdAtom(RawAtom parent) : base(parent, "mvhd") {}
        public uint TimeScale { get; set; }
        public uint Duration { get; set; }
        public float PreferredRate { get; set; }
        public float PreferredVolume { get; set; }
        public uint NextTrackId { get; set; }

        protected override void ProcessDatedInternalData(byte[] data)
        {
            var idx = 0;

            TimeScale = data.ReadUInt32(ref idx);
            Duration = data.ReadUInt32(ref idx);
            // Rate is 16.16 and volume 8.8 fixed point, so 00 01 00 00 and 01 00 both mean 1.0.
            PreferredRate = data.ReadInt32(ref idx) / 65536f;
            PreferredVolume = data.ReadInt16(ref idx) / 256f;

            // 10 reserved bytes, the 36-byte matrix and six 4-byte preview, poster, selection
            // and current times come before the next track id.
            idx += 10 + 36 + 24;
            NextTrackId = data.ReadUInt32(ref idx);
        }

        protected override void AppendDatedInternalDisplayData(StringBuilder sb)
        {
            sb.AppendLine($"{"Time Scale:",-20}{TimeScale} units/second");
            sb.AppendLine($"{"Duration:",-20}{Duration} units");
            sb.AppendLine($"{"Preferred Rate:",-20}{PreferredRate:F2}");
            sb.AppendLine($"{"Preferred Volume:",-20}{PreferredVolume:F2}");
            sb.AppendLine($"{"Next Track ID:",-20}{NextTrackId}");
        }
    }
}
