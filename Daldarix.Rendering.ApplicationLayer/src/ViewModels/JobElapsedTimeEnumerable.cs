/*
 * Produces an endless, lazy sequence of elapsed-time readings for one job. Each pass sleeps one
 * second, then checks the inherited Cancel flag, then asks QueueServiceProxy for a fresh value.
 * All of this runs on the thread that enumerates, and that thread is blocked during the sleeps.
 * Because Cancel is only checked after a sleep, stopping can lag by up to a second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Daldarix.Cloud.Common;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public class JobElapsedTimeEnumerable : CancellableEnumerable, IEnumerable<ObservableResponse<ElapsedTimeContainer>>, IEnumerable
    {
        public JobElapsedTimeEnumerable(string thisJobsServerUrl, Guid jobId)
            : base(thisJobsServerUrl, jobId)
        {
        }

        public IEnumerator<ObservableResponse<ElapsedTimeContainer>> GetEnumerator()
        {
            // One response object is built here and refilled on every pass, so each yielded item
            // is the same instance. A consumer that keeps an earlier item will see its Payload
            // overwritten by later readings.
            ObservableResponse<ElapsedTimeContainer> obj = new ObservableResponse<ElapsedTimeContainer>
            {
                JobId = JobId
            };
            while (true)
            {
                Thread.Sleep(TimeSpan.FromSeconds(1.0));
                if (Cancel)
                {
                    break;
                }
                ObservableResponse<ElapsedTimeContainer> observableResponse = obj;
                observableResponse.Payload = QueueServiceProxy.GetJobElapsedTime(ServerUrl, JobId);
                yield return observableResponse;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
