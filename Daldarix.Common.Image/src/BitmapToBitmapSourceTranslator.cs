using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Exchange.Imaging.Types;
using System.Runtime.InteropServices.WindowsRuntime;

namespace Daldarix.Common.Image
{
    /// <summary>
    /// Bitmap to Bitmap Source translator.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BitmapToBitmapSourceTranslator: ITranslator<Bitmap, BitmapSource>, ITranslator<BitmapSource, Bitmap>
    {
        /// <summary>
        /// Translate Bitmap to Bitmap Source.
        /// </summary>
        /// <param name="bitmap">Bitmap.</param>
        /// <param name="progressState">ProgressState.</param>
        /// <param name="dpi">DPI of the destination.</param>
        /// <returns>Image as bitmap.</returns>
        public BitmapSource Translate(Bitmap bitmap, IProgressState progressState, double dpi)
        {
            if (bitmap == null)
            {
                return null;
            }
            // Returning null here, rather than throwing, mirrors the null input.
            var bmImg = new BitmapImage();
            var memoryStream = new MemoryStream();
            // The bitmap is round-tripped through PNG so WPF decodes it; the stream is rewound
            // before being handed to the image.
            bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
            bmImg.BeginInit();
            memoryStream.Seek(0, SeekOrigin.Begin);
            bmImg.StreamSource = memoryStream;
            bmImg.EndInit();
            // The stream stays open because the image is loaded lazily.
            return bmImg;
        }

        /// <summary>
        /// Translate Bitmap Source to Bitmap .
        /// </summary>
        /// <param name="bitmapSource">Image as BitmapSource.</param>
        /// <param name="progressState">ProgressState.</param>
        /// <param name="dpi">DPI of the destination.</param>
        /// <returns>Bitmap.</returns>
        public Bitmap Translate(BitmapSource bitmapSource, IProgressState progressState, double dpi)
        {
            // A null source yields a null bitmap instead of an exception.
            if (bitmapSource == null)
            {
                return null;
            }
            var pngBitmapEncoder = new PngBitmapEncoder();
            var bitmapFrame = BitmapFrame.Create(bitmapSource);
            pngBitmapEncoder.Frames.Add(bitmapFrame);

            // The Bitmap is decoded from this stream and copied, since the stream is disposed on leaving the block.
            using (var stream = new MemoryStream())
            {
                try
                {
                    pngBitmapEncoder.Save(stream);
                    using (var decoded = new Bitmap(stream))
                    {
                        var copy = new Bitmap(decoded);
                        copy.SetResolution(decoded.HorizontalResolution, decoded.VerticalResolution);
                        return copy;
                    }
                }
                catch (COMException)
                {
                }
                catch (FileFormatException)
                {
                }

                // If encoding or decoding fails, an empty bitmap of the source's size is returned;
                // Width and Height are in device-independent units and are truncated.
                return new Bitmap((int)bitmapSource.Width, (int)bitmapSource.Height);
            }
        }
    }
}
