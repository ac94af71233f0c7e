/*
 * Parses an "elst" table atom into EditEntry rows. Each row holds a track duration, a media time
 * and a media rate, read in that order from the bytes left after the entry count. The rows are
 * rendered as three labelled lines each.
 */
using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms
{
    public class ElstAtom : TableAtom<ElstAtom.EditEntry>
    {
        public ElstAtom(RawAtom parent) : base(parent, "elst") { }

        protected override void ParseEntryData(byte[] data)
        {
            var idx = 0;
            BeginInit();

            while (idx < data.Length)
            {
                // Each entry consumes 12 bytes: two 32-bit integers and a 32-bit rate. A 36-byte
                // payload gives three entries.
                var item = new EditEntry
                {
                    TrackDuration = data.ReadInt32(ref idx),
                    MediaTime = data.ReadInt32(ref idx),
                    MediaRate = data.ReadFloat32(ref idx)
                };
                AddEntry(new TableItem<EditEntry>(item));
            }

            EndInit();
        }

        protected override void GenerateEntriesDisplayData(StringBuilder sb)
        {
            foreach(var entry in Entries)
            {
                var item = entry.Data;
                sb.AppendLine($"{"Track Duration:",-20}{item.TrackDuration}");
                sb.AppendLine($"{"Media Time:",-20}{item.MediaTime}");
                // F1 prints one decimal place, so a rate of 1 appears as "1.0".
                sb.AppendLine($"{"Media Rate:",-20}{item.MediaRate:F1}");
            }
        }

        public class EditEntry
        {
            public int TrackDuration { get; set; }
            public int MediaTime { get; set; }
            public float MediaRate { get; set; }
        }
    }
}
