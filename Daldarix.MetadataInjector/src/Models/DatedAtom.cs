/*
 * Adds creation and modification times to a versioned atom. The first two date fields are read
 * from the body, and the remaining bytes go to ProcessDatedInternalData. For display, the date
 * lines come before the subclass's lines.
 */
using System;
using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models
{
    public abstract class DatedAtom : VersionedAtom
    {
        protected abstract void AppendDatedInternalDisplayData(StringBuilder sb);
        protected abstract void ProcessDatedInternalData(byte[] data);

        protected DatedAtom(RawAtom parent, string name) : base(parent, name) {}
        public DateTime CreationTime { get; set; }
        public DateTime ModificationTime { get; set; }

        protected override void ProcessInternalData(byte[] data)
        {
            var idx = 0;
            // Each call to ToHsfPlusDateTime reads one date and moves idx forward, so the second
            // date follows the first.
            CreationTime = data.ToHsfPlusDateTime(ref idx);
            ModificationTime = data.ToHsfPlusDateTime(ref idx);

            // Only bytes after the two dates reach the subclass, so its offsets start at zero.
            var newData = data.SubArray(idx);
            ProcessDatedInternalData(newData);
        }

        protected override void AppendInternalDisplayData(StringBuilder sb)
        {
            sb.AppendLine($"{"Creation Time:",-20}{CreationTime:G}");
            sb.AppendLine($"{"Modification Time:",-20}{ModificationTime:G}");
            AppendDatedInternalDisplayData(sb);
        }
    }
}
