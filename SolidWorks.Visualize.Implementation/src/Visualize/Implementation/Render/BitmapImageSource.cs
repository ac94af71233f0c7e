/*
 * Wraps a WPF BitmapSource for IBitmapImageSource, reporting its pixel size and copying out its
 * pixels; a null source gives zero width and height and null pixels.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SolidWorks.Visualize.Interfaces;

namespace SolidWorks.Visualize.Implementation.Render
{
    public class BitmapImageSource : IBitmapImageSource
    {
        public readonly BitmapSource BitmapSourceField;

        public BitmapImageSource(BitmapSource bitmapSource)
        {
            BitmapSourceField = bitmapSource;
        }

        public int Width => BitmapSourceField?.PixelWidth ?? 0;
        public int Height => BitmapSourceField?.PixelHeight ?? 0;

        public byte[] GetPixels()
        {
            if (BitmapSourceField == null)
            {
                return null;
            }

            // Row length in bytes, rounded up to whole bytes; at 32 bits per pixel a 3-pixel-wide
            // image gives (96 + 7) / 8 = 12.
            var stride = (Width * PixelFormats.Bgra32.BitsPerPixel + 7) / 8;
            var pixels = new byte[Height * stride];
            BitmapSourceField.CopyPixels(pixels, stride, 0);
            return pixels;
        }
    }
}
