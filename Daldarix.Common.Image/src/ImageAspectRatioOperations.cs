/*
 * Fits a size with the source's aspect ratio inside a target box by shrinking one dimension of the
 * target.
 */
using System.Drawing;
using Daldarix.Exchange.Imaging.Types;

namespace Daldarix.Common.Image
{
    public class ImageAspectRatioOperations
    {
        public static Size GetAspectRatioPreservedSize(Size sourceSize, Size targetSize)
        {
            var aspectRatioSource = (float)sourceSize.Width / (float)sourceSize.Height;
            var aspectRatioTarget = (float)targetSize.Width / (float)targetSize.Height;

            var adjustedSize = targetSize;

            // E.g. source 200x100 (ratio 2) into 100x100: the source is wider, so the height
            // becomes 100*1/2 = 50, giving 100x50; the int cast truncates results.
            if (aspectRatioSource > aspectRatioTarget)
            {
                adjustedSize.Height = (int)((float)targetSize.Height * (aspectRatioTarget / aspectRatioSource));
            }
            else
            {
                adjustedSize.Width = (int)((float)targetSize.Width * (aspectRatioSource / aspectRatioTarget));
            }

            return adjustedSize;
        }
    }

}
