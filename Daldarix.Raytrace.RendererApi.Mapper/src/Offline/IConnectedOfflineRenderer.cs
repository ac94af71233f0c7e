/*
 * Declares the control surface for an offline render process. StartProcess takes output, product,
 * device and command-line settings, and callers can then save, pause, resume, kill or request a
 * preview at a given resolution. Progress, job status, resolution, frame counts and elapsed time
 * are settable properties with change notification. Outcomes arrive through events for completion,
 * failure, save completion, thumbnails and disconnection.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Daldarix.Cloud.Common;
using Daldarix.Common.Base.Process;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Raytrace.RendererApi.Mapper.Offline
{
    [Obfuscation(Exclude = true)]
    public interface IConnectedOfflineRenderer : INotifyPropertyChanged
    {
        float CurrentProgress { get; set; }
        JobStatus JobStatus { get; set; }
        Int2 CurrentResolution { get; set; }
        string OfflineRendererAbsoluteDirectory { get; set; }
        int FramesRendered { get; set; }
        TimeSpan ElapsedTime { get; set; }
        IProcessLauncher ProcessLauncher { get; set; }
        int AnimationFrameCompleted { get; set; }

        event EventHandler<RenderCompletionEventArgs> RenderComplete;
        event EventHandler<RenderFailureEventArgs> RenderFailed;
        /// <summary>
        /// This event uses the same RenderCompletionEventArgs as RenderComplete, so a handler tells
        /// a save apart from a finished render by which event it subscribed to.
        /// </summary>
        event EventHandler<RenderCompletionEventArgs> RenderSaveRequestComplete;
        event EventHandler<RemotePreviewEventArgs> ThumbnailComplete;
        event EventHandler RendererDisconnectedOrKilled;

        void StartProcess(IRenderOutputSettings renderOutputSettings, IProductSettings productSettings,
            IRenderDeviceConfiguration deviceConfiguration, ICommandLine commandLine);

        void SaveNow();
        void PauseRendering();
        void UnPauseRendering();
        /// <summary>
        /// Kill and KillMonitorThread are separate members, so ending the render and stopping the
        /// monitor thread are two distinct calls.
        /// </summary>
        void Kill();
        void KillMonitorThread();
        void RequestPreview(Int2 res);
    }
}
