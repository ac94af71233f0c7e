/*
 * Polls QueueServiceProxy for one job's queue position every three seconds and yields each result
 * until the inherited Cancel flag is found set after a sleep. The enumerating thread is blocked
 * for the whole wait, and cancellation can take up to three seconds to be noticed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Daldarix.Cloud.Common;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    internal class JobPositionEnumerable : CancellableEnumerable, IEnumerable<ObservableResponse<JobPosition>>, IEnumerable
    {
        public JobPositionEnumerable(string thisJobsServerUrl, Guid jobId)
            : base(thisJobsServerUrl, jobId)
        {
        }

        public IEnumerator<ObservableResponse<JobPosition>> GetEnumerator()
        {
            // The same response instance is reused and its Payload replaced on each pass, so items
            // already handed out change along with later readings.
            ObservableResponse<JobPosition> obj = new ObservableResponse<JobPosition>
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
                ObservableResponse<JobPosition> observableResponse = obj;
                observableResponse.Payload = QueueServiceProxy.GetJobPosition(ServerUrl, JobId);
                yield return observableResponse;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
