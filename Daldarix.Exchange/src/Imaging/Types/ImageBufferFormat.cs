using System.Reflection;

namespace Daldarix.Exchange.Imaging.Types
{
    /// <summary>
    /// Pixel layout of an <see cref="ImageBuffer"/>. Rows are packed without padding.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum ImageBufferFormat
    {
        /// <summary>
        /// No format; also the "keep the source format" value of conversion overrides.
        /// </summary>
        None = 0,

        /// <summary>
        /// Four 8-bit channels, 4 bytes per pixel, stored B, G, R, A (a little-endian 0xAARRGGBB word).
        /// </summary>
        ARGB8,

        /// <summary>
        /// Radiance RGBE: three 8-bit mantissas and a shared exponent biased by 128, 4 bytes per pixel.
        /// </summary>
        RGBE8,

        /// <summary>
        /// RGBE8 followed by a plain 8-bit alpha, 5 bytes per pixel.
        /// </summary>
        RGBEA8,

        /// <summary>
        /// Four half floats, 8 bytes per pixel.
        /// </summary>
        ARGB16F,

        /// <summary>
        /// Four 32-bit floats, 16 bytes per pixel.
        /// </summary>
        ARGB32F,

        /// <summary>
        /// ARGB8 pixels with the rows stored bottom-up.
        /// </summary>
        BgraFlipped,

        /// <summary>
        /// Four 8-bit channels stored R, G, B, A, with the rows stored bottom-up.
        /// </summary>
        RgbaFlipped,

        /// <summary>
        /// DXT (BC1-BC3) compressed blocks.
        /// </summary>
        DxtCompressed,
    }
}
