/*
 * Holds image pixels in one of three buffers, with a resolution, and reports whether they are high
 * dynamic range.
 */
using Newtonsoft.Json;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
   public class Image : AttributeSet
    {
        public byte[] RGBEColorData { get; set; }

        public byte[] LDRColorData { get; set; }
        public float[] HDRColorData { get; set; }

        public bool IsHDR
        {
            get
            {
                // An LDR buffer counts as HDR when its length fits four floats or four shorts per
                // pixel. A 2 by 2 image matches 64 or 32 bytes, but not the 16 bytes of 8-bit
                // RGBA.
                return (HDRColorData != null) ||
                       (RGBEColorData != null) ||
                       (LDRColorData != null && ((Resolution.X * Resolution.Y * 4) * sizeof(float)) == LDRColorData.Length) ||
                       (LDRColorData != null && ((Resolution.X * Resolution.Y * 4) * sizeof(short)) == LDRColorData.Length);
            }
        }
        public Int2 Resolution { get; set; }

        public Image()
        {
            RGBEColorData = null;
            LDRColorData = null;
            HDRColorData = null;
            Resolution = new Int2(0, 0);
        }
    }
}
