using System.Collections.Generic;
using System.IO;
using System.Text;
using Daldarix.MetadataInjector.Engine;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms.VideoSampleDescriptor
{
    /// <summary>
    /// Video sample description entry, shared by every video format code (avc1, mp4v, jpeg ...).
    /// The fixed video fields are followed by extension atoms such as avcC, pasp or colr, which
    /// are parsed into Atoms. The body is written back as it was read.
    /// </summary>
    /// <see href="https://developer.apple.com/library/content/documentation/QuickTime/QTFF/QTFFChap3/qtff3.html"/>
    public class VideoSampleDescriptorAtom : BaseSampleAtom, IHierarchicalAtom
    {
        public VideoSampleDescriptorAtom(RawAtom parent, string name) : base(parent, name)
        {
            Atoms = new List<RawAtom>();
        }

        public List<RawAtom> Atoms { get; }

        public short Version { get; set; }

        public short RevisionLevel { get; set; }

        public int Vendor { get; set; }

        public uint TemporalQuality { get; set; }

        public uint SpatialQuality { get; set; }

        public ushort Width { get; set; }

        public ushort Height { get; set; }

        public float HorizontalResolution { get; set; }

        public float VerticalResolution { get; set; }

        public uint DataSize { get; set; }

        public ushort FrameCount { get; set; }

        public string CompressorName { get; set; }

        public short Depth { get; set; }

        public short ColorTableId { get; set; }

        /// <summary>
        /// Reads the 70 bytes of video fields, then the extension atoms. Each extension is handed
        /// over whole, header included, because BaseSampleAtom takes its first 8 bytes as the
        /// reserved bytes and the index.
        /// </summary>
        protected override void ProcessSampleData(byte[] data)
        {
            var idx = 0;

            Version = data.ReadInt16(ref idx);
            RevisionLevel = data.ReadInt16(ref idx);
            Vendor = data.ReadInt32(ref idx);
            TemporalQuality = data.ReadUInt32(ref idx);
            SpatialQuality = data.ReadUInt32(ref idx);
            Width = data.ReadUInt16(ref idx);
            Height = data.ReadUInt16(ref idx);
            // Resolutions are 16.16 fixed point, usually 72 dpi.
            HorizontalResolution = data.ReadUInt32(ref idx) / 65536f;
            VerticalResolution = data.ReadUInt32(ref idx) / 65536f;
            DataSize = data.ReadUInt32(ref idx);
            FrameCount = data.ReadUInt16(ref idx);

            // The compressor name is a Pascal string in a fixed 32-byte field.
            var nameStart = idx;
            CompressorName = data.ReadPascalString(ref idx);
            idx = nameStart + 32;

            Depth = data.ReadInt16(ref idx);
            ColorTableId = data.ReadInt16(ref idx);

            // Stops at anything shorter than a header, such as a 4-byte zero terminator.
            while (idx + 8 <= data.Length)
            {
                var start = idx;
                var size = data.ReadUInt32(ref idx);
                if (size < 8 || start + size > data.Length)
                {
                    break;
                }

                var type = data.ReadUInt32(ref idx);
                var atom = AtomFactory.GetAtom(new FactoryInput { Parent = this, Offset = SourceOffset + HeaderSize + 8 + start, Type = type, Size = size, BigSize = -1, Data = data.SubArray(start, (int)size) }, ShouldGenerateDisplayData);
                Atoms.Add(atom);
                idx = start + (int)size;
            }
        }

        protected override void AppendDisplayData(StringBuilder sb)
        {
            sb.AppendLine($"{"Version:",-20}{Version}");
            sb.AppendLine($"{"Revision Level:",-20}{RevisionLevel}");
            sb.AppendLine($"{"Vendor:",-20}{Vendor}");
            sb.AppendLine($"{"Temporal Quality:",-20}{TemporalQuality}");
            sb.AppendLine($"{"Spatial Quality:",-20}{SpatialQuality}");
            sb.AppendLine($"{"Width:",-20}{Width}");
            sb.AppendLine($"{"Height:",-20}{Height}");
            sb.AppendLine($"{"Horizontal Res.:",-20}{HorizontalResolution} dpi");
            sb.AppendLine($"{"Vertical Res.:",-20}{VerticalResolution} dpi");
            sb.AppendLine($"{"Data Size:",-20}{DataSize}");
            sb.AppendLine($"{"Frame Count:",-20}{FrameCount}");
            sb.AppendLine($"{"Compressor Name:",-20}{CompressorName}");
            sb.AppendLine($"{"Depth:",-20}{Depth}");
            sb.AppendLine($"{"Color Table ID:",-20}{ColorTableId}");
        }

        public IEnumerable<T> FindChildAtomsOfType<T>() where T : RawAtom
        {
            var atoms = new List<T>();

            if (GetType() == typeof(T))
            {
                atoms.Add(this as T);
            }

            foreach (var rawAtom in Atoms)
            {
                if (rawAtom.GetType() == typeof(T) && !(rawAtom is IHierarchicalAtom))
                {
                    atoms.Add(rawAtom as T);
                }

                var atom = rawAtom as IHierarchicalAtom;
                if (atom != null)
                {
                    atoms.AddRange(atom.FindChildAtomsOfType<T>());
                }
            }

            return atoms;
        }

        public override string ToString()
        {
            return $"{Name} ({Size} bytes) - {Atoms.Count} Atoms";
        }

        /// <summary>
        /// BaseSampleAtom writes only the size, so the format name follows it here, as in BaseAtom.
        /// </summary>
        protected override void WriteHeader(Stream stream)
        {
            base.WriteHeader(stream);

            var b = Name.ToBytes();
            stream.Write(b, 0, b.Length);
        }

        /// <summary>
        /// The extensions are part of Data, so they are written with it and not from Atoms.
        /// </summary>
        protected override void WriteData(Stream stream)
        {
            if (Data == null) return;
            stream.Write(Data, 0, Data.Length);
        }
    }
}
