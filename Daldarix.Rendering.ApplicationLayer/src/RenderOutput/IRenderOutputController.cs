/*
 * Declares a render output controller with an Initialize call that reports success as a bool.
 * Further members pause or resume rendering, save state, start rendering in a new viewport, check
 * offline running and handle document closing.
 */
using System.ComponentModel;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.Interfaces.Offline;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Rendering.ApplicationLayer.RenderOutput
{
    public interface IRenderOutputController
    {
        bool Initialize(IProjectCurrents projectCurrents,
                    IRenderDefinition renderDefinition,
                    IRenderDeviceConfiguration deviceConfiguration,
                    IComposerProductSettings settings);

        void PauseResumeRendering();
        void SaveCurrentState();
        /// <summary>
        /// renderJobDm defaults to null, so callers may start without passing a job.
        /// </summary>
        void StartRenderingInNewViewport(RenderJobDm renderJobDm = null);
        bool CheckOfflineRunning();
        /// <summary>
        /// Has the (object, CancelEventArgs) shape of CancelEventHandler, so it can be attached to
        /// a cancelable closing event.
        /// </summary>
        void ClosingDocument(object sender, CancelEventArgs args);
    }
}
