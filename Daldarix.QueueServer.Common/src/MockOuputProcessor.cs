/*
 * Simulates the output step of a job. It marks the job Output, waits 500 ms, and rejects output
 * folders starting with "T:" by throwing ArgumentException. Otherwise it marks the job Finished
 * and raises aborted or complete depending on whether Kill was called. Every exception in that
 * path becomes a failed event.
 */
using System;
using Daldarix.Cloud.Common;
using Daldarix.QueueServer.Common.Interfaces;

namespace Daldarix.QueueServer.Common
{
    public class MockOuputProcessor : BaseProcessor, IOutputProcessor
    {
        /// <summary>
        /// Volatile so that a value written by Kill on another thread is seen by the thread running
        /// ProcessOutput.
        /// </summary>
        private volatile bool cancelPending;

        public override void Start(JobInfo job)
        {
            base.Start(job);
            ProcessOutput(job);
        }

        public void ProcessOutput(JobInfo job)
        {
            try
            {
                job.JobStatus = JobStatus.Output;

                // Since this may be a job prep that moves a bunch of data over, let's sleep to simulate that.
                System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(500));

                // For example, an output folder of "T:\renders" throws here, and the catch below
                // turns it into a failed event. A null folder also ends in the catch, because
                // calling StartsWith on it throws.
                if (job.RenderOutputSettings.OutputSettings.OutputFolder.StartsWith("T:"))
                    throw new ArgumentException("Invalid output path.");

                job.JobStatus = JobStatus.Finished;

                // The flag is read only once, after the sleep and the status change. A Kill during
                // the wait therefore still leaves the job marked Finished before the abort is
                // raised.
                if (cancelPending)
                    InvokeProcessAborted();
                else
                    InvokeProcessComplete();
            }
            catch (Exception ex)
            {
                InvokeProcessFailed(ex);
            }
        }

        public override ProcessorStatus GetStatus()
        {
            // Reports Pending on every status query.
            CurrentJob.ProcessorStatus.JobStatus = JobStatus.Pending;
            return CurrentJob.ProcessorStatus;
        }

        public override void Kill()
        {
            // Raises nothing itself; the aborted event comes from ProcessOutput when it reaches
            // the check.
            cancelPending = true;
        }
    }
}
