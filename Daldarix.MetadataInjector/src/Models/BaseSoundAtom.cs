/*
 * Sound sample atom that reads version, revision level and vendor from the start of the sample
 * data. It also adds these values to the display text.
 */
using System;
using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models
{
    public class BaseSoundAtom : BaseSampleAtom
    {
        /// <summary>
        /// Idx is reset to 0 on each parse and left just past the 8 bytes read. Subclasses can then
        /// continue reading from that position.
        /// </summary>
        protected int Idx;
        public BaseSoundAtom(RawAtom parent, string name) : base(parent, name) {}
        public short Version { get; set; }
        public short RevisionLevel { get; set; }
        public int Vendor { get; set; }

        protected override void ProcessSampleData(byte[] data)
        {
            Idx = 0;
            Version = data.ReadInt16(ref Idx);
            RevisionLevel = data.ReadInt16(ref Idx);
            Vendor = data.ReadInt32(ref Idx);
        }

        protected override void AppendDisplayData(StringBuilder sb)
        {
            sb.AppendLine($"{"Version:",-20}{Version}");
            sb.AppendLine($"{"Revision Level:",-20}{RevisionLevel}");
            sb.AppendLine($"{"Vendor:",-20}{Vendor} (Spec requires 0)");
        }
    }
}
