using Daldarix.Common.Base.Types;
using Daldarix.Exchange.Imaging.Types;
using System.Drawing;

namespace Daldarix.Common.Image
{
    /// <summary>
    /// Blends images together, while maintaining color accuracy in the presence of alpha channels.
    /// </summary>
    public static class ImageTransformerBlender
    {
        /// <summary>
        /// Blends an image into a rectangular area of another image. The blend image
        /// will automatically be resized to fit the rectangle the was specified.
        /// </summary>
        /// <param name="baseImage">The image where the blend image will be written into.</param>
        /// <param name="blendImage">The image that will be blended into the base image.</param>
        /// <param name="rc">The rectangle in the base image where the blend image will be written into.</param>
        /// <param name="flipBlendImageVertically">Treats the blend image as if it were vertically flipped before processing.</param>
        public static void BlendImage(global::Daldarix.Exchange.Imaging.Types.Image baseImage, global::Daldarix.Exchange.Imaging.Types.Image blendImage, Rectangle rc, bool flipBlendImageVertically = false)
        {
            // The blend image is sampled by nearest neighbour, so rc may be any size; scale maps
            // each covered base pixel back to a blend pixel.
            ImageBuffer blendImageBuffer = blendImage.PrimaryImageBuffer;
            ImageBuffer baseImageBuffer = baseImage.PrimaryImageBuffer;

            // Clipping rc to the base image keeps writes in bounds; a rectangle that lies wholly
            // outside the base image returns without touching anything.
            Rectangle bounds = new Rectangle(new Point(0, 0), new Size(baseImageBuffer.Width, baseImageBuffer.Height));
            bounds.Intersect(rc);
            if (bounds.IsEmpty)
            {
                return;
            }

            // Example: a 200x100 blend image drawn into a 50x50 rectangle gives a scale of (4, 2).
            // A zero-width or zero-height rc would already have returned as empty.
            Float2 scale = new Float2((float)blendImageBuffer.Width / rc.Width, (float)blendImageBuffer.Height / rc.Height);
            Float2 offset = new Float2(-rc.Left, -rc.Top);

            // go over only that portion of the image that is affected
            for (int y = bounds.Top; y < bounds.Bottom; y++)
            {
                for (int x = bounds.Left; x < bounds.Right; x++)
                {
                    // get pixel coordinates
                    int bx = (int)((x + offset.x) * scale.x);
                    // The offset makes coordinates relative to rc's corner, so rc.Left maps to
                    // blend column 0 even when rc starts off-image.
                    int by = (int)((y + offset.y) * scale.y);
                    // Flipping happens after scaling, so row 0 of the rectangle reads the last
                    // blend row.
                    if (flipBlendImageVertically)
                    {
                        by = blendImageBuffer.Height - by - 1;
                    }

                    // get pixel value and write it back, if it is inbounds in the base image
                    if (bx >= 0 && by >= 0 && bx < blendImageBuffer.Width && by < blendImageBuffer.Height)
                    {
                        // The base pixel is read back, since the result depends on what is already
                        // there.
                        Color4F baseColor = PixelAccessor.GetPixel(baseImageBuffer, x, y);
                        Color4F blendColor = PixelAccessor.GetPixel(blendImageBuffer, bx, by);

                        // blend colors
                        baseColor = (baseColor * (1.0f - blendColor.a)) + (blendColor * blendColor.a);
                        // Standard "over" blend using the blend pixel's alpha: alpha 1 replaces
                        // the base pixel and alpha 0 leaves it unchanged.
                        PixelAccessor.SetPixel(baseImageBuffer, x, y, baseColor);
                    }
                }
            }
        }

