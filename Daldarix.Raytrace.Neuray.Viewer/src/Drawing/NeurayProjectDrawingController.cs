/*
 * Draws a project viewport into a D3DImage. Each frame shows a raster view, a Neuray render view,
 * or a timed blend from raster to render. Once a control is set, the controller registers with
 * frame queueing. OnBuiltUp subscribes to document, animation, selection, editing-state and
 * user-settings events so that they queue frames, and OnTearingDown removes those subscriptions.
 * DoDrawing picks a display state, builds a matching drawing strategy from the project drawing
 * manager's bridge context, and draws through the drawing manager. It then marks the whole image
 * dirty. A dispatcher timer can later queue supersampled accumulation passes for raster frames,
 * and blending frames queue themselves again.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Daldarix.LorbeTra.Drawing;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Graphics.Interfaces.Asset;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Selection;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Controls;
using Microsoft.Practices.ObjectBuilder;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.ObjectPanarchy.Panarchy;
using System.ComponentModel;

namespace Daldarix.Raytrace.Neuray.Viewer.Drawing
{
    public class NeurayProjectDrawingController : DispatcherObject, IDrawController, IProjectViewDrawingControllerSettings, IBuilderAware
	{
        private static readonly ILog log = LogManager.GetLogger();

        /// <summary>
        /// Display state chosen by the latest DoDrawing call. After the try/finally it decides
        /// whether that frame queues another one.
        /// </summary>
        private NeurayDisplayState currentState;
        private readonly INeurayRenderTargets neurayTargets;
        private readonly IUserSettings userSettings;
        private readonly IComposerProductSettings productSettings;
        private readonly IAnimationChanges animationChanges;
        private readonly IAnimationAssetAccessor animationAssetAccessor;
        private readonly IDrawingManager drawingManager;
        private readonly IFrameQueueing frameQueueing;
        private readonly IProjectDrawingManager projectDrawingManager;
        private readonly IAnimationSelections animationSelections;
        private readonly IProjectCurrents projectCurrents;
        private readonly IAnimationCurrents animationCurrents;
        private readonly IProjectDocument projectDocument;
        private readonly IChanges changes;
        private readonly IGlobalDrawingSettings globalDrawingSettings;
        private readonly IProjectAssetAcquisitionManager projectAssetAcquisitionManager;
        private readonly INeurayStatistics neurayStatistics;
        private readonly INeurayDrawingToolkit neurayDrawingToolkit;
        private readonly IInterfaceEditingState interfaceEditingState;

        /// <summary>
        /// Reads the pixel bounds of the current control, so a control must be set first. Assigned
        /// values are ignored.
        /// </summary>
        public Rect ViewportTarget { get { return drawControl.PixelBounds; } set { } }
        private IDrawControl drawControl;
        public IDrawControl DrawControl { get { return this.drawControl; } }
        /// <summary>
        /// When false, DoDrawing returns at once without touching the control or the image.
        /// </summary>
        public bool EnableDrawing { private get; set; }
        public IBaseDataModel DropTargetHighlight { private get; set; }
        public Daldarix.Common.Graphics.Material.UserMaterial DropTargetHighlightMaterial { private get; set; }
        public Daldarix.Common.Asset.Direct3DWrapper.TextureSet DropTargetHighlightMaterialTextures { private get; set; }
        /// <summary>
        /// Number of accumulation passes already drawn for the current raster view. The first pass
        /// of a series uses Clear mode, and later passes use averaging.
        /// </summary>
        public int CurrentAccumulationFrame { get; set; }
        public bool NextRasterFrameUseAccumulation { get; set; }
        /// <summary>
        /// Forces the next raster frame to accumulate, starting from pass zero.
        /// </summary>
        public void DoManualNextRasterAccum() { NextRasterFrameUseAccumulation = true; CurrentAccumulationFrame = 0; }
        public Guid DropTargetHighlightMaterialNodeGuid { private get; set; }

        /// <summary>
        /// FrameCount of the Neuray target at the last frame that displayed or rasterized; -1 means
        /// none is recorded. Rendering and Blending skip drawing while the target still reports
        /// this count, so an unchanged render is not drawn again.
        /// </summary>
        private int staleFrameCount = -1;
        /// <summary>
        /// Weight kept away from the Neuray textures during blending. The strategy receives 1 -
        /// blendCoeff, so 1 means all raster and 0 means all render.
        /// </summary>
        private float blendCoeff = 1.0f;
        /// <summary>
        /// Set once a draw produced a device context and the VRAM cleaning handler was attached. It
        /// gates the dirty-rect marking in DoDrawing's finally block, and DeviceContextCleaningVram
        /// clears it.
        /// </summary>
        private bool d3DImageBackbufferInitialized = false;
        /// <summary>
        /// Remembers whether the previous selection held a cut plane or decal. That way deselecting
        /// one still requests a statistics-updating frame.
        /// </summary>
        private bool previouslyAnyObjectsVisibleWhenSelected = false;
        /// <summary>
        /// Created on first use by StartTimerForAccumulatedRaster and reused for every later delay.
        /// </summary>
        private DispatcherTimer timedAccumulationTimer = null;

        /// <summary>
        /// Set in the constructor. It enables the second, deferred dirty-rect marking after each
        /// displayed frame.
        /// </summary>
        private bool d3dImageHackEnabled;

        public NeurayProjectDrawingController(
            IDrawingManager drawingManager,
            IFrameQueueing frameQueueing,
			IProjectDrawingManager projectDrawingManager,
            IProjectCurrents projectCurrents,
            INeurayRenderTargets neurayTargets,
            IGlobalDrawingSettings globalDrawingSettings,
			IProjectDocument projectDocument,
			IChanges changes,
            INeurayStatistics neurayStatistics,
            INeurayDrawingToolkit neurayDrawingToolkit,
            IInterfaceEditingState interfaceEditingState,
            ISystemInfo systemInfo,
            IProjectAssetAcquisitionManager projectAssetAcquisitionManager,
            IUserSettings userSettings,
            IAnimationCurrents animationCurrents,
            IAnimationSelections animationSelections,
            IAnimationAssetAccessor animationAssetAccessor,
            IAnimationChanges animationChanges,
            IComposerProductSettings productSettings)
        {
            this.neurayTargets = neurayTargets;
            this.userSettings = userSettings;
            this.productSettings = productSettings;
            this.animationChanges = animationChanges;
            this.animationAssetAccessor = animationAssetAccessor;
            this.animationSelections = animationSelections;
            this.animationCurrents = animationCurrents;
            this.projectAssetAcquisitionManager = projectAssetAcquisitionManager;
            this.interfaceEditingState = interfaceEditingState;
            this.neurayDrawingToolkit = neurayDrawingToolkit;
            this.neurayStatistics = neurayStatistics;
            this.projectDocument = projectDocument;
            this.changes = changes;
			this.projectCurrents = projectCurrents;
			this.projectDrawingManager = projectDrawingManager;
			this.frameQueueing = frameQueueing;
            this.drawingManager = drawingManager;
			this.globalDrawingSettings = globalDrawingSettings;

            // Constructing the controller switches these two global drawing options off.
            this.globalDrawingSettings.EnableBandingRemovalNoise = false;
            this.globalDrawingSettings.EnableImageMemoryConservationMode = false;

            this.EnableDrawing = true;

            d3dImageHackEnabled = true;
        }


        /// <summary>
        /// Must be paired with OnTearingDown. Standard .NET event subscriptions keep this
        /// controller reachable from the sources until they are removed.
        /// </summary>
        public void OnBuiltUp(string id)
        {
            ListenToProjectDocumentChanges();
            userSettings.PropertyChanged += UserSettingsPropertyChanged;
        }

        public void OnTearingDown()
        {
            StopListeningToProjectDocumentChanges();
            userSettings.PropertyChanged -= UserSettingsPropertyChanged;
        }

        /// <summary>
        /// On null, the controller unregisters before clearing drawControl, because
        /// DetachFromFrameQueueing passes the current control to UnregisterDrawController. For a
        /// real control, the field is set before attaching for the same reason.
        /// </summary>
        public void SetControlTarget(IDrawControl target)
		{
			if (target == null)
			{
				DetachFromFrameQueueing();
				this.drawControl = target;
				return;
			}

			this.drawControl = target;
			AttachToFrameQueueing();
		}

		/// <summary>
		/// Only the state-selection early returns come before the try. Returns inside the try still
		/// run the finally block, which marks the image dirty.
		/// </summary>
		public void DoDrawing(QueueFrameType queuedFrameType,
            int framecount,
			bool doPresent,
			IProgressState progressState)
        {
            if (!EnableDrawing)
                return;

            // Hidden or zero-sized controls are skipped, so nothing is drawn into an image that
            // cannot be shown.
            if (drawControl.PixelWidth <= 0 || drawControl.PixelHeight <= 0 || !drawControl.IsVisible)
            {
                System.Console.Out.WriteLine("Zero-sized or hidden control. Ignoring draw.");
                return; //don't render if the control is not visible.
            }

            // FinalDraw is true whenever the interface is not in an editing state.
            var context = new BaseFrameContext() { FinalDraw = !interfaceEditingState.IsEditing };//do this first, we want to make sure the next frame can be queued even if this one fails.

            context.DrawIntoD3DImage(this.drawControl.D3DImage, this.drawControl.PixelResolution);

            var neurayRenderTarget = neurayTargets.NormalModeCopy;

            // Raster and Render modes fix the state. In Render mode nothing is drawn until Neuray
            // reports a frame since its last restart. Any other mode chooses by time since the
            // last restart, and Rendering or Blending also need more than one frame since that
            // restart.
            if (userSettings.DisplayMethod == DisplayMethodEnum.Raster)
            {
                currentState = NeurayDisplayState.Rastering;
            }
            else if (userSettings.DisplayMethod == DisplayMethodEnum.Render)
            {
                currentState = NeurayDisplayState.Rendering;
                if (neurayStatistics.FrameSinceLastRestart == 0) return;
            }
            else
            {
                // With start 2 s, end 4 s and 3 s elapsed, the state is Blending and blendCoeff =
                // 1 - (3 - 2) / (4 - 2) = 0.5. At 5 s it is Rendering with blendCoeff 0, and at 1
                // s it is Rastering.
                var timeSpan = DateTime.Now - neurayStatistics.TimeOfLastRestart;
                double timeSpanSinceLastAccumRestart = timeSpan.TotalSeconds;

                if (timeSpanSinceLastAccumRestart > userSettings.DisplayBlendEndTime && neurayStatistics.FrameSinceLastRestart > 1)
                {
                    currentState = NeurayDisplayState.Rendering;
                    blendCoeff = 0.0f;
                }
                else if (userSettings.DisplayBlendStartTime < timeSpanSinceLastAccumRestart && neurayStatistics.FrameSinceLastRestart > 1)
                {
                    currentState = NeurayDisplayState.Blending;
                    blendCoeff = 1.0f - (float)(timeSpanSinceLastAccumRestart - userSettings.DisplayBlendStartTime) / (userSettings.DisplayBlendEndTime - userSettings.DisplayBlendStartTime);
                }
                else currentState = NeurayDisplayState.Rastering;
            }

            try
            {

                bool useAccumulation = false;

                // Pending raster accumulation is cancelled and its counter reset, because
                // accumulation applies only to raster frames.
                if (currentState == NeurayDisplayState.Rendering)
                {
                    CancelDelayedAccumulatedRaster();
                    CurrentAccumulationFrame = 0;

                    // Nothing is shown before Neuray has a frame. An unchanged frame is skipped
                    // unless the queued type is KeepUpdatingStatistics, which forces a redraw of
                    // the same render frame.
                    if (neurayRenderTarget == null || neurayRenderTarget.FrameCount < 0) return;

                    if (neurayRenderTarget.FrameCount == staleFrameCount && queuedFrameType != QueueFrameType.KeepUpdatingStatistics) return;

                    context.DrawingSettings.EnableWhiteBalance = false;
                    context.DrawingSettings.ShowWorldAxes = false;

                    // Cleared before the strategy is built. If building or initializing throws, no
                    // frame count stays recorded and the next call draws again.
                    staleFrameCount = -1;

                    var strategy = BuildNeurayDisplayStrategy();
                    strategy.FrameType = queuedFrameType;
                    strategy.AssignNeurayTargets(this.neurayTargets);
                    strategy.Initialize(this.animationCurrents, this.animationSelections, this.animationAssetAccessor);

                    context.DrawingStrategy = strategy;

                    if (neurayRenderTarget != null)
                    {
                        staleFrameCount = neurayRenderTarget.FrameCount;
                    }
                }
                else if (currentState == NeurayDisplayState.Blending)
                {
                    CancelDelayedAccumulatedRaster();
                    CurrentAccumulationFrame = 0;

                    // Unlike Rendering, Blending has no KeepUpdatingStatistics exception, so an
                    // unchanged Neuray frame always returns here.
                    if (neurayRenderTarget == null || neurayRenderTarget.FrameCount < 0 || neurayRenderTarget.FrameCount == staleFrameCount) return;

                    context.DrawingSettings.EnableWhiteBalance = false;
                    context.DrawingSettings.ShowWorldAxes = false;

                    // Assets are loaded because raster geometry is drawn under the blended Neuray
                    // image.
                    LoadAssetsFromCurrents(new DummyProgressState());

                    staleFrameCount = -1;

                    var strategy = BuildNeurayBlendingDisplayStrategy();
                    strategy.FrameType = queuedFrameType;
                    // Neuray textures get weight 1 - blendCoeff. At blendCoeff 0.25, for example,
                    // they contribute 0.75.
                    strategy.AssignNeurayTextures(this.neurayTargets, 1.0f - this.blendCoeff);
                    strategy.Initialize(this.animationCurrents, this.animationSelections, this.animationAssetAccessor);

                    context.DrawingStrategy = strategy;

                    // Cameras, lights and animation paths are shown only when the product supports
                    // animation.
                    context.DrawingSettings.ShowCameras = productSettings.FeatureSettings.SupportsAnimation;
                    context.DrawingSettings.ShowLights = productSettings.FeatureSettings.SupportsAnimation;
                    context.DrawingSettings.ShowAnimationPath = productSettings.FeatureSettings.SupportsAnimation;

                    if (neurayRenderTarget != null)
                    {
                        staleFrameCount = neurayRenderTarget.FrameCount;
                    }
                }
                else
                {
                    // In the raster branch no stale check applies, so every queued raster frame is
                    // drawn.
                    context.DrawingSettings.EnableWhiteBalance = true;

                    LoadAssetsFromCurrents(new DummyProgressState());

                    var strategy = BuildRasterDisplayStrategy();
                    strategy.FrameType = queuedFrameType;
                    strategy.Initialize(this.animationCurrents, this.animationSelections, this.animationAssetAccessor);

                    context.DrawingStrategy = strategy;

                    context.DrawingSettings.ShowCameras = productSettings.FeatureSettings.SupportsAnimation;
                    context.DrawingSettings.ShowLights = productSettings.FeatureSettings.SupportsAnimation;
                    context.DrawingSettings.ShowAnimationPath = productSettings.FeatureSettings.SupportsAnimation;
                    context.DrawingSettings.ShowPhysicsPath = productSettings.FeatureSettings.SupportsPhysics;

                    // Records the Neuray frame present now. A later Rendering or Blending frame
                    // then waits for a newer render frame before drawing.
                    if (neurayRenderTarget != null)
                    {
                        staleFrameCount = neurayRenderTarget.FrameCount;
                    }

                    neurayStatistics.RasterFrameDrawn();

                    // The accumulation flag is consumed once, so only the frame queued by the
                    // timer or by DoManualNextRasterAccum accumulates.
                    useAccumulation = NextRasterFrameUseAccumulation;
                    NextRasterFrameUseAccumulation = false;
                    if (!useAccumulation)
                    {
                        // An ordinary raster frame resets the pass counter and re-arms the delay.
                        // While the view keeps changing, accumulation starts only after the delay
                        // passes without another raster frame.
                        if (globalDrawingSettings.EnablePostMoveAccumulation)
                        {

                            CurrentAccumulationFrame = 0;

                            StartTimerForAccumulatedRaster();
                        }
                    }
                    else if (globalDrawingSettings.EnablePostMoveAccumulation && CurrentAccumulationFrame + globalDrawingSettings.PostMoveAccumulationFramesPerDraw < globalDrawingSettings.PostMoveAccumulationFrameCount)
                        StartTimerForAccumulatedRaster();
                }

              

                if (!useAccumulation)
                    drawingManager.DrawFrame(context, progressState);
                else
                {
                    // Each batch draws PostMoveAccumulationFramesPerDraw passes. The third
                    // argument is true only for the last pass of the batch.
                    context.DrawingSettings.SuperSamplingOn = true;
                    int lastframe = CurrentAccumulationFrame + globalDrawingSettings.PostMoveAccumulationFramesPerDraw;
                    while (CurrentAccumulationFrame < lastframe)
                    {
                        // Progress tasks are numbered from 1 against the total plus one.
                        using (progressState.CreateTask(CurrentAccumulationFrame + 1, globalDrawingSettings.PostMoveAccumulationFrameCount + 1))
                        {
                            context.AccumulationFrame = this.CurrentAccumulationFrame;
                            context.AccumulationMode = this.CurrentAccumulationFrame == 0 ? AccumulationModes.Clear : AccumulationModes.FrameAveraging;
                            drawingManager.DrawFrame(context, progressState, CurrentAccumulationFrame == lastframe - 1);
                        }
                        this.CurrentAccumulationFrame++;
                    }
                }

                // The CleaningVram handler is attached once, after the first draw that yields a
                // device context. DeviceContextCleaningVram resets the flag so a later draw can
                // attach again.
                if (!d3DImageBackbufferInitialized && context.DeviceContext != null)
                {
                    context.DeviceContext.CleaningVram += DeviceContextCleaningVram;
                    d3DImageBackbufferInitialized = true;
                }
            }
            finally
            {
                // The whole image is marked dirty under Lock/Unlock so that WPF composes the new
                // back buffer. Before the first draw with a device context, nothing is marked.
                if (d3DImageBackbufferInitialized)
                {
                    drawControl.D3DImage.Lock();
                    
                    //this better be delayed a bit into the future because we're displaying something that might not be the correct texture yet !!!!!!
                    drawControl.D3DImage.AddDirtyRect(new Int32Rect(0, 0, drawControl.D3DImage.PixelWidth, drawControl.D3DImage.PixelHeight));

                    if (d3dImageHackEnabled)
                    {

                        // A second full-image dirty mark is scheduled at background priority
                        // through DelayInvokeAnotherAddDirtyRectHack.
                        DelayInvokeAnotherAddDirtyRectHack();
                    }
                    drawControl.D3DImage.Unlock();
                }
            }

            // A blending frame queues the next one so the blend moves on with time even without
            // document events. Returns inside the try skip this step.
            if (currentState == NeurayDisplayState.Blending)
                frameQueueing.QueueFrameFor(this);
        }

        //these cannot go on frame render target because will be same, but instead should be on a control? and only run when control is focused
        //this is like "post-processing" but its a hack specifically for manual camera moves
        private void StartTimerForAccumulatedRaster()
        {
            // Each call restarts the countdown, so repeated raster frames keep pushing
            // accumulation back. The delay setting is in seconds; 0.5, for example, becomes 500
            // ms. This timer constructor starts the timer at once, which is why it is stopped and
            // then started again with the current interval.
            if (this.timedAccumulationTimer == null)
            {
                this.timedAccumulationTimer = new DispatcherTimer(
                    TimeSpan.FromMilliseconds(globalDrawingSettings.PostMoveAccumulationTimeDelay * 1000),
                    DispatcherPriority.Background,
                    DoAccumulatedRaster,
                    this.Dispatcher);
            }

            CancelDelayedAccumulatedRaster();

            this.timedAccumulationTimer.Interval = TimeSpan.FromMilliseconds(globalDrawingSettings.PostMoveAccumulationTimeDelay * 1000);
            this.timedAccumulationTimer.Start();
        }

        /// <summary>
        /// One-shot tick: it stops the timer, flags the next raster frame for accumulation and
        /// queues that frame.
        /// </summary>
        private void DoAccumulatedRaster(object sender, EventArgs args)
        {
            this.timedAccumulationTimer.Stop();
            NextRasterFrameUseAccumulation = true;
            frameQueueing.QueueFrameFor(this);
        }
        /// <summary>
        /// No-op when the timer was never created or is not running.
        /// </summary>
        private void CancelDelayedAccumulatedRaster()
        {
            if (this.timedAccumulationTimer != null)
            {
                if (this.timedAccumulationTimer.IsEnabled)
                {
                    this.timedAccumulationTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Each builder re-initializes the bridge context for the current control and reads its
        /// parts. It returns null when the bridge's parent is not an IDeviceAdapterContext.
        /// </summary>
        private ViewportProjectDrawingStrategy BuildRasterDisplayStrategy()
        {
            IDocumentDrawingBridgeContext documentDrawingBridge;

            documentDrawingBridge = projectDrawingManager.InitializeDocumentDrawingContextForDrawControl(drawControl);

            var deviceContext = documentDrawingBridge.Parent as IDeviceAdapterContext;
            if (deviceContext == null)
                return null;

            return new ViewportProjectDrawingStrategy(
                documentDrawingBridge.DocumentContextProvider,
                documentDrawingBridge.CameraVisualization,
                documentDrawingBridge.CameraUser,
                deviceContext.DeviceContext.GlobalDrawingSettings,
                documentDrawingBridge.LightUser,
                documentDrawingBridge.SceneUser,
                documentDrawingBridge.DecalUser,
                documentDrawingBridge.DropTargetVisualizer,
                documentDrawingBridge.ModelVisualization,
                documentDrawingBridge.LightVisualization,
                documentDrawingBridge.AnimationVisualizer,
                deviceContext.ToolKit,
                documentDrawingBridge.ModelSceneIDMapping,
                documentDrawingBridge.ModelGroundShadowIDMapping,
                documentDrawingBridge.PhysicsPathVisualizer,
                documentDrawingBridge.CutPlaneVisualizer,
                documentDrawingBridge.CutPlaneUser);
        }

        /// <summary>
        /// Besides the parts the display strategy uses, this one also takes animation and physics
        /// path visualizers and the post-processing pass generator.
        /// </summary>
        private NeurayBlendingDisplayDrawingStrategy BuildNeurayBlendingDisplayStrategy()
        {
            IDocumentDrawingBridgeContext documentDrawingBridge;

            documentDrawingBridge = projectDrawingManager.InitializeDocumentDrawingContextForDrawControl(drawControl);

            var deviceContext = documentDrawingBridge.Parent as IDeviceAdapterContext;
            if (deviceContext == null)
                return null;


            return new NeurayBlendingDisplayDrawingStrategy(
                documentDrawingBridge.DocumentContextProvider,
                documentDrawingBridge.SceneUser,
                documentDrawingBridge.LightUser,
                documentDrawingBridge.ModelVisualization,
                documentDrawingBridge.ModelSceneIDMapping,
                documentDrawingBridge.ModelGroundShadowIDMapping,
                deviceContext.ToolKit,
				documentDrawingBridge.LightVisualization,
				documentDrawingBridge.CameraUser,
				deviceContext.DeviceContext.GlobalDrawingSettings,
				documentDrawingBridge.CameraVisualization,
                documentDrawingBridge.BackgroundUser,
                neurayDrawingToolkit,
                documentDrawingBridge.DecalUser,
                documentDrawingBridge.AnimationVisualizer,
                documentDrawingBridge.PhysicsPathVisualizer,
                deviceContext.PostProcessingPassGenerator,
                documentDrawingBridge.CutPlaneUser,
                documentDrawingBridge.CutPlaneVisualizer);
        }

        /// <summary>
        /// Unlike the blending strategy, this one gets no animation or physics path visualizers and
        /// no post-processing generator.
        /// </summary>
        private NeurayDisplayDrawingStrategy BuildNeurayDisplayStrategy()
        {
            IDocumentDrawingBridgeContext documentDrawingBridge;

            documentDrawingBridge = projectDrawingManager.InitializeDocumentDrawingContextForDrawControl(drawControl);

            var deviceContext = documentDrawingBridge.Parent as IDeviceAdapterContext;
            if (deviceContext == null)
                return null;


            return new NeurayDisplayDrawingStrategy(
                documentDrawingBridge.DocumentContextProvider,
                documentDrawingBridge.SceneUser,
                documentDrawingBridge.LightUser,
                documentDrawingBridge.ModelVisualization,
                documentDrawingBridge.ModelSceneIDMapping,
                documentDrawingBridge.ModelGroundShadowIDMapping,
                deviceContext.ToolKit,
				documentDrawingBridge.LightVisualization,
                documentDrawingBridge.CameraUser,
                deviceContext.DeviceContext.GlobalDrawingSettings,
				documentDrawingBridge.CameraVisualization,
                documentDrawingBridge.BackgroundUser,
                neurayDrawingToolkit,
                documentDrawingBridge.DecalUser,
                documentDrawingBridge.CutPlaneVisualizer,
                documentDrawingBridge.CutPlaneUser);
        }

        /// <summary>
        /// Cleaning swap chains or render target data invalidates the back buffer. Dirty marking
        /// stops and the handler detaches from the sending context until the next successful draw
        /// attaches it again. Other cleanups are ignored.
        /// </summary>
        private void DeviceContextCleaningVram(object sender, CleaningVramEventArgs e)
        {
            if (e.CleanSwapChains || e.CleanRenderTargetData)
            {
                d3DImageBackbufferInitialized = false;
                var context = sender as IDeviceContext;
                if (context != null)
                {
                    context.CleaningVram -= DeviceContextCleaningVram;
                }
            }

        }
        /// <summary>
        /// Acquires assets for the project's currents, passing false as the second argument.
        /// </summary>
        private void LoadAssetsFromCurrents(IProgressState progressState)
        {
            projectAssetAcquisitionManager.AcquireRelevantAssets(projectCurrents, false, progressState);
        }

        public void DoDrawingPresentation()
        {
        }

        #region FrameQueueing

        /// <summary>
        /// Does nothing without a queueing service or when this controller is already registered,
        /// which avoids a double registration.
        /// </summary>
        private void AttachToFrameQueueing()
		{
			if (frameQueueing == null)
				return;

			if (frameQueueing.IsDrawControllerPresent(this))
				return;

			frameQueueing.RegisterDrawController(this, drawControl);
		}

		private void DetachFromFrameQueueing()
		{
			if (frameQueueing != null && frameQueueing.IsDrawControllerPresent(this))
			{
				frameQueueing.UnregisterDrawController(this, drawControl);
			}
		}

		/// <summary>
		/// Shared handler for currents changes and document initialization.
		/// </summary>
		private void QueueFrame(object sender, EventArgs e)
		{
			frameQueueing.QueueFrameFor(this);
		}

        /// <summary>
        /// Selecting a decal queues KeepUpdatingStatistics. Deselecting it also does so, because
        /// the previous selection had one. Only after that does the frame type fall back to
        /// KeepLowStatistics.
        /// </summary>
        private void SelectionChanged_QueueFrame(object sender, EventArgs e)
        {
            var anyObjectsVisibleWhenSelected = animationSelections.Any(d => d is ICutPlaneDataModel || d is IDecalDataModel );
            var needsHqFrame = anyObjectsVisibleWhenSelected || previouslyAnyObjectsVisibleWhenSelected;

            previouslyAnyObjectsVisibleWhenSelected = anyObjectsVisibleWhenSelected;

            frameQueueing.QueueFrameFor(this, needsHqFrame ? QueueFrameType.KeepUpdatingStatistics : QueueFrameType.KeepLowStatistics);
        }

        #endregion

        #region DocumentListening

        /// <summary>
        /// Every subscription here has a matching removal in StopListeningToProjectDocumentChanges,
        /// and both lists must stay in step.
        /// </summary>
        private void ListenToProjectDocumentChanges()
		{
			this.projectCurrents.CurrentsChanged += QueueFrame;
			this.projectDocument.Initialized += QueueFrame;
			this.changes.ReferenceAdded += ProjectChanges_RefAdded;
			this.changes.ReferenceRemoved += ProjectChanges_RefRemoved;
			this.changes.PropertyChanged += ChangesPropertyChanged;
            animationChanges.ReferenceAdded += Changes_RefAddedRemoved;
            animationChanges.ReferenceRemoved += Changes_RefAddedRemoved;
            animationChanges.PropertyChanged += ChangesPropertyChanged;
            animationSelections.SelectionChanged += SelectionChanged_QueueFrame;

            interfaceEditingState.PropertyChanged += InterfaceEditingStatePropertyChanged;
        }

        private void StopListeningToProjectDocumentChanges()
        {
            this.projectCurrents.CurrentsChanged -= QueueFrame;
            this.projectDocument.Initialized -= QueueFrame;
            this.changes.ReferenceAdded -= ProjectChanges_RefAdded;
            this.changes.ReferenceRemoved -= ProjectChanges_RefRemoved;
            this.changes.PropertyChanged -= ChangesPropertyChanged;
            animationChanges.ReferenceAdded -= Changes_RefAddedRemoved;
            animationChanges.ReferenceRemoved -= Changes_RefAddedRemoved;
            animationChanges.PropertyChanged -= ChangesPropertyChanged;
            animationSelections.SelectionChanged -= SelectionChanged_QueueFrame;

            interfaceEditingState.PropertyChanged -= InterfaceEditingStatePropertyChanged;
        }

        /// <summary>
        /// A new data reference with a referent loads its assets before the frame is queued, so the
        /// next draw can use them.
        /// </summary>
        private void ProjectChanges_RefAdded(object sender, ReferenceAddedEventArgs e)
        {
            if (e.IsDataReference && e.Referent != null)
            {
                projectAssetAcquisitionManager.AcquireRelevantAssets(e.Referent, false, null, new DummyProgressState());
            }
            frameQueueing.QueueFrameFor(this);
        }
        private void ProjectChanges_RefRemoved(object sender, ReferenceRemovedEventArgs e)
        {
            frameQueueing.QueueFrameFor(this);
        }

        private void Changes_RefAddedRemoved(object sender, EventArgs e)
        {
            frameQueueing.QueueFrameFor(this);
        }

        private void ChangesPropertyChanged(object sender, DataModelPropertyChangedEventArgs e)
        {
            frameQueueing.QueueFrameFor(this);
        }

        private void InterfaceEditingStatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            frameQueueing.QueueFrameFor(this);
        }

        /// <summary>
        /// Only changes to DisplayMethod queue a frame, since that property picks the display
        /// state.
        /// </summary>
        private void UserSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(userSettings.DisplayMethod))
            {
                frameQueueing.QueueFrameFor(this);
            }
        }

        /// <summary>
        /// Each call creates a new timer with zero interval at background priority, so it ticks
        /// after the dispatcher's higher-priority work. The control and image are checked again
        /// because they may have been cleared by then. The timer stops itself after one tick.
        /// </summary>
        private void DelayInvokeAnotherAddDirtyRectHack()
        {
            var dispatcher = Dispatcher.CurrentDispatcher;
            var timer = new DispatcherTimer(DispatcherPriority.Background, dispatcher);
            timer.Interval = TimeSpan.Zero;
            timer.Tick += (sender, args) =>
            {
                if (this.drawControl != null && this.drawControl.D3DImage != null)
                {
                    this.drawControl.D3DImage.Lock();
                    this.drawControl.D3DImage.AddDirtyRect(new Int32Rect(0, 0, this.drawControl.D3DImage.PixelWidth, this.drawControl.D3DImage.PixelHeight));
                    this.drawControl.D3DImage.Unlock();
                }
                timer.Stop();
            };
            timer.Start();
        }


        #endregion
    }
}
