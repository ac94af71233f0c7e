/*
 * Base for sample-description atoms. ProcessData strips a common 8-byte prefix and hands the rest
 * to ProcessSampleData. Display text then starts with size, format and reference index, followed
 * by the subclass's AppendDisplayData lines.
 */
using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models
{
    public abstract class BaseSampleAtom : RawAtom
    {
        protected abstract void ProcessSampleData(byte[] data);
        protected abstract void AppendDisplayData(StringBuilder sb);

        public byte[] Reserved { get; set; }
        public short DataReferenceIndex { get; set; }
        public string Name { get; set; }

        protected BaseSampleAtom(RawAtom parent, string name) : base(parent) { Name = name; }
        protected override void ProcessData(byte[] data)
        {
            var idx = 0;
            // The prefix is 6 reserved bytes, then a 16-bit data reference index. The subclass
            // receives bytes from offset 8 on.
            Reserved = data.ReadSubArray(ref idx, 6);
            DataReferenceIndex = data.ReadInt16(ref idx);

            ProcessSampleData(data.SubArray(idx));

            if (ShouldGenerateDisplayData)
                GenerateDisplayData();
        }

        private void GenerateDisplayData()
        {
            var sb = new StringBuilder();

            sb.AppendLine($"{"Size:",-20}{Size}");
            sb.AppendLine($"{"Data Format:",-20}{Name}");
            sb.AppendLine($"{"Data Reference Idx:",-20}{DataReferenceIndex}");

            AppendDisplayData(sb);

            DisplayData = sb.ToString();
        }

        public static string GetFormat(byte[] data)
        {
            // Skips the first four bytes and returns the next four as ASCII. This lets a caller
            // read the format code from raw bytes before any atom exists.
            var idx = 4;
            return data.ReadAscii(ref idx, 4);
        }
    }
}
