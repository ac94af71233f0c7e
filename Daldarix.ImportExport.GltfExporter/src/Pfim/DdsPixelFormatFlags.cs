using System;

namespace Pfim
{
    /// <summary>
    /// Pixel-format flags; Fourcc means the format is given by a CompressionAlgorithm code instead
    /// of channel masks.
    /// </summary>
    [Flags]
    public enum DdsPixelFormatFlags : uint
    {
        AlphaPixels = 1,  // At least one alpha pixel exists.
        Alpha = 2,        // Alpha is present and may be the same as alpha pixels.
        Fourcc = 4,       // Pixel format is fourcc data.
        Rgb = 64,         // Pixel format is uncompressed; rgb pixels are present.
        Yuv = 512,        // Pixel format is uncompressed; yuv pixels are present.
        Luminance = 131072 // Pixel format is uncompressed; luminance pixels are present.
    }
}
