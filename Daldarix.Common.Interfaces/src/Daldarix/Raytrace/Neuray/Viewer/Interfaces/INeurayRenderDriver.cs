using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Interfaces.Neuray;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Daldarix.Raytrace.Neuray.Viewer.Interfaces
{
    /// <summary>
    /// Drives the interactive viewer: it owns the renderer, pausing and the cluster connection.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface INeurayRenderDriver
    {
        event EventHandler<FrameReadyEventArgs> FrameRendered;
        event EventHandler IsPausedChanged;
        event EventHandler<ClusterStatusEventArgs> ClusterStatusChanged;
        bool IsInitialized { get; }

        /// <summary>
        /// Initialize Neuray
        /// </summary>
        void Initialize(bool startPaused);

        /// <summary>
        /// Closes what Initialize set up.
        /// </summary>
        void Shutdown();

        /// <summary>
        /// IsPausedChanged is raised whenever the pause state changes.
        /// </summary>
        void Pause();
        void Unpause();
        bool IsPaused { get; }
        /// <summary>
        /// Reset the renderer (if needed);
        /// </summary>
        void Invalidate();

        INeurayRenderer Renderer { get; }


        bool PreviewMode { get; set; }
        bool AllowPreviewMode { get; set; }

        /// <summary>
        /// Gives the nodes reserved on the VCA cluster.
        /// </summary>
        IEnumerable<IClusterNode> GetReservedVcaNodes();

        /// <summary>
        /// To be called just prior to rendering for inline render to adjust sampler count, et al
        /// </summary>
        void SetRenderConditionsForInline(bool irtInteractiveMode, bool enableDenoiser);
        /// <summary>
        /// To be called after rendering for inline render to revert sampler count, et al
        /// </summary>
        void RevertRenderConditionsForInline();
        /// <summary>
        /// Applies the current sample count settings to the renderer.
        /// </summary>
        void UpdateSampleCount();

        ConnectionStatus ClusterConnectionStatus { get; }

        /// <summary>
        /// Reconnects the cluster from the saved settings and returns whether that succeeded.
        /// </summary>
        bool ReinitializeClusterFromUserSettings();
    }
}