        /// <summary>
        /// Blends an image into a target image. Here the blend image is assumed
        /// to be centered to the target image. If the blend image is bigger than the
        /// target image, the blend image gets clipped. The blend image will be copied
        /// until it is completely inside the the bounds of the target image.
        /// Uses the target alpha throughout the entire image.
        /// </summary>
        /// <param name="baseImage">The image where the blend image will be written into.</param>
        /// <param name="blendImage">The image that will be blended into the base image.</param>
        /// <param name="flipBlendImageVertically">Treats the blend image as if it were vertically flipped before processing.</param>
        public static void BlendCenteredUseTargetAlpha(global::Daldarix.Exchange.Imaging.Types.Image baseImage, global::Daldarix.Exchange.Imaging.Types.Image blendImage, bool flipBlendImageVertically = false)
        {
            // compute region for the sub image x, inside the destination image
            // and destination region for sub image x.
            int baseRegionLeft = 0;
            // Example: a 100-wide base with a 140-wide blend gives 50 - 70 = -20, so the blend
            // image starts at column 20 and the base at column 0.
            int blendRegionLeft = 0;
            int blendRegionRight = 0;

            // compute x-coordinates
            // left side
            baseRegionLeft = baseImage.PrimaryImageBuffer.Width / 2 - blendImage.PrimaryImageBuffer.Width / 2;
            // A negative start means the blend image is wider than the base, so its left edge is
            // skipped rather than written off-image.
            if (baseRegionLeft < 0)
            {
                blendRegionLeft = -baseRegionLeft;
                baseRegionLeft = 0;
            }

            // right side - upper bounds
            blendRegionRight = baseRegionLeft + blendImage.PrimaryImageBuffer.Width;
            // This clips the right edge for oversized blend images and keeps x inside the base
            // width.
            if (blendRegionRight > baseImage.PrimaryImageBuffer.Width)
            {
                blendRegionRight = baseImage.PrimaryImageBuffer.Width;
            }

            // compute y-coordinates
            int baseRegionTop = 0;
            int blendRegionTop = 0;
            int blendRegionBottom = 0;

            // top side
            baseRegionTop = baseImage.PrimaryImageBuffer.Height / 2 - blendImage.PrimaryImageBuffer.Height / 2;
            // Vertical clipping mirrors the horizontal case.
            if (baseRegionTop < 0)
            {
                blendRegionTop = -baseRegionTop;
                baseRegionTop = 0;
            }

            // bottom side - upper bounds
            blendRegionBottom = baseRegionTop + blendImage.PrimaryImageBuffer.Height;
            if (blendRegionBottom > baseImage.PrimaryImageBuffer.Height)
            {
                blendRegionBottom = baseImage.PrimaryImageBuffer.Height;
            }

            // Cached for the flip below. The flip mirrors within the full blend height, not only
            // the clipped part.
            int blendImageHeight = blendImage.PrimaryImageBuffer.Height;

            // replace pixels
            for (int x = baseRegionLeft; x < blendRegionRight; ++x)
                for (int y = baseRegionTop; y < blendRegionBottom; ++y)
                {
                    // Convert base coordinates back to blend coordinates, including the amount
                    // skipped on the clipped side.
                    int blendX = x + blendRegionLeft - baseRegionLeft;
                    int blendY = y + blendRegionTop - baseRegionTop;

                    if (flipBlendImageVertically)
                    {
                        blendY = blendImageHeight - blendY - 1;
                    }

                    // pixel blending: target image with alpha of source image
                    Color4F targetCol = PixelAccessor.GetPixel(baseImage.PrimaryImageBuffer, x, y);
                    Color4F sourceCol = PixelAccessor.GetPixel(blendImage.PrimaryImageBuffer, blendX, blendY);

                    // The blend pixel's alpha decides the mix, so the base alpha channel is
                    // blended like any other channel.
                    Color4F blendCol = targetCol * (1.0f - sourceCol.a) + sourceCol * sourceCol.a;
                    PixelAccessor.SetPixel(baseImage.PrimaryImageBuffer, x, y, blendCol);
                }
        }

