/*
 * Applies a per-pixel Color4F function in place to a whole image, a whole buffer or a rectangle,
 * and processes the pixels in parallel.
 */
using System.Threading.Tasks;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Image
{
    public static class ImageTransformerPerColor
    {
        public delegate Color4F PixelOperatorDelegate(Color4F pixel);

        public static void ModifyPixels(Exchange.Imaging.Types.Image baseImage, PixelOperatorDelegate operation)
        {
            ModifyPixels(baseImage.PrimaryImageBuffer, operation);
        }

        public static void ModifyPixels(ImageBuffer buffer, PixelOperatorDelegate operation)
        {
            ModifyPixels(buffer, Int2.Zero, new Int2(buffer.Width, buffer.Height), operation);
        }

        public static void ModifyPixels(ImageBuffer buffer, Int2 bl, Int2 tr, PixelOperatorDelegate operation)
        {
            Int2 sz = new Int2(tr.x - bl.x, tr.y - bl.y);
            var pixelCount = (long)sz.X * (long)sz.Y;

            // operation is called concurrently from several threads, so it must not rely on shared
            // mutable state or on call order.
            Parallel.For(0, pixelCount, pixelIndex
                =>
                {
                    // bl is inclusive and tr exclusive, and the indices walk down columns; e.g. a
                    // 4x3 region maps index 5 to x = bl.x+1, y = bl.y+2.
                    var x = bl.x + (int)pixelIndex / sz.Y;
                    var y = bl.y + (int)pixelIndex % sz.Y;

                    var pixel = PixelAccessor.GetPixel(buffer, x, y);
                    var outPixel = operation(pixel);
                    PixelAccessor.SetPixel(buffer, x, y, outPixel);

                });

        }
    }
}
