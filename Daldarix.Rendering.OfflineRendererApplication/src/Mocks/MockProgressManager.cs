/*
 * Implements IProgressManager without real tracking: each CreateJob overload ignores its arguments
 * and returns a new DummyProgressState. Subscriptions to ProgressChanged and JobCreated are kept
 * in private backing events under one shared lock. Private handlers for a job's progress and
 * disposal events forward progress to subscribers and, on disposal, unhook the job and remove it
 * from progressJobs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.Rendering.OfflineRendererApplication.Mocks
{
    public class MockProgressManager : IProgressManager
    {
        /// <summary>
        /// Guards both backing events and the job list, so subscribing, unsubscribing, raising and
        /// removal do not interleave.
        /// </summary>
        private readonly object _lock = new object();

        private readonly List<ProgressJob> progressJobs = new List<ProgressJob>();

        private event EventHandler<ProgressUpdateEventArgs> progressChanged;
        public event EventHandler<ProgressUpdateEventArgs> ProgressChanged
        {
            add
            {
                lock (_lock)
                {
                    progressChanged += value;
                }
            }
            remove
            {
                lock (_lock)
                {
                    progressChanged -= value;
                }
            }
        }

        private event EventHandler<ProgressJobCreatedEventArgs> jobCreated;
        public event EventHandler<ProgressJobCreatedEventArgs> JobCreated
        {
            add
            {
                lock (_lock)
                {
                    jobCreated += value;
                }
            }
            remove
            {
                lock (_lock)
                {
                    jobCreated -= value;
                }
            }
        }

        /// <summary>
        /// Returns a new state object on each call; the description is not used.
        /// </summary>
        public IProgressState CreateJob(string description)
        {
            return new DummyProgressState();
        }

        public IProgressState CreateJob(string description, ProgressCategories category)
        {
            return new DummyProgressState();
        }

        public IProgressState CreateJob(ProgressJob progressJob)
        {
            return new DummyProgressState();
        }

        private void progressJob_ProgressChanged(object sender, ProgressUpdateEventArgs eventArgs)
        {
            OnProgressChanged(eventArgs);
        }

        /// <summary>
        /// Subscribers run while the lock is held, so a subscribe or unsubscribe from another
        /// thread waits until the raise finishes.
        /// </summary>
        private void OnProgressChanged(ProgressUpdateEventArgs eventArgs)
        {
            lock (_lock)
            {
                if (progressChanged != null)
                    progressChanged(this, eventArgs);
            }
        }

        /// <summary>
        /// Both handlers are unhooked before membership is checked, so a job missing from
        /// progressJobs is still detached before the ApplicationException is thrown.
        /// </summary>
        private void progressJob_Disposing(object sender, EventArgs eventArgs)
        {
            lock (_lock)
            {
                var progressJob = (ProgressJob)sender;
                progressJob.Disposing -= this.progressJob_Disposing;
                progressJob.ProgressChanged -= this.progressJob_ProgressChanged;
                if (!progressJobs.Contains(progressJob))
                    throw new ApplicationException("Can't find ProgressJob that's being disposed in ProgressJobs");
                progressJobs.Remove(progressJob);
            }
        }
    }
}
