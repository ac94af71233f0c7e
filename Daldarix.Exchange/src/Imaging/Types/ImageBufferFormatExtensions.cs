using System;

namespace Daldarix.Exchange.Imaging.Types
{
    public static class ImageBufferFormatExtensions
    {
        /// <summary>
        /// Size of one pixel in the pixel data; None has no pixels and gives 0.
        /// </summary>
        public static int BytesPerPixel(this ImageBufferFormat format)
        {
            switch (format)
            {
                case ImageBufferFormat.None:
                    return 0;
                case ImageBufferFormat.ARGB8:
                case ImageBufferFormat.RGBE8:
                case ImageBufferFormat.BgraFlipped:
                case ImageBufferFormat.RgbaFlipped:
                    return 4;
                case ImageBufferFormat.RGBEA8:
                    return 5;
                case ImageBufferFormat.ARGB16F:
                    return 8;
                case ImageBufferFormat.ARGB32F:
                    return 16;
                default:
                    throw new ArgumentOutOfRangeException("format");
            }
        }

        /// <summary>
        /// True for the formats that hold values above 1: the RGBE and floating point ones.
        /// </summary>
        public static bool IsHdr(this ImageBufferFormat format)
        {
            return format == ImageBufferFormat.RGBE8 ||
                   format == ImageBufferFormat.RGBEA8 ||
                   format == ImageBufferFormat.ARGB16F ||
                   format == ImageBufferFormat.ARGB32F;
        }
    }
}
