using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms
{
    /// <summary>
    /// Video media header. Its presence marks the video track the spherical atom goes into.
    /// </summary>
    public class VmhdAtom : VersionedAtom
    {
        public VmhdAtom(RawAtom parent) : base(parent, "vmhd") {}
        public ushort GraphicsMode { get; set; }
        public ushort[] Opcolor { get; set; }

        protected override void ProcessInternalData(byte[] data)
        {
            var idx = 0;

            // A 2-byte transfer mode, then red, green and blue of 2 bytes each.
            GraphicsMode = data.ReadUInt16(ref idx);
            Opcolor = new[] { data.ReadUInt16(ref idx), data.ReadUInt16(ref idx), data.ReadUInt16(ref idx) };
        }

        protected override void AppendInternalDisplayData(StringBuilder sb)
        {
            sb.AppendLine($"{"Graphics Mode:",-20}{GraphicsMode:x4}");
            sb.AppendLine($"{"Opcolor:",-20}{string.Join(", ", Opcolor)}");
        }
    }
}
