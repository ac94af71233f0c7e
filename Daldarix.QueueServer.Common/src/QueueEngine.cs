/*
 * Keeps an ordered in-memory queue of jobs keyed by job id and mirrors it on disk so it can be
 * rebuilt on restart. When a job is added or edited, its info goes to its own job file. After an
 * add, a remove or GetJobToProcess, the list of queued ids is written to one state file. The
 * constructor reads that state file, rebuilds each job from storage and re-adds it. Callers find
 * jobs by workflow step, skipping paused ones, and then pop or peek them. Pausing, reordering and
 * Clear change memory only.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldarix.Cloud.Common;
using Daldarix.Cloud.Common.Server;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.QueueServer.Common.Interfaces;

namespace Daldarix.QueueServer.Common
{
    public class QueueEngine : IQueueEngine, IDisposable
    {
        /// <summary>
        /// Logical name of the queue state file; StorageEngine turns it into the full path used for
        /// reading and writing.
        /// </summary>
        private const string QUEUE_STATE_FILE_NAME = "queue";

        private static readonly ILog Logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Private Fields

        /// <summary>
        /// Static, so every QueueEngine instance shares this one lock. Only GetNextJobByStep and
        /// PersistCurrentQueueState take it, so those two never run at the same time.
        /// </summary>
        private static object syncObj = new object();

        /// <summary>
        /// Set once Dispose(bool) has run, so later Dispose calls return at once.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// internalQueue is keyed by jobId
        /// </summary>
        private readonly ThreadSafeOrderedDictionary<Guid, JobInfo> internalQueue =
            new ThreadSafeOrderedDictionary<Guid, JobInfo>();

        #endregion // Private Fields

        /// <summary>
        /// Restores the jobs saved by an earlier run before the engine is used. An IOException or
        /// FormatException while reading is logged, and the queue keeps whatever was restored up to
        /// that point.
        /// </summary>
        public QueueEngine()
        {
            PopulateQueueFromPersistedState();
        }

        /// <summary>
        /// A null job is logged and ignored. A job still at the Initialize step has that step
        /// completed before it is queued. The job file is written before the state file, so an id
        /// listed in the state file already has saved job info to rebuild from.
        /// </summary>
        public void AddToQueue(JobInfo job)
        {
            if (job == null)
            {
                Logger.Info("AddToQueue job == null");
                return;
            }

            Logger.InfoFormat("AddToQueue project {0}, job: {1}", job.ProjectName, job.JobId);

            if (job.CurrentStep == WorkFlowStep.Initialize)
            {
                Logger.Info("Initialize step complete");
                job.CurrentStepCompleted();
            }

            internalQueue.Add(job.JobId, job);
            PersistJobInfo(job);
            PersistCurrentQueueState();
        }

        /// <summary>
        /// Only RenderOutputSettings is copied onto the queued job; every other field of the stored
        /// job stays as it is. Ids not in the queue are ignored. job must not be null, because its
        /// fields are read before any check.
        /// </summary>
        public void EditInQueue(JobInfo job)
        {
            Logger.InfoFormat("EditInQueue project {0}, job: {1}", job.ProjectName, job.JobId);
            JobInfo existingJob;
            if (internalQueue.TryGetValue(job.JobId, out existingJob))
            {
                //Only edit/update the render output settings.  Things like currentstep are dealt with by the stepPhaseTicket and don't need to be edited.  

                existingJob.RenderOutputSettings = job.RenderOutputSettings;
                // The object written to disk is the passed-in job, not the stored one that was
                // just updated. The state file is not touched because the set of ids is unchanged.
                PersistJobInfo(job);
            }
        }

        /// <summary>
        /// Each job goes through AddToQueue, so its job file and the whole state file are written
        /// once per job.
        /// </summary>
        public void AddAllToQueue(IEnumerable<JobInfo> jobs)
        {
            foreach (JobInfo job in jobs)
            {
                AddToQueue(job);
            }
        }

        public Guid GenerateJobId()
        {
            return Guid.NewGuid();
        }

        public bool RemoveFromQueue(Guid jobId)
        {
            bool itemWasRemoved = internalQueue.Remove(jobId);

            if (itemWasRemoved)
            {
                Logger.InfoFormat("Job {0} was removed from the queue", jobId);
                Console.WriteLine(@"RemoveFromQueue Job {0}", jobId);
            }

            // The state file is rewritten even when the id was not in the queue.
            PersistCurrentQueueState();
            return itemWasRemoved;
        }

        public bool IsInQueue(Guid jobId)
        {
            return internalQueue.ContainsKey(jobId);
        }

        /// <summary>
        /// Sets only the in-memory pause flag; neither the job file nor the state file is written.
        /// Paused jobs stay queued but are skipped by the step lookups below.
        /// </summary>
        public bool PauseJob(Guid jobId)
        {
            JobInfo jobToPauseInfo;

            if (internalQueue.TryGetValue(jobId, out jobToPauseInfo))
            {
                if (jobToPauseInfo != null)
                {
                    jobToPauseInfo.IsPausedForEditing = true;
                    Logger.InfoFormat("Paused project: {0}, job {1}", jobToPauseInfo.ProjectName, jobId);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears the pause flag and, as in AddToQueue, completes a pending Initialize step.
        /// Returns false for unknown ids, and nothing is persisted.
        /// </summary>
        public bool UnpauseJob(Guid jobId)
        {
            JobInfo jobToUnpauseInfo;

            if (internalQueue.TryGetValue(jobId, out jobToUnpauseInfo))
            {
                if (jobToUnpauseInfo != null)
                {
                    jobToUnpauseInfo.IsPausedForEditing = false;
                    if (jobToUnpauseInfo.CurrentStep == WorkFlowStep.Initialize)
                    {
                        jobToUnpauseInfo.CurrentStepCompleted();
                    }

                    Logger.InfoFormat("Unpaused job {0}", jobId);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Replaces the stored object with updatedJobInfo and then delegates to UnpauseJob(Guid),
        /// which therefore acts on the new object. Returns false when the id is not queued.
        /// </summary>
        public bool UnpauseJob(JobInfo updatedJobInfo)
        {
            JobInfo existingJob;

            if (internalQueue.TryGetValue(updatedJobInfo.JobId, out existingJob))
            {
                if (existingJob != null)
                {
                    internalQueue.UpdateValue(updatedJobInfo.JobId, updatedJobInfo);
                    Logger.InfoFormat("Updated jobInfo for job {0} from Unpause Method", updatedJobInfo.JobId);
                    return UnpauseJob(updatedJobInfo.JobId);
                }
            }

            return false;
        }

        public bool IsPaused(Guid jobId)
        {
            JobInfo jobToCheck;

            return internalQueue.TryGetValue(jobId, out jobToCheck) && jobToCheck != null && jobToCheck.IsPausedForEditing;
        }

        /// <summary>
        /// Any id not in the queue, including one that was never queued, reports Completed. A
        /// paused job still reports InProgress.
        /// </summary>
        public JobStatus GetJobStatus(Guid jobId)
        {
            if (!internalQueue.ContainsKey(jobId))
            {
                return JobStatus.Completed;
            }
            return JobStatus.InProgress;
        }

        public JobInfo GetJobInfo(Guid jobId)
        {
            JobInfo job = null;
            internalQueue.TryGetValue(jobId, out job);

            return job;
        }

        /// <summary>
        /// Counts paused jobs too, so it can be true while every step lookup finds no job.
        /// </summary>
        public bool HasJobToProcess
        {
            get { return internalQueue.Count > 0; }
        }

        /// <summary>
        /// Holding syncObj across the search and the pop stops two callers from picking the same
        /// job. Unlike GetJobToProcess, this pop does not rewrite the state file.
        /// </summary>
        public JobInfo GetNextJobByStep(WorkFlowStep stepToLookFor)
        {
            lock (syncObj)
            {
                Guid jobId = GetNextJobIdByWorkflowStep(stepToLookFor);
                JobInfo job;
                internalQueue.TryPopValue(jobId, out job);
                return job;
            }
        }

        /// <summary>
        /// Pops without regard to step or pause flag. The state file is rewritten only when a job
        /// was actually removed.
        /// </summary>
        public JobInfo GetJobToProcess()
        {
            JobInfo job;

            if (internalQueue.TryPopValue(out job))
            {
                PersistCurrentQueueState();
            }

            return job;
        }

        /// <summary>
        /// Neither Peek overload pops anything or writes to disk.
        /// </summary>
        public JobInfo PeekNextJobInQueue()
        {
            return internalQueue.TryGetValue();
        }

        public JobInfo PeekNextJobInQueue(WorkFlowStep stepToLookFor)
        {
            Guid jobId = GetNextJobIdByWorkflowStep(stepToLookFor);
            JobInfo job;
            internalQueue.TryGetValue(jobId, out job);

            return job;
        }

        /// <summary>
        /// Wraps the single step in a list and reuses the multi-step lookup.
        /// </summary>
        public JobInfo PeekNextJobInQueueExcludingStep(WorkFlowStep stepsToExclude)
        {
            return PeekNextJobInQueueExcludingSteps(new List<WorkFlowStep> { stepsToExclude });
        }

        /// <summary>
        /// Returns the first unpaused job whose current step is not in stepsToExclude, without
        /// removing it.
        /// </summary>
        public JobInfo PeekNextJobInQueueExcludingSteps(IEnumerable<WorkFlowStep> stepsToExclude)
        {
            Guid jobId = GetNextJobIdExcludingWorkflowSteps(stepsToExclude);
            JobInfo job;
            internalQueue.TryGetValue(jobId, out job);

            return job;
        }

        /// <summary>
        /// Gets the job Id list.
        /// </summary>
        public IEnumerable<Guid> GetJobIdList(string userName)
        {
            // Filter out jobs to only the user's
            return internalQueue.Clone().Where(job => job.Value.UserName == userName).Select(job => job.Key).ToList();
       }

        /// <summary>
        /// Reorders memory only. The state file keeps the old order until the next add, remove or
        /// GetJobToProcess rewrites it.
        /// </summary>
        public void SetJobIdOrder(IList<Guid> jobIds)
        {
            internalQueue.UpdateOrder(jobIds);
        }

        /// <summary>
        /// The position is 1-based among all jobs, paused ones included, that share this job's
        /// current step, counted on a clone. Example: the clone holds A at step X, B at step Y and
        /// C at step X. For C the list is [A, C], so TotalJobsWaitingForThisStep is 2 and
        /// ThisJobsPosition is 2. An unknown id gives null.
        /// </summary>
        public JobPosition GetJobPosition(Guid jobId)
        {
            Dictionary<Guid, JobInfo> clonedQueue = internalQueue.Clone();

            if (clonedQueue.ContainsKey(jobId))
            {
                WorkFlowStep nextStep = clonedQueue[jobId].CurrentStep;
                bool isPaused = clonedQueue[jobId].IsPausedForEditing;

                var jobListInSameWorkflowStepAsJob = clonedQueue.Where(job => job.Value.CurrentStep == nextStep).Select(job => job.Key).ToList();

                return new JobPosition
                {
                    JobId = jobId,
                    WorkflowStep = nextStep,
                    TotalJobsWaitingForThisStep = jobListInSameWorkflowStepAsJob.Count(),
                    ThisJobsPosition = jobListInSameWorkflowStepAsJob.IndexOf(jobId) + 1,
                    IsPausedForEditing = isPaused
                };
            }

            return null;
        }

        /// <summary>
        /// Empties memory only. The state file and job files stay, so a new engine would restore
        /// these jobs.
        /// </summary>
        public void Clear()
        {
            internalQueue.Clear();
        }

        #region Private Methods

        /// <summary>
        /// Scans a clone, so concurrent adds or removes don't change the set being searched. Takes
        /// the first job at step whose pause flag is clear.
        /// </summary>
        private Guid GetNextJobIdByWorkflowStep(WorkFlowStep step)
        {
            var jobs = internalQueue.Clone();

            // if paused it shouldn't run at all, so we'll find jobs that are anything but paused
            var unpausedJobs = from queueItem in jobs where (queueItem.Value.CurrentStep == step && !queueItem.Value.IsPausedForEditing) select queueItem;

            var firstJob = unpausedJobs.FirstOrDefault();

            return firstJob.Key;
        }

        /// <summary>
        /// Same scan as the lookup above, but it matches any job whose step is not in steps.
        /// </summary>
        private Guid GetNextJobIdExcludingWorkflowSteps(IEnumerable<WorkFlowStep> steps)
        {
            var jobs = internalQueue.Clone();

            // if paused it shouldn't run at all, so we'll find jobs that are anything but paused
            var unpausedJobs = from queueItem in jobs where (!steps.Contains(queueItem.Value.CurrentStep) && !queueItem.Value.IsPausedForEditing) select queueItem;

            var firstJob = unpausedJobs.FirstOrDefault();

            return firstJob.Key;
        }

        /// <summary>
        /// Writes one job's info file. Any exception is logged and swallowed, so AddToQueue still
        /// goes on to update the state file.
        /// </summary>
        private void PersistJobInfo(JobInfo job)
        {
            try
            {
                StorageEngine.MandateDirectoryExists(StorageEngine.GetHashedJobPath(job.UserName,
                                                                                    job.ProjectName,
                                                                                    job.JobId));
#pragma warning disable 618
                var serializedJob = job.Serialize();
#pragma warning restore 618
                // Waits until the target file is no longer locked before it is overwritten.
                FileHelpers.WaitUntilUnlocked(
                    StorageEngine.GetHashedJobInfoAbsoluteFilename(job.UserName, job.ProjectName, job.JobId), 50, 100);
                serializedJob.Save(StorageEngine.GetHashedJobInfoAbsoluteFilename(job.UserName, job.ProjectName, job.JobId), true);
            }
            catch (Exception e)
            {
                Logger.ErrorFormat("Failed to write jobinfo for {0} with error: {1}", job.JobId, e.Message);
                Logger.Error(e.ToString());
            }
        }

        /// <summary>
        /// Reads the ids written by PersistCurrentQueueState and re-adds each job through
        /// AddToQueue. Because of that, a restored job at Initialize also has that step completed.
        /// </summary>
        private void PopulateQueueFromPersistedState()
        {
            var queueFileName = StorageEngine.GetFullyQualifiedStateFileName(QUEUE_STATE_FILE_NAME);

            if (File.Exists(queueFileName))
            {
                try
                {
                    // Guid.ToString writes 36 characters, so shorter or blank lines are dropped.
                    // Parsing is deferred until the foreach, so a bad line throws FormatException
                    // partway through, after earlier ids were already added.
                    var guids = from l in File.ReadAllLines(queueFileName)
                        where !string.IsNullOrEmpty(l) && l.Length >= 36 // minimal length of a valid serialized GUID
                        select new Guid(l);
                    foreach (var jobId in guids)
                    {
                        // An id whose job info cannot be rebuilt is logged and skipped.
                        var job = StorageEngine.RebuildJobInfoFromId(jobId);
                        if (job != null)
                        {
                            AddToQueue(job);
                        }
                        else
                        {
                            Logger.ErrorFormat("Unable to rebuild jobInfo from disk for job {0}.", jobId);
                        }
                    }
                }
                catch (IOException e)
                {
                    Logger.Info("Unable to PopulateQueueFromPersistedState because of an IO Exception: ", e);
                }
                catch (FormatException e)
                {
                    Logger.Info("Failed to parse data in PopulateQueueFromPersistedState, which may be corrupted: ", e);
                }
            }

            // Runs even when no file existed, so the state file ends up listing just the ids that
            // were restored. Ids that failed to rebuild drop out here.
            PersistCurrentQueueState();
        }

        /// <summary>
        /// Writes the current ids one per line, in the clone's key order. When the queue is empty
        /// it deletes the file instead, so a restart finds nothing to restore.
        /// </summary>
        private void PersistCurrentQueueState()
        {
            lock (syncObj)
            {
                var queueFileName = StorageEngine.GetFullyQualifiedStateFileName(QUEUE_STATE_FILE_NAME);
                StorageEngine.MandateDirectoryExists(Path.GetDirectoryName(queueFileName));
                // A clone gives a fixed snapshot of the keys while the file is written.
                var jobs =
                    internalQueue.Clone().Keys.ToList().Select(k => k.ToString()).ToArray();
                FileHelpers.WaitUntilUnlocked(queueFileName, 50, 100);

                if (jobs.Count() > 0)
                {
                    File.WriteAllLines(queueFileName, jobs);
                }
                else
                {
                    // Since the queue is empty we simply delete the file (no point in occupying disk space with useless
                    // information)

                    if (File.Exists(queueFileName))
                    {
                        File.Delete(queueFileName);
                    }
                }
            }
        }

        #endregion // Private Methods
        /// <summary>
        /// implementing IDisposable pattern for queueengine
        /// </summary>
        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Cleanup only clears the in-memory queue; the persisted files are left in place for the
        /// next start.
        /// </summary>
        protected virtual void Dispose( bool disposing )
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                if (internalQueue != null)
                {
                    internalQueue.Clear();
                }
            }

            _disposed = true;
        }

    }
}
