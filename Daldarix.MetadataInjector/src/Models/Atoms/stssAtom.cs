/*
 * Turns the body of the sync sample table into a list of unsigned 32-bit entries, one per 4 bytes,
 * and writes each entry on its own line for display.
 */
using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms
{
    /// <summary>
    /// Sync sample table: each 4-byte entry is the 1-based number of a key frame.
    /// </summary>
    public class StssAtom : TableAtom<uint>
    {
        public StssAtom(RawAtom parent) : base(parent, "stss") { }

        protected override void ParseEntryData(byte[] data)
        {
            var idx = 0;
            BeginInit();

            // The loop ends where the data ends, not at a stored count, so 12 bytes yield 3
            // entries.
            while (idx < data.Length)
            {
                var val = data.ReadUInt32(ref idx);
                AddEntry(new TableItem<uint>(val));
            }

            EndInit();
        }

        protected override void GenerateEntriesDisplayData(StringBuilder sb)
        {
            foreach (var entry in Entries)
            {
                sb.AppendLine($"{entry}");
            }
        }
    }
}