        /// <summary>
        /// Blends an image into a target image. Here the blend image is assumed to be scaled to maintain
        /// aspect and the available area of the base image letterboxed by the border color supplied.
        /// Uses the source alpha throughout the entire image.
        /// </summary>
        /// <param name="baseImage">The image where the blend image will be written into.</param>
        /// <param name="blend">The image that will be blended into the base image.</param>
        public static void BlendWithAndMaintainAspectWithLetterboxingUseSourceAlpha(global::Daldarix.Exchange.Imaging.Types.Image baseImage, global::Daldarix.Exchange.Imaging.Types.Image blend, Color4F backgroundColor)
        {
            // The blend image is scaled to fit inside the base while keeping its aspect. One
            // dimension matches the base and the other is smaller or equal, leaving bars.
            ImageBuffer resizedImageBuffer = ImageTransformerBlender.GetResizedBlendImage(new Int2(baseImage.PrimaryImageBuffer.Width, baseImage.PrimaryImageBuffer.Height), blend).PrimaryImageBuffer;

            // compute region for the sub image x, inside the destination image
            // and destination region for sub image x.
            int blendRegionLeft = baseImage.PrimaryImageBuffer.Width / 2 - resizedImageBuffer.Width / 2;
            int blendRegionRight = blendRegionLeft + resizedImageBuffer.Width;
            // Example: a 100x100 base with a resized 100x50 blend starts at row 50 - 25 = 25,
            // leaving 25-row bars above and below.
            int blendRegionTop = baseImage.PrimaryImageBuffer.Height / 2 - resizedImageBuffer.Height / 2;
            int blendRegionBottom = blendRegionTop + resizedImageBuffer.Height;

            // replace pixels
            for (int x = 0; x < baseImage.PrimaryImageBuffer.Width; ++x)
            {
                for (int y = 0; y < baseImage.PrimaryImageBuffer.Height; ++y)
                {
                    // pixel blending: uses the alpha of the target image,
                    // source image alpha is ignored
                    Color4F targetCol = PixelAccessor.GetPixel(baseImage.PrimaryImageBuffer, x, y);
                    // Pixels outside the centred region get the background colour, which forms the
                    // letterbox bars.
                    Color4F blendCol = backgroundColor;
                    if (x >= blendRegionLeft
                        && x < blendRegionRight
                        && y >= blendRegionTop
                        && y < blendRegionBottom)
                    {
                        blendCol = PixelAccessor.GetPixel(resizedImageBuffer, x - blendRegionLeft, y - blendRegionTop);
                    }

                    // The base pixel's own alpha decides the mix: opaque base pixels are kept and
                    // transparent ones show the blend image or the bars.
                    Color4F outCol = (targetCol * targetCol.a) + (blendCol * (1.0f - targetCol.a));
                    PixelAccessor.SetPixel(baseImage.PrimaryImageBuffer, x, y, outCol);
                }
            }
        }

