/*
 * Builds new images from two inputs. CombineImages runs a per-pixel Color4F operator over both
 * primary buffers, the anaglyph variant supplies one such operator, and CombineImagesTopBottom
 * stacks raw pixel bytes. Output format and size come from the first image, so the second is
 * expected to be at least as large.
 */
using Daldarix.Common.Base.Maths;
using Daldarix.Exchange.Imaging.Types;
using System;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Image
{
    public static class ImageCombiner
    {
        public delegate Color4F CombinerOp(Color4F a, Color4F b);

        public static Exchange.Imaging.Types.Image CombineImages(Exchange.Imaging.Types.Image image1, Exchange.Imaging.Types.Image image2, CombinerOp combiner)
        {
            var result = new Exchange.Imaging.Types.Image();
            result.PrimaryImageBuffer = new ImageBuffer(image1.PrimaryImageBuffer.Format, image1.PrimaryImageBuffer.Width, image1.PrimaryImageBuffer.Height);

            for (int y = 0; y < result.Height; y++)
            {
                for (int x = 0; x < result.Width; x++)
                {
                    var pixel = combiner(PixelAccessor.GetPixel(image1.PrimaryImageBuffer, x, y), PixelAccessor.GetPixel(image2.PrimaryImageBuffer, x, y));
                    PixelAccessor.SetPixel(result.PrimaryImageBuffer, x, y, pixel);
                }
            }

            return result;
        }

        public static Exchange.Imaging.Types.Image CombineImagesAnaglyphStereo(Exchange.Imaging.Types.Image image1, Exchange.Imaging.Types.Image image2)
        {
            // Red and green come from the second image and blue from the first; the alphas add and
            // clamp to 1, e.g. 0.7 and 0.6 give 1.
            return CombineImages(image1, image2, (a, b) => new Color4F(b.r, b.g, a.b, MathHelpers.Clamp(a.a + b.a, 0f, 1f)));
        }

        public static Exchange.Imaging.Types.Image CombineImagesTopBottom(Exchange.Imaging.Types.Image top, Exchange.Imaging.Types.Image bottom)
        {
            var width = top.Width;
            var height = top.Height;

            // This is the byte length of the top buffer. Copying as many bottom bytes right after
            // it puts the bottom image in rows h to 2h-1, which only lines up when both images
            // share format and size.
            var targetPixelCount = top.PrimaryImageBuffer.PixelData.Length;

            var result = new Exchange.Imaging.Types.Image();
            result.PrimaryImageBuffer = new ImageBuffer(top.PrimaryImageBuffer.Format, width, 2 * height);

            Array.Copy(top.PrimaryImageBuffer.PixelData, 0, result.PrimaryImageBuffer.PixelData, 0, targetPixelCount);
            Array.Copy(bottom.PrimaryImageBuffer.PixelData, 0, result.PrimaryImageBuffer.PixelData, targetPixelCount, targetPixelCount);

            return result;
        }
    }
}
