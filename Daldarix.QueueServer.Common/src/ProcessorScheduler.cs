using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.Interfaces.System;
using Daldarix.Cloud.Common;
using Daldarix.Cloud.Common.Server;
using Daldarix.QueueServer.Common.Interfaces;
using Daldarix.QueueServer.Common.Properties;
using MindTouch.Tasking;
using MindTouch.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.IO;
using WorkFlowStep = Daldarix.Cloud.Common.WorkFlowStep;
using JobStatus = Daldarix.Cloud.Common.JobStatus;

namespace Daldarix.QueueServer.Common
{
    /// <summary>
    /// Process-wide singleton that pulls jobs from the queue engine, hands each to a processor that
    /// takes the job's current workflow step, and tracks working and cancelled jobs. Its
    /// working-job ids are written to a state file so a restart can requeue them.
    /// </summary>
    sealed class ProcessorScheduler : IDisposable
    {
        #region Data Members

        /// <summary>
        /// Built eagerly by the static initializer, so Start must supply the engine before any
        /// method that touches queueEngine is called.
        /// </summary>
        private static readonly ProcessorScheduler instance = new ProcessorScheduler();
        /// <summary>
        /// Static lock shared by state-file persistence, stop flags and job-info loading, so every
        /// writer of the state file goes through the same lock.
        /// </summary>
        private static readonly object syncObj = new object();
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private IQueueEngine queueEngine;
        private string queueEndpoint;
        private IJobProcessorManager jobProcessorManager;
        /// <summary>
        /// Maps job id to the processor running it. An entry is added just before ProcessJob and
        /// removed by UpdateJob, RemoveJob or FinalizeJob.
        /// </summary>
        private readonly ThreadSafeDictionary<Guid, IJobProcessor> workingJobs = new ThreadSafeDictionary<Guid, IJobProcessor>();
        /// <summary>
        /// Replaced with an empty list by ClearCanceledJobs on every Start and TearDown, so
        /// cancellations do not survive a restart.
        /// </summary>
        private JobIdList canceledJobs;
        /// <summary>
        /// Starts true, so Dispose on a scheduler that was never started skips StopAndWait and goes
        /// straight to TearDown.
        /// </summary>
        private volatile bool stopped = true;
        private volatile bool stopping;
        /// <summary>
        /// Steps already found to have no free processor in this scan. It is cleared once
        /// FindProcessorForNextJob hands out a job.
        /// </summary>
        private readonly List<WorkFlowStep> excludedSteps = new List<WorkFlowStep>();
        private const string SCHEDULER_STATE_FILE_NAME = "processorscheduler";
        /// <summary>
        /// Snapshot of working job ids taken by Stop. While it is non-empty, only these jobs may be
        /// dispatched, which lets them drain before the monitor exits.
        /// </summary>
        private readonly List<Guid> _activeJobs = new List<Guid>();

        #endregion

        #region Properties

        public static ProcessorScheduler Instance
        {
            get { return instance; }
        }

        private MindTouch.Tasking.Result monitorResult;
        public bool IsBusy
        {
            // False before the first Start and after the monitor's Result has finished.
            get { return monitorResult != null && !monitorResult.HasFinished; }
        }
        public static IProductSettings ProductSettings { get; set; }

        #endregion

        #region Private Methods
        #region Scheduler State Persistence

        /// <summary>
        /// Persist the current external state of the scheduler to disk.
        /// Only persist GUIDS of active job processors, to be retreived later if we abort
        /// </summary>
        private void PersistSchedulerState()
        {
            lock (syncObj)
            {
                // Exists and delete are checked under the lock so LoadSchedulerState and TearDown
                // never race with a write.
                string state_file_name = StorageEngine.GetFullyQualifiedStateFileName(SCHEDULER_STATE_FILE_NAME);
                StorageEngine.MandateDirectoryExists(Path.GetDirectoryName(state_file_name));

                var guids = workingJobs.Keys.Select(k => k.ToString()).ToArray();

                // Waits for another reader to let go of the file before overwriting or deleting
                // it.
                FileHelpers.WaitUntilUnlocked(state_file_name, 50, 100);

                // An empty working set removes the file rather than writing an empty one, so a
                // missing file means there is nothing to recover.
                if (guids.Count() > 0)
                {
                    File.WriteAllLines(state_file_name, guids);
                    Logger.InfoFormat("Persisted {0} jobs to {1}", guids.Count(), state_file_name);
                }
                else
                {
                    if (File.Exists(state_file_name))
                    {
                        File.Delete(state_file_name);
                    }
                }
            }
        }

