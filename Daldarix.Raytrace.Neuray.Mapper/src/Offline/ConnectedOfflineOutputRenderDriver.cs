/*
 * Wraps a connected offline renderer behind the output render driver contract, forwarding
 * shutdown, pause and unpause calls to it and keeping a local paused flag in step. Each change of
 * that flag, including the reset in Initialize, raises IsPausedChanged.
 */
using System;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using IOutputRenderDriver = Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IOutputRenderDriver;
using Daldarix.Common.Base.Renderer;

namespace Daldarix.Raytrace.Neuray.Mapper.Offline
{
    public class ConnectedOfflineOutputRenderDriver : IOutputRenderDriver
    {
        private readonly RendererApi.Mapper.Offline.IConnectedOfflineRenderer connectedOfflineRenderer;
        /// <summary>
        /// Written only through IsPaused so every change raises IsPausedChanged; it is never read
        /// back from the renderer.
        /// </summary>
        private bool isPaused;

        public ConnectedOfflineOutputRenderDriver(RendererApi.Mapper.Offline.IConnectedOfflineRenderer connectedOfflineRenderer)
        {
            this.connectedOfflineRenderer = connectedOfflineRenderer;
        }

        public event EventHandler<FrameReadyEventArgs> FrameRendered;
        public event EventHandler ImageComplete;

        public TimeSpan GetElapsedRenderingTime()
        {
            throw new NotImplementedException();
        }

        public int GetRenderedFrameCount()
        {
            throw new NotImplementedException();
        }

        public double EstimateCompletionPercentage()
        {
            throw new NotImplementedException();
        }

        public void UpdateIrayErrorThreshhold()
        {
            throw new NotImplementedException();
        }

        public void Initialize()
        {
            IsPaused = false;
        }

        public void Shutdown()
        {
            this.connectedOfflineRenderer.Kill();
        }

        public void Pause()
        {
            this.connectedOfflineRenderer.PauseRendering();
            // The flag is set after the renderer call, so if PauseRendering throws, IsPaused keeps
            // its old value and no change event fires.
            IsPaused = true;
        }

        public void Unpause()
        {
            this.connectedOfflineRenderer.UnPauseRendering();
            IsPaused = false;
        }

        public bool IsPaused
        {
            get { return this.isPaused; }
            private set
            {
                isPaused = value;
                // Fires on every assignment, even an unchanged value, such as Initialize on a
                // driver already unpaused.
                IsPausedChanged?.Invoke(this, new System.EventArgs());
            }
        }

        public event EventHandler IsPausedChanged;
    }
}
