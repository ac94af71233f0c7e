/*
 * Rotates an image 180 degrees in place by swapping each pixel with its mirror through the centre.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Exchange.Imaging.Types;

namespace Daldarix.Common.Image
{
    /// <summary>
    /// Rotates in place. Works for images only.
    /// Only use this if the direction of the image doesn't matter.
    /// </summary>
    public static class ImageTransformerRotate180
    {
        public static void Rotate(Exchange.Imaging.Types.Image image)
        {
            var buffer = image.PrimaryImageBuffer;

            var h = image.PrimaryImageBuffer.Height;
            var w = image.PrimaryImageBuffer.Width;
            var pixelCount = w * h;

            for (var y = 0; y < h; ++y)
            {
                for (var x = 0; x < w; ++x)
                {
                    // The mirror of linear index p is pixelCount-1-p, so stopping at half keeps
                    // pairs from being swapped back; e.g. 3x3 swaps indices 0-3 with 8-5 and
                    // leaves the centre, 4, alone.
                    if (y * w + x >= pixelCount / 2)
                    {
                        return;
                    }

                    // Both colours are read before either is written, so neither is lost.
                    var c1 = PixelAccessor.GetPixel(buffer, x, y);
                    var c2 = PixelAccessor.GetPixel(buffer, w - 1 - x, h - 1 - y);

                    PixelAccessor.SetPixel(buffer, x, y, c2);
                    PixelAccessor.SetPixel(buffer, w - 1 - x, h - 1 - y, c1);
                }
            }
        }
    }
}
