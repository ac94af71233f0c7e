using System;
using Daldarix.Cloud.Common;
using Daldarix.Common.Base.Types;
using Daldarix.Raytrace.RendererApi.Mapper.Offline;

namespace Daldarix.QueueServer.Common
{
    /// <summary>
    /// Simulates the render step using a mock offline renderer.
    /// </summary>
    public class MockRenderProcessor : BaseProcessor
    {
        private IConnectedOfflineRenderer connectedOfflineRenderer = new MockConnectedOfflineRenderer();
        private string completedRenderOutputDirectory = string.Empty;
        private volatile bool workComplete;
        private volatile bool cancelPending;

        public MockRenderProcessor()
        {
            // Runs when the mock renderer signals completion; it records the output directory and
            // sets the Yield status that ends the wait loop.
            connectedOfflineRenderer.RenderComplete +=
                delegate(object o, RenderCompletionEventArgs e)
                    {
                        completedRenderOutputDirectory = e.YieldOutputDirectory;
                        CurrentJob.JobStatus = JobStatus.Yield;
                        workComplete = true;
                    };
        }

        public override void Kill()
        {
            connectedOfflineRenderer.Kill();
            cancelPending = true;
        }

        public void RequestThumbnail()
        {
            connectedOfflineRenderer.RequestPreview(new Int2(50, 50));
        }

        public string RenderOutputDirectory
        {
            get { return completedRenderOutputDirectory; }
        }

        /// <summary>
        /// Starts the simulated render for the given job.
        /// </summary>
        /// <param name="renderJob"> The render job information </param>
        public override void Start(JobInfo renderJob)
        {
            base.Start(renderJob);
            ProcessJob(renderJob);
        }

        /// <summary>
        /// Runs the mock renderer and waits until it completes or is cancelled.
        /// </summary>
        /// <param name="renderJob"> The render job information </param>
        public void ProcessJob(JobInfo renderJob)
        {
            try
            {
                CurrentJob.JobStatus = JobStatus.Rendering;

                // Since this may be a job prep that moves a bunch of data over, let's sleep to simulate that.
                System.Threading.Thread.Sleep(1000);

                connectedOfflineRenderer.StartProcess(CurrentJob.RenderOutputSettings, null, CurrentJob.DeviceConfiguration, null);

                // Both flags are checked only every 2 minutes, so a completed or cancelled render
                // can take up to 2 minutes to be noticed.
                while (!workComplete && !cancelPending)
                {
                    System.Threading.Thread.Sleep(TimeSpan.FromMinutes(2));
                }

                // Cancellation wins over completion when both flags are set.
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
    }
}
