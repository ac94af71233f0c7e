/*
 * Contract for a processor bound to one workflow step and queue endpoint, possibly remote: it
 * takes a JobInfo, then cancels, pauses, saves and reports status for jobs by Guid.
 */
using Daldarix.Cloud.Common;
using System;

namespace Daldarix.QueueServer.Common.Interfaces
{
    public interface IJobProcessor : IDisposable
    {
        Guid Id { get; }
        WorkFlowStep SpecialtyStep { get; set; }
        string QueueEndpoint { get; set; }
        bool IsRemote { get; }
        bool ContainsWorkingJobs { get; }

        void ProcessJob(JobInfo jobInfo);
        void CancelJob(Guid jobId);
        void PauseJob(Guid jobId);

        JobStatusContainer GetJobStatus(Guid jobId);
        ProcessorStatus GetProcessorStatus(Guid jobId);
        JobProcessorStatus GetJobProcessorStatus();
        void SaveNow(Guid jobId);
        string GetUnfinishedRenderFileName(Guid jobId);
    }
}
