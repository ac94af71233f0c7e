/*
 * Polls for a job's thumbnail every three seconds through ThumbnailRetriever and yields only the
 * passes that produced an image. It stops when the inherited Cancel flag is seen after a sleep.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public class JobThumbnailEnumerable : CancellableEnumerable, IEnumerable<ObservableResponse<ImageSource>>, IEnumerable
    {
        public JobThumbnailEnumerable(string thisJobsServerUrl, Guid jobId)
            : base(thisJobsServerUrl, jobId)
        {
        }

        public IEnumerator<ObservableResponse<ImageSource>> GetEnumerator()
        {
            ObservableResponse<ImageSource> obj = new ObservableResponse<ImageSource>
            {
                JobId = JobId
            };
            while (true)
            {
                Thread.Sleep(TimeSpan.FromSeconds(3.0));
                if (Cancel)
                {
                    break;
                }
                // GetThumbnail returns null when the server sends no bytes; such a pass yields
                // nothing and the loop simply sleeps again. A consumer can therefore wait several
                // intervals between items.
                if (ThumbnailRetriever.GetThumbnail(ServerUrl, JobId) is BitmapImage payload)
                {
                    // One response instance is reused, so an earlier item's Payload is replaced by
                    // each new image.
                    ObservableResponse<ImageSource> observableResponse = obj;
                    observableResponse.Payload = payload;
                    yield return observableResponse;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
