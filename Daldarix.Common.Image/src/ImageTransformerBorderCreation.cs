/*
 * Makes a copy of an image framed by a one-pixel border of a single colour. The result is two
 * pixels wider and taller, the original sits offset by one in each direction, and all pixels go
 * through PixelAccessor as Color4F.
 */
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Image
{
    /// <summary>
    /// Border creation
    /// </summary>
    public static class ImageTransformerBorderCreation
    {
        public static Exchange.Imaging.Types.Image CopyAndAddBorder(Exchange.Imaging.Types.Image baseImage, Color4F borderColor)
        {
            var resultImage = new Exchange.Imaging.Types.Image();
            resultImage.PrimaryImageBuffer = new ImageBuffer(baseImage.PrimaryImageBuffer.Format, baseImage.PrimaryImageBuffer.Width + 2, baseImage.PrimaryImageBuffer.Height + 2);

            // top border
            for (int i = 0; i < resultImage.PrimaryImageBuffer.Width; ++i)
            {
                // The top and bottom rows span the full new width, so they also fill the four
                // corners.
                PixelAccessor.SetPixel(resultImage.PrimaryImageBuffer, i, 0, borderColor);
            }

            // original pixels and side borders
            for (int y = 0; y < baseImage.PrimaryImageBuffer.Height; ++y)
            {
                PixelAccessor.SetPixel(resultImage.PrimaryImageBuffer, 0, y + 1, borderColor);
                for (int x = 0; x < baseImage.PrimaryImageBuffer.Width; ++x)
                {
                    var pixel = PixelAccessor.GetPixel(baseImage.PrimaryImageBuffer, x, y);
                    // E.g. a 4x3 image gives 6x5, and source pixel (0,0) lands at (1,1).
                    PixelAccessor.SetPixel(resultImage.PrimaryImageBuffer, x + 1, y + 1, pixel);
                }
                // Width - 1 is the right border column, one past the last copied pixel at x = base
                // width.
                PixelAccessor.SetPixel(resultImage.PrimaryImageBuffer, resultImage.PrimaryImageBuffer.Width - 1, y + 1, borderColor);
            }

            // bottom border
            for (int i = 0; i < resultImage.PrimaryImageBuffer.Width; ++i)
            {
                PixelAccessor.SetPixel(resultImage.PrimaryImageBuffer, i, resultImage.PrimaryImageBuffer.Height - 1, borderColor);
            }

            return resultImage;
        }
    }
}
