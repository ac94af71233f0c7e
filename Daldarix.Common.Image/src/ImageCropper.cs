/*
 * Cuts the given margins off each side of an image by copying one source row segment per kept row;
 * e.g. a 10x8 image with left 2, right 3, top 1 and bottom 1 becomes 5x6.
 */
using Daldarix.Exchange.Imaging.Types;
using System;

namespace Daldarix.Common.Image
{
    public static class ImageCropper
    {
        public static Exchange.Imaging.Types.Image Crop(Exchange.Imaging.Types.Image src, int left, int top, int right, int bottom)
        {
            var bytesPerPixel = ImageBufferFormatExtensions.BytesPerPixel(src.PrimaryImageBuffer.Format);

            var sourceWidth = src.Width;
            var srcHeight = src.Height;
            var targetWidth = sourceWidth - left - right;
            var targetHeight = srcHeight - top - bottom;

            var result = new Exchange.Imaging.Types.Image()
            {
                PrimaryImageBuffer = new ImageBuffer(src.PrimaryImageBuffer.Format, targetWidth, targetHeight)
            };

            for (var y = top; y < srcHeight - bottom; y++)
            {
                // Source row y starts at byte (y*sourceWidth + left)*bytesPerPixel; the margins
                // must be non-negative, and each opposite pair must sum to less than that
                // dimension.
                Array.Copy(src.PrimaryImageBuffer.PixelData, (y*sourceWidth + left) * bytesPerPixel, result.PrimaryImageBuffer.PixelData, (y - top) * targetWidth * bytesPerPixel, targetWidth * bytesPerPixel);
            }

            return result;
        }
    }
}
