using System;
using System.Threading;
using Daldarix.Cloud.Common;
using Daldarix.Cloud.Common.Server;

namespace Daldarix.QueueServer.Common
{
    /// <summary>
    /// 	<para>Simulates the pre-processor for filesystem jobs by waiting a while instead of copying data.</para>
    /// </summary>
    public class MockFileCopyProcessor : BaseProcessor
    {
        /// <summary>
        /// Aborts right away, even if ProcessJob is still sleeping; that call will later raise
        /// completion as well.
        /// </summary>
        public override void Kill()
        {
            InvokeProcessAborted();
        }

        public override void Start(JobInfo job)
        {
            base.Start(job);
            ProcessJob(job);
        }

        /// <summary>
        /// Simulates the export to the base path.
        /// </summary>
        /// <param name="renderJob"> The render job information </param>
        public void ProcessJob(JobInfo renderJob)
        {
            try
            {
                CurrentJob.JobStatus = JobStatus.CopyToLocalStorage;

                // Since this may be a job prep that moves a bunch of data over, let's sleep to simulate that.
                Thread.Sleep(3000);

                InvokeProcessComplete();
            }
            catch (Exception ex)
            {
                InvokeProcessFailed(ex);
            }
        }
    }
}
