/*
 * Shows an indeterminate progress job while a frame expected to be slow is produced. A caller
 * announces it with NextFrameWillBeParticularlySlow, which replaces any pending job and sets a
 * one-frame countdown; the next frame-drawn event, render-driver frame event or FrameRendered call
 * brings the count to zero, and Update then disposes the job. Apart from the constructor and
 * OnTearingDown, every member calls VerifyAccess, so calls and events must arrive on the owning
 * thread.
 */
using System;
using System.Windows.Threading;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.Raytrace.Drawing;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Microsoft.Practices.ObjectBuilder;

namespace Daldarix.Rendering.ApplicationLayer.LongJobs
{
    class SlowFrameManager : DispatcherObject, ISlowFrameManager, IBuilderAware
    {
        private readonly IProgressManager progressManager;
        private readonly IFrameQueueing frameQueueing;
        private readonly IRenderDriver neurayRenderDriver;
        private readonly IRendererApiProvider rendererApiProvider;

        /// <summary>
        /// The job shown while waiting; null when no slow frame is pending.
        /// </summary>
        private IProgressState particularlyLongJob;
        /// <summary>
        /// Frames still expected before the job is released; only ever set to 1 and decremented,
        /// never below 0.
        /// </summary>
        private int framesLeft;

        public SlowFrameManager(IProgressManager progressManager, IFrameQueueing frameQueueing, IRenderDriver neurayRenderDriver, IRendererApiProvider rendererApiProvider)
        {
            this.progressManager = progressManager;
            this.frameQueueing = frameQueueing;
            this.neurayRenderDriver = neurayRenderDriver;
            this.rendererApiProvider = rendererApiProvider;
        }

        public void OnBuiltUp(string id)
        {
            VerifyAccess();
            frameQueueing.FrameDrawn += frameQueueing_FrameDrawn;
            neurayRenderDriver.FrameRendered += neurayRenderDriver_FrameRendered;
        }

        public void OnTearingDown()
        {
            frameQueueing.FrameDrawn -= frameQueueing_FrameDrawn;
            neurayRenderDriver.FrameRendered -= neurayRenderDriver_FrameRendered;
        }

        public void NextFrameWillBeParticularlySlow()
        {
            VerifyAccess();
            NextFrameWillBeParticularlySlow(ApplicationLayerResource.SFM_Please_Wait_Description);
        }

        public void NextFrameWillBeParticularlySlow(string message)
        {
            VerifyAccess();

            // Disposing the previous job first keeps a single wait job alive; two calls before any
            // frame leave only the second one shown.
            if (particularlyLongJob != null)
            {
                Console.WriteLine("SlowFrameManager - Disposing");
                particularlyLongJob.Dispose();
                particularlyLongJob = null;
            }

            particularlyLongJob = progressManager.CreateJob(new ProgressJob
            {
                IsIndeterminate = true,
                Description = message
            });

            // One frame from any source ends the wait: the count goes from 1 to 0 and Update
            // disposes the job.
            framesLeft = 1;
        }

        public void FrameRendered()
        {
            VerifyAccess();

            // Frames arriving when nothing is pending leave the count at 0, and Update has no job
            // to dispose.
            if (framesLeft > 0)
            {
                framesLeft--;
            }

            Update();
        }

        public void Shutdown()
        {
            VerifyAccess();
            // Releases the job at once without waiting for a frame; framesLeft is left unchanged.
            if (particularlyLongJob != null)
            {
                particularlyLongJob.Dispose();
                particularlyLongJob = null;
            }
        }

        private void neurayRenderDriver_FrameRendered(object sender, FrameReadyEventArgs e)
        {
            VerifyAccess();

            // Same countdown as FrameRendered; whichever source reports first ends the wait and
            // later reports do nothing.
            if (framesLeft > 0)
            {
                framesLeft--;
            }

            Update();
        }

        private void frameQueueing_FrameDrawn(object sender, EventArgs e)
        {
            VerifyAccess();

            if (framesLeft > 0)
            {
                framesLeft--;
            }

            Update();
        }

        private void Update()
        {
            VerifyAccess();

            // Both conditions are needed: a pending count keeps the job shown, and a null job
            // means nothing is left to release.
            if (particularlyLongJob != null && framesLeft == 0)
            {
                Console.WriteLine("SlowFrameManager - Disposing");
                particularlyLongJob.Dispose();
                particularlyLongJob = null;
            }
        }
    }
}
