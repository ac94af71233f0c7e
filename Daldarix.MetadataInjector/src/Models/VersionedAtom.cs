/*
 * Base for atoms whose payload starts with a 1-byte version and 3 flag bytes. It reads those,
 * passes the rest to ProcessInternalData, and builds display text from version, flags and the
 * subclass's AppendInternalDisplayData lines.
 */
using System;
using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models
{
    public abstract class VersionedAtom : BaseAtom
    {
        protected abstract void ProcessInternalData(byte[] data);

        protected VersionedAtom(RawAtom parent, string name) : base(parent, name) { }
        public byte Version { get; set; }
        public byte[] Flags { get; set; }

        protected override void ProcessData(byte[] data)
        {
            var idx = 0;

            // The version is byte 0 and the flags are bytes 1 to 3, so the subclass sees bytes
            // from offset 4 on. An empty array throws here.
            Version = data[idx++];
            Flags = data.SubArray(idx, 3);

            idx += 3;
            var newData = data.SubArray(idx);
            ProcessInternalData(newData);

            if (ShouldGenerateDisplayData)
                GenerateDisplayData();
        }

        private void GenerateDisplayData()
        {
            var sb = new StringBuilder();

            sb.AppendLine($"{"Version:",-20}{Version}");
            // Flags are shown as lowercase hex with no dashes, so bytes 0, 0, 1 print as "000001".
            sb.AppendLine($"{"Flags:",-20}{(Flags == null ? string.Empty : BitConverter.ToString(Flags).Replace("-", string.Empty).ToLowerInvariant())}");

            AppendInternalDisplayData(sb);

            DisplayData = sb.ToString();
        }

        protected virtual void AppendInternalDisplayData(StringBuilder sb) {}
    }
}
