/*
 * Picks selected track header fields out of the data passed to ProcessDatedInternalData and steps
 * over the unused regions by advancing idx. The decoded values are then rendered as labelled
 * lines. The fixed-point values are converted to floats as they are read.
 */
using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms
{
    /// <summary>
    /// Track header, read in its 32-bit layout. Width and height are 16.16 fixed point, so
    /// 07 80 00 00 is 1920.
    /// </summary>
    public class TkhdAtom : DatedAtom
    {
        public TkhdAtom(RawAtom parent) : base(parent, "tkhd") {}
        public uint TrackId { get; set; }
        public uint Duration { get; set; }
        public short Layer { get; set; }
        public short AlternateGroup { get; set; }
        public float Volume { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }

        protected override void ProcessDatedInternalData(byte[] data)
        {
            var idx = 0;

            TrackId = data.ReadUInt32(ref idx);
            // Skips 4 bytes between the track id and the duration. Without this skip, the duration
            // would be read from those bytes and every later field would shift by four.
            idx += 4;
            Duration = data.ReadUInt32(ref idx);
            // Skips 8 bytes before the layer, keeping the following offsets aligned with the
            // layout.
            idx += 8;
            Layer = data.ReadInt16(ref idx);
            AlternateGroup = data.ReadInt16(ref idx);
            // Volume is 8.8 fixed point, so 01 00 reads as 256 and becomes 1.0.
            Volume = data.ReadInt16(ref idx) / 256f;
            // 2 reserved bytes and the 36-byte matrix sit between volume and width.
            idx += 2 + 36;
            // Read unsigned before dividing, so width and height can never come out negative.
            Width = data.ReadUInt32(ref idx) / 65536f;
            Height = data.ReadUInt32(ref idx) / 65536f;
        }

        protected override void AppendDatedInternalDisplayData(StringBuilder sb)
        {
            sb.AppendLine($"{"Track ID:",-20}{TrackId}");
            sb.AppendLine($"{"Duration:",-20}{Duration} units");
            sb.AppendLine($"{"Layer:",-20}{Layer}");
            sb.AppendLine($"{"Alternate Group:",-20}{AlternateGroup}");
            // Volume is shown with two decimals, while width and height use the default float
            // format.
            sb.AppendLine($"{"Volume:",-20}{Volume:F2}");
            sb.AppendLine($"{"Width:",-20}{Width}");
            sb.AppendLine($"{"Height:",-20}{Height}");
        }
    }
}
