using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms
{
    /// <summary>
    /// Sound media header. Balance is 8.8 fixed point: 0 is centre, -1 full left, 1 full right.
    /// </summary>
    public class SmhdAtom : VersionedAtom
    {
        public SmhdAtom(RawAtom parent) : base(parent, "smhd") {}
        public float Balance { get; set; }

        protected override void ProcessInternalData(byte[] data)
        {
            var idx = 0;
            Balance = data.ReadInt16(ref idx) / 256f;
        }

        protected override void AppendInternalDisplayData(StringBuilder sb)
        {
            sb.AppendLine($"{"Balance:",-20}{Balance:F2}");
        }
    }
}