        /// <summary>
        /// Load the external state, typically after an abort, for recovery purposes.
        /// Only state files that were part of an active process should be loaded.
        /// </summary>
        private void LoadSchedulerState()
        {
            lock (syncObj)
            {
                string state_file_name = StorageEngine.GetFullyQualifiedStateFileName(SCHEDULER_STATE_FILE_NAME);

                if(File.Exists(state_file_name))
                {
                    // Each line must parse as a Guid. A malformed line makes the Guid constructor
                    // throw and aborts recovery for the lines after it.
                    var jobIds = File.ReadAllLines(state_file_name).Select(idString => new Guid(idString));

                    foreach (var jobId in jobIds)
                    {
                        var jobInfo = StorageEngine.RebuildJobInfoFromId(jobId);

                        if (jobInfo != null)
                        {
                            // Skips jobs the queue already holds, so a job is never queued twice
                            // after a restart.
                            if (queueEngine.IsInQueue(jobInfo.JobId) == false)
                            {
                                queueEngine.AddToQueue(jobInfo);
                            }
                        }
                        else
                        {
                            Logger.ErrorFormat("Unable to rebuild jobInfo from disk for job {0}.", jobId);
                        }
                    }
                }

                // Rewrites the file from the current workingJobs, which is normally empty at this
                // point. That deletes the recovered list, because the jobs now live in the queue.
                PersistSchedulerState();
            }
        }
        #endregion

        /// <summary>
        /// Starts the process that monitors the queue.  This should not be called more than once
        /// per application.
        /// </summary>
        public void Start(IQueueEngine engine, string queueEndpoint, bool paused = false)
        {
            Logger.Info("ProcessorScheduler.Start");

            ClearCanceledJobs();

            // Restart path. An engine already exists from an earlier Start, so only the flags are
            // reset and the monitor is forked again. Recovery is not repeated and the engine
            // passed in is ignored.
            if (stopped && queueEngine != null)
            {
                lock (syncObj)
                {
                    // With paused set, stopped stays true, so the forked monitor exits after its
                    // first pass.
                    stopped = paused;
                    stopping = false;
				}
				StartQueueMonitorThread();
				return;
            }

            this.queueEngine = engine;
            this.queueEndpoint = queueEndpoint;
            this.jobProcessorManager = new JobProcessorManager(this.queueEndpoint);

            // Requeues jobs that were working when the process ended. This must run after
            // queueEngine is set, because it calls into it.
            LoadSchedulerState();

            // Do not even START the queue monitoring if we are configured to use an emergency stop!
            if (!paused)
            {
                lock (syncObj)
                {
                    stopped = false;
                    stopping = false;
                }
				StartQueueMonitorThread();
            }
		}

        private void ClearCanceledJobs()
        {
            lock (syncObj)
            {
                try
                {
                    // delete the file containing the current canceled jobs list.
                    string filename = StorageEngine.GetCanceledJobsFilename();
                    if (System.IO.File.Exists(filename))
                        System.IO.File.Delete(filename);
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message);
                }

                // Made after the file delete, so a failed delete still leaves an empty in-memory
                // list.
                canceledJobs = new JobIdList();
            }
        }

        /// <summary>
        /// Update job status according to its job status. 
        /// This function only checks if jobs are in queue and working list and update queued and working jobs.
        /// </summary>
        /// <param name="jobId"></param>
        public Daldarix.Cloud.Common.JobStatusContainer GetJobStatus(Guid jobId)
        {
            return this.GetJobStatusInternal(jobId);
        }

        public ProcessorStatus GetProcessorStatus(Guid jobId)
        {
            IJobProcessor processor;
            ProcessorStatus processorStatus = null;
            // A working entry may hold a null processor. In that case the status falls back to a
            // new ProcessorStatus.
            if (workingJobs.TryGetValue(jobId, out processor))
            {
                //Job processor is in active state, ask him for more details on the ongoing process (render/build)
                if (processor != null)
                    processorStatus = processor.GetProcessorStatus(jobId);
            }
            else
            {
                //Job has already finished, retrieve last persisted status
                processorStatus = LoadProcessorStatusFromJobInfoFile(jobId);
            }
            
            // Never returns null to callers.
            return (processorStatus != null) ? processorStatus : new ProcessorStatus();
        }

