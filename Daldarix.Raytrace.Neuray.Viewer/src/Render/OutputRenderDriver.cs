/*
 * Drives an output render by chaining frames: Initialize prepares the view manager, the targets
 * and the renderer, pushes the sample and quality options through the viewport transactor, then
 * begins the first frame. Each successful FrameReady copies the target and either ends at the
 * limit or begins the next frame itself. The stopwatch runs only while frames are requested, so
 * pause and completion stop it, and Invalidate resets it together with the frame count. Pause,
 * Unpause, Invalidate and the frame handler check IsInitialized, and Shutdown releases the
 * renderer, the targets and the view manager in the reverse of Initialize's order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.DataModel.Currents;
using RefineUntils = Daldarix.Common.Interfaces.Offline.RefineUntils;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.System;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using Daldarix.Raytrace.Neuray.Mapper.Render;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
using IOutputRenderDriver = Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IOutputRenderDriver;

namespace Daldarix.Raytrace.Neuray.Viewer.Render
{
    /// <summary>
    /// Renders the view's scene into the output target frame after frame, until the output settings'
    /// limit: a frame count, a time span, or the renderer's own end for a quality. Each finished frame
    /// is copied and reported; the last one also raises ImageComplete. Frames arrive on the renderer's
    /// thread. An output render uses no cluster and no preview mode.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class OutputRenderDriver : INeurayRenderDriver, IOutputRenderDriver
    {
        private readonly INeurayProvider neurayProvider;
        private readonly OutputRenderTargets outputTargets;
        private readonly INeurayViewManager viewManager;
        private readonly IOutputSettings outputSettings;
        private readonly IViewportTransactor viewportTransactor;
        private readonly IUserSettings userSettings;
        private readonly IAnimationCurrents animationCurrents;
        /// <summary>
        /// Accumulates across pauses: Pause stops it without resetting, and BeginFrame starts it
        /// again, so only active rendering counts toward a time limit.
        /// </summary>
        private readonly Stopwatch renderingTime = new Stopwatch();
        /// <summary>
        /// Counts successful frames only; it is what a frame-count limit and the completion
        /// percentage compare against.
        /// </summary>
        private int renderedFrameCount;
        /// <summary>
        /// Set once the limit is reached, so Unpause does not begin another frame after completion.
        /// </summary>
        private bool isComplete;

        public OutputRenderDriver(INeurayProvider neurayProvider, OutputRenderTargets outputTargets, INeurayViewManager viewManager,
            IOutputSettings outputSettings, IViewportTransactor viewportTransactor, IUserSettings userSettings, IAnimationCurrents animationCurrents)
        {
            this.neurayProvider = neurayProvider;
            this.outputTargets = outputTargets;
            this.viewManager = viewManager;
            this.outputSettings = outputSettings;
            this.viewportTransactor = viewportTransactor;
            this.userSettings = userSettings;
            this.animationCurrents = animationCurrents;
        }

        public event EventHandler<FrameReadyEventArgs> FrameRendered;
        public event EventHandler ImageComplete;
        public event EventHandler IsPausedChanged;
        public event EventHandler<ClusterStatusEventArgs> ClusterStatusChanged;

        public INeurayRenderer Renderer { get; private set; }

        public bool IsInitialized { get; private set; }

        public bool IsPaused { get; private set; }

        public bool PreviewMode
        {
            // Preview is always off for an output render; assignments are ignored.
            get { return false; }
            set { }
        }

        public bool AllowPreviewMode
        {
            get { return false; }
            set { }
        }

        public ConnectionStatus ClusterConnectionStatus
        {
            get { return ConnectionStatus.Inactive; }
        }

        public void Initialize()
        {
            Initialize(false);
        }

        /// <summary>
        /// Declares the view's scene for the currents, creates the target and the renderer of that scene,
        /// applies the limits and starts, unless startPaused.
        /// </summary>
        public void Initialize(bool startPaused)
        {
            // Must come first: the renderer at 281 is created for the scene name the view manager
            // declares here.
            viewManager.Initialize(animationCurrents);
            outputTargets.InitializeTargets();
            Renderer = neurayProvider.Neuray.CreateRenderer(viewManager.SceneName, userSettings.RendererSelection.ToRendererName(), false);
            // Subscribed before any frame is begun, so the first frame already reaches the
            // handler.
            Renderer.FrameReady += RendererOnFrameReady;
            IsInitialized = true;
            renderedFrameCount = 0;
            isComplete = false;
            renderingTime.Reset();
            // The limits are pushed before the first BeginRender, so the first frame already
            // renders under them.
            UpdateSampleCount();
            UpdateIrayErrorThreshhold();

            // Set directly, so starting paused raises no IsPausedChanged.
            IsPaused = startPaused;
            if (!startPaused)
            {
                BeginFrame(true);
            }
        }

        public void Shutdown()
        {
            // Cleared first, so a frame that arrives while the renderer is being cancelled returns
            // at 456 and begins nothing.
            IsInitialized = false;
            renderingTime.Stop();
            if (Renderer != null)
            {
                Renderer.FrameReady -= RendererOnFrameReady;
                Renderer.Cancel(true);
                Renderer.Dispose();
                Renderer = null;
            }
            outputTargets.Shutdown();
            viewManager.Shutdown();
        }

        public void Pause()
        {
            if (!IsInitialized || IsPaused)
            {
                return;
            }
            IsPaused = true;
            renderingTime.Stop();
            // isComplete is left as is, so Unpause can tell whether there is more to render.
            Renderer.Cancel(false);
            IsPausedChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Unpause()
        {
            if (!IsInitialized || !IsPaused)
            {
                return;
            }
            IsPaused = false;
            IsPausedChanged?.Invoke(this, EventArgs.Empty);
            if (!isComplete)
            {
                // Passes false for invalidate, unlike Initialize and Invalidate, which pass true.
                BeginFrame(false);
            }
        }

        /// <summary>
        /// Starts the render over: the frame count and the time begin again at zero.
        /// </summary>
        public void Invalidate()
        {
            if (!IsInitialized)
            {
                return;
            }
            Renderer.Cancel(true);
            renderedFrameCount = 0;
            isComplete = false;
            renderingTime.Reset();
            if (!IsPaused)
            {
                BeginFrame(true);
            }
        }

        public TimeSpan GetElapsedRenderingTime()
        {
            return renderingTime.Elapsed;
        }

        public int GetRenderedFrameCount()
        {
            return renderedFrameCount;
        }

        /// <summary>
        /// The share of the frame count or of the time span done, in percent; a quality has no such
        /// share and gives -1.
        /// </summary>
        public double EstimateCompletionPercentage()
        {
            switch (outputSettings.RefineUntil)
            {
                case RefineUntils.FrameCount:
                    // FrameCount 200 with 50 frames done gives 25; a count of zero or less gives
                    // 100, which avoids dividing by zero, and Math.Min caps the result at 100.
                    return outputSettings.FrameCount <= 0 ? 100.0 : Math.Min(100.0, 100.0 * renderedFrameCount / outputSettings.FrameCount);
                case RefineUntils.TimeLimit:
                    // A two-minute span with 30 seconds elapsed gives 25.
                    return outputSettings.TimeSpan <= TimeSpan.Zero ? 100.0 : Math.Min(100.0, 100.0 * renderingTime.Elapsed.TotalMilliseconds / outputSettings.TimeSpan.TotalMilliseconds);
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Lets the renderer end at the quality of the output settings when they refine until a quality.
        /// </summary>
        public void UpdateIrayErrorThreshhold()
        {
            var options = new Options();
            // Written in every mode, so switching away from a quality limit turns the quality end
            // off again; the quality value itself is always written.
            options.AssignAttribute("progressive_rendering_quality_enabled", outputSettings.RefineUntil == RefineUntils.QualityLevel);
            options.AssignAttribute("progressive_rendering_quality", (float)outputSettings.QualityConstraint);
            ModifyOptions(options);
        }

        /// <summary>
        /// Lets the renderer go on up to the output settings' frame count.
        /// </summary>
        public void UpdateSampleCount()
        {
            var options = new Options();
            // Set from FrameCount even when the limit is a time span or a quality.
            options.AssignAttribute("progressive_rendering_max_samples", outputSettings.FrameCount);
            ModifyOptions(options);
        }

        public void SetRenderConditionsForInline(bool irtInteractiveMode, bool enableDenoiser)
        {
            var options = new Options();
            if (irtInteractiveMode)
            {
                RenderingSettingsCommon.SetIrtFastModeOptions(options);
            }
            else
            {
                RenderingSettingsCommon.SetIrtBeautyModeOptions(options);
            }
            // Availability comes from the user settings on each call, while enabling follows the
            // caller.
            options.AssignAttribute("post_denoiser_available", userSettings.DenoiserInitialized);
            options.AssignAttribute("post_denoiser_enabled", enableDenoiser);
            ModifyOptions(options);
        }

        public void RevertRenderConditionsForInline()
        {
            // Restores only the sample count; the fast or beauty options and the denoiser flags
            // set for inline rendering are not reset here.
            UpdateSampleCount();
        }

        public IEnumerable<IClusterNode> GetReservedVcaNodes()
        {
            return null;
        }

        public bool ReinitializeClusterFromUserSettings()
        {
            return true;
        }

        private void ModifyOptions(Options options)
        {
            // The transaction is disposed, and so ends, as soon as the single options change is
            // made.
            using (var transaction = viewportTransactor.PushNonBroadcastTransaction())
            {
                transaction.ModifyOptions(viewManager.OptionsName, options);
            }
        }

        private void BeginFrame(bool invalidate)
        {
            // Stopwatch.Start has no effect on a running stopwatch; chained frames skip this and
            // call BeginRender at 479 with the stopwatch already running.
            renderingTime.Start();
            Renderer.BeginRender(outputTargets.Target, invalidate);
        }

        /// <summary>
        /// A finished frame is counted, copied and reported; the render then ends at its limit or goes
        /// on with the next frame. Cancelled and failed frames are reported only.
        /// </summary>
        private void RendererOnFrameReady(object sender, FrameReadyEventArgs e)
        {
            // Frames arriving after Shutdown are dropped.
            if (!IsInitialized)
            {
                return;
            }

            if (!e.IsSuccessful)
            {
                // An unsuccessful frame is neither counted nor copied, and no next frame is begun
                // from here.
                FrameRendered?.Invoke(this, new FrameReadyEventArgs(e));
                return;
            }

            renderedFrameCount++;
            // The copy is taken before FrameRendered fires, so handlers already find the new frame
            // in the copy.
            outputTargets.Copy.CopyFromNeuray(outputTargets.Target);
            FrameRendered?.Invoke(this, new FrameReadyEventArgs(e));

            // The renderer's result matters only for a quality limit; the other modes check their
            // own counters.
            if (IsLimitReached(e.Result))
            {
                isComplete = true;
                renderingTime.Stop();
                ImageComplete?.Invoke(this, EventArgs.Empty);
            }
            else if (!IsPaused && IsInitialized)
            {
                // IsPaused and IsInitialized are checked again, because Pause or Shutdown may have
                // run on another thread while this frame rendered.
                Renderer.BeginRender(outputTargets.Target, false);
            }
        }

        private bool IsLimitReached(RenderResult result)
        {
            switch (outputSettings.RefineUntil)
            {
                case RefineUntils.FrameCount:
                    // With FrameCount 100 the render ends on the hundredth successful frame; a
                    // count of zero or less ends it on the first.
                    return renderedFrameCount >= outputSettings.FrameCount;
                case RefineUntils.TimeLimit:
                    return renderingTime.Elapsed >= outputSettings.TimeSpan;
                default:
                    // A quality limit, like any other mode, ends when the renderer reports the
                    // render as Complete.
                    return result == RenderResult.Complete;
            }
        }
    }
}