        /// <summary>
        /// Blends an image into a target image. Here the blend image is assumed to be scaled to maintain
        /// aspect and the available area of the base image letterboxed by the border color supplied.
        /// Uses the target alpha throughout the entire image.
        /// </summary>
        /// <param name="baseImage">The image where the blend image will be written into.</param>
        /// <param name="blend">The image that will be blended into the base image.</param>
        public static void BlendWithAndMaintainAspectWithLetterboxingUseTargetAlpha(global::Daldarix.Exchange.Imaging.Types.Image baseImage, global::Daldarix.Exchange.Imaging.Types.Image blend, Color4F backgroundColor)
        {
            ImageBuffer resizedImageBuffer = ImageTransformerBlender.GetResizedBlendImage(new Int2(baseImage.PrimaryImageBuffer.Width, baseImage.PrimaryImageBuffer.Height), blend).PrimaryImageBuffer;

            // compute region for the sub image x, inside the destination image
            // and destination region for sub image x.
            int blendRegionLeft = baseImage.PrimaryImageBuffer.Width / 2 - resizedImageBuffer.Width / 2;
            int blendRegionRight = blendRegionLeft + resizedImageBuffer.Width;
            int blendRegionTop = baseImage.PrimaryImageBuffer.Height / 2 - resizedImageBuffer.Height / 2;
            int blendRegionBottom = blendRegionTop + resizedImageBuffer.Height;

            // replace pixels
            for (int x = 0; x < baseImage.PrimaryImageBuffer.Width; ++x)
            {
                for (int y = 0; y < baseImage.PrimaryImageBuffer.Height; ++y)
                {
                    // pixel blending: target image with alpha of source image
                    Color4F targetCol = PixelAccessor.GetPixel(baseImage.PrimaryImageBuffer, x, y);
                    // With this blend the bars take the background colour's own alpha, so a
                    // transparent backgroundColor leaves the bars unchanged.
                    Color4F sourceCol = backgroundColor;
                    if (x >= blendRegionLeft
                        && x < blendRegionRight
                        && y >= blendRegionTop
                        && y < blendRegionBottom)
                    {
                        sourceCol = PixelAccessor.GetPixel(resizedImageBuffer, x - blendRegionLeft, y - blendRegionTop);
                    }

                    // Here the incoming pixel's alpha decides the mix, the reverse of the method
                    // above.
                    Color4F outCol = targetCol * (1.0f - sourceCol.a) + sourceCol * sourceCol.a;
                    PixelAccessor.SetPixel(baseImage.PrimaryImageBuffer, x, y, outCol);
                }
            }
        }

        /// <summary>
        /// Simply blends the provided  constant color with the alpha of the destination iamge.
        /// </summary>
        /// <param name="baseImage">The image that we will blend with and output to.</param>
        /// <param name="color">The color that we will blend with the image using the destination alpha.</param>
        public static void BlendWithConstant(Daldarix.Exchange.Imaging.Types.Image baseImage, Color4F color)
        {
            for (int x = 0; x < baseImage.PrimaryImageBuffer.Width; x++)
            {
                for (int y = 0; y < baseImage.PrimaryImageBuffer.Height; y++)
                {
                    Color4F targetCol = PixelAccessor.GetPixel(baseImage.PrimaryImageBuffer, x, y);
                    // Transparent base pixels become color and opaque ones keep their value, like
                    // compositing the image over a solid fill.
                    Color4F blendCol = targetCol * targetCol.a + color * (1.0f - targetCol.a);
                    PixelAccessor.SetPixel(baseImage.PrimaryImageBuffer, x, y, blendCol);
                }
            }
        }

        /// <summary>
        /// Returns true when the blend image already has the size GetResizedBlendImage would give
        /// it, following the same three aspect cases.
        /// </summary>
        public static bool IsBlendImageCorrectlySized(Int2 targetResolution, Daldarix.Exchange.Imaging.Types.Image blendImage)
        {
            float targetAspect = (float)targetResolution.x / (float)targetResolution.y;
            float blendAspect = (float)blendImage.PrimaryImageBuffer.Width / (float)blendImage.PrimaryImageBuffer.Height;

            // check for complete compatability
            if (targetAspect == blendAspect)
                return blendImage.PrimaryImageBuffer.Width == targetResolution.x && blendImage.PrimaryImageBuffer.Height == targetResolution.Y;

            // When the target is wider than the blend, only the height must match. The width then
            // follows from the aspect ratio.
            if (targetAspect > blendAspect)
            {
                return blendImage.PrimaryImageBuffer.Height == targetResolution.y;
            }
            else
            {
                return blendImage.PrimaryImageBuffer.Width == targetResolution.x;
            }
        }

