/*
 * Polls QueueServiceProxy every three seconds for one job's status and yields it as a response
 * that carries the job id. The loop runs until the inherited Cancel flag is seen after a sleep,
 * blocking the enumerating thread throughout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Daldarix.Cloud.Common;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    internal class JobStatusEnumerable : CancellableEnumerable, IEnumerable<ObservableResponse<JobStatusContainer>>, IEnumerable
    {
        public JobStatusEnumerable(string thisJobsServerUrl, Guid jobId)
            : base(thisJobsServerUrl, jobId)
        {
        }

        public IEnumerator<ObservableResponse<JobStatusContainer>> GetEnumerator()
        {
            // Created once and reused, so every yielded item is this same object with its Payload
            // overwritten by the latest status.
            ObservableResponse<JobStatusContainer> obj = new ObservableResponse<JobStatusContainer>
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
                ObservableResponse<JobStatusContainer> observableResponse = obj;
                observableResponse.Payload = QueueServiceProxy.GetJobStatus(ServerUrl, JobId);
                yield return observableResponse;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
