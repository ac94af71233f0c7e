/*
 * Describes a renderer that runs in a separate process. StartProcess launches it from a render
 * definition, product settings, a device configuration and a command line, and commands, events
 * and settable progress properties then track it. Property changes are announced through
 * INotifyPropertyChanged so that status can be bound.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Process;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.Offline;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Raytrace.Neuray.Mapper.Offline
{
    [Obfuscation(Exclude = true)]
    public interface IConnectedOfflineRenderer : INotifyPropertyChanged
    {
        Single CurrentProgress { get; set; }
        string CurrentState { get; set; }
        Int2 CurrentResolution { get; set; }
        string OfflineRendererAbsoluteDirectory { get; set; }
        int FramesRendered { get; set; }
        TimeSpan ElapsedTime { get; set; }
        IProcessLauncher ProcessLauncher { get; set; }
        int AnimationFrameCompleted { get; set; }

        /// <summary>
        /// Completion, failure, save, thumbnail and disconnect outcomes arrive as events rather
        /// than as return values.
        /// </summary>
        event EventHandler<RenderCompletionEventArgs> RenderComplete;
        event EventHandler<RenderFailureEventArgs> RenderFailed;
        event EventHandler<RenderCompletionEventArgs> RenderSaveRequestComplete;
        event EventHandler<RemoteThumbnailEventArgs> ThumbnailComplete;
        event EventHandler RendererDisconnectedOrKilled;

        void StartProcess(IRenderDefinition renderDefinition, IProductSettings productSettings,
            INeurayDeviceConfiguration deviceConfiguration, ICommandLine commandLine);

        void SaveNow();
        void PauseRendering();
        void UnPauseRendering();
        void Kill();

        /// <summary>
        /// This is kept separate from Kill so that the monitor thread can be stopped on its own.
        /// </summary>
        void KillMonitorThread();

        void RequestThumbnail(Int2 res);
    }
}
