using System;
using Daldarix.RenderOutputSettings.Settings;

namespace Daldarix.Queue.Client.Communication
{
    // Send a request to queue a new job to our server
    // This message does not contain the render job data but instead the job data is separately uploaded and
    // handled by the service host
    [Serializable]
    public class CRequestEnqueueJobFromFile
    {
        /// <summary>
        /// The job data goes separately by file upload; this message only carries the settings.
        /// </summary>
        public Daldarix.RenderOutputSettings.Settings.RenderOutputSettings RenderOutputSettings
        {
            get; set;
        }
    }
}
