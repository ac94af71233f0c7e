using System.Collections.Generic;
using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms.VideoSampleDescriptor.Extensions
{
    /// <summary>
    /// Decodes an "avcC" box, the H.264 decoder configuration record: profile, level, NAL length
    /// size and the sequence and picture parameter sets.
    /// </summary>
    public class AvcCAtom : BaseSampleAtom
    {
        public AvcCAtom(RawAtom parent) : base(parent, "avcC")
        {
        }

        public byte ConfigurationVersion { get; set; }

        public byte ProfileIndication { get; set; }

        public byte ProfileCompatibility { get; set; }

        public byte LevelIndication { get; set; }

        public int NalUnitLengthSize { get; set; }

        public List<byte[]> SequenceParameterSets { get; } = new List<byte[]>();

        public List<byte[]> PictureParameterSets { get; } = new List<byte[]>();

        /// <summary>
        /// The NAL length size is the low 2 bits of byte 4 plus one, the SPS count the low 5 bits
        /// of byte 5; each set is a 2-byte length and its bytes, and a 1-byte PPS count follows.
        /// </summary>
        protected override void ProcessSampleData(byte[] data)
        {
            var idx = 0;
            ConfigurationVersion = data[idx++];
            ProfileIndication = data[idx++];
            ProfileCompatibility = data[idx++];
            LevelIndication = data[idx++];
            NalUnitLengthSize = (data[idx++] & 0x03) + 1;

            var count = data[idx++] & 0x1F;
            for (var i = 0; i < count; i++)
            {
                var length = data.ReadUInt16(ref idx);
                SequenceParameterSets.Add(data.ReadSubArray(ref idx, length));
            }

            count = data[idx++];
            for (var i = 0; i < count; i++)
            {
                var length = data.ReadUInt16(ref idx);
                PictureParameterSets.Add(data.ReadSubArray(ref idx, length));
            }
        }

        protected override void AppendDisplayData(StringBuilder sb)
        {
            sb.AppendLine($"{"Config. Version:",-20}{ConfigurationVersion}");
            sb.AppendLine($"{"Profile:",-20}{ProfileIndication}");
            sb.AppendLine($"{"Compatibility:",-20}{ProfileCompatibility:x2}");
            sb.AppendLine($"{"Level:",-20}{LevelIndication}");
            sb.AppendLine($"{"NAL Length Size:",-20}{NalUnitLengthSize}");
            sb.AppendLine($"{"SPS Count:",-20}{SequenceParameterSets.Count}");
            sb.AppendLine($"{"PPS Count:",-20}{PictureParameterSets.Count}");
        }

        public override string ToString()
        {
            return $"{Name} ({Size} bytes)";
        }
    }
}
