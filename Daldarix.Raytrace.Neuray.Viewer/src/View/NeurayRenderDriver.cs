/*
 * Runs a progressive Neuray render loop for a WPF viewer on the dispatcher thread. Data changes
 * come from the document transactor, the viewport transactor and the delayed batch operator, and
 * all of them go to DataChanged, which cancels or debounces the current render. QueueRender then
 * posts DoRender, which applies pending batched edits, picks a preview pixel scale, creates the
 * renderer if needed and begins a frame. The renderer's FrameReady callback copies the image and
 * posts HandleFrameReady, which raises FrameRendered and queues the next iteration until the
 * sample count is reached. A nesting pause counter, an inline-rendering flag and CurrentState gate
 * each step, and user-setting changes either push option transactions or rebuild the renderer and
 * cluster connection.
 */
namespace Daldarix.Raytrace.Neuray.Viewer.View
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Threading;
    using Daldarix.Common.Base.Diagnostics;
    using Daldarix.Common.Base.Exceptions;
    using Daldarix.Common.Base.General;
    using Daldarix.Common.Base.Maths;
    using Daldarix.Common.Base.Renderer;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.Interfaces.Framework;
    using Daldarix.Common.Interfaces.Neuray;
    using Daldarix.Common.Interfaces.Raytrace.Data;
    using Daldarix.Common.Interfaces.Progress;
    using Daldarix.Common.Interfaces.System;
    using Daldarix.LocalizationResources.RenderingResources;
    using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
    using Daldarix.Raytrace.Neuray.Mapper.Mappers;
    using IDelayedBatchOperator = Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IDelayedBatchOperator;
    using Daldarix.Raytrace.Neuray.Mapper.Render;
    using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
    using Daldarix.LorbeTra.Drawing.Interfaces;

    /// <summary>
    /// Deriving from DispatcherObject ties the instance to the thread that constructed it.
    /// VerifyAccess throws when a method is called from any other thread, while DataChanged
    /// re-posts itself to that thread instead.
    /// </summary>
    public class NeurayRenderDriver : DispatcherObject, INeurayRenderDriver
    {
        #region Fields

        private readonly INeurayProvider neurayProvider;
        private readonly INeurayRenderTargets neurayTargets;
        /// <summary>
        /// Receives each finished frame through DoQueue before the driver decides whether to render
        /// another iteration.
        /// </summary>
        private readonly IFrameQueueing frameQueueing;
        private readonly INeurayStatistics neurayStats;
        private readonly INeurayViewManager viewManager;
        /// <summary>
        /// Holds batched edits that DoRender applies before each frame; its InvocationAdded event
        /// counts as a data change.
        /// </summary>
        private readonly IDelayedBatchOperator delayedBatchOperator;
        private readonly IViewportTransactor viewportTransactor;
        private readonly IDocumentTransactor documentTransactor;
        private readonly IUserSettings userSettings;
        private readonly IProgressManager progressManager;
        /// <summary>
        /// Progress job shown while cluster upload events arrive, paired with the single task
        /// below. Both are created together on the first non-rendering upload state and disposed
        /// together once rendering progresses or a Render progress event arrives.
        /// </summary>
        private IProgressState boostUploadProgressState;
        private ProgressTask boostUploadProgressMasterTask;

        /// <summary>
        /// Set while an inline render owns the renderer. QueueRender and DoRender refuse to start
        /// automatic renders while it is true, and DataChanged treats it as permission to proceed.
        /// </summary>
        private bool _isInlineRendering = false;
        /// <summary>
        /// Backing field only; read it through CurrentState, whose getter refreshes it from the
        /// renderer's busy flag.
        /// </summary>
        private RenderingState _currentState = RenderingState.NotReady;
        /// <summary>
        /// Debounce interval for the FastIterations display method: each data change restarts a
        /// timer of this length, and rendering resumes only after 200 ms without further changes.
        /// </summary>
        private const int BlendModeDelayTimerMilliseconds = 200;
        /// <summary>
        /// Nesting counter behind SuppressWaitModeTrigger; it must return to zero before
        /// DataChanged reacts again.
        /// </summary>
        private int suppressCount = 0;

        private bool _previewMode = false;
        private DateTime previewModeResizedAt = DateTime.Now;
        /// <summary>
        /// DoRender leaves preview mode and restores pixel scale 1 once more than this 0.1 s has
        /// passed since the last data change.
        /// </summary>
        private TimeSpan previewModeTimeOut = TimeSpan.FromSeconds(0.1);

        /// <summary>
        /// True until the first preview frame has been set up; that frame reuses
        /// lastPreviewModePixelScale as it is, and adaptation starts from the next one.
        /// </summary>
        private bool _previewModeFirstFrame = true;
        /// <summary>
        /// Preview pixel scale carried across frames and across preview sessions. DoRender raises
        /// or lowers it by one per frame and clamps it to 2..6.
        /// </summary>
        private int lastPreviewModePixelScale = 2;
        /// <summary>
        /// Caller-controlled permission, combined with the user settings in AllowPreviewMode.
        /// </summary>
        private bool _previewModeAllowed = true;

        // For initial render condition, always start paused to avoid expense of rendering before first handshake.
        private int pauseCount = 1;
        /// <summary>
        /// Dirty flag for the cluster video options, set by RenderOptionsChanged and consumed by
        /// UpdateRenderOptions during the next ValidateRenderer.
        /// </summary>
        private bool renderOptionsChanged = false;
        /// <summary>
        /// Created on the first FastIterations data change and reused afterwards; its Tick runs
        /// ReBeginRendering.
        /// </summary>
        private DispatcherTimer waitModeCancelTimer;

        // cached render settings
        private DateTime lastDataChangedAt = DateTime.Now;
        private DateTime lastRenderStarted = DateTime.Now;
        /// <summary>
        /// Wall time from BeginRender to the copied result of the last successful frame that had
        /// iterations. DoRender compares it with the target interactive frame time to choose the
        /// preview pixel scale.
        /// </summary>
        private TimeSpan lastFrameDuration = TimeSpan.Zero;
        private int renderCallsSinceLastDataChange = 0;
        /// <summary>
        /// Set by Invalidate and consumed by the next DoRender, which reapplies the view options
        /// and passes true to BeginRender.
        /// </summary>
        private bool _invalidateNextFrame = false;
        /// <summary>
        /// Starts true so the first cluster render connects. It is cleared inside
        /// InitializeClusterFromUserSettings only when the Iray API is available and initialized.
        /// </summary>
        private bool clusterSettingsChanged = true;
        private ICluster _cluster;

        private static readonly ILog log = LogManager.GetLogger();

        #endregion

        #region Ctors

        /// <summary>
        /// Only stores collaborators and subscribes to user-setting changes. Transaction and batch
        /// subscriptions wait for Initialize, and the settings handler ignores changes until then.
        /// </summary>
        public NeurayRenderDriver( INeurayProvider neurayProvider,
                                    INeurayRenderTargets neurayTargets,
                                    IFrameQueueing frameQueueing,
                                    INeurayStatistics neurayStats,
                                    INeurayViewManager viewManager,
                                    IDelayedBatchOperator delayedBatchOperator,
                                    IViewportTransactor viewportTransactor,
                                    IDocumentTransactor documentTransactor,
                                    IUserSettings userSettings,
                                    IProgressManager progressManager)
        {
            this.neurayProvider = neurayProvider;
            this.userSettings = userSettings;
            this.progressManager = progressManager;
            this.viewportTransactor = viewportTransactor;
            this.delayedBatchOperator = delayedBatchOperator;
            this.viewManager = viewManager;
            this.neurayStats = neurayStats;
            this.frameQueueing = frameQueueing;
            this.neurayTargets = neurayTargets;
            this.documentTransactor = documentTransactor;

            userSettings.PropertyChanged += HandleUserSettingsPropertyChanged;
        }

        #endregion

        #region Properties

        public event EventHandler IsPausedChanged;
        public event EventHandler<ClusterStatusEventArgs> ClusterStatusChanged;

        public RenderingState CurrentState
        {
            get
            {
                // Reading the state also advances it: outside NotReady, a busy renderer forces
                // Rendering, and a Rendering state whose renderer is no longer busy becomes
                // PostRender. So a plain read, as in Cease or QueueRender, can change the stored
                // value.
                if (_currentState != RenderingState.NotReady)
                {
                    if (Renderer != null && Renderer.IsBusy)
                    {
                        _currentState = RenderingState.Rendering;
                    }
                    else if (_currentState == RenderingState.Rendering)
                    {
                        _currentState = RenderingState.PostRender;
                    }
                }
                return _currentState;
            }
            private set { _currentState = value; }
        }

        /// <summary>
        /// Created in ValidateRenderer on first use and released in DestroyRenderer; it is null
        /// between those calls.
        /// </summary>
        public INeurayRenderer Renderer { get; private set; }

        public bool IsInitialized
        {
            // True from Initialize until Shutdown; late callbacks check it so they drop their work
            // during shutdown.
            get { return CurrentState != RenderingState.NotReady; }
        }

        private INeurayApi Neuray
        {
            get
            {
                // Access to the Neuray API is restricted to the owning thread.
                VerifyAccess();
                return neurayProvider.Neuray;
            }
        }

        private bool SuppressWaitModeTrigger
        {
            get { return suppressCount > 0; }
            // Setting true increments and setting false decrements, so true, true, false leaves
            // the count at 1 and suppression still active. Each true must be paired with a false.
            set { suppressCount += value ? 1 : -1; }
        }

        public bool PreviewMode
        {
            get { return _previewMode; }
            // Turning preview on only takes effect while AllowPreviewMode holds; assigning false
            // always clears it.
            set { _previewMode = value && AllowPreviewMode; }
        }

        public bool AllowPreviewMode
        {
            get
            {
                // Preview rendering needs all four conditions: the caller's permission, the
                // Downscaled acceleration mode, a non-cluster renderer and the ProgressiveSamples
                // display method.
                return _previewModeAllowed &&
                    userSettings.InteractivityAccelerationMode == InteractivityAccelerationModes.Downscaled &&
                    userSettings.RendererSelection != RenderingMethodEnum.Cluster &&
                    userSettings.DisplayMethod == DisplayMethodEnum.ProgressiveSamples;
            }
            set
            {
                _previewModeAllowed = value;
                // Re-evaluates the full condition, so disallowing also switches off any active
                // preview. Allowing never turns preview on by itself; DataChanged does that.
                if (!AllowPreviewMode)
                {
                    PreviewMode = false;
                }
            }
        }

        #endregion

        #region User Settings Handling

        private void HandleUserSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes that arrive before Initialize, after Shutdown or while no renderer exists
            // are dropped here. A newly created renderer still gets view and cluster options
            // through ValidateRenderer.
            if (!IsInitialized || Renderer == null)
            {
                return;
            }

            // The handled settings take effect in different ways: some rewrite options at once,
            // others only set flags that ValidateRenderer consumes on the next DoRender.
            if (e.PropertyName == "RendererSelection")
            {
                // Interactive rendering happens through a custom render driver
                if( userSettings.RenderEngine != RenderEngine.Stellar )
                {
                    // Dropping the renderer forces ValidateRenderer to create one with the new
                    // selection on the next DoRender, and the sample-count option is rewritten
                    // from viewManager.GetSampleCount().
                    DestroyRenderer();
                    UpdateSampleCount();
                }

            }
            else if (e.PropertyName == "IRTInteractiveMode")
            {
                // We will cancel the render here, but not destroy it.
                // This will allow the sample buffer to persist between frames.
                if (Renderer != null) Renderer.Cancel(quickStop: true);
                // Invalidate marks the next frame for a view-option refresh, so the next DoRender
                // applies the fast or beauty option set for the new mode.
                Invalidate();
            }
            else if (e.PropertyName.StartsWith("Cluster"))
            {
                // maybe we can add a more granular transaction ID.
                // for now, set up a flag which requires reinitialization.
                clusterSettingsChanged = true;
                // Both flags take effect later: the cluster is reconnected and the video options
                // reapplied only when DoRender reaches ValidateRenderer with the Cluster renderer
                // selected.
                RenderOptionsChanged();
            }
            else if (e.PropertyName == "DenoiserEnabled")
            {
                // Only the enabled flag is rewritten; the other denoiser attributes keep their
                // current values.
                var options = new Options();
                options.AssignAttribute("post_denoiser_enabled", userSettings.DenoiserEnabled);
                using (var transaction = viewportTransactor.PushNonBroadcastTransaction())
                {
                    transaction.ModifyOptions(viewManager.OptionsName, options);
                }
                QueueRender();
            }
            else if (e.PropertyName == "DenoiserInitialized" || (e.PropertyName == "DenoiserPassCount" && userSettings.DenoiserInitialized))
            {
                // A pass-count change only matters once the denoiser is initialized. InitDenoiser
                // rewrites availability, enabled state and start iteration together.
                var options = new Options();
                InitDenoiser(options);
                using (var transaction = viewportTransactor.PushNonBroadcastTransaction())
                {
                    transaction.ModifyOptions(viewManager.OptionsName, options);
                }
                QueueRender();
            }
            else if(e.PropertyName == "FastRenderingSampleCount" || e.PropertyName == "AccurateRenderingSampleCount")
            {
                // The new limit is read back through viewManager.GetSampleCount and written before
                // the render is queued.
                UpdateSampleCount();
                QueueRender();
            }

        }

        /// <summary>
        /// Marks the cluster video options dirty without applying them; UpdateRenderOptions applies
        /// them later and clears the flag.
        /// </summary>
        private void RenderOptionsChanged()
        {
            renderOptionsChanged = true;
        }

        private void UpdateRenderOptions()
        {
            // Does nothing until a renderer exists and something has marked the options dirty. The
            // flag is cleared before applying, so one call applies one batch.
            if( Renderer == null || !renderOptionsChanged)
            {
                return;
            }
            renderOptionsChanged = false;

            if (userSettings.RendererSelection == RenderingMethodEnum.Cluster)
            {
                // Video options are sent only once the cluster reports Connected. Otherwise they
                // are skipped, and the dirty flag has already been cleared.
                if (_cluster != null && _cluster.Status == ClusterStatus.Connected)
                {
                    // Transmission mode and format enums are sent as their lowercase names.
                    Renderer.SetOption("video_mode", userSettings.ClusterTransmissionMode.ToString().ToLower());
                    Renderer.SetOption("video_bitrate", userSettings.ClusterBitrate);
                    Renderer.SetOption("video_framerate", userSettings.ClusterFrameRate);
                    // The lag value is latency times frame rate, truncated by the int cast:
                    // latency 0.5 at 30 gives 15, and 0.25 at 30 gives 7.5, which becomes 7.
                    Renderer.SetOption("video_maxlag", (int)(userSettings.ClusterLatency * userSettings.ClusterFrameRate));
                    Renderer.SetOption("video_format", userSettings.ClusterTransmissionFormat.ToString().ToLower());
                }
            }
            // Statistics restart whenever options are applied, even when the cluster branch was
            // skipped.
            neurayStats.Restart();
        }

        public void UpdateSampleCount()
        {
            // Both attributes go into one non-broadcast transaction on the view's options element.
            // HandleFrameReady compares Renderer.Iterations against the same GetSampleCount value
            // to decide when to stop.
            var options = new Options();
            options.AssignAttribute("progressive_rendering_max_samples", viewManager.GetSampleCount());
            options.AssignAttribute("progressive_rendering_max_time", 100000);
            using (var transaction = viewportTransactor.PushNonBroadcastTransaction())
            {
                transaction.ModifyOptions(viewManager.OptionsName, options);
            }
        }
        #endregion


        #region Neuray Properties & Settings

        /// <summary>
        /// For full render condition changes that don't apply to transactions on the database (like changing 
        /// what options you use, or what semantic you want to render)
        /// </summary>
        private void SetViewOptions()
        {
            // Does nothing before Initialize or while the view manager has no options element
            // name.
            if (IsInitialized && !string.IsNullOrEmpty(viewManager.OptionsName))
            {
                var options = new Options();

                if (userSettings.IRTInteractiveMode)
                {
                    // The mode option set is chosen from the live user setting;
                    // SetViewOptionsForInline makes the same choice from its parameter instead.
                    RenderingSettingsCommon.SetIrtFastModeOptions(options);
                }
                else
                {
                    RenderingSettingsCommon.SetIrtBeautyModeOptions(options);
                }

                // InitDenoiser also pushes its own transaction with the options gathered so far,
                // before the transaction below writes the complete set.
                InitDenoiser(options);

                // QueueRender only starts from Idle. When this runs from DoRender or
                // ValidateRenderer the state is PreRender, so nothing is queued there.
                QueueRender();

                using (var transaction = viewportTransactor.PushNonBroadcastTransaction())
                {
                    transaction.ModifyOptions(viewManager.OptionsName, options);
                }
            }
        }

        private void InitDenoiser(Options options, bool enableDenoiser = false)
        {
            // Availability is always written; the enabled flag and start iteration are written
            // only while the denoiser is initialized.
            options.AssignAttribute("post_denoiser_available", userSettings.DenoiserInitialized);
            if (userSettings.DenoiserInitialized)
            {
                // Passing true forces the denoiser on. Passing false falls back to the user's
                // DenoiserEnabled setting rather than forcing it off.
                options.AssignAttribute("post_denoiser_enabled", enableDenoiser ? enableDenoiser : userSettings.DenoiserEnabled);
                options.AssignAttribute("post_denoiser_start_iteration", userSettings.DenoiserPassCount);
            }

            // Writes the options as they stand at this point, including any mode attributes the
            // caller added first.
            using (var transaction = viewportTransactor.PushNonBroadcastTransaction())
            {
                transaction.ModifyOptions(viewManager.OptionsName, options);
            }
        }

        #endregion


        public void SetRenderConditionsForInline(bool irtInteractiveMode, bool enableDenoiser)
        {
            _isInlineRendering = true; // must set this before changing anything else to prevent it from determining it needs to start rendering

            // Shut down the irt render if it was running. Reason: IRT thinks it needs to be rendering for its UpdateCamera function to actually be able to update the camera view.
            if (userSettings.RenderEngine != RenderEngine.Stellar)
            {
                DestroyRenderer();
            }

            SetViewOptionsForInline(irtInteractiveMode, enableDenoiser);
        }

        public void RevertRenderConditionsForInline()
        {
            // Restores the user's sample limit and marks the next frame for invalidation.
            // Invalidate runs DataChanged while the inline flag is still set, so QueueRender is
            // blocked during this call. A FastIterations debounce timer started there can still
            // fire later, and Cease then drops the state to Idle.
            UpdateSampleCount();
            Invalidate();
            Cease();
            _isInlineRendering = false; // This must be after the other steps above so it won't think it still needs to start rendering.
        }


        private void SetViewOptionsForInline(bool irtInteractiveMode, bool enableDenoiser)
        {
            // Works like SetViewOptions, but the mode and denoiser state come from the parameters
            // and no render is queued.
            if (IsInitialized && !string.IsNullOrEmpty(viewManager.OptionsName))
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

                InitDenoiser(options, enableDenoiser);

                using (var transaction = viewportTransactor.PushNonBroadcastTransaction())
                {
                    transaction.ModifyOptions(viewManager.OptionsName, options);
                }
            }
        }


        #region Data Change Event Handling

        private void delayedBatchOperator_InvocationAdded(object sender, EventArgs e)
        {
            // Each added batched edit is routed through DataChanged, the same way as a transaction
            // completion.
            DataChanged();
        }
        #endregion

        #region FrameRendered Event Handling
        public event EventHandler<FrameReadyEventArgs> FrameRendered;

        private void InvokeFrameRendered(FrameReadyEventArgs e)
        {
            // FrameRendered handlers always run on the owning thread; HandleFrameReady is posted
            // there before it calls this.
            VerifyAccess();
            EventHandler<FrameReadyEventArgs> ev = FrameRendered;
            if (ev != null) ev(this, e);
        }

        #endregion

        #region State Management

        public delegate void FrameReadyDelegate(FrameReadyEventArgs eventArgs);

        /// <summary>
        /// Tells the neurayRenderDriver to start up and do its thing.
        /// </summary>
        /// <param name="startPaused">Should we immediately call the Pause() method?
        /// usually false.</param>
        public void Initialize(bool startPaused)
        {
            VerifyAccess();
            // Subscriptions are made here rather than in the constructor, and Shutdown removes the
            // same three.
            delayedBatchOperator.InvocationAdded += delayedBatchOperator_InvocationAdded;
            documentTransactor.TransactionComplete += documentTransactor_TransactionComplete;
            viewportTransactor.TransactionComplete += viewportTransactor_TransactionComplete;

            // Idle is required before Start so that QueueRender can move the state to PreRender.
            CurrentState = RenderingState.Idle;
            // initial renderer start state
            if (startPaused)
            {
                // Overrides any pause calls made before Initialize, which returned early without
                // counting.
                pauseCount = 1;
            }
            else
            {
                pauseCount = 0;
            }

            if (!startPaused)
            {
                // Start raises IsPausedChanged and queues the first render. When starting paused,
                // nothing is queued until Unpause brings the count to zero.
                Start();
            }
        }

        /// <summary>
        /// Called when shutting down, to handle rendering-engine-specific cleanup
        /// </summary>
        public void Shutdown()
        {
            VerifyAccess();
            // The renderer is destroyed before the state becomes NotReady; DestroyRenderer sets
            // Idle, which the assignment below overrides. Callbacks posted earlier then see
            // IsInitialized false and return.
            DestroyRenderer();
            if (_cluster != null)
            {
                _cluster.StatusChanged -= Handle_ClusterStatusChanged;
                // Both cluster handlers are detached before the connection is disposed.
                if( _cluster is IVcaCluster)
                    (_cluster as IVcaCluster).NodePoolChanged -= Handle_NodePoolChanged;
                _cluster.Dispose();
                _cluster = null;
            }

            CurrentState = RenderingState.NotReady;

            delayedBatchOperator.InvocationAdded -= delayedBatchOperator_InvocationAdded;
            documentTransactor.TransactionComplete -= documentTransactor_TransactionComplete;
            viewportTransactor.TransactionComplete -= viewportTransactor_TransactionComplete;
        }

        /// <summary>
        /// Allows the caller to stop rendering.  Neuray will continue
        /// loading and conversion, but it won't allow final rendering
        /// until the render driver has been put back in the Unpaused state.
        /// </summary>
        public void Pause()
        {
            VerifyAccess();
            // Before Initialize or after Shutdown, pauses are not counted.
            if (!IsInitialized)
            {
                return;
            }

            // Only the step from 0 to 1 cancels rendering and raises IsPausedChanged. Nested
            // pauses just increment, so two Pause calls need two Unpause calls.
            if (pauseCount == 0)
            {
                Cease();
                pauseCount++;
                if (IsPausedChanged != null) IsPausedChanged(this, EventArgs.Empty);
            }
            else
            {
                pauseCount++;
            }
        }

        /// <summary>
        /// Allows the caller to resume rendering.
        /// </summary>
        public void Unpause()
        {
            VerifyAccess();
            if (!IsInitialized)
            {
                return;
            }

            // Extra Unpause calls are logged and ignored, which keeps the count from going
            // negative.
            if (pauseCount == 0)
            {
                log.Warn("Pause count is already 0.");
                return;
            }
            pauseCount--;
            // Rendering restarts only when the last outstanding pause is released.
            if (pauseCount == 0)
            {
                Start();
            }
        }

        public bool IsPaused
        {
            get { return pauseCount > 0; }
        }

        private bool FrameAvailable
        {
            // A frame counts as available once the renderer has completed at least one iteration.
            get { return Renderer != null && Renderer.Iterations > 0; }
        }

        private bool IsPausedAndFrameAvailable
        {
            // A paused driver keeps rendering until the first iteration exists. The render paths
            // check this combination, not IsPaused alone, before they stop.
            get { return IsPaused && FrameAvailable; }
        }

        private void Start()
        {
            VerifyAccess();
            // Raised both on unpause and on the initial start.
            if (IsPausedChanged != null) IsPausedChanged(this, EventArgs.Empty);
            QueueRender();
        }

        private void Cease()
        {
            VerifyAccess();
            log.Debug("Cease called. CurrentState=" + CurrentState);
            if (Renderer != null)
            {
                // check whether we need cancellation:
                if (CurrentState == RenderingState.Rendering
                    || CurrentState == RenderingState.PreRender
                    || CurrentState == RenderingState.PostRender)
                {
                    // Reading CurrentState above may already have turned Rendering into
                    // PostRender. Any of the three active states means a frame may be outstanding,
                    // so it is cancelled without quick stop.
                    Renderer.Cancel(false);
                }
            }
            // Forced to Idle even when there is no renderer, so a later QueueRender can start.
            CurrentState = RenderingState.Idle;
        }

        private void HandleFrameReady(FrameReadyEventArgs eventArgs)
        {
            VerifyAccess();
            if (!IsInitialized)
            {
                log.Info("Shutting down - ignoring HandleFrameReady");
                return;
            }
            // The frame that triggered this call has finished, so the state returns to Idle before
            // deciding whether to continue; QueueRender below can then start again.
            CurrentState = RenderingState.Idle;
            // Once the driver is paused and a frame is shown, the result is neither counted in
            // statistics nor forwarded to listeners.
            if (IsPausedAndFrameAvailable)
            {
                return;
            }
            // Update statistics
            if (neurayStats != null)
            {
                // Overwrites the stored exception with this frame's value; DoRender refuses to
                // start while it is non-null.
                neurayStats.Exception = eventArgs.Exception;
            }

            if (Renderer != null && neurayStats != null)
            {
                neurayStats.FrameUpdate(Renderer.Iterations, eventArgs.ImageUnchanged);
            }

            // Listeners receive a new FrameReadyEventArgs built from the renderer's arguments.
            InvokeFrameRendered(new FrameReadyEventArgs(eventArgs));

            if (userSettings.DisplayMethod == DisplayMethodEnum.Interactive)
            {
                return; // do nothing - rendering done by this point.
            }

            // The loop continues only for ProgressiveSamples, or for FastIterations while the
            // debounce timer is idle. While the timer runs, ReBeginRendering restarts rendering
            // when it fires.
            if (userSettings.DisplayMethod != DisplayMethodEnum.ProgressiveSamples
                && (userSettings.DisplayMethod != DisplayMethodEnum.FastIterations
                || (waitModeCancelTimer != null && waitModeCancelTimer.IsEnabled)))
            {
                return; // do nothing - the transition back from IDLE will be handled by ReBeginRendering
            }

            // The frame goes to the frame queue before the next iteration is decided, unless the
            // driver is paused with a frame.
            DoQueue();

            // With a sample limit of 100, reaching 100 iterations ends the loop at Idle. At 99
            // iterations, a normal result queues another DoRender.
            if (Renderer != null && Renderer.Iterations >= viewManager.GetSampleCount())
            {
                CurrentState = RenderingState.Idle;
            }
            else if (eventArgs.Result != RenderResult.Cancelled
                && eventArgs.Result != RenderResult.Error)
            {
                QueueRender();
            }
            else // something stopped the rendering early (like cancel, or an exception)
            {
                CurrentState = RenderingState.Idle;
            }
        }
        #endregion

        #region Data Change Event Handling

        private void viewportTransactor_TransactionComplete(object sender, EventArgs e)
        {
            DataChanged();
        }

        private void documentTransactor_TransactionComplete(object sender, EventArgs e)
        {
            DataChanged();
        }

        private void DataChanged()
        {
            // we're going to be editing a DispatcherTimer, and we need to make sure that happens on the UI thread with
            // which it was created.  So if we're getting called from a NonUIThread, we'll call Begininvoke and return ourselves.
            if (!CheckAccess())
            {
                // When raised on another thread, the call is re-posted to the dispatcher and the
                // rest runs later on the owning thread.
                Dispatcher.BeginInvoke(new Action(DataChanged));
                return;
            }

            if (!IsInitialized)
            {
                log.Info("Shutting Down - ignoring data change");
                return;
            }

            // Changes raised while DoRender applies batched edits are ignored, so applying them
            // does not cancel the render about to start.
            if (SuppressWaitModeTrigger)
            {
                return;
            }

            // Timestamps are taken before the early returns below. A change that does not restart
            // rendering still extends the preview timeout that DoRender measures.
            renderCallsSinceLastDataChange = 0;
            lastDataChangedAt = DateTime.Now;
            // Toggle the preview mode flag
            if (AllowPreviewMode)
            {
                // Within preview, a change only restarts rendering once the view has refined back
                // to pixel scale 1. At coarser scales it returns early and the running preview
                // frame continues.
                if (!PreviewMode)
                {
                    // The first change after full-resolution rendering enters preview. The
                    // following DoRender takes the scale from lastPreviewModePixelScale without
                    // adapting it.
                    PreviewMode = true;
                    _previewModeFirstFrame = true;
                }
                else if (neurayTargets.PixelScale == 1)
                {
                    // Do nothing; we're far enough into rendering to allow data changes to restart it.
                }
                else
                {
                    // Wait until we've refined to full resolution
                    return;
                }
            }
            else if (FrameAvailable || Renderer == null || _isInlineRendering)
            {
                // Do nothing; we're far enough into rendering to allow data changes to restart it.
            }
            else // Wait until we're done rendering to restart
            {
                // Without preview, a change that arrives before the first iteration is dropped
                // while a renderer exists. Once a frame exists, when there is no renderer, or when
                // inline, it goes through.
                return;
            }


            if (Renderer != null && !_isInlineRendering && userSettings.RendererSelection != RenderingMethodEnum.Cluster)
            {
                // The running frame is stopped quickly so the new data is picked up; inline
                // renders and cluster renders are left running.
                Renderer.Cancel(quickStop: true);
            }

            neurayStats.Restart();
            // A paused driver with a frame keeps that frame and starts nothing.
            if (IsPausedAndFrameAvailable)
            {
                return;
            }

            if (userSettings.DisplayMethod == DisplayMethodEnum.FastIterations)
            {
                if (waitModeCancelTimer == null)
                {
                    // This DispatcherTimer constructor starts the timer immediately, so the first
                    // change also begins the 200 ms wait.
                    waitModeCancelTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(BlendModeDelayTimerMilliseconds),
                                                    DispatcherPriority.Background, ReBeginRendering, Dispatcher);
                }
                else
                {
                    // Stopping and starting restarts the full interval: changes every 100 ms keep
                    // postponing ReBeginRendering until they pause for 200 ms.
                    waitModeCancelTimer.Stop();
                    waitModeCancelTimer.Start();
                }
            }
            else if (userSettings.DisplayMethod == DisplayMethodEnum.ProgressiveSamples)
            {
                // Other display methods, such as Interactive, do not restart rendering from here.
                QueueRender();
            }
        }


        /// <summary>
        /// Invalidates all rendering data and cancels the current render.
        /// </summary>
        public void Invalidate()
        {
            DataChanged();
            // The flag is set after DataChanged returns, and any DoRender it posted runs later and
            // still sees the flag. That DoRender reapplies SetViewOptions and passes true to
            // BeginRender.
            _invalidateNextFrame = true;
        }

        private void ReBeginRendering(object sender, EventArgs e)
        {
            VerifyAccess();
            neurayStats.Restart();
            // The timer is stopped so it ticks once per debounce, until the next DataChanged
            // restarts it.
            waitModeCancelTimer.Stop();
            QueueRender();
        }
        #endregion

        #region Render Event Handling

        private void QueueRender()
        {
            // we don't want to start auto rendering if inline rendering.  Inline Renderings are user-initiated.
            if (CurrentState == RenderingState.Idle && !_isInlineRendering)
            {
                // PreRender marks a render as pending, so further QueueRender calls before
                // DoRender runs are ignored and only one DoRender is posted.
                CurrentState = RenderingState.PreRender;
                // Posting instead of calling lets the current handler return first; DoRender runs
                // later on the dispatcher.
                Dispatcher.BeginInvoke(new VoidDelegate(DoRender));
            }
        }

        private void DoQueue()
        {
            VerifyAccess();
            // Skips the frame queue when the driver is paused with a frame, and returns to Idle.
            if (IsPausedAndFrameAvailable)
            {
                CurrentState = RenderingState.Idle;
                return;
            }
            frameQueueing.QueueFrame();
        }

        private void DoRender()
        {
            VerifyAccess();
            if (!IsInitialized)
            {
                log.Info("Shutting down - ignoring DoRender");
                return;
            }
            if (_isInlineRendering)
            {
                return;  // this happens when anything triggers a DoRender (like suspending due to waiting for scene to load) just after we go inline rendering.
            }
            // A busy renderer means a frame is already running; the state is left unchanged, so
            // that frame's FrameReady continues the loop.
            if (Renderer != null && Renderer.IsBusy)
            {
                log.Error("Renderer busy.");
                return;
            }

            // don't start rendering if there's an error.  We'll try again after data changes.
            if (neurayStats.Exception != null)
            {
                CurrentState = RenderingState.Idle;
                return;
            }
            // Each of these early exits returns to Idle, so a later QueueRender can post DoRender
            // again.
            if (IsPausedAndFrameAvailable)
            {
                CurrentState = RenderingState.Idle;
                return;
            }
            // The render targets must exist before a frame can be drawn into NormalModeTarget.
            if (!neurayTargets.IsInitialized)
            {
                CurrentState = RenderingState.Idle;
                return;
            }

            // The counter is raised only around this call, so changes from any other source still
            // cancel or restart rendering.
            SuppressWaitModeTrigger = true;
            delayedBatchOperator.ExecuteInvocations();
            SuppressWaitModeTrigger = false;

            if (PreviewMode)
            {
                // More than 0.1 s since the last change ends preview; this check runs before any
                // scale adaptation.
                if (DateTime.Now - lastDataChangedAt > previewModeTimeOut)
                {
                    PreviewMode = false;
                    neurayTargets.PixelScale = 1;
                }
                else if (Renderer != null && Renderer.Iterations >= 5)
                {
                    // don't start adjusting the pixel scale first thing, because there could be
                    // iterations that are taking place quickly to 
                }
                else
                {
                    if (!_previewModeFirstFrame)
                    {
                        // The framerate is floored at 1 to avoid division by zero; at 10 frames
                        // per second the target frame time is 0.1 s.
                        var targetInteractiveFramerate = Math.Max(userSettings.InteractiveFramerate, 1);
                        var targetInteractiveFrameTime = 1.0 / targetInteractiveFramerate;
                        var frameTime = lastFrameDuration.TotalSeconds;

                        // The idea here is to use half resolution if at all frames take more than 1.5x
                        // more time than the desired interactive rendering duration, but drop back to full
                        // resolution
                        if (frameTime > targetInteractiveFrameTime * 1.5)
                        {
                            // With a 0.1 s target, a 0.2 s frame exceeds 0.15 s and coarsens the
                            // scale from 2 to 3. A 0.03 s frame is under 0.04 s and refines it by
                            // one, and anything between leaves it unchanged.
                            lastPreviewModePixelScale += 1;
                        }
                        if (frameTime < targetInteractiveFrameTime * 0.4f)
                        {
                            lastPreviewModePixelScale -= 1;
                        }
                        // Clamped to 2..6, so preview never renders at full resolution; scale 1 is
                        // set only when preview ends.
                        lastPreviewModePixelScale = MathHelpers.Clamp(lastPreviewModePixelScale, 2, 6);

                        neurayTargets.PixelScale = lastPreviewModePixelScale;
                        previewModeResizedAt = DateTime.Now;
                    }
                    else
                    {
                        // The first preview frame reuses the stored scale unchanged.
                        neurayTargets.PixelScale = lastPreviewModePixelScale;
                    }
                    // Cleared on both branches, so adaptation begins with the second preview
                    // frame.
                    _previewModeFirstFrame = false;
                }
            }
            else
            {
                neurayTargets.PixelScale = 1;
            }

            IRenderTarget renderTarget = neurayTargets.NormalModeTarget;

            // Creates the renderer on first use or after DestroyRenderer, and reconnects the
            // cluster if its settings changed.
            ValidateRenderer();

            neurayStats.FrameStarted();
            // Start time for lastFrameDuration, measured until RendererOnFrameReady has copied the
            // result.
            lastRenderStarted = DateTime.Now;

            if (_invalidateNextFrame)
            {
                // In this state, the QueueRender call inside SetViewOptions does nothing, so only
                // the options are applied.
                SetViewOptions();
            }
            Renderer.BeginRender(renderTarget, _invalidateNextFrame);
            // Cleared after use, so each Invalidate call affects one frame.
            _invalidateNextFrame = false;

            renderCallsSinceLastDataChange++;
        }

        private void ValidateRenderer()
        {
            if (userSettings.RendererSelection == RenderingMethodEnum.Cluster)
            {
                if (clusterSettingsChanged)
                {
                    // Reconnecting first destroys any existing renderer, so the null check below
                    // creates a fresh one.
                    InitializeClusterFromUserSettings();
                    UpdateRenderOptions();
                }
            }

            if (Renderer == null)
            {
                neurayStats.Restart();
                // this will throw an exception if they don't have the right license
                Renderer = Neuray.CreateRenderer(viewManager.SceneName, userSettings.RendererSelection.ToRendererName(), false, null);
                // Renderer events are attached only here and removed in DestroyRenderer, so each
                // renderer instance is subscribed once.
                Renderer.FrameReady += RendererOnFrameReady;
                Renderer.RenderEvent += RendererOnEvent;
                // A new renderer receives all cluster video options and view options, not just the
                // ones that changed.
                RenderOptionsChanged();
                SetViewOptions();
            }

            // Runs on every DoRender but applies nothing unless the options are dirty.
            UpdateRenderOptions();
        }

        private void DestroyRenderer()
        {
            if (Renderer != null)
            {
                Renderer.FrameReady -= RendererOnFrameReady;
                Renderer.RenderEvent -= RendererOnEvent;
                // Events are detached before cancelling, so a FrameReady raised by the
                // cancellation does not reach this driver.
                Renderer.Cancel(quickStop: true);
                Renderer.Dispose();
                Renderer = null;
                // Idle lets the next QueueRender start a render, which creates a new renderer.
                CurrentState = RenderingState.Idle;
            }
        }

        private void RendererOnFrameReady(object sender, FrameReadyEventArgs e)
        {
            if (!IsInitialized)
            {
                log.Warn( "Not Initialized - ignoring frame ready" );
                return;
            }

            // If the frame is aborted due to a robust repair, queue again because robust may
            // have changed stuff.
            if (e.Result == RenderResult.Cancelled)
            {
                // A cancelled frame is restarted directly and skips HandleFrameReady, so listeners
                // see no FrameRendered and statistics are not updated for it.
                CurrentState = RenderingState.Idle;
                QueueRender();
                return;
            }

            if (!e.IsSuccessful && _cluster != null && e.Exception != null)
            {
                // Bridge connection errors are mapped to connection statuses. Other error codes
                // leave the status unchanged but still raise ClusterStatusChanged.
                if (e.Exception.ErrorCode == RendererErrorCodeEnum.BridgeConnectionError
                    || e.Exception.ErrorCode == RendererErrorCodeEnum.BridgeVideoError)
                {
                    neurayStats.ConnectionStatus = ConnectionStatus.Error;
                }
                else if (e.Exception.ErrorCode == RendererErrorCodeEnum.BridgeServerUnresponsive)
                {
                    neurayStats.ConnectionStatus = ConnectionStatus.Timeout;
                }
                else if (e.Exception.ErrorCode == RendererErrorCodeEnum.BridgeStreamingDisabled)
                {
                    neurayStats.ConnectionStatus = ConnectionStatus.Refused;
                }
                if (ClusterStatusChanged != null)
                {
                    ClusterStatusChanged(this, new ClusterStatusEventArgs(e.Exception.ErrorCode));
                }
            }

            // If sufficient refinement has been done
            if ( e.IsSuccessful && neurayTargets != null && neurayTargets.NormalModeCopy != null )
            {
                // The first successful frame with a cluster marks the connection as Connected.
                if (_cluster != null && neurayStats.ConnectionStatus != ConnectionStatus.Connected)
                {
                    neurayStats.ConnectionStatus = ConnectionStatus.Connected;
                    if( ClusterStatusChanged != null && e.Exception != null)
                        ClusterStatusChanged(this, new ClusterStatusEventArgs(e.Exception.ErrorCode));
                }

                if (Renderer.Iterations > 0)
                {
                    // Copy result colors to a place where we can view them.
                    neurayTargets.NormalModeCopy.CopyFromNeuray(neurayTargets.NormalModeTarget);
                    // Only frames that produced iterations are timed, and the copy time is
                    // included.
                    lastFrameDuration = DateTime.Now - lastRenderStarted;
                }
            }

            // Everything after the copy runs on the dispatcher thread in HandleFrameReady.
            Dispatcher.BeginInvoke(new FrameReadyDelegate(HandleFrameReady), e);
        }

        private void RendererOnEvent(object sender, EventArgs e)
        {
            if (neurayStats != null)
            {
                // Progress events update the status text, the upload byte counters and the
                // progress job.
                var rpe = e as RenderProgressEventArgs;
                if (rpe != null)
                {
                    if (rpe.Kind == Common.Base.Renderer.RenderProgressEventArgs.ProgressEnum.Upload)
                    {
                        neurayStats.Status = RenderingOptionsResource.NeurayRenderDriver_Uploading_data_for_Cluster_rendering_StatusMessage;

                        RenderProgressEventArgs.BridgeUploadStateEnum newState = RenderProgressEventArgs.BridgeUploadStateEnum.An_Undefined_State;
                        // The event value carries a bridge message tag. Tags not listed leave the
                        // state undefined, which still counts as uploading below.
                        switch ((int)rpe.Value)
                        {
                            case (int)RenderProgressEventArgs.BridgeMessageTags.BM_CMD_NEW_SCENE:
                            case (int)RenderProgressEventArgs.BridgeMessageTags.BM_CMD_NEW_SHARED_FILE:
                            case (int)RenderProgressEventArgs.BridgeMessageTags.BM_CMD_NEW_CLIENT_DATA:
                                newState = RenderProgressEventArgs.BridgeUploadStateEnum.Begin_uploading_graph;
                                // A new scene, shared file or client data restarts the byte
                                // counters for the new upload.
                                neurayStats.BridgeUploadTotalBytesToSend = 0;
                                neurayStats.BridgeUploadTotalBytesSent = 0;
                                break;
                            case (int)RenderProgressEventArgs.BridgeMessageTags.BM_CMD_MODIFY_GRAPH:
                                newState = RenderProgressEventArgs.BridgeUploadStateEnum.Uploading_graph;
                                break;
                            case (int)RenderProgressEventArgs.BridgeMessageTags.BM_CMD_RENDER_COMMAND:
                                newState = RenderProgressEventArgs.BridgeUploadStateEnum.Handshake_ack_received;
                                break;
                            case (int)RenderProgressEventArgs.BridgeMessageTags.BM_MSG_RENDERING:
                                newState = RenderProgressEventArgs.BridgeUploadStateEnum.Render_progressing;
                                break;
                        }
                        // Reaching Render_progressing ends the upload, so the progress job is
                        // disposed. Any other state creates the job once and keeps it.
                        if (newState == RenderProgressEventArgs.BridgeUploadStateEnum.Render_progressing)
                        {
                            if (boostUploadProgressMasterTask != null)
                            {
                                boostUploadProgressMasterTask.Dispose();
                            }
                            boostUploadProgressMasterTask = null;
                            if (boostUploadProgressState != null)
                            {
                                boostUploadProgressState.Dispose();
                            }
                            boostUploadProgressState = null;
                        }
                        else
                        {
                            if (boostUploadProgressState == null)
                            {
                                boostUploadProgressState = progressManager.CreateJob(RenderingOptionsResource.NRD_BoostUpload, ProgressCategories.Render);
                                boostUploadProgressMasterTask = boostUploadProgressState.CreateTask(1.0f, RenderingOptionsResource.NRD_BoostUpload);
                                boostUploadProgressMasterTask.SuppressSubtaskDescriptions = true;
                            }
                        }
                        log.Info("Boost now in upload state " + newState + ".");
                        neurayStats.BridgeUploadState = newState;

                        if (neurayStats.BridgeUploadState != RenderProgressEventArgs.BridgeUploadStateEnum.Render_progressing)
                        {
                            neurayStats.ConnectionStatus = ConnectionStatus.Uploading;
                        }
                        else
                        {
                            neurayStats.ConnectionStatus = ConnectionStatus.Connected;
                        }
                    }
                    else if (rpe.Kind == Common.Base.Renderer.RenderProgressEventArgs.ProgressEnum.BridgeTotalBytesToSend)
                    {
                        log.Info("Boost in upload state " + neurayStats.BridgeUploadState + ": TotalBytesToSend is now " + rpe.Value);
                        neurayStats.BridgeUploadTotalBytesToSend = (int)(rpe.Value);
                        if (neurayStats.BridgeUploadTotalBytesToSend > 0 && boostUploadProgressMasterTask != null)
                        {
                            // Progress is bytes sent divided by bytes to send, clamped to 0..1:
                            // 250 of 1000 gives 0.25. A zero total is skipped, which avoids
                            // dividing by zero.
                            boostUploadProgressMasterTask.SetProgress(MathHelpers.Clamp((float)neurayStats.BridgeUploadTotalBytesSent / (float)neurayStats.BridgeUploadTotalBytesToSend, 0, 1));
                        }
                    }
                    else if (rpe.Kind == Common.Base.Renderer.RenderProgressEventArgs.ProgressEnum.BridgeTotalBytesSent)
                    {
                        log.Info("Boost in upload state " + neurayStats.BridgeUploadState + ": TotalBytesSent is now " + rpe.Value);
                        neurayStats.BridgeUploadTotalBytesSent = (int)(rpe.Value);
                        if (neurayStats.BridgeUploadTotalBytesToSend > 0 && boostUploadProgressMasterTask != null)
                        {
                            // Same ratio as above, updated from the sent count.
                            boostUploadProgressMasterTask.SetProgress(MathHelpers.Clamp((float)neurayStats.BridgeUploadTotalBytesSent / (float)neurayStats.BridgeUploadTotalBytesToSend, 0, 1));
                        }
                    }
                    else if (rpe.Kind == RenderProgressEventArgs.ProgressEnum.Render)
                    {
                        // A Render progress event ends the upload phase: status and progress are
                        // cleared and the upload job is disposed. The connection becomes Connected
                        // only if no error is recorded.
                        neurayStats.Status = null;
                        neurayStats.Progress = 0;
                        if (neurayStats.Exception == null)
                        {
                            neurayStats.ConnectionStatus = ConnectionStatus.Connected;
                        }
                        if (boostUploadProgressMasterTask != null)
                            boostUploadProgressMasterTask.Dispose();
                        boostUploadProgressMasterTask = null;
                        if (boostUploadProgressState != null)
                            boostUploadProgressState.Dispose();
                        boostUploadProgressState = null;
                    }
                }

                var lea = e as LogEventArgs;
                if (lea != null)
                {
                    if (lea.Level == MessageLevel.Info)
                    {
                        // The connection status is inferred from substrings of info and error log
                        // messages. Unmatched info messages leave it unchanged, while every error
                        // message sets a status.
                        if (lea.Message.Contains("Connecting to remote"))
                        {
                            neurayStats.ConnectionStatus = ConnectionStatus.Connecting;
                        }
                        else if (lea.Message.Contains("Successfully started"))
                        {
                            neurayStats.ConnectionStatus = ConnectionStatus.Connected;
                        }
                        else if (lea.Message.Contains("Removed session"))
                        {
                            neurayStats.ConnectionStatus = ConnectionStatus.Inactive;
                        }
                    }
                    else if (lea.Level == MessageLevel.Error)
                    {
                        if (lea.Message.Contains("Timeout"))
                        {
                            neurayStats.ConnectionStatus = ConnectionStatus.Timeout;
                        }
                        else if (lea.Message.Contains("refused"))
                        {
                            neurayStats.ConnectionStatus = ConnectionStatus.Refused;
                        }
                        else
                        {
                            neurayStats.ConnectionStatus = ConnectionStatus.Error;
                        }
                        // Error messages also record the renderer's last error, which stops
                        // DoRender from starting new frames while it is set.
                        neurayStats.Exception = Renderer.LastError;
                    }
                    // All log events are forwarded to the statistics, whatever their level.
                    neurayStats.Message(lea);
                }
            }
        }

        #endregion

        public bool ReinitializeClusterFromUserSettings()
        {
            // Public entry point that reconnects immediately rather than waiting for the next
            // DoRender.
            return InitializeClusterFromUserSettings();
        }

        private bool InitializeClusterFromUserSettings()
        {
            if (_cluster != null)
            {
                // An existing connection is torn down first: the renderer is destroyed, the
                // handlers are detached and the cluster is disposed.
                DestroyRenderer();
                log.Debug(string.Format("Disconnecting from existing cluster."));

                if (_cluster is IVcaCluster)
                    (_cluster as IVcaCluster).NodePoolChanged -= Handle_NodePoolChanged;

                _cluster.StatusChanged -= Handle_ClusterStatusChanged;
                _cluster.Dispose();
            }

            _cluster = null;

            // Clustering needs the Iray API. Without it, or before initialization, nothing is
            // connected, the result is true, and clusterSettingsChanged stays set so a later
            // ValidateRenderer retries.
            var irayApi = neurayProvider.Neuray as IIrayApi;
            if (irayApi != null && neurayProvider.IsInitialized)
            {
                // Cleared before connecting, so ValidateRenderer does not retry a failed
                // connection until a Cluster setting changes or
                // ReinitializeClusterFromUserSettings is called.
                clusterSettingsChanged = false;
                IClusterManager clusterManager = irayApi.ClusterManager;
                string address = userSettings.ClusterAddress;
                // An empty address means no cluster: listeners are notified with the Other code,
                // and the call reports success.
                if( string.IsNullOrEmpty(address))
                {
                    if (ClusterStatusChanged != null)
                    {
                        ClusterStatusChanged(this, new ClusterStatusEventArgs(RendererErrorCodeEnum.Other));
                    }
                    return true;
                }

                if (userSettings.IsVcaCluster)
                {
                    // VCA connections use credentials and report node pool changes; bridge
                    // connections only need the address.
                    _cluster = clusterManager.CreateVcaConnection(
                        address,
                        userSettings.ClusterUsername,
                        userSettings.ClusterPassword);
                    (_cluster as IVcaCluster).NodePoolChanged += Handle_NodePoolChanged;
                }
                else
                {
                    _cluster = clusterManager.CreateBridgeConnection(
                        address,
                        null);
                }

                // Marks the video options dirty so UpdateRenderOptions sends them once the cluster
                // reports Connected.
                RenderOptionsChanged();

                // The status handler is attached only after a successful Connect. On failure the
                // connection is disposed, listeners are notified, and the result is false.
                if (_cluster.Connect(userSettings.MaxClusterNodesToReserve))
                {
                    log.Debug(string.Format("Successfully connectied to cluster {0} @ {1}", userSettings.ClusterUsername, userSettings.ClusterAddress));
                    _cluster.StatusChanged += Handle_ClusterStatusChanged;
                    if (ClusterStatusChanged != null)
                    {
                        ClusterStatusChanged(this, new ClusterStatusEventArgs(RendererErrorCodeEnum.Other));
                    }

                    return true;
                }
                log.Debug(string.Format("Failed to connect to cluster {0} @ {1}", userSettings.ClusterUsername, userSettings.ClusterAddress));
                _cluster.StatusChanged -= Handle_ClusterStatusChanged;
                _cluster.Dispose();
                _cluster = null;
                if (ClusterStatusChanged != null)
                {
                    ClusterStatusChanged(this, new ClusterStatusEventArgs(RendererErrorCodeEnum.Other));
                }
                return false;
            }

            return true;
        }

        private void Handle_ClusterStatusChanged(object sender, EventArgs e)
        {
            // Both cluster events are forwarded with the Other code.
            if( ClusterStatusChanged != null)
            {
                ClusterStatusChanged(this, new ClusterStatusEventArgs(RendererErrorCodeEnum.Other));
            }
        }

        private void Handle_NodePoolChanged(object sender, EventArgs e)
        {
            if (ClusterStatusChanged != null)
            {
                ClusterStatusChanged(this, new ClusterStatusEventArgs(RendererErrorCodeEnum.Other));
            }
        }

        public ConnectionStatus ClusterConnectionStatus
        {
            get
            {
                if( _cluster == null )
                {
                    return ConnectionStatus.Inactive;
                }
                // A connected cluster defers to the statistics for finer detail such as Uploading
                // or Timeout. NotConnected is reported as Connecting, and any other status as
                // Error.
                switch (_cluster.Status)
                {
                    case ClusterStatus.Connected:
                        return neurayStats.ConnectionStatus;
                    case ClusterStatus.Error:
                        return ConnectionStatus.Error;
                    case ClusterStatus.NotConnected:
                        return ConnectionStatus.Connecting;
                }
                return ConnectionStatus.Error;
            }
        }

        /// <summary>
        /// If we are connected to a VCA cluster, gets all reserved nodes.  
        /// If we're not connected to a VCA cluster, returns null.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IClusterNode> GetReservedVcaNodes()
        {
            if( _cluster is IVcaCluster)
            {
                return (_cluster as IVcaCluster).GetReservedNodes();
            }
            return null;
        }
    }
}
