/*
 * Fetches a job's thumbnail bytes from QueueServiceProxy and decodes them into a frozen WPF
 * BitmapImage. It returns null when the bytes are null or empty.
 */
using System.IO;
using System.Windows.Media.Imaging;
using Daldarix.Cloud.Common;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public class ThumbnailRetriever
    {
        public static BitmapImage GetThumbnail(string serverUrl, System.Guid jobId)
        {
            byte[] jobThumbnail = QueueServiceProxy.GetJobThumbnail(serverUrl, jobId);
            if (jobThumbnail == null || jobThumbnail.Length == 0)
            {
                return null;
            }
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // StreamSource must be set between BeginInit and EndInit for the image to load from
            // the downloaded bytes.
            bitmapImage.StreamSource = new MemoryStream(jobThumbnail);
            bitmapImage.EndInit();
            // Freezing makes the image read-only and usable from threads other than the one that
            // created it.
            bitmapImage.Freeze();
            return bitmapImage;
        }
    }
}
