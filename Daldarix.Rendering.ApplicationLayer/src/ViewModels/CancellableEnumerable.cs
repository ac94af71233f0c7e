/*
 * Holds a job's server URL and id along with a settable Cancel flag, which starts out false.
 */
using System;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public class CancellableEnumerable
    {
        public bool Cancel { get; set; }
        public string ServerUrl { get; set; }
        public Guid JobId { get; set; }
        public CancellableEnumerable(string thisJobsServerUrl, Guid jobId)
        {
            this.ServerUrl = thisJobsServerUrl;
            this.JobId = jobId;
        }
    }
}