        /// <summary>
        /// cancel job only cancels job.
        /// </summary>
        /// <param name="jobId"></param>
        /// <returns>Processor handling job if the job is canceled. Otherwise null</returns>
        private IJobProcessor CancelJob(Guid jobId)
        {
            IJobProcessor processor;
            // Only working jobs can be cancelled here. Queued jobs are removed by RemoveJob
            // through RemoveFromQueue.
            if (workingJobs.TryGetValue(jobId, out processor))
            {
                //job is actively canceled by processing thread
                if (processor != null)
                {
                    processor.CancelJob(jobId);
                }
                // The list is written to disk only when the id is new, so repeated cancels do not
                // rewrite the file.
                if (!canceledJobs.Contains(jobId))
                {
                    canceledJobs.Add(jobId);
                    JobIdList.Write(canceledJobs, StorageEngine.GetCanceledJobsFilename());
                }

                Logger.InfoFormat("Job {0} cancelled", jobId);
                Console.WriteLine("Job {0} cancelled", jobId);
                return processor;
            }

            return null;
        }

        /// <summary>
        /// updates the status only is updated by removing and putting it back to the queue.
        /// </summary>
        /// 
        /// <param name="jobInfo"></param>
        /// <returns></returns>
        public void EditJob(JobInfo jobInfo)
        {
            // edit job in queue. if not in queue it does nothing.
            queueEngine.EditInQueue(jobInfo);
        }

        /// <summary>
        /// update JobStatus regardless of the job is in active working state or not.
        /// </summary>
        /// <param name="jobInfo">Edited Job</param>
        public void UpdateJob(JobInfo jobInfo)
        {
             // there are two reasons this function is called.
             // 1. when a script is finished normally. it exists from the monitor queue function. then this is called. 
             // 2. when a job is requested to be updated via online web interface for example. something like send to render. etc. In this case it is 
             // likely that the job is not active and not in the queue.

            IJobProcessor processor;
            //if this function is called when a script is finished normally it does both 
            if (workingJobs.TryGetValue(jobInfo.JobId, out processor))
            {
                // Release happens before removal from workingJobs, while the processor is still
                // reachable by id.
                jobProcessorManager.ReleaseJobProcessor(processor);
                Logger.InfoFormat("Released JobProcessor for job {0}", jobInfo.JobId);
            }
            
            //how ever if it's not in job queue it still works without any problem.
            workingJobs.Remove(jobInfo.JobId);
            Logger.InfoFormat("Removing job {0}", jobInfo.JobId);


            switch (jobInfo.JobStatus)
            {

                // A Completed job at the last step is finalized. A Completed job at any other step
                // goes back to the queue for its next step.
                case JobStatus.Completed:
                    // job has completed. 
                    if (jobInfo.CurrentStep == WorkFlowStep.LastStep)
                    {
                        // if working step reaches last step then we should update job status as Completed 
                        // and we don't put it back to the queue anymore. 
                        FinalizeJob(jobInfo, JobStatus.Completed);
                    }
                    else
                    {
                        // working step is not the last step so we put it back into the queue.
                        Logger.InfoFormat("Putting job {0} back into the queue", jobInfo.JobId);
                        queueEngine.AddToQueue(jobInfo);
                    }
                    break;

                case JobStatus.Pending:
                    queueEngine.AddToQueue(jobInfo);
                    break;

                case JobStatus.Paused:
                    queueEngine.AddToQueue(jobInfo);
                    break;

                case JobStatus.StepCompleted:

                    // StepCompleted is tested against NextStep, while Completed is tested against
                    // CurrentStep.
                    if (jobInfo.NextStep == WorkFlowStep.LastStep)
                    {
                        FinalizeJob(jobInfo, JobStatus.Completed);
                    }
                    else
                    {
                        queueEngine.AddToQueue(jobInfo);
                    }
                    break;

                case JobStatus.Failed:
                    // Example: with MaxJobAttempts 3, attempts 1 and 2 are retried with the
                    // counter raised, and attempt 3 finalizes the job as Failed.
                    if (jobInfo.CurrentJobAttemptNumber >= Settings.Default.MaxJobAttempts)
                    {
                        //the job has failed too many times
                        Logger.WarnFormat("Job {0} failed max attempts, giving up.", jobInfo.JobId);
                        FinalizeJob(jobInfo, JobStatus.Failed);
                    }
                    else
                    {
                        //job should be retried
                        jobInfo.CurrentJobAttemptNumber++;
                        // The raised attempt count is saved before requeueing, so a crash does not
                        // reset the retry budget.
                        PersistJobInfo(jobInfo);

                        Logger.InfoFormat("Job {0} failed. Putting it back into the queue for a retry", jobInfo.JobId);
                        queueEngine.AddToQueue(jobInfo);
                    }
                    break;

                case JobStatus.FailedNoLicense:
                    Logger.WarnFormat("Job {0} failed because no license is available, giving up.", jobInfo.JobId);
                    FinalizeJob(jobInfo, JobStatus.FailedNoLicense);
                    break;

                case JobStatus.Canceled:
                    Logger.InfoFormat("Job {0} cancelled. Finalizing JobInfo", jobInfo.JobId);
                    FinalizeJob(jobInfo, JobStatus.Canceled);
                    break;

                default:

                    Logger.InfoFormat("UpdateJob: Job {0} has status: {1}", jobInfo.JobId, jobInfo.JobStatus);
                    break;
            }
        }

