/*
 * Decodes the sample-to-chunk table into SampleToChunk records and adds each one between BeginInit
 * and EndInit. The display text prints each record as three labelled lines followed by a
 * separator.
 */
using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms
{
    /// <summary>
    /// Sample-to-chunk table: each 12-byte entry gives the first chunk of a run, the samples per
    /// chunk in that run and the sample description used.
    /// </summary>
    public class StscAtom : TableAtom<StscAtom.SampleToChunk>
    {
        public StscAtom(RawAtom parent) : base(parent, "stsc") { }

        protected override void ParseEntryData(byte[] data)
        {
            var idx = 0;
            // Every AddEntry call here falls inside the BeginInit/EndInit pair; any new additions
            // belong inside it too.
            BeginInit();

            // The loop runs until idx reaches the data length, so 24 bytes give two entries. The
            // initializer reads its three fields left to right, matching the on-disk order.
            while (idx < data.Length)
            {
                var item = new SampleToChunk
                {
                    FirstChunk = data.ReadUInt32(ref idx),
                    SamplesPerChunk = data.ReadUInt32(ref idx),
                    SampleDescriptionId = data.ReadUInt32(ref idx)
                };
                AddEntry(new TableItem<SampleToChunk>(item));
            }

            EndInit();
        }

        protected override void GenerateEntriesDisplayData(StringBuilder sb)
        {
            foreach (var entry in Entries)
            {
                var item = entry.Data;
                sb.AppendLine($"{"First Chunk:",-20}{item.FirstChunk}");
                sb.AppendLine($"{"Samples per Chunk:",-20}{item.SamplesPerChunk}");
                sb.AppendLine($"{"Sample Desc. ID:",-20}{item.SampleDescriptionId}");
                sb.AppendLine("---");
            }
        }

        /// <summary>
        /// A mutable holder for one decoded entry that keeps the file's unsigned 32-bit values
        /// unchanged.
        /// </summary>
        public class SampleToChunk
        {
            public uint FirstChunk { get; set; }
            public uint SamplesPerChunk { get; set; }
            public uint SampleDescriptionId { get; set; }
        }
    }
}
