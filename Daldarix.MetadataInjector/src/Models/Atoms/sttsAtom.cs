/*
 * Decodes the time-to-sample table into TimeToSample records, adding them between BeginInit and
 * EndInit. The display text lists each record as a count and a duration followed by a dashed
 * separator.
 */
using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms
{
    /// <summary>
    /// Time-to-sample table: each entry is a 4-byte sample count followed by a 4-byte duration in
    /// media time units, 8 bytes in all.
    /// </summary>
    public class SttsAtom : TableAtom<SttsAtom.TimeToSample>
    {
        public SttsAtom(RawAtom parent) : base(parent, "stts") { }

        protected override void ParseEntryData(byte[] data)
        {
            var idx = 0;
            BeginInit();

            // Each pass consumes 8 bytes, so 16 bytes give two entries. For example, an entry with
            // count 3 and duration 1001 covers 3003 time units.
            while (idx < data.Length)
            {
                var item = new TimeToSample
                {
                    SampleCount = data.ReadUInt32(ref idx),
                    SampleDuration = data.ReadUInt32(ref idx)
                };
                AddEntry(new TableItem<TimeToSample>(item));
            }

            EndInit();
        }

        protected override void GenerateEntriesDisplayData(StringBuilder sb)
        {
            foreach (var entry in Entries)
            {
                var item = entry.Data;
                sb.AppendLine($"{"Sample Count:",-20}{item.SampleCount}");
                // Durations are shown as raw units, with no conversion to seconds.
                sb.AppendLine($"{"Sample Duration:",-20}{item.SampleDuration}");
                sb.AppendLine("---");
            }
        }

        public class TimeToSample
        {
            public uint SampleCount { get; set; }
            public uint SampleDuration { get; set; }
        }
    }
}
