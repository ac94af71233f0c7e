using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms
{
    /// <summary>
    /// Sample size table. A 4-byte common size comes before the count; only when it is 0 does a
    /// 4-byte size per sample follow. Example: size 0, count 3 and 12 bytes yield 3 entries.
    /// </summary>
    public class StszAtom : TableAtom<uint>
    {
        public StszAtom(RawAtom parent) : base(parent, "stsz") { }

        public uint SampleSize { get; set; }

        protected override void ProcessInternalData(byte[] data)
        {
            var idx = 0;
            SampleSize = data.ReadUInt32(ref idx);

            if (SampleSize == 0)
            {
                base.ProcessInternalData(data.SubArray(idx));
            }
            else
            {
                // Every sample has the common size, so the count is the number of samples and no
                // table follows.
                NumberOfEntries = data.ReadUInt32(ref idx);
            }
        }

        protected override void ParseEntryData(byte[] data)
        {
            var idx = 0;
            BeginInit();

            while (idx < data.Length)
            {
                var val = data.ReadUInt32(ref idx);
                AddEntry(new TableItem<uint>(val));
            }

            EndInit();
        }

        protected override void AppendInternalDisplayData(StringBuilder sb)
        {
            sb.AppendLine($"{"Sample Size:",-20}{SampleSize}");
            base.AppendInternalDisplayData(sb);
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
