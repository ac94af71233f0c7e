/*
 * Yields a job's progress as an int once per second, read from QueueServiceProxy on the
 * enumerating thread. The sequence ends only when the inherited Cancel flag is found set after a
 * sleep.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Daldarix.Cloud.Common;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public class JobProgressEnumerable : CancellableEnumerable, IEnumerable<ObservableResponse<int>>, IEnumerable
    {
        public JobProgressEnumerable(string thisJobsServerUrl, Guid jobId)
            : base(thisJobsServerUrl, jobId)
        {
        }

        public IEnumerator<ObservableResponse<int>> GetEnumerator()
        {
            while (true)
            {
                Thread.Sleep(TimeSpan.FromSeconds(1.0));
                if (Cancel)
                {
                    break;
                }
                // A new response is built for every reading, so items already handed out keep
                // their own Payload. This differs from the sibling enumerables, which reuse one
                // instance.
                ObservableResponse<int> observableResponse = new ObservableResponse<int>
                {
                    JobId = JobId,
                    Payload = QueueServiceProxy.GetJobProgress(ServerUrl, JobId)
                };
                yield return observableResponse;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
