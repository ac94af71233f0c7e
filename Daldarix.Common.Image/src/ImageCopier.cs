/*
 * Copies and converts Image objects through their primary buffer. CopyImage and the same-format
 * path of Convert copy raw bytes, and CopyFlipped reverses the row order without touching the
 * format. Otherwise Convert goes pixel by pixel through Color4F and reverses rows when exactly one
 * of the two formats is flipped, as judged by IsFlipped. ConvertIfNecessary skips all copying when
 * the format already matches.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Exchange.Imaging.Types;
using System;

namespace Daldarix.Common.Image
{
    public static class ImageCopier
    {
        public static Exchange.Imaging.Types.Image CopyImage(Exchange.Imaging.Types.Image image)
        {
            var result = new Exchange.Imaging.Types.Image();
            result.PrimaryImageBuffer = new Exchange.Imaging.Types.ImageBuffer(image.PrimaryImageBuffer.Format, image.PrimaryImageBuffer.Width, image.PrimaryImageBuffer.Height);
            Array.Copy(image.PrimaryImageBuffer.PixelData, result.PrimaryImageBuffer.PixelData, image.PrimaryImageBuffer.PixelData.Length);
            return result;
        }

        public static bool IsFlipped(this ImageBufferFormat fmt)
        {
            // Only BgraFlipped and RgbaFlipped count as flipped; every other format is treated as
            // unflipped.
            return fmt == ImageBufferFormat.BgraFlipped || fmt == ImageBufferFormat.RgbaFlipped;
        }

        public static Exchange.Imaging.Types.Image CopyFlipped(Exchange.Imaging.Types.Image image)
        {
            var w = image.PrimaryImageBuffer.Width;
            var h = image.PrimaryImageBuffer.Height;
            var pixelByteCount = ImageBufferFormatExtensions.BytesPerPixel(image.PrimaryImageBuffer.Format);    
            var result = new Exchange.Imaging.Types.Image()
            {
                PrimaryImageBuffer = new ImageBuffer(image.PrimaryImageBuffer.Format, w, h)
            };

            for(var i = 0; i < h; i++)
            {
                // Source row i lands at row h-i-1, e.g. with h 3, rows 0, 1, 2 go to 2, 1, 0; the
                // format value is kept unchanged.
                Array.Copy(image.PrimaryImageBuffer.PixelData, i * w * pixelByteCount, result.PrimaryImageBuffer.PixelData, (h-i-1) * w * pixelByteCount, w * pixelByteCount);
            }

            return result;
        }

        /// <summary>
        /// Converts the image to a different format /pixel type.
        /// </summary>
        public static Exchange.Imaging.Types.Image Convert(this Exchange.Imaging.Types.Image image, ImageBufferFormat format)
        {
            var result = new Exchange.Imaging.Types.Image();
            result.PrimaryImageBuffer = new ImageBuffer(format, image.PrimaryImageBuffer.Width, image.PrimaryImageBuffer.Height);

            // if format has not been changed: we can do a fast copy
            if (format == image.PrimaryImageBuffer.Format)
            {
                Array.Copy(image.PrimaryImageBuffer.PixelData, result.PrimaryImageBuffer.PixelData, image.PrimaryImageBuffer.PixelData.Length);
                return result;
            }

            // if the format has been changed, we have to walk each pixel
            var flipped = IsFlipped(format) != IsFlipped(image.PrimaryImageBuffer.Format);

            for(var sy = 0; sy < image.PrimaryImageBuffer.Height; ++sy)
            {
                // E.g. Rgba to BgraFlipped sets flipped, so source row 0 is written to target row
                // h-1; Rgba to Bgra, or RgbaFlipped to BgraFlipped, keeps the row order.
                var ty = flipped ? image.PrimaryImageBuffer.Height - sy - 1 : sy;

                for(var x = 0; x < image.PrimaryImageBuffer.Width; ++x)
                {
                    var c = PixelAccessor.GetPixel(image.PrimaryImageBuffer, x, sy);
                    PixelAccessor.SetPixel(result.PrimaryImageBuffer, x, ty, c);
                }
            }

            return result;
        }

        public static Exchange.Imaging.Types.Image ConvertIfNecessary(this Exchange.Imaging.Types.Image image, ImageBufferFormat format)
        {
            if (image.PrimaryImageBuffer.Format != format)
            {
                return Convert(image, format);
            }

            // Returns the same instance, not a copy, when the format already matches, so changes
            // to the result also change the input.
            return image;
        }
    }
}
