using System.IO;
using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms
{
    /// <summary>
    /// Chunk offset table with 4-byte entries, each an absolute file position. Example: 8 bytes
    /// after the count yield 2 entries.
    /// </summary>
    public class StcoAtom : TableAtom<int>
    {
        public StcoAtom(RawAtom parent) : base(parent, "stco") { }

        protected override void ParseEntryData(byte[] data)
        {
            var idx = 0;
            BeginInit();

            while (idx < data.Length)
            {
                var val = data.ReadInt32(ref idx);
                AddEntry(new TableItem<int>(val));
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

        /// <summary>
        /// Once an entry has changed, the body is rebuilt from the entries; until then Data is
        /// written as read. The entry count is unchanged, so the size stays the same.
        /// </summary>
        protected override void WriteData(Stream stream)
        {
            if (!IsDirty)
            {
                base.WriteData(stream);
                return;
            }

            stream.WriteByte(Version);
            stream.Write(Flags, 0, Flags.Length);

            var b = ((uint)Entries.Count).ToBytes(true);
            stream.Write(b, 0, b.Length);

            foreach (var entry in Entries)
            {
                b = entry.Data.ToBytes(true);
                stream.Write(b, 0, b.Length);
            }
        }
    }
}
