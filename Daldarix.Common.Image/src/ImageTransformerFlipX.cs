/*
 * Mirrors an image left to right in place, swapping each pixel with its counterpart in the same
 * row through a one-pixel buffer sized from the format's bytes per pixel.
 */
using Daldarix.Exchange.Imaging.Types;
using System;

namespace Daldarix.Common.Image
{
    /// <summary>
    /// Transforms images along the x (or horizontal) axis.
    /// </summary>
    public static class ImageTransformerFlipX
    {
        /// <summary>
        /// Transforms an image along the X axis.
        /// </summary>
        /// <param name="image">The image to transform.</param>
        public static void FlipX(Daldarix.Exchange.Imaging.Types.Image image)
        {
            int bytesPerPixel = image.PrimaryImageBuffer.Format.BytesPerPixel();

            int wt = image.PrimaryImageBuffer.Width;
            int ht = image.PrimaryImageBuffer.Height;

            byte[] scanBuf = new byte[bytesPerPixel];

            // Only the left half is walked, so each pair swaps once; with width 5, columns 0 and 1
            // trade with 4 and 3, and column 2 stays.
            for (int x = 0; x < wt / 2; x++)
            {
                int mirroredX = wt - x - 1;
                for (int y = 0; y < ht; y++)
                {
                    // Save the left pixel, copy the right one over it, then write the saved bytes
                    // to the right.
                    Array.Copy(image.PrimaryImageBuffer.PixelData, (y * wt + x) * bytesPerPixel, scanBuf, 0, bytesPerPixel);
                    Array.Copy(image.PrimaryImageBuffer.PixelData, (y * wt + mirroredX) * bytesPerPixel, image.PrimaryImageBuffer.PixelData, (y * wt + x) * bytesPerPixel, bytesPerPixel);
                    Array.Copy(scanBuf, 0, image.PrimaryImageBuffer.PixelData, (y * wt + mirroredX) * bytesPerPixel, bytesPerPixel);
                }
            }
        }
    }
}
