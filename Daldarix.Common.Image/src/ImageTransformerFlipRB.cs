/*
 * Swaps the first and third channel of every pixel in place, either across the whole image or
 * within a rectangle. The one-argument overload guards against a missing image or buffer and
 * passes the full extent to the rectangle overload. That overload picks a byte layout from the
 * buffer format and swaps raw bytes at each pixel's offset.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Exchange.Imaging.Types;
using System;

namespace Daldarix.Common.Image
{
    /// <summary>
    /// Transforms incorrect RGB ordering to BGR.
    /// </summary>
    public static class ImageTransformerFlipRB
    {
        /// <summary>
        /// Transforms incorrect RGB ordering to BGR.  Actually does an orthogonal transform to BGR ordering.
        /// </summary>
        /// <param name="image"></param>
        public static void FlipRB(Daldarix.Exchange.Imaging.Types.Image image)
        {
            // A null image or buffer is left alone and the method returns quietly; the rectangle
            // overload has no such check.
            if (image == null || image.PrimaryImageBuffer == null)
            {
                return;
            }

            // bl is inclusive and tr exclusive, so (0,0) to (Width,Height) covers every pixel.
            FlipRB(image, Int2.Zero, new Int2(image.Width, image.Height));
        }

        public static void FlipRB(Daldarix.Exchange.Imaging.Types.Image image, Int2 bl, Int2 tr)
        {
            // In these 4-byte layouts bytes 0 and 2 swap while bytes 1 and 3 stay put.
            if (image.PrimaryImageBuffer.Format == ImageBufferFormat.ARGB8 || image.PrimaryImageBuffer.Format == ImageBufferFormat.RGBE8)
            {
                for (int y = bl.y; y < tr.y; y++)
                    for (int x = bl.x; x < tr.x; x++)
                    {
                        // Rows are image.Width pixels long; for Width 10, x 3 and y 2 the offset
                        // is (20+3)*4 = 92, so bytes 92 and 94 swap.
                        int voffset = ((y * image.Width) + x) * 4;
                        byte ivalue = image.PrimaryImageBuffer.PixelData[voffset + 0];
                        image.PrimaryImageBuffer.PixelData[voffset + 0] = image.PrimaryImageBuffer.PixelData[voffset + 2];
                        image.PrimaryImageBuffer.PixelData[voffset + 2] = ivalue;
                    }
            }
            else if (image.PrimaryImageBuffer.Format == ImageBufferFormat.RGBEA8)
            {
                for (int y = bl.y; y < tr.y; y++)
                    for (int x = bl.x; x < tr.x; x++)
                    {
                        // Five bytes per pixel: only bytes 0 and 2 move, while bytes 3 and 4 keep
                        // their place.
                        int voffset = ((y * image.Width) + x) * 5;
                        byte ivalue = image.PrimaryImageBuffer.PixelData[voffset + 0];
                        image.PrimaryImageBuffer.PixelData[voffset + 0] = image.PrimaryImageBuffer.PixelData[voffset + 2];
                        image.PrimaryImageBuffer.PixelData[voffset + 2] = ivalue;
                    }
            }
            else if (image.PrimaryImageBuffer.Format == ImageBufferFormat.ARGB16F)
            {
                for (int y = bl.y; y < tr.y; y++)
                    for (int x = bl.x; x < tr.x; x++)
                    {
                        // 8-byte pixels hold four 2-byte channels. The channels at bytes 0-1 and
                        // 4-5 are swapped as whole pairs, which keeps each value's byte order
                        // intact.
                        int voffset = ((y * image.Width) + x) * 8;
                        byte ivaluelow = image.PrimaryImageBuffer.PixelData[voffset + 0];
                        byte ivaluehigh = image.PrimaryImageBuffer.PixelData[voffset + 1];
                        image.PrimaryImageBuffer.PixelData[voffset + 0] = image.PrimaryImageBuffer.PixelData[voffset + 4];
                        image.PrimaryImageBuffer.PixelData[voffset + 1] = image.PrimaryImageBuffer.PixelData[voffset + 5];
                        image.PrimaryImageBuffer.PixelData[voffset + 4] = ivaluelow;
                        image.PrimaryImageBuffer.PixelData[voffset + 5] = ivaluehigh;
                    }
            }
            else
            {
                // Any other format throws before a single byte is changed.
                throw new ApplicationException("Unknown Image Format to translate.");
            }
        }
    }
}
