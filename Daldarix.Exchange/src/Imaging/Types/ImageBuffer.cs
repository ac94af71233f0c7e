using System;
using System.Reflection;

namespace Daldarix.Exchange.Imaging.Types
{
    /// <summary>
    /// One block of pixels: Width * Height pixels of Format, row after row without padding.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class ImageBuffer
    {
        public ImageBuffer()
        {
        }

        /// <summary>
        /// Allocates zeroed pixel data of the size the format and dimensions need.
        /// </summary>
        public ImageBuffer(ImageBufferFormat format, int width, int height)
        {
            this.Format = format;
            this.Width = width;
            this.Height = height;
            this.PixelData = new byte[checked(width * height * format.BytesPerPixel())];
        }

        public ImageBufferFormat Format { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public byte[] PixelData { get; set; }
    }
}
