using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.LocalizationResources.ImageResources;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Daldarix.Common.Image
{
    /// <summary>
    /// Translates an <see cref="Exchange.Imaging.Types.Image"/> such that it can be used by external libraries. Also converts
    /// the external rerpresenation back into an image again.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ImageTranslatorBitmap : ITranslator<Bitmap, Exchange.Imaging.Types.Image>, ITranslator<Exchange.Imaging.Types.Image, Bitmap>
    {
        /// <summary>
        /// Translates an image to a bitmap image.
        /// </summary>
        /// <param name="image">The image to convert to a bitmap.</param>
        /// <param name="progressState">Progress indicator.</param>
        /// <param name="dpi">DPI.</param>
        /// <returns>The translated bitmap image.</returns>
        public Bitmap Translate(Exchange.Imaging.Types.Image image, IProgressState progressState, double dpi)
        {
            using (new FunctionTimer("Translating image to bitmap."))
            using (progressState.CreateTask(1.0f))
            {
                // Format32bppRgb has no alpha, so any alpha is ignored by the bitmap.
                Bitmap bitmapOut = new Bitmap(image.PrimaryImageBuffer.Width, image.PrimaryImageBuffer.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                BitmapData bitmapData = bitmapOut.LockBits(new Rectangle(0, 0, bitmapOut.Width, bitmapOut.Height), ImageLockMode.WriteOnly, bitmapOut.PixelFormat);

                byte[] pixelData = image.PrimaryImageBuffer.PixelData;
                if (image.PrimaryImageBuffer.Format == ImageBufferFormat.ARGB16F)
                {
                    pixelData = PixelDataConverter.ARGB16FToARGB8(image.PrimaryImageBuffer.PixelData, image.PrimaryImageBuffer.Width, image.PrimaryImageBuffer.Height);
                }
                else if (image.PrimaryImageBuffer.Format == ImageBufferFormat.RGBE8)
                {
                    pixelData = PixelDataConverter.RGBE8ToARGB8(image.PrimaryImageBuffer.PixelData, image.PrimaryImageBuffer.Width, image.PrimaryImageBuffer.Height, false);
                }
                else if (image.PrimaryImageBuffer.Format == ImageBufferFormat.RGBEA8)
                {
                    pixelData = PixelDataConverter.RGBEA8ToARGB8(image.PrimaryImageBuffer.PixelData, image.PrimaryImageBuffer.Width, image.PrimaryImageBuffer.Height);
                }
                else if (image.PrimaryImageBuffer.Format == ImageBufferFormat.ARGB32F)
                {
                    pixelData = PixelDataConverter.ARGB16FToARGB8(PixelDataConverter.ARGB32FToARGB16F(image.PrimaryImageBuffer.PixelData, image.PrimaryImageBuffer.Width, image.PrimaryImageBuffer.Height), image.PrimaryImageBuffer.Width, image.PrimaryImageBuffer.Height);
                }

                // One bulk copy assumes the locked stride equals Width*4 and the bytes are already
                // in the bitmap's channel order. ARGB16F, ARGB32F, RGBE8 and RGBEA8 are first
                // converted to 8 bits per channel so the length fits.
                Marshal.Copy(pixelData, 0, bitmapData.Scan0, pixelData.Length);
                bitmapOut.UnlockBits(bitmapData);

                // Only PropertyItem metadata is carried over; other metadata objects are dropped.
                if (image.Metadata != null)
                    foreach (object metaItem in image.Metadata)
                    {
                        if (metaItem is PropertyItem)
                        {
                            bitmapOut.SetPropertyItem(metaItem as PropertyItem);
                        }
                    }

                return bitmapOut;
            }
        }

        /// <summary>
        /// Converts a bitmap back into an image.
        /// </summary>
        /// <param name="bitmap">The bitmap to convert to an image.</param>
        /// <param name="progressState">Progress indicator.</param>
        /// <param name="dpi">DPI.</param>
        /// <returns>The converted image.</returns>
        public Exchange.Imaging.Types.Image Translate(Bitmap bitmap, IProgressState progressState, double dpi)
        {
            ImageBuffer imageBuffer = new ImageBuffer()
            {
                Format = ImageBufferFormat.ARGB8,
                Width = bitmap.Width,
                Height = bitmap.Height,
                PixelData = new byte[bitmap.Width * bitmap.Height * 4]
            };

            Exchange.Imaging.Types.Image imageOut = new Exchange.Imaging.Types.Image() { PrimaryImageBuffer = imageBuffer };

            using (ProgressTask pt = progressState.CreateTask(1.0f, ImageResource.ImageTranslatorBitmap_Translating_Image_ProgressState))
            {
                int index = 0;

                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        // GetPixel is slow, but it returns non-premultiplied ARGB whatever the
                        // source format is, so the bytes are written as B, G, R, A here.
                        System.Drawing.Color color = bitmap.GetPixel(x, y);
                        imageBuffer.PixelData[index++] = color.B;
                        imageBuffer.PixelData[index++] = color.G;
                        imageBuffer.PixelData[index++] = color.R;
                        imageBuffer.PixelData[index++] = color.A;
                    }

                    // Progress is reported once per row. It reaches (Height-1)/Height rather than
                    // 1.
                    pt.SetProgress((float)y / (float)bitmap.Height);
                }
            }

            return imageOut;
        }
    }

    /// <summary>
    /// Translates an <see cref="Exchange.Imaging.Types.Image"/> such that it can be used by external libraries. Also converts
    /// the external rerpresenation back into an image again.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ImageTranslatorBitmapSource : ITranslator<Exchange.Imaging.Types.Image, BitmapSource>, ITranslator<BitmapSource, Exchange.Imaging.Types.Image>
    {
        /// <summary>
        /// Translates an image to a BitmapSource.
        /// </summary>
        /// <param name="image">The image to convert to a BitmapSource.</param>
        /// <param name="progressState">Progress indicator.</param>
        /// <param name="dpi">DPI.</param>
        /// <returns>The converted BitmapSource.</returns>
        public BitmapSource Translate(Exchange.Imaging.Types.Image image, IProgressState progressState, double dpi)
        {
            using (ProgressTask pt = progressState.CreateTask(1.0f))
            {
                var imageBuffer = image.PrimaryImageBuffer;

                int stride = imageBuffer.Width * 4;
                // For ARGB8 this passes the buffer itself, with no copy or reordering, and labels
                // it Bgra32.
                byte[] pixelData = GetARGB8PixelData(imageBuffer);
                return BitmapSource.Create(imageBuffer.Width, imageBuffer.Height, dpi, dpi, PixelFormats.Bgra32, null, pixelData, stride);
            }
        }

        /// <summary>
        /// Converts a <see cref="BitmapSource"/> to an image.
        /// </summary>
        /// <param name="bitmapSource">The bitmapSource to convert to an image.</param>
        /// <param name="progressState">Progress indicator.</param>
        /// <param name="dpi">DPI.</param>
        /// <returns>The converted image.</returns>
        public Exchange.Imaging.Types.Image Translate(BitmapSource bitmapSource, IProgressState progressState, double dpi)
        {
            using (ProgressTask pt = progressState.CreateTask(1.0f))
            {
                FormatConvertedBitmap formatedBitmap = new FormatConvertedBitmap(bitmapSource, PixelFormats.Bgra32, null, 0.0);

                // The stride is rounded up to whole bytes. For Bgra32 it is exactly Width*4,
                // matching the packed rows the rest of this code expects.
                int scanLineSize = ((formatedBitmap.PixelWidth * formatedBitmap.Format.BitsPerPixel) + 7) / 8;

                byte[] bitmapBytes = new byte[scanLineSize * formatedBitmap.PixelHeight];
                // The copied bytes are in BGRA order but are tagged ARGB8, so channel order is as
                // WPF supplies it.
                formatedBitmap.CopyPixels(bitmapBytes, scanLineSize, 0);

                ImageBuffer imageBuffer = new ImageBuffer()
                {
                    Width = formatedBitmap.PixelWidth,
                    Height = formatedBitmap.PixelHeight,
                    Format = ImageBufferFormat.ARGB8,
                    PixelData = bitmapBytes,
                };

                return new Daldarix.Exchange.Imaging.Types.Image() { PrimaryImageBuffer = imageBuffer };
            }
        }

        /// <summary>
        /// Helper method to get an 8-bit ARGB <see cref="byte"/> array for creating a bitmap
        /// </summary>
        /// <param name="imageBuffer">Image buffer whose information will be used to create the <see cref="byte"/> array.</param>
        /// <returns><see cref="byte"/> array</returns>
        private static byte[] GetARGB8PixelData(ImageBuffer imageBuffer)
        {
            if (imageBuffer.Format == Daldarix.Exchange.Imaging.Types.ImageBufferFormat.ARGB8)
            {
                return imageBuffer.PixelData;
            }
            else if (imageBuffer.Format == Daldarix.Exchange.Imaging.Types.ImageBufferFormat.RGBE8)
            {
                return PixelDataConverter.RGBE8ToARGB8(imageBuffer.PixelData, imageBuffer.Width, imageBuffer.Height, false);
            }
            else if (imageBuffer.Format == Daldarix.Exchange.Imaging.Types.ImageBufferFormat.RGBEA8)
            {
                return PixelDataConverter.RGBEA8ToARGB8(imageBuffer.PixelData, imageBuffer.Width, imageBuffer.Height);
            }
            else if (imageBuffer.Format == Daldarix.Exchange.Imaging.Types.ImageBufferFormat.ARGB16F)
            {
                return PixelDataConverter.ARGB16FToARGB8(imageBuffer.PixelData, imageBuffer.Width, imageBuffer.Height);
            }

            throw new System.ArgumentException();
        }
    }

    /// <summary>
    /// Translates an <see cref="Exchange.Imaging.Types.Image"/> such that it can be used by external libraries. Also converts
    /// the external rerpresenation back into an image again.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ImageTranslatorNoAlphaBitmapSource : ITranslator<Exchange.Imaging.Types.Image, BitmapSource>, ITranslator<BitmapSource, Exchange.Imaging.Types.Image>
    {
        /// <summary>
        /// Translates an image to a BitmapSource.
        /// </summary>
        /// <param name="image">The image to convert to a BitmapSource.</param>
        /// <param name="progressState">Progress indicator.</param>
        /// <param name="dpi">DPI.</param>
        /// <returns>The converted BitmapSource.</returns>
        public BitmapSource Translate(Exchange.Imaging.Types.Image image, IProgressState progressState, double dpi)
        {
            using (ProgressTask pt = progressState.CreateTask(1.0f))
            {
                var imageBuffer = image.PrimaryImageBuffer;

                int stride = imageBuffer.Width * 4;
                byte[] pixelData = GetARGB8PixelData(imageBuffer);
                // Bgr32 ignores the fourth byte, so the result is opaque whatever the alpha.
                return BitmapSource.Create(imageBuffer.Width, imageBuffer.Height, dpi, dpi, PixelFormats.Bgr32, null, pixelData, stride);
            }
        }

        /// <summary>
        /// Converts a <see cref="BitmapSource"/> to an image.
        /// </summary>
        /// <param name="bitmapSource">The bitmapSource to convert to an image.</param>
        /// <param name="progressState">Progress indicator.</param>
        /// <param name="dpi">DPI.</param>
        /// <returns>The converted image.</returns>
        public Exchange.Imaging.Types.Image Translate(BitmapSource bitmapSource, IProgressState progressState, double dpi)
        {
            using (ProgressTask pt = progressState.CreateTask(1.0f))
            {
                // Converting to Bgr32 leaves the fourth byte of each pixel without alpha meaning.
                FormatConvertedBitmap formatedBitmap = new FormatConvertedBitmap(bitmapSource, PixelFormats.Bgr32, null, 0.0);

                int scanLineSize = ((formatedBitmap.PixelWidth * formatedBitmap.Format.BitsPerPixel) + 7) / 8;

                byte[] bitmapBytes = new byte[scanLineSize * formatedBitmap.PixelHeight];
                formatedBitmap.CopyPixels(bitmapBytes, scanLineSize, 0);

                ImageBuffer imageBuffer = new ImageBuffer()
                {
                    Width = formatedBitmap.PixelWidth,
                    Height = formatedBitmap.PixelHeight,
                    Format = ImageBufferFormat.ARGB8,
                    PixelData = bitmapBytes,
                };

                return new Daldarix.Exchange.Imaging.Types.Image() { PrimaryImageBuffer = imageBuffer };
            }
        }

        /// <summary>
        /// Helper method to get an 8-bit ARGB <see cref="byte"/> array for creating a bitmap
        /// </summary>
        /// <param name="imageBuffer">Image buffer whose information will be used to create the <see cref="byte"/> array.</param>
        /// <returns><see cref="byte"/> array</returns>
        private static byte[] GetARGB8PixelData(ImageBuffer imageBuffer)
        {
            if (imageBuffer.Format == Daldarix.Exchange.Imaging.Types.ImageBufferFormat.ARGB8)
            {
                return imageBuffer.PixelData;
            }
            else if (imageBuffer.Format == Daldarix.Exchange.Imaging.Types.ImageBufferFormat.RGBE8)
            {
                return PixelDataConverter.RGBE8ToARGB8(imageBuffer.PixelData, imageBuffer.Width, imageBuffer.Height, false);
            }
            else if (imageBuffer.Format == Daldarix.Exchange.Imaging.Types.ImageBufferFormat.RGBEA8)
            {
                return PixelDataConverter.RGBEA8ToARGB8(imageBuffer.PixelData, imageBuffer.Width, imageBuffer.Height);
            }
            else if (imageBuffer.Format == Daldarix.Exchange.Imaging.Types.ImageBufferFormat.ARGB16F)
            {
                return PixelDataConverter.ARGB16FToARGB8(imageBuffer.PixelData, imageBuffer.Width, imageBuffer.Height);
            }

            throw new System.ArgumentException();
        }
    }
}
