/*
 * Runs jobs in-process by wrapping a JobProcessor and forwarding queue calls to it. The
 * constructor subscribes to the wrapped processor's completed, failed and aborted events. When a
 * job ends, the handlers either post it back to the queue host over HTTP or update the local
 * ProcessorScheduler, depending on two settings. Dispose unsubscribes, disposes the wrapped
 * processor and clears the field. After that, the null-checked members return defaults, while Id,
 * ProcessJob, GetJobProcessorStatus and GetUnfinishedRenderFileName require that Dispose has not
 * run.
 */
using System;
using Daldarix.Cloud.Common;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.QueueServer.Common.Interfaces;
using MindTouch.Dream;
using MindTouch.Xml;

namespace Daldarix.QueueServer.Common
{
    internal class LocalJobProcessor : IJobProcessor, IDisposable
    {
        /// <summary>
        /// The logger is named after the declaring type, found through reflection.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public Guid Id => jobProcessor.Id;

        public WorkFlowStep SpecialtyStep { get; set; }
        public string QueueEndpoint { get; set; }

        /// <summary>
        /// Always false, marking this processor as running in the same process as the queue.
        /// </summary>
        public bool IsRemote => false;
        public bool ContainsWorkingJobs => jobProcessor?.ContainsWorkingJobs ?? false;

        private JobProcessor jobProcessor = new JobProcessor();

        internal LocalJobProcessor(WorkFlowStep specialtyStep, string queueHostEndpoint)
        {
            SpecialtyStep = specialtyStep;
            QueueEndpoint = queueHostEndpoint;
            SubscribeProcessorEvents();
        }

        public JobInfo GetJobInfo(Guid jobId)
        {
            // Calls a static method on the JobProcessor type, not the wrapped instance, so it does
            // not depend on Dispose having run or not.
            return JobProcessor.GetJobInfo(jobId);
        }

        public void ProcessJob(JobInfo jobInfo)
        {
            // Hands the job to the wrapped processor. Results come back later through the
            // subscribed event handlers.
            jobProcessor.DispatchJob(jobInfo);
        }

        public void CancelJob(Guid jobId)
        {
            if (jobProcessor != null)
            {
                jobProcessor.CancelJob(jobId);
            }
        }

        public void SaveNow(Guid jobId)
        {
            if (jobProcessor != null)
            {
                jobProcessor.SaveNow(jobId);
            }
        }

        public void PauseJob(Guid jobId)
        {
            if (jobProcessor != null)
            {
                jobProcessor.PauseJob(jobId);
            }
        }

        public JobStatusContainer GetJobStatus(Guid jobId)
        {
            // Returns an empty container, rather than null, once the wrapped processor has been
            // disposed.
            return jobProcessor?.GetJobStatus(jobId) ?? new JobStatusContainer();
        }

        public ProcessorStatus GetProcessorStatus(Guid jobId)
        {
            // Returns null once the wrapped processor has been disposed.
            return jobProcessor?.GetProcessorStatus(jobId);
        }

        public JobProcessorStatus GetJobProcessorStatus()
        {
            return jobProcessor.JobProcessorStatus;
        }

        public string GetUnfinishedRenderFileName(Guid jobId)
        {
            return jobProcessor.GetUnfinishedRenderFileName(jobId);
        }

        public void Dispose()
        {
            // Handlers are removed while the field is still set, and the field is cleared last so
            // that the null checks elsewhere detect disposal.
            UnsubscribeProcessorEvents();
            jobProcessor.Dispose();
            jobProcessor = null;
        }

        private void SubscribeProcessorEvents()
        {
            jobProcessor.OnJobCompleted += JobComplete;
            jobProcessor.OnJobFailed += JobAbortedOrFailed;
            jobProcessor.OnJobAborted += JobAbortedOrFailed;
        }

        private void UnsubscribeProcessorEvents()
        {
            jobProcessor.OnJobCompleted -= JobComplete;
            jobProcessor.OnJobFailed -= JobAbortedOrFailed;
            jobProcessor.OnJobAborted -= JobAbortedOrFailed;
        }

        private void JobComplete(JobInfo jobInfo)
        {
            // Jobs are sent back to the host only when remote processors are allowed and this is
            // not a test run. In that case the local scheduler is not updated here.
            if (Daldarix.QueueServer.Common.Properties.Settings.Default.LocalJobProcessorsOnly == false
                && Daldarix.QueueServer.Common.Properties.Settings.Default.IsTestOnly == false)
            {
                SendJobBackToHost(jobInfo);
                return;
            }

            // Notify the scheduler that we're no longer working on this job.
            ProcessorScheduler.Instance.UpdateJob(jobInfo);
        }

        /// <summary>
        /// Failed and aborted jobs share this handler and follow the same routing rule as completed
        /// jobs.
        /// </summary>
        private void JobAbortedOrFailed(JobInfo jobInfo)
        {
            if (Daldarix.QueueServer.Common.Properties.Settings.Default.LocalJobProcessorsOnly == false
                && Daldarix.QueueServer.Common.Properties.Settings.Default.IsTestOnly == false)
            {
                SendJobBackToHost(jobInfo);
                return;
            }

            // Notify the scheduler that we're no longer working on this job.
            ProcessorScheduler.Instance.UpdateJob(jobInfo);
        }

        /// <summary>
        /// Wraps the job in an XML document and posts it to the "Update" path of QueueEndpoint
        /// through an authenticated plug. Errors are logged and rethrown to whoever raised the job
        /// event.
        /// </summary>
        private void SendJobBackToHost(JobInfo jobInfo)
        {
            try
            {
                Logger.InfoFormat("Attempting to send job back to {0}", QueueEndpoint);

                // Send the job over
                XDoc updateDoc = QueueEngineDreamParser.WrapJobInfo(jobInfo);

                // Tell the new host to update this host using our own security context
                AuthenticatedServiceProxy.GetAuthenticatedPlug(QueueEndpoint)
                    .At("Update")
                    .Post(updateDoc);
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("Failed to send job back to queue for update: {0}", ex);
                throw;
            }
        }
    }
}
