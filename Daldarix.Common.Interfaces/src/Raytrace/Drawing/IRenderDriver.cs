/*
 * Drives a renderer through its lifecycle: Initialize, which can start paused, then Pause,
 * Unpause, Invalidate and Shutdown. It reports rendered frames, pause changes and cluster status
 * through events, and exposes the underlying IRenderer. Cluster setup can be rebuilt
 * asynchronously from user settings, with a bool result. SetRenderConditionsForInline has a
 * matching Revert method.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Daldarix.Common.Base.Renderer;

namespace Daldarix.Common.Interfaces.Raytrace.Drawing
{
    [Obfuscation(Exclude = true)]
    public interface IRenderDriver
    {
        event EventHandler<FrameReadyEventArgs> FrameRendered;

        event EventHandler IsPausedChanged;

        event EventHandler<ClusterStatusEventArgs> ClusterStatusChanged;

        bool IsInitialized { get; }

        void Initialize(bool startPaused);

        void Shutdown();

        void Pause();

        void Unpause();

        bool IsPaused { get; }

        void Invalidate();

        IRenderer Renderer { get; }

        bool PreviewMode { get; set; }

        bool AllowPreviewMode { get; set; }

        Task<bool> ReinitializeClusterFromUserSettings();

        ConnectionStatus ClusterConnectionStatus { get; }

        void SetRenderConditionsForInline(bool enableDenoiser);

        void RevertRenderConditionsForInline();
    }
}
