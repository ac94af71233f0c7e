/*
 * Resizes ImageBuffers into new buffers of the same pixel format, either by bilinear filtering
 * through PixelAccessor or by nearest-pixel sampling in fixed-point integers. The first
 * ResizeBilinearly allocates a tightly packed width*height*bytesPerPixel target and hands it to
 * the second, which fills an existing target. Both resize paths report through the IProgressState
 * tasks they open and dispose.
 */
using Daldarix.Exchange.Imaging;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LocalizationResources.ImageResources;
using Daldarix.Common.Base.Types;
using ImageResource = Daldarix.LocalizationResources.ImageResources.ImageResource;

namespace Daldarix.Common.Image
{
    /// <summary>
    /// Provides image resizing operations
    /// </summary>
    public class ImageBufferResizer
    {        
        public static Exchange.Imaging.Types.ImageBuffer ResizeBilinearly(ImageBuffer source, int targetWidth, int targetHeight, IProgressState progressState)
        {    
            var bytesPerPixel = source.Format.BytesPerPixel();
            var data = new byte[targetWidth * targetHeight * bytesPerPixel];

            var targetImageBuffer = new ImageBuffer()
            {
                Width = targetWidth,
                Height = targetHeight,
                Format = source.Format,
                PixelData = data
            };

            ResizeBilinearly(source, targetImageBuffer, progressState);

            return targetImageBuffer;
        }

        public static void ResizeBilinearly(ImageBuffer source, ImageBuffer target, IProgressState progressState)
        {
            using (progressState.CreateTask(1.0f, ImageResource.ImageBufferResizer_Resizing_image_with_ProgressState))
            {
                for (var yTarget = 0; yTarget < target.Height; yTarget++)
                {
                    // A progress task is opened and disposed for each row inside the overall task.
                    using (progressState.CreateTask(yTarget+1, target.Height))
                    {
                        // Maps target rows to a fraction from 0 to 1, so the first and last target
                        // rows sample the source's top and bottom edges; e.g. target height 5
                        // gives 0, 0.25, 0.5, 0.75, 1.
                        var yRatio = yTarget / (target.Height - 1.0f);
                        for (var xTarget = 0; xTarget < target.Width; xTarget++)
                        {
                            var xRatio = xTarget / (target.Width - 1.0f);

                            var pixel = PixelAccessor.GetPixelBilinearFilter(source, xRatio, yRatio);

                            PixelAccessor.SetPixel(target, xTarget, yTarget, pixel);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Resize images without any pixel filtering.
        /// </summary>
        public static Exchange.Imaging.Types.ImageBuffer ResizeBySampling(ImageBuffer source, int targetWidth, int targetHeight, IProgressState progressState)
        {
            using (progressState.CreateTask(1.0f, ImageResource.ImageBufferResizer_Resizing_image_with_no_filtering_ProgressState))
            {
                // Fast, integer implementation of the task.    
                var bytesPerPixel = source.Format.BytesPerPixel();
                var data = new byte[targetWidth * targetHeight * bytesPerPixel];           

                var targetImageBuffer = new ImageBuffer()
                {
                    Width = targetWidth,
                    Height = targetHeight,
                    Format = source.Format,
                    PixelData = data
                };

                using (progressState.CreateTask(1.0f))
                {
                    // The ratios are fixed point with 12 fractional bits (4096 = 2^12); e.g.
                    // source width 100 into 40 gives 10240, i.e. 2.5 source pixels per target
                    // pixel.
                    int xRatio = (int)(source.Width * 4096f / targetImageBuffer.Width);
                    int yRatio = (int)(source.Height * 4096f / targetImageBuffer.Height);

                    int index = 0;
                    for (int j2 = 0, i = 0; i < targetImageBuffer.Height; i++)
                    {
                        for (int j = 0, k = 0; k < targetImageBuffer.Width; k++)
                        {
                            // The shift drops the fraction and picks the source pixel at or left
                            // of the exact position: target x 3 has j = 30720, and 30720 >> 12 =
                            // 7. j restarts at 0 for each row while j2 grows per row; they reach
                            // about sourceWidth*4096 and sourceHeight*4096, which fit an int for
                            // sizes under 524288.
                            int position = ((j >> 12) + (j2 >> 12) * source.Width) * bytesPerPixel;
                            for (int c = 0; c < bytesPerPixel; ++c)
                            {
                                // index runs straight through the target because it is packed with
                                // no row padding, bytesPerPixel bytes per pixel.
                                targetImageBuffer.PixelData[index++] = source.PixelData[position + c];
                            }
                            j += xRatio;
                        }
                        j2 += yRatio;
                    }
                }

                return targetImageBuffer;
            }
            
        }
    }
}