        public static Daldarix.Exchange.Imaging.Types.Image ResizeBilinear(Daldarix.Exchange.Imaging.Types.Image src, Int2 size)
        {
            ImageBuffer ib = null;

            // just copy the image if it is the same resolution already
            if (size.x == src.PrimaryImageBuffer.Width && size.y == src.PrimaryImageBuffer.Height)
            {
                // The same size returns the source buffer itself, so the new Image shares pixel
                // data with src and later edits affect both.
                ib = src.PrimaryImageBuffer;
            }
            else
            {
                // A dummy progress state is used because this resize has no caller-visible
                // progress.
                ib = ImageBufferResizer.ResizeBilinearly(src.PrimaryImageBuffer, size.x, size.y, new Daldarix.Common.Interfaces.Progress.DummyProgressState());
            }

            return new global::Daldarix.Exchange.Imaging.Types.Image() { PrimaryImageBuffer = ib };
        }

        public static global::Daldarix.Exchange.Imaging.Types.Image GetResizedBlendImage(Int2 baseImageResolution, global::Daldarix.Exchange.Imaging.Types.Image blend)
        {
            ImageBuffer ib = null;

            // Aspect ratios are compared as floats with ==, so near-equal ratios fall to a branch
            // below. Those branches then size from one dimension.
            float targetAspect = (float)baseImageResolution.x / (float)baseImageResolution.y;
            float blendAspect = (float)blend.PrimaryImageBuffer.Width / (float)blend.PrimaryImageBuffer.Height;

            /*
             *  The resolution of the resized image depends on the relationship between
             *  aspect ratios of the target and blend image and how to fit them.
             *
             *                          Resized Blend Image Resolution
             *  Fitting to:             Aspect such that  |  Resolution = 
             *  -----------------------------------------------------------------
             *  Height: same as Target  TargetAspect > AR |(  X=TargetY*AR ,Y=TargetY)
             *  Width:  same as Target  TargetAspect < AR |(  X=TargetX ,Y=TargetX/AR)
             *  None:                   TargetAspect = AR |(  X=TargetX  ,Y=TargetY)
             * 
             */

            // check for complete compatability
            if (targetAspect == blendAspect)
            {
                // are we already the correct size?
                if (baseImageResolution.x == blend.PrimaryImageBuffer.Width
                    && baseImageResolution.y == blend.PrimaryImageBuffer.Height)
                {
                    // The original buffer is reused rather than copied, so the returned Image
                    // shares pixels with blend.
                    ib = blend.PrimaryImageBuffer;
                }
                else
                {
                    ib = ImageBufferResizer.ResizeBilinearly(blend.PrimaryImageBuffer, baseImageResolution.x, baseImageResolution.y, new Daldarix.Common.Interfaces.Progress.DummyProgressState());
                }
            }
            else if (targetAspect > blendAspect)
            {
                // are we already the correct size?
                if (baseImageResolution.y == blend.PrimaryImageBuffer.Height)
                {
                    ib = blend.PrimaryImageBuffer;
                }
                else
                {
                    // Fit to height. Example: a 400x100 target with a 100x100 blend gives 100x100.
                    // The width truncates toward zero.
                    ib = ImageBufferResizer.ResizeBilinearly(blend.PrimaryImageBuffer, (int)(baseImageResolution.y * blendAspect), baseImageResolution.y, new Daldarix.Common.Interfaces.Progress.DummyProgressState());
                }
            }
            else // (targetAspect < blendAspect)
            {
                // are we already the correct size?
                if (baseImageResolution.x == blend.PrimaryImageBuffer.Width)
                {
                    ib = blend.PrimaryImageBuffer;
                }
                else
                {
                    // Fit to width. Example: a 100x400 target with a 200x100 blend gives 100x50.
                    ib = ImageBufferResizer.ResizeBilinearly(blend.PrimaryImageBuffer, baseImageResolution.x, (int)(baseImageResolution.x / blendAspect), new Daldarix.Common.Interfaces.Progress.DummyProgressState());
                }
            }

            return new global::Daldarix.Exchange.Imaging.Types.Image() { PrimaryImageBuffer = ib };
        }
    }
}
