/*
 * Parses a "ctts" table atom into CompositionOffset entries. Each entry is read from the bytes
 * left after the count, and the list is rendered as labelled pairs. Dirty tracking is held off
 * while parsing runs, using BeginInit and EndInit.
 */
using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms
{
    public class CttsAtom : TableAtom<CttsAtom.CompositionOffset>
    {
        public CttsAtom(RawAtom parent) : base(parent, "ctts") { }

        protected override void ParseEntryData(byte[] data)
        {
            var idx = 0;
            BeginInit();

            while (idx < data.Length)
            {
                // Each entry takes 8 bytes: an unsigned sample count, then a signed offset. A
                // 24-byte payload therefore yields three entries.
                var item = new CompositionOffset
                {
                    SampleCount = data.ReadUInt32(ref idx),
                    Offset = data.ReadInt32(ref idx)
                };
                AddEntry(new TableItem<CompositionOffset>(item));
            }

            EndInit();
        }

        protected override void GenerateEntriesDisplayData(StringBuilder sb)
        {
            foreach (var entry in Entries)
            {
                var item = entry.Data;
                sb.AppendLine($"{"Sample Count:",-20}{item.SampleCount}");
                sb.AppendLine($"{"Composition Offset:",-20}{item.Offset}");
                // A "---" line separates one entry's pair of lines from the next.
                sb.AppendLine("---");
            }
        }

        public class CompositionOffset
        {
            public uint SampleCount { get; set; }
            public int Offset { get; set; }
        }
    }
}
