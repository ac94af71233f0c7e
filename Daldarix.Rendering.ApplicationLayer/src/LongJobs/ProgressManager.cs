/*
 * Creates progress jobs, wraps each in a ProgressState and announces it through JobCreated.
 */
namespace Daldarix.Rendering.ApplicationLayer.LongJobs
{
    using Common.Interfaces.Progress;
    using System;

    public class ProgressManager : IProgressManager
    {
        public event EventHandler<ProgressJobCreatedEventArgs> JobCreated;

        /// <summary>
        /// Invoke this before perform maintenance on a document (typically any "behind-the-scenes" stuff).
        /// </summary>
        public IProgressState CreateJob(string description)
        {
            return this.CreateJob(new ProgressJob{Description = description});
        }

        public IProgressState CreateJob(string description, ProgressCategories category)
        {
            return this.CreateJob(new ProgressJob { Description = description, Category = category });
        }

        public IProgressState CreateJob(ProgressJob progressJob)
        {
            var state = new ProgressState(progressJob);
            // Seeds the job with one task that finishes at full progress 1, labeled with the job
            // description.
            state.CreateTask(1, progressJob.Description);
            // Copied to a local so a handler removed on another thread between the null check and
            // the call cannot cause a NullReferenceException.
            var jobCreated = this.JobCreated;
            if (jobCreated != null)
                jobCreated(this, new ProgressJobCreatedEventArgs(progressJob));
            return state;
        }

    }
}
