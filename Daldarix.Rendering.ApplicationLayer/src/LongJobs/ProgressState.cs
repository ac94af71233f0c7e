/*
 * Wraps a ProgressJob and exposes task creation on it, turning item positions into the fraction of
 * parent progress at which each task finishes. Disposing it disposes the job; the finalizer does
 * so if Dispose was never called.
 */
namespace Daldarix.Rendering.ApplicationLayer.LongJobs
{
    using Common.Base.Diagnostics;
    using Common.Interfaces.Progress;
    using System;
    using System.Reflection;

    internal class ProgressState : IProgressState
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ProgressJob progressJob;
        /// <summary>
        /// Set by Dispose so the finalizer skips disposing the job again.
        /// </summary>
        private bool disposed;

        public ProgressState(ProgressJob progressJob)
        {
            this.progressJob = progressJob;
        }
			
		~ProgressState()
		{
			if (!this.disposed)
			{
				this.Dispose();
			}
		}

        public void SetIsIndeterminate(bool ii)
        {
            this.progressJob.IsIndeterminate = ii;
        }

        public ProgressTask CreateTask(int itemIndex, int itemCount)
        {
            return this.CreateTask(itemIndex, itemCount, string.Empty);
        }

        public ProgressTask CreateTask(int itemIndex, int itemCount, string taskDescription)
        {
            // itemIndex is 1-based: item 3 of 4 gives 3f / 4 = 0.75, so the task ends at 75% of
            // the parent; item 4 of 4 ends at 1.
            if (itemIndex == 0)
                throw new ArgumentException("itemIndex should start at 1, not at 0");
            // The cast makes this float division, so itemCount 0 does not throw but yields an
            // infinite fraction.
            return this.CreateTask((float)itemIndex / itemCount, taskDescription);
        }

        public ProgressTask CreateTask(float parentProgressWhenFinished)
        {
            return this.CreateTask(parentProgressWhenFinished, string.Empty);
        }

        /// <summary>
        /// Tasks created through this overload are determinate.
        /// </summary>
        public ProgressTask CreateTask(float parentProgressWhenFinished, string taskDescription)
        {
            return this.progressJob.CreateTask(parentProgressWhenFinished, taskDescription, false);
        }

        public ProgressTask CreateTask(float parentProgressWhenFinished, string taskDescription, bool isIndeterminate)
        {
            return this.progressJob.CreateTask(parentProgressWhenFinished, taskDescription, isIndeterminate);
        }


        public ProgressJob ProgressJob
        {
            get { return this.progressJob; }
        }

        public void Dispose()
        {
            this.progressJob.Dispose();
            this.disposed = true;
        }
    }
}
