using Daldarix.Exchange.Imaging.Types;
using System;

namespace Daldarix.Common.Image
{
    /// <summary>
    /// Transforms images along the y (or vertical) axis.
    /// </summary>
    public static class ImageTransformerFlipY
    {
        /// <summary>
        /// Transforms an image along the Y axis.
        /// </summary>
        /// <param name="image">The image to transform.</param>
        public static void FlipY(Daldarix.Exchange.Imaging.Types.Image image)
        {
            int bytesPerPixel = image.PrimaryImageBuffer.Format.BytesPerPixel();

            int wt = image.PrimaryImageBuffer.Width;
            int ht = image.PrimaryImageBuffer.Height;

            byte[] scanLineBuf = new byte[wt * bytesPerPixel];

            // Rows are swapped in pairs through a one-row buffer. With an odd height the middle
            // row stays where it is.
            for (int y = 0; y < ht / 2; y++)
            {
                Array.Copy(image.PrimaryImageBuffer.PixelData, y * wt * bytesPerPixel, scanLineBuf, 0, wt * bytesPerPixel);
                Array.Copy(image.PrimaryImageBuffer.PixelData, (ht - y - 1) * wt * bytesPerPixel, image.PrimaryImageBuffer.PixelData, y * wt * bytesPerPixel, wt * bytesPerPixel);
                Array.Copy(scanLineBuf, 0, image.PrimaryImageBuffer.PixelData, (ht - 1 - y) * wt * bytesPerPixel, wt * bytesPerPixel);
            }
        }
    }
}
