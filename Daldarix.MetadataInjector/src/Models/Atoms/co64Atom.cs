/*
 * Parses a "co64" table atom. After TableAtom has read the entry count, the remaining payload is
 * read as consecutive 8-byte signed values, and each value is wrapped as one table entry until the
 * bytes run out.
 */
using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms
{
    public class Co64Atom : TableAtom<long>
    {
        public Co64Atom(RawAtom parent) : base(parent, "co64") { }

        protected override void ParseEntryData(byte[] data)
        {
            var idx = 0;
            BeginInit();

            while (idx < data.Length)
            {
                var val = data.ReadInt64(ref idx);
                AddEntry(new TableItem<long>(val));
            }

            EndInit();
        }

        protected override void GenerateEntriesDisplayData(StringBuilder sb)
        {
            foreach (var entry in Entries)
            {
                // TableItem.ToString prints the wrapped long, so each entry shows as one bare
                // number per line.
                sb.AppendLine($"{entry}");
            }
        }
    }
}