        /// <summary>
        /// This should in theory complete a job, regardless of the situation.
        /// </summary>
        /// <param name="jobId"></param>
        public void RemoveJob(Guid jobId)
        {
            Logger.InfoFormat("Initiating removing Job {0}", jobId);
            // Cancellation must come before the path is removed and the working entry dropped,
            // because CancelJob only acts on jobs still in workingJobs.
            IJobProcessor processor = this.CancelJob(jobId);

            AttemptToRemoveJobPath(jobId);

            this.workingJobs.Remove(jobId);
            // Iterates backwards because entries are removed from the list during the loop. Any
            // active id no longer working is pruned, so the Stop drain can finish.
            for (int i = _activeJobs.Count - 1; i >= 0; i--)
            {
                var active = _activeJobs[i];
                if (!this.workingJobs.ContainsKey(active))
                {
                    _activeJobs.Remove(active);
                }
            }
            Logger.InfoFormat("Removed Working [Building/Rendering] Job {0}", jobId);
            Console.WriteLine("Removed Working [Building/Rendering] Job {0}", jobId);

            queueEngine.RemoveFromQueue(jobId);

            //processor can be null under some circumstances hence the check
            if (processor != null)
            {
				jobProcessorManager.ReleaseJobProcessor(processor);
				Logger.InfoFormat("Released JobProcessor for job {0}", jobId);
            }

            // Persists only after every removal, so the state file never lists the removed job.
            this.PersistSchedulerState();
        }

        public void PauseJob(Guid jobId)
        {
            IJobProcessor processor;

            if (workingJobs.TryGetValue(jobId, out processor))
            {
                processor.PauseJob(jobId);
            }
        }

        public bool SaveJob(Guid jobId)
        {
            JobStatusContainer status = this.GetJobStatusInternal(jobId);
            IJobProcessor processor;

            // Saving is only asked of a job that reports Rendering and has a live processor.
            if (status.JobStatus == JobStatus.Rendering &&
                workingJobs.TryGetValue(jobId, out processor) && processor != null)
            {
                processor.SaveNow(jobId);
                Logger.InfoFormat("Job {0} Saved during Render", jobId);

                return true;
            }

            return false;
        }

