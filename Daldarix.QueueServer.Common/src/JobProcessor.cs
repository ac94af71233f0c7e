/*
 * Runs jobs on thread-pool threads, one IProcessor per job, chosen by the job's current workflow
 * step, and tracks them in workingJobs by job id while they run. DispatchJob registers the
 * container before queuing StartProcessor. The processor's complete, failed and aborted events
 * come back into the Process* handlers, which look the job up, unsubscribe and dispose the
 * processor, and finalize it. FinalizeJob removes the entry, sets the final JobStatus and writes
 * the JobInfo to storage, after which the matching public callback fires. Stop and Dispose kill
 * every running processor and wait a configured interval for them to end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Daldarix.Cloud.Common;
using Daldarix.Cloud.Common.Server;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.QueueServer.Common.Interfaces;
using MindTouch.Dream;
using MindTouch.Xml;

namespace Daldarix.QueueServer.Common {
    internal sealed class JobProcessor : IDisposable {
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Guid id;

        /// <summary>
        /// Holds only running jobs. An entry is removed by FinalizeJob, or by CancelJob when the
        /// container has no JobInfo, so a missing entry means the job ended or was never dispatched
        /// here.
        /// </summary>
        private readonly ThreadSafeDictionary<Guid, ProcessorContainer> workingJobs = new ThreadSafeDictionary<Guid, ProcessorContainer>();

        /// <summary>
        /// NumJobsProcessed counts dispatch calls. The completed, failed and aborted counts are
        /// raised by the event handlers before their lookup, so they grow even when the job is no
        /// longer tracked.
        /// </summary>
        private JobProcessorStatus status = new JobProcessorStatus();

        private volatile bool stopped;

        /// <summary>
        /// Set at the start of Stop, so a Dispose on another thread waits instead of starting a
        /// second Stop; stopped is set only after the kill-and-wait sequence finishes.
        /// </summary>
        private volatile bool stopping;

        public JobProcessor() : this(Guid.NewGuid()) {
        }

        public JobProcessor(Guid id) {
            this.id = id;

            status.Id = id;
        }

        public bool ContainsWorkingJobs => workingJobs.Count > 0;

        public Guid Id {
            get { return id; }
        }

        public JobProcessorStatus JobProcessorStatus {
            get { return status; }
        }

        public Action<JobInfo> OnJobStarted {
            get;
            set;
        }

        public Action<JobInfo> OnJobFailed {
            get;
            set;
        }

        public Action<JobInfo> OnJobAborted {
            get;
            set;
        }

        public Action<JobInfo> OnJobCompleted {
            get;
            set;
        }

        public Action<JobInfo> OnJobCanceled {
            get;
            set;
        }

        /// <summary>
        /// Counters are updated before the processor lookup, so a step with no processor still
        /// counts as processed, but nothing is started, tracked or reported through OnJobStarted.
        /// </summary>
        public void DispatchJob(JobInfo newJob) {
            Logger.Info(String.Format("Dispatching job {0}", newJob.JobId));

            ++status.NumJobsProcessed;
            status.LastJobDispatchTime = DateTime.Now;

            Logger.Info(String.Format("Dispatching job {0} for step {1}", newJob.JobId, newJob.CurrentStep));

            IProcessor newProcessor = GetProcessorForWorkFlowStep(newJob.CurrentStep);
            if (newProcessor != null) {
                // Events are wired before the processor starts, so a fast finish still reaches the
                // handlers.
                SubscribeProcessorEvents(newProcessor);

                ProcessorContainer container = new ProcessorContainer {JobInfo = newJob, CurrentProcessor = newProcessor};

                // The entry must exist before the work item is queued: every event handler, and
                // StartProcessor's failure path, finds the job through workingJobs and does
                // nothing when it is absent.
                workingJobs.Add(newJob.JobId, container);

                ThreadPool.QueueUserWorkItem(StartProcessor, container);

                Logger.InfoFormat("Started job {0} for step {1}", newJob.JobId, container.JobInfo.CurrentStep);
                Console.WriteLine("Started job {0} for step {1}", newJob.JobId, container.JobInfo.CurrentStep);

                // OnJobStarted fires after queuing, so the processor may already be running or
                // even finished when the callback sees the job.
                InvokeOnJobStarted(newJob);
            }
        }

        /// <summary>
        /// Returns InvalidJob for any id not currently tracked, including jobs already finalized;
        /// persisted state is read through GetJobInfo instead.
        /// </summary>
        public JobStatusContainer GetJobStatus(Guid jobId) {
            ProcessorContainer container;
            JobStatusContainer statusContainer = new JobStatusContainer {JobStatus = JobStatus.InvalidJob};

            if (workingJobs.TryGetValue(jobId, out container)) {
                if (container != null) {
                    statusContainer.JobStatus = container.JobInfo.JobStatus;
                }
            }

            return statusContainer;
        }

        public ProcessorStatus GetProcessorStatus(Guid jobId) {
            ProcessorContainer container;

            if (workingJobs.TryGetValue(jobId, out container)) {
                if (container.CurrentProcessor != null) {
                    return container.CurrentProcessor.GetStatus();
                }
            }

            return null;
        }

        /// <summary>
        /// The container is found first and its in-memory JobInfo is finalized. When the container
        /// holds no JobInfo, only this job's entry is removed and OnJobCanceled receives null.
        /// </summary>
        public void CancelJob(Guid jobId) {
            ProcessorContainer container;

            if (workingJobs.TryGetValue(jobId, out container)) {
                Logger.InfoFormat("Canceling Job {0} ", jobId);
                Console.WriteLine("Canceling Job {0} ", jobId);

                if (container.CurrentProcessor != null) {
                    // Kill only signals the processor. The job is finalized right after without
                    // waiting, so if the processor later raises an event, the handler finds no
                    // entry and fires no further callback.
                    container.CurrentProcessor.Kill();
                }

                JobInfo job = container.JobInfo;
                if (job != null) {
                    // AbortedByMaster marks a cancel from this side, unlike AbortedByEnvironment,
                    // which ProcessAborted sets when the processor itself reports an abort.
                    FinalizeJob(job, JobStatus.AbortedByMaster);
                } else {
                    Console.WriteLine("CancelJob: Removing working job {0}", jobId);
                    workingJobs.Remove(jobId);
                }

                InvokeOnJobCanceled(job);
            }
        }

        public void PauseJob(Guid jobId) {
            ProcessorContainer container;

            if (workingJobs.TryGetValue(jobId, out container)) {
                if (container.CurrentProcessor != null) {
                    // Only RenderProcessor supports pausing, as with SaveNow and
                    // GetUnfinishedRenderFileName; other processors and unknown ids are ignored.
                    if (container.CurrentProcessor is RenderProcessor) {
                        ((RenderProcessor) container.CurrentProcessor).PauseCurrentJob();
                    }
                }
            }
        }

        public string GetUnfinishedRenderFileName(Guid jobId) {
            ProcessorContainer container;

            if (workingJobs.TryGetValue(jobId, out container)) {
                if (container.CurrentProcessor != null) {
                    if (container.CurrentProcessor is RenderProcessor) {
                        return ((RenderProcessor) container.CurrentProcessor).GetUnfinishedRenderFileName();
                    }
                }
            }

            return null;
        }

        internal void Stop() {
            stopping = true;

            // Keys are copied first because handlers triggered by Kill may remove entries while
            // the loop runs.
            foreach (Guid key in new List<Guid>(workingJobs.Keys)) {
                ProcessorContainer container;

                if (workingJobs.TryGetValue(key, out container)) {
                    if (container.CurrentProcessor != null) {
                        container.CurrentProcessor.Kill();
                    }
                }
            }

            // One fixed wait is made rather than a poll; jobs still present afterwards are only
            // logged and stay in workingJobs.
            if (workingJobs.Count > 0) {
                // Wait a few seconds for the processors to cancel themselves
                Thread.Sleep(Cloud.Common.Properties.Settings.Default.LongThreadKillWaitInMilliseconds);
            }

            if (workingJobs.Count > 0) {
                Logger.WarnFormat("{0} processors failed to abort in time", workingJobs.Count);
            }

            stopped = true;
        }

        /// <summary>
        /// While Stop is running, Dispose sleeps the same interval instead of killing again; with
        /// no Stop begun it runs Stop itself; once stopped is set it only logs.
        /// </summary>
        public void Dispose() {
            if (!stopped) {
                if (stopping) {
                    Thread.Sleep(Cloud.Common.Properties.Settings.Default.LongThreadKillWaitInMilliseconds);
                } else {
                    Stop();
                }
            }
            Logger.Info("JobProcessor disposed.");
        }

        public void SaveNow(Guid jobId) {
            ProcessorContainer container;

            if (workingJobs.TryGetValue(jobId, out container)) {
                if (container.CurrentProcessor != null) {
                    if (container.CurrentProcessor is RenderProcessor) {
                        ((RenderProcessor) container.CurrentProcessor).SaveNow();
                    }
                }
            }
        }

        private void InvokeOnJobStarted(JobInfo jobInfo) {
            if (OnJobStarted != null) {
                OnJobStarted.Invoke(jobInfo);
            }
        }

        private void InvokeOnJobCompleted(JobInfo jobInfo) {
            if (OnJobCompleted != null) {
                OnJobCompleted.Invoke(jobInfo);
            }
        }

        private void InvokeOnJobFailed(JobInfo jobInfo) {
            if (OnJobFailed != null) {
                OnJobFailed.Invoke(jobInfo);
            }
        }

        private void InvokeOnJobAborted(JobInfo jobInfo) {
            if (OnJobAborted != null) {
                OnJobAborted.Invoke(jobInfo);
            }
        }

        private void InvokeOnJobCanceled(JobInfo jobInfo) {
            if (OnJobCanceled != null) {
                OnJobCanceled.Invoke(jobInfo);
            }
        }

        /// <summary>
        /// Advances the job past its current step before finalizing. The final status comes from
        /// the tracked container's JobInfo rather than a fixed value.
        /// </summary>
        private void ProcessComplete(JobInfo jobInfo) {
            ++status.NumJobsCompleted;

            ProcessorContainer container;
            if (workingJobs.TryGetValue(jobInfo.JobId, out container)) {
                CleanupProcessor(container.CurrentProcessor);

                jobInfo.CurrentStepCompleted();

                FinalizeJob(jobInfo, container.JobInfo.JobStatus);

                InvokeOnJobCompleted(jobInfo);
            }
        }

        /// <summary>
        /// Also reached from StartProcessor when Start throws, so thrown exceptions and reported
        /// failures end the same way: status Failed and OnJobFailed.
        /// </summary>
        private void ProcessFailed(JobInfo jobInfo) {
            ++status.NumJobsFailed;

            ProcessorContainer container;
            if (workingJobs.TryGetValue(jobInfo.JobId, out container)) {
                CleanupProcessor(container.CurrentProcessor);

                Logger.WarnFormat("Job {0} failed on attempt {1}...", jobInfo.JobId, jobInfo.CurrentJobAttemptNumber);
                FinalizeJob(jobInfo, JobStatus.Failed);

                InvokeOnJobFailed(jobInfo);
            }
        }

        /// <summary>
        /// Same path as ProcessFailed but records FailedNoLicense; both count in NumJobsFailed and
        /// both fire OnJobFailed.
        /// </summary>
        private void ProcessFailedNoLicense(JobInfo jobInfo) {
            ++status.NumJobsFailed;

            ProcessorContainer container;
            if (workingJobs.TryGetValue(jobInfo.JobId, out container)) {
                CleanupProcessor(container.CurrentProcessor);

                Logger.WarnFormat("Job {0} failed (no license) on attempt {1}...", jobInfo.JobId, jobInfo.CurrentJobAttemptNumber);
                FinalizeJob(jobInfo, JobStatus.FailedNoLicense);

                InvokeOnJobFailed(jobInfo);
            }
        }

        private void ProcessAborted(JobInfo jobInfo) {
            ++status.NumJobsAborted;

            ProcessorContainer container;
            if (workingJobs.TryGetValue(jobInfo.JobId, out container)) {
                CleanupProcessor(container.CurrentProcessor);

                Logger.WarnFormat("Job {0} aborted", jobInfo.JobId);
                FinalizeJob(jobInfo, JobStatus.AbortedByEnvironment);

                InvokeOnJobAborted(jobInfo);
            }
        }

        /// <summary>
        /// Runs on a pool thread. An exception from Start is caught here instead of escaping the
        /// pool thread; it is attached to the processor's metrics and turned into a normal failure.
        /// </summary>
        private void StartProcessor(object item) {
            if (item is ProcessorContainer) {
                ProcessorContainer container = (ProcessorContainer) item;

                try {
                    container.CurrentProcessor.Start(container.JobInfo);
                } catch (Exception ex) {
                    Logger.ErrorFormat("JobProcessor captured unhandled IProcessor exception for job [{0}]: {1}", container.JobInfo.JobId, ex);
                    container.CurrentProcessor.AddExternalMetrics("JobProcessor captured unhandled IProcessor exception", ex);

                    ProcessFailed(container.JobInfo);
                }
            }
        }

        /// <summary>
        /// IsTestOnly swaps each real processor for a mock. ErrorProneStep gets a processor only in
        /// test mode. Steps not listed here, such as Encoding, get null, which DispatchJob treats
        /// as nothing to run.
        /// </summary>
        private IProcessor GetProcessorForWorkFlowStep(WorkFlowStep currentStep) {
            IProcessor processor = null;

            switch (currentStep) {
                case WorkFlowStep.CopyToJobFolder:
                    processor = Properties.Settings.Default.IsTestOnly ? new MockFileCopyProcessor() : (IProcessor) new FileCopyProcessor();
                    break;

                case WorkFlowStep.RenderJob:
                    processor = Properties.Settings.Default.IsTestOnly ? new MockRenderProcessor() : (IProcessor) new RenderProcessor();
                    break;

                case WorkFlowStep.JobOutput:
                    processor = Properties.Settings.Default.IsTestOnly ? new MockOuputProcessor() : (IProcessor) new LocalDiskOutputProcessor();
                    break;

                case WorkFlowStep.ErrorProneStep: // this is a faked step for our tests.
                    processor = Properties.Settings.Default.IsTestOnly ? new MockErrorProneProcessor() : null;
                    break;
            }

            return processor;
        }

        /// <summary>
        /// The entry is removed before the status change and persistence, so status queries return
        /// InvalidJob as soon as finalizing starts.
        /// </summary>
        private void FinalizeJob(JobInfo completedJob, JobStatus finalStatus) {
            Console.WriteLine("FinalizedJob: {1} - {0}", completedJob.JobId, finalStatus);

            workingJobs.Remove(completedJob.JobId);

            completedJob.JobStatus = finalStatus;

            PersistJobInfo(completedJob);
        }

        /// <summary>
        /// The path is built from user name, project name and job id. Any failure is logged and
        /// swallowed, so finalization and the callback that follows still run.
        /// </summary>
        private void PersistJobInfo(JobInfo job) {
            try {
                job.Serialize().Save(StorageEngine.GetHashedJobInfoAbsoluteFilename(job.UserName, job.ProjectName, job.JobId), true);
                Logger.InfoFormat("Persisted JobInfo for job [{0}]", job.JobId);
            } catch (Exception ex) {
                Logger.ErrorFormat("Failed to write jobinfo for {0} with error: {1}", job.JobId, ex.Message);
                Logger.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Reads persisted state for a job no longer in memory. Returns null when the storage path
        /// is empty or the file does not exist.
        /// </summary>
        public static JobInfo GetJobInfo(Guid jobId) {
            JobInfo job = null;
            string persistedFile = StorageEngine.GetJobInfoAbsoluteFilename(jobId);

            if (!string.IsNullOrEmpty(persistedFile)) {
                if (File.Exists(persistedFile)) {
                    QueueEngineDreamParser.UnwrapJobInfo(XDocFactory.LoadFrom(persistedFile, MimeType.XML), out job);
                }
            }
            return job;
        }

        private void SubscribeProcessorEvents(IProcessor processor) {
            processor.ProcessComplete += ProcessComplete;
            processor.ProcessFailed += ProcessFailed;
            processor.ProcessFailedNoLicense += ProcessFailedNoLicense;
            processor.ProcessAborted += ProcessAborted;
        }

        private void UnsubscribeProcessorEvents(IProcessor processor) {
            processor.ProcessComplete -= ProcessComplete;
            processor.ProcessFailed -= ProcessFailed;
            processor.ProcessFailedNoLicense -= ProcessFailedNoLicense;
            processor.ProcessAborted -= ProcessAborted;
        }

        /// <summary>
        /// Unsubscribing first keeps a disposed processor from raising events back into this
        /// instance. Disposal happens only for processors that implement IDisposable.
        /// </summary>
        private void CleanupProcessor(IProcessor processor) {
            UnsubscribeProcessorEvents(processor);

            if (processor is IDisposable) {
                ((IDisposable) processor).Dispose();
            }
        }
    }
}
