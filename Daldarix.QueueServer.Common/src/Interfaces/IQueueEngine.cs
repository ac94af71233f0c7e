/*
 * Contract for the job queue: jobs are added, edited, paused, reordered and removed by Guid, and
 * handed out for processing either next in line or by workflow step. Peek variants look at the
 * next job, optionally restricted to one step or excluding some; GetJobIdList lists a user's job
 * ids, and SetJobIdOrder takes a new order as a list of ids.
 */
using System;
using System.Collections.Generic;
using Daldarix.Cloud.Common;

namespace Daldarix.QueueServer.Common.Interfaces
{
    public interface IQueueEngine : IDisposable
    {
        void AddToQueue(JobInfo jobInfo);

        void EditInQueue(JobInfo jobInfo);

        bool RemoveFromQueue(Guid jobId);
        
        JobInfo GetJobToProcess();

        Guid GenerateJobId();

        bool IsInQueue(Guid jobId);

        JobStatus GetJobStatus(Guid jobId);

        bool HasJobToProcess { get; }

        JobInfo GetNextJobByStep(WorkFlowStep step);

        void Clear();

        JobInfo PeekNextJobInQueue();

        JobInfo PeekNextJobInQueue(WorkFlowStep stepToLookFor);

        JobInfo PeekNextJobInQueueExcludingStep(WorkFlowStep stepToExclude);

        JobInfo PeekNextJobInQueueExcludingSteps(IEnumerable<WorkFlowStep> stepToExclude);

        IEnumerable<Guid> GetJobIdList(string userName);

        void SetJobIdOrder(IList<Guid> jobIds);

        JobPosition GetJobPosition(Guid jobId);

        bool PauseJob(Guid jobId);

        bool UnpauseJob(Guid jobId);

        bool UnpauseJob(JobInfo updatedJobInfo);

        bool IsPaused(Guid jobId);

        JobInfo GetJobInfo(Guid jobId);
    }
}