        public string GetUnfinishedRenderSaveFileName(Guid jobId)
        {
            IJobProcessor processor;
            if (workingJobs.TryGetValue(jobId, out processor))
            {
                
                return processor.GetUnfinishedRenderFileName(jobId);
            }

            return null;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Forces the queue monitor to finish its execution and exit.
        /// </summary>
        internal void Stop()
        {
            // If we've already called Stop, don't call it again.
            if (!stopped && !stopping)
            {
                // Stopping lets the monitor keep dispatching jobs in _activeJobs until
                // ContainsActiveProcessors is false. The monitor then sets stopped itself.
                stopping = true;                    // Let threads know that we're going to stop, but wait for processors to stop
                stopped = false;

                //Adding any Worked with or near jobs to the current activeJobs list.
                //This will allow the job handler to continue to handle those jobs after the restart.
                this._activeJobs.Clear();
                foreach (var active in this.workingJobs.Keys)
                {
                    this._activeJobs.Add(active);
                }

				// Waits at most one LongThreadKillWait interval. Stop does not wait for the
				// monitor to finish, and StopAndWait does the longer wait. monitorResult must
				// exist, so Start must have run.
				int attempts = 1;
				while (attempts-- > 0 && !monitorResult.HasFinished)
				{
                    Thread.Sleep(Daldarix.Cloud.Common.Properties.Settings.Default.LongThreadKillWaitInMilliseconds);
				}

				Logger.Info("Stopped monitoring queue.");
                Console.WriteLine("Stopped monitoring queue.");
            }
        }

        /// <summary>
        /// Stop the queue watching thread and wait for it to finish up
        /// </summary>
        public void StopAndWait()
        {
            if (!stopped && !stopping)
            {
                Stop();

                //Stalling the Stop method to validate start before continuing
                while (ContainsActiveProcessors)
                    Thread.Sleep(250);

                // After the processors drain, gives the monitor up to five intervals to notice the
                // flags and exit.
                int attempts = 5;
                while (attempts-- > 0 && !monitorResult.HasFinished)
                {
                    Thread.Sleep(Daldarix.Cloud.Common.Properties.Settings.Default.LongThreadKillWaitInMilliseconds);
                }

                if (!monitorResult.HasFinished)
                {
                    Logger.Error("Queue monitor thread did not stop in time.");
                }
            }
        }


        public void Dispose()
        {
            if(!stopped)
            {
                // Another Stop is already draining, so this gives it a single interval instead of
                // starting a second wait.
                if (stopping)
                {
                    //Assuming that the Processor was already trying to stop for a user requested termination.
                    //Wait to give the thread some time to actually stop
                    Thread.Sleep(Daldarix.Cloud.Common.Properties.Settings.Default.LongThreadKillWaitInMilliseconds);
                }
                else 
                { 
                    StopAndWait();
                }
            }

            TearDown();

            Logger.Info("ProcessorScheduler disposed.");
        }
        #endregion

        #region Monitor Thread
        /// <summary>
        /// Monitor the queue for new jobs.
        /// 
        /// 6-17-2008 : Removed interrupt condition. This functions runs as long as the object is alive.
        /// </summary>
        private void MonitorQueue()
        {
            try
            {
                while (true)
                {

                    //  PERFORMANCE NOTE:  
                    //	This algorithm (with PeekNextJobInQueue()), is a fairly expensive operation, due to the way we deserialize, etc.
                    //	As a result we try to 1) reduce the number of jobs and 2) increase the time we dwell if there's no work to do.

                    //  CONCURRENCY NOTE:  
                    //  We have a similar concurrency problem to that hardware folks talk about:  a job can disappear between the Peek...() and GetNext...()

                    //	Empty QUEUE Case - the dequeue operation should be relatively cheap (but should you do it as often as if there was work to do?)
                    //	OneNot Supported Case - as for the empty case

                    // Stop monitoring if user wants to restart or shutdown, or an unhandled exception has happened. 
                    //This loop should not be breakable with anything other than the stops as described in the comment above.

                    var job = queueEngine.PeekNextJobInQueue();
                    // A null peek means the queue is empty, and the loop only checks the stop
                    // flags and sleeps.
                    if (job != null)
                    {
                        Logger.Info("Job Found: " + job.JobId);
                        WorkFlowStep nextStep = job.CurrentStep;

                        // Jobs already at the last step, or cancelled while queued, are pulled
                        // from the queue and routed through UpdateJob to be finalized.
                        if (job.CurrentStep != WorkFlowStep.LastStep && job.JobStatus != JobStatus.Canceled)
                        {
                            // While draining, any job outside the active snapshot is skipped in
                            // favour of another step's job.
                            if (this._activeJobs.Count <= 0 || this._activeJobs.Contains(job.JobId))
                            {
                                var jobProcessor = jobProcessorManager.GetJobProcessorBySpecialty(nextStep);
                                if (jobProcessor != null)
                                {
                                    // possibility that there is a processor ready for this step.
                                    Logger.InfoFormat("Found processor of type: {0}", jobProcessor.GetType());
                                    // Dequeues by step, not by the peeked id, so the job handed
                                    // out can differ from the peeked one if the queue changed in
                                    // between.
                                    var jobInfo = queueEngine.GetNextJobByStep(nextStep);

                                    if (jobInfo != null)
                                    {
                                        //start job process
                                        workingJobs.Add(jobInfo.JobId, jobProcessor);
                                        jobProcessor.ProcessJob(jobInfo);

                                        Logger.InfoFormat("Processed and adding to workingJobs project {0}, job {1}, processor {2}", jobInfo.ProjectName, jobInfo.JobId, jobProcessor.Id);
                                        this.PersistSchedulerState();
                                    }
                                    else
                                    {
                                        // if this happens, then something's wrong and this should have been returned above.
                                        Logger.ErrorFormat("Expected to find a job to process with a next step of {0} but didn't. *** Reload here? ***", nextStep);
                                        jobProcessorManager.ReleaseJobProcessor(jobProcessor);
                                    }

                                }
                                else
                                {
                                    // can happen (from time to time). all processors for this step are busy,
                                    // so see if there is a job that is not blocking other processors from running.
                                    this.FindProcessorForNextJob(nextStep);
                                }
                            }
                            else
                            {
                                this.FindProcessorForNextJob(nextStep);
                            }
                        }
                        else
                        {
                            Logger.InfoFormat("Removing from queue in QueueEngine project {0}, job {1}", job.ProjectName, job.JobId);
                            queueEngine.RemoveFromQueue(job.JobId);
                            UpdateJob(job);
                        }
                    }

                    // if user requests to stop a running process or shutting everything down
                    if (stopped || (stopping && !this.ContainsActiveProcessors))
                    {
                        Console.WriteLine("Exiting Monitoring thread! Stopping: {0} Stopped: {1}", stopping, stopped);

                        stopped = true;
                        stopping = false;
                        this._activeJobs.Clear();
                        break;                              // Technically we could probably return,  but we want to make clear that we are intentionally breaking.
                    }

                    // slow things a bit
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }
            }
            catch (Exception ex)
            {
                Logger.Fatal("Processor scheduler caught an exception!", ex);
            }
        }

        private bool ContainsActiveProcessors
        {
            get
            {
                var foundProcessorsInQueue = false;
                foreach(var jobid in this._activeJobs)
                {
                    // Any active job still sitting in the queue keeps the drain going.
                    foundProcessorsInQueue |= queueEngine.IsInQueue(jobid);
                }

                // Works on a copy because processor threads change workingJobs through UpdateJob
                // while it is being read.
                var jobWorkingCache = workingJobs.Clone();
                foreach (var jobId in jobWorkingCache.Keys)
                {
                    // Now check to see if the processor's done.

                    IJobProcessor processor;
                    if (jobWorkingCache.TryGetValue(jobId, out processor))
                    {
                        // Cancelled jobs do not hold up the stop.
                        if (GetJobStatus(jobId).JobStatus != JobStatus.Canceled)
                        {
                            foundProcessorsInQueue |= processor.ContainsWorkingJobs;
                        }
                    }
                }
                return foundProcessorsInQueue;
            }
        }

        /// <summary>
        /// Fork the queue monitoring logic into a new thread
        /// </summary>
        private void StartQueueMonitorThread()
        {
            this.monitorResult = this.GetNewResultObject();
            // A fresh monitor starts with no drain restriction.
            this._activeJobs.Clear();
            AsyncUtil.ForkThread(this.MonitorQueue, this.monitorResult);
            Logger.Info("Started queue monitor thread in ProcessScheduler...");
        }

        private Result GetNewResultObject()
        {
            // No timeout, so the Result finishes only when MonitorQueue returns or throws.
            monitorResult = new Result(TimeSpan.MaxValue);
            monitorResult.WhenDone(MonitorThreadCompleted, MonitorThreadThrewException);
            return monitorResult;
        }

        private void MonitorThreadThrewException(Exception exception)
        {
            Logger.Error("Monitor Thread exited with an Exception. Cleaning up running processors", exception);


            try
            {
                this.Stop();
                //This start process will pick up any jobs where the job processor is still running.
                Logger.Info("Restarting the queue monitor thread to recover from previous exception");
                // Restarts on the existing engine through the early-return path of Start. If that
                // throws, the exception is logged and rethrown from the Result callback.
                this.Start(this.queueEngine, this.queueEndpoint, false);
            }
            catch (Exception ex)
            {
                //Unable to start it back up again, there will be zombie actions going on
                Logger.Fatal("Unable to restart the scheduler due to an exception: {0}", ex);
                throw;
            }
        }

        private void MonitorThreadCompleted()
        {
            Logger.Info("Monitor Thread completed successfully.");
            // A finished monitor leaves stopped true, so this Stop does nothing.
            this.Stop();
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Gets the people in line stepwise before the step.
        /// </summary>
        /// <param name="stepToExclude"></param>
        private void FindProcessorForNextJob(WorkFlowStep stepToExclude)
        {
            // see if there is anyone before us, but step-wise later in line.
            if (!excludedSteps.Contains(stepToExclude))
            {
                excludedSteps.Add(stepToExclude);
            }

            var stepInLine = queueEngine.PeekNextJobInQueueExcludingSteps(excludedSteps);
            if (stepInLine == null)
            {
                Logger.InfoFormat("Peek job excluding {0} returned null. *** Reload here? ***",
                    string.Join(",", excludedSteps.Select(s => s.ToString()).ToArray()));
                return;
            }

            var nextStepInLine = stepInLine.CurrentStep;


            // While draining, the same active-job restriction as the main loop applies here.
            if ((this._activeJobs.Count <= 0 || this._activeJobs.Contains(stepInLine.JobId)))
            {
                Logger.InfoFormat("Next step {0}", nextStepInLine.ToString());

                var stepInLineJobProcessor =
                    jobProcessorManager.GetJobProcessorBySpecialty(nextStepInLine);
                if (stepInLineJobProcessor != null)
                {
                    Logger.InfoFormat("For this step, found processor of type: {0}", stepInLineJobProcessor.GetType());
                    // currentJob is used without a null check, unlike the same dequeue in
                    // MonitorQueue.
                    var currentJob = queueEngine.GetNextJobByStep(nextStepInLine);


                    workingJobs.Add(currentJob.JobId, stepInLineJobProcessor);
                    stepInLineJobProcessor.ProcessJob(currentJob);

                    // after a jobInfo is retrieved we clear the list because:
                    // 1. jobInfo of a step is retrieved to be processed. so we're going to try all step again.
                    excludedSteps.Clear();

                    Logger.InfoFormat("Gave job {0} to processor {1}", currentJob.JobId, stepInLineJobProcessor.Id);
                    PersistSchedulerState();
                }
                else
                {
                    // can happen (from time to time). log that we've checked the queue and all processors are busy.
                    Logger.Info("No job processor found");
                    FindProcessorForNextJob(nextStepInLine);
                }
            }
            else
            {
                this.FindProcessorForNextJob(nextStepInLine);
            }

        }

        /// <summary>
        /// Remove the files and directory structure on the shared drive for the job as defined by the JobInfo. 
        /// Note: Intentionally does not delete files on the AssetStore.
        /// </summary>
        /// <param name="jobId">The ID of the file to remove</param>
        private void AttemptToRemoveJobPath(Guid jobId)
        {
            JobInfo jobInfo = JobProcessor.GetJobInfo(jobId);

            if (jobInfo != null)
            {
                this.AttemptToRemoveJobPath(jobInfo);
            }
        }

        /// <summary>
        /// Remove the files and directory structure on the shared drive for the job as defined by the JobInfo. 
        /// Note: Intentionally does not delete files on the AssetStore.
        /// </summary>
        /// <param name="info">The JobInfo that defines all of the paths to delete</param>
        private void AttemptToRemoveJobPath(JobInfo info)
        {
            if (info == null)
                return;

            string jobId = info.JobId.ToString();
            // RenderOutputSettings is dereferenced without a null check.
            var filename = info.RenderOutputSettings.Filename;

            // Starting at the end of where the ID is expected to be located, make sure the path exits and is as expected.
            var indexPastjobId = info.RenderOutputSettings.Filename.IndexOf(jobId);
            if(indexPastjobId >= 0)
            {
                // Make sure the path doesn't exist if the end of this substring was the only thing changed in the "filename"
                filename = filename.Remove(indexPastjobId);
                if (!Directory.Exists(filename))
                {
                    return;
                }

                // Now verify that it exists all away to the job name
                filename = info.RenderOutputSettings.Filename.Remove(indexPastjobId + jobId.Length);
                if (Directory.Exists(filename))
                {
                    // In this case we can safely just remove the whole directory structure. (the job ID should be distinct to
                    //  the job and assumed only one person is using it at a time)
                    Directory.Delete(filename, true);
                }

                // Finally, we want to blow away the hash and the name if they are empty

                // Current Location of filename here is:    [network]/Results/[name]/[jobId]/[hash]/[name]/[jobid]
                // We want it to be                      :    [network]/Results/
                filename = Directory.GetParent(filename).FullName;
                filename = Directory.GetParent(filename).FullName;

            }

            // When the id does not appear in Filename, this deletes Filename itself when it is an
            // empty directory.
            if (Directory.Exists(filename) && !Directory.EnumerateFileSystemEntries(filename).Any())
            {
                Directory.Delete(filename, true);
            }
        }

        private void FinalizeJob(JobInfo completedJob, JobStatus finalStatus)
        {
            // The job is removed and the state file rewritten before the final status is saved, so
            // a crash between the two steps does not requeue a job that has finished.
            workingJobs.Remove(completedJob.JobId);
            this.PersistSchedulerState();

            completedJob.JobStatus = finalStatus;
            ProcessorScheduler.PersistJobInfo(completedJob);

            queueEngine.RemoveFromQueue(completedJob.JobId);
            Logger.InfoFormat("Finalized Job {0} with a final status of {1}", completedJob.JobId, finalStatus);
        }

        private void TearDown()
        {
            //clean up future steps
            if (excludedSteps.Count > 0)
            {
                excludedSteps.Clear();
            }

            // while the queue monitor thread waits for processing job, the processing job thread continues to modify jobs in workingJob list
            // after all job processing threads finish, we kill the queue monitor thread.


            foreach (var jobId in new List<Guid>(workingJobs.Keys))
            {
                IJobProcessor processor;
                if (this.workingJobs.TryGetValue(jobId, out processor))
                {
                    if (processor != null)
                    {
                        // stop all worker processes with the job that independent(detached) thread remains after qmon has been killed.
                        processor.CancelJob(jobId);
                    }
                }
            }


            ClearCanceledJobs();

            // Waits a single interval. Anything still working after that is only logged, not
            // forced.
            if (workingJobs.Count > 0)
                // wait for all independent (detached) worker thread finishing its job.
                Thread.Sleep(Daldarix.Cloud.Common.Properties.Settings.Default.LongThreadKillWaitInMilliseconds);

            if (workingJobs.Count > 0)
            {
                Logger.WarnFormat("{0} processors failed to abort in time", workingJobs.Count);
            }

            if (jobProcessorManager != null)
            {
                jobProcessorManager.Dispose();
                jobProcessorManager = null;
            }


            if (queueEngine != null)
            {
                queueEngine.Dispose();
                queueEngine = null;
            }

            // With a clean teardown, the next Start finds nothing to recover.
            lock (syncObj)
            {
                string state_file_name = StorageEngine.GetFullyQualifiedStateFileName(SCHEDULER_STATE_FILE_NAME);
                if (File.Exists(state_file_name))
                {
                    File.Delete(state_file_name);
                }
            }
        }

        private static JobStatusContainer LoadStatusFromJobInfoFile(Guid jobId)
        {
            return StorageEngine.LoadStatusFromJobInfoFile(jobId);
        }

        private static ProcessorStatus LoadProcessorStatusFromJobInfoFile(Guid jobId)
        {
            return StorageEngine.LoadProcessorStatusFromJobInfoFile(jobId);
        }

        private static JobInfo LoadJobInfoFile(Guid jobId)
        {
            lock (syncObj)
            {
                return StorageEngine.LoadJobInfoFile(jobId);
            }
        }

        private static void PersistJobInfo(JobInfo job)
        {
            try
            {
                XDoc doc = job.Serialize();

                // Need to make sure we don't overwrite the file while the Queue Manager is attempting to read it. We do not
                // want the Queue Manager to retry because there was an exception in the save. The file should only be locked
                // try while the queue manager is reading the info. Since we need this to finish soon, we under a longer
                // trial window.
                FileHelpers.WaitUntilUnlocked(StorageEngine.GetHashedJobInfoAbsoluteFilename(job.UserName, job.ProjectName, job.JobId), 50, 100);
                doc.Save(StorageEngine.GetHashedJobInfoAbsoluteFilename(job.UserName, job.ProjectName, job.JobId), true);

                Logger.InfoFormat("Persisted jobInfo for job {0}", job.JobId);
            }
            catch (Exception e)
            {
                Logger.Error("Failed to write jobinfo for " + job.JobId, e);
            }
        }

        private JobStatusContainer GetJobStatusInternal(Guid jobId)
        {
            // Return information about a job's status.
            JobStatusContainer container = new JobStatusContainer();
            container.JobStatus = JobStatus.NotFound;

            // Before Start, queueEngine is null and lookups skip the queue.
            if (queueEngine != null)
            {
                container.JobStatus = queueEngine.GetJobStatus(jobId);
            }

            if (container.JobStatus == JobStatus.NotFound)
            {
                if (canceledJobs.Contains(jobId))
                {
                    container.JobStatus = JobStatus.Canceled;
                }
                else
                {
                    IJobProcessor processor;
                    
                    if (workingJobs.TryGetValue(jobId, out processor))
                    {
                        container = processor.GetJobStatus(jobId);

                        if (container.JobStatus == JobStatus.NotFound)
                        {
                            container = LoadStatusFromJobInfoFile(jobId);
                        }
                    }
                    else
                    {
                        container = LoadStatusFromJobInfoFile(jobId);
                    }

                    // After a working entry is found, processor is the found value. When the job
                    // is not working, TryGetValue leaves it null.
                    if (processor != null)
                    {
                        var processorStatus = processor.GetProcessorStatus(jobId);
                        if (processorStatus != null)
                        {
                            container.AdditionalStatus = processorStatus.JobStatus.ToString();
                        }
                    }
                    else
                    {
                        // A job that is neither working nor cancelled is read from disk and added
                        // back to the queue as a side effect of this status query. jobInfo is used
                        // without a null check.
                        var jobInfo = LoadJobInfoFile(jobId);

                        // Note: there are two entities with status values, Jobs (queue status) and WorkFlowStep, this test
                        // is for when the the job is in the queue but not active: return the queue status
                        container.JobStatus = jobInfo.JobStatus;

                        queueEngine.AddToQueue(jobInfo);
                    }
                }
            }

            return container;
        }
        #endregion


    }

    public class ProcessorContainer
    {
        public Cloud.Common.JobInfo JobInfo { get; set; }
        public IProcessor CurrentProcessor { get; set; }
    }
}
