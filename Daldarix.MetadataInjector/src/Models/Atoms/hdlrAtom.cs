/*
 * Parses the "hdlr" atom body that follows version and flags. The body holds two 4-character
 * codes, three 32-bit fields and a trailing name, stored in properties. When display data is
 * requested, it formats them as labelled lines.
 */
using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms
{
    public class HdlrAtom : VersionedAtom
    {
        public HdlrAtom(RawAtom parent) : base(parent, "hdlr") {}
        public string ComponentType { get; set; }
        public string ComponentSubtype { get; set; }
        public int ComponentManufacturer { get; set; }
        public int ComponentFlags { get; set; }
        public int ComponentFlagsMask { get; set; }
        public string ComponentName { get; set; }

        protected override void ProcessInternalData(byte[] data)
        {
            var idx = 0;

            // Layout after version/flags: 4-byte type, 4-byte subtype, then manufacturer, flags
            // and flags mask as 32-bit integers. Together these occupy the first 20 bytes.
            ComponentType = data.ReadAscii(ref idx, 4);
            ComponentSubtype = data.ReadAscii(ref idx, 4);
            ComponentManufacturer = data.ReadInt32(ref idx);
            ComponentFlags = data.ReadInt32(ref idx);
            ComponentFlagsMask = data.ReadInt32(ref idx);
            // Everything after byte 20 is taken as the name, whatever its length; an empty
            // remainder gives an empty name.
            ComponentName = data.SubArray(idx).ToAscii(true);

            if (ShouldGenerateDisplayData)
                GenerateDisplayData();
        }


        private void GenerateDisplayData()
        {
            var sb = new StringBuilder();

            sb.AppendLine($"{"Version:",-20}{Version}");
            sb.AppendLine($"{"Component BoxType:",-20}{ComponentType}");
            sb.AppendLine($"{"Component Subtype:",-20}{ComponentSubtype}");
            sb.AppendLine($"{"Component Manufacturer:",-20}{ComponentManufacturer}");
            // x8 pads to eight lowercase hex digits, so flags of 255 print as "000000ff".
            sb.AppendLine($"{"Component Flags:",-20}{ComponentFlags:x8}");
            sb.AppendLine($"{"Component Flags Mask:",-20}{ComponentFlagsMask:x8}");

            DisplayData = sb.ToString();
        }
    }
}
