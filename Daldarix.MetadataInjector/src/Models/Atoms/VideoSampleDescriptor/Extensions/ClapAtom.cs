/*
 * Reads the clean-aperture body into eight public fields when the sample data is processed. The
 * display text shows each width, height and offset as a numerator/denominator pair, while ToString
 * reports only the name and size. The fractions are stored exactly as read and are never reduced
 * or divided.
 */
using System;
using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms.VideoSampleDescriptor.Extensions
{
    /// <summary>
    /// Decodes a "clap" box, the clean aperture, as four fractions of numerator and denominator.
    /// </summary>
    public class ClapAtom : BaseSampleAtom
    {
        public ClapAtom(RawAtom parent) : base(parent, "clap")
        {
        }

        public UInt32 ApertureWidthN { get; set; }

        public UInt32 ApertureWidthD { get; set; }

        public UInt32 ApertureHeightN { get; set; }

        public UInt32 ApertureHeightD { get; set; }

        public Int32 HorizOffN { get; set; }

        public UInt32 HorizOffD { get; set; }

        public Int32 VertOffN { get; set; }

        public UInt32 VertOffD { get; set; }

        /// <summary>
        /// Eight 4-byte values in this order, 32 bytes in all; the offsets may be negative.
        /// </summary>
        protected override void ProcessSampleData(byte[] data)
        {
            // Each read advances idx, so the order of these assignments is the order of the fields
            // in the box. Moving one line swaps two values without any error.
            var idx = 0;
            ApertureWidthN = data.ReadUInt32(ref idx);
            ApertureWidthD = data.ReadUInt32(ref idx);
            ApertureHeightN = data.ReadUInt32(ref idx);
            ApertureHeightD = data.ReadUInt32(ref idx);
            // The offset numerators are read signed, so FF FF FF FF gives -1 rather than
            // 4294967295. Their denominators stay unsigned.
            HorizOffN = data.ReadInt32(ref idx);
            HorizOffD = data.ReadUInt32(ref idx);
            VertOffN = data.ReadInt32(ref idx);
            VertOffD = data.ReadUInt32(ref idx);
        }

        protected override void AppendDisplayData(StringBuilder sb)
        {
            // Values are printed as raw fractions with no division, so a zero denominator is
            // displayed rather than evaluated.
            sb.AppendLine($"{"Aperture Width:",-20}{ApertureWidthN}/{ApertureWidthD}");
            sb.AppendLine($"{"Aperture Height:",-20}{ApertureHeightN}/{ApertureHeightD}");
            sb.AppendLine($"{"Horizontal Offset:",-20}{HorizOffN}/{HorizOffD}");
            sb.AppendLine($"{"Vertical Offset:",-20}{VertOffN}/{VertOffD}");
        }

        public override string ToString()
        {
            return $"{Name} ({Size} bytes)";
        }
    }
}
