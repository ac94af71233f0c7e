/*
 * Renders the project view into a control's D3DImage whenever the project changes. The constructor
 * subscribes to current, document, change, animation, selection and editing-state events, and each
 * of them asks the frame queue to queue a frame for this controller. SetControlTarget registers
 * the controller and its control with the frame queue. DoDrawing locks the image, acquires assets,
 * builds a viewport drawing strategy from the control's document drawing context and passes the
 * frame to the drawing manager. The d3dImageBackbufferInitialized flag links DoDrawing to the
 * device's VRAM-cleaning event. A target must be set before DoDrawing runs, because DoDrawing
 * reads drawControl without checking it.
 */
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Selection;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using System;
using System.ComponentModel;
using System.Windows;
using ViewportProjectDrawingStrategy = Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.ViewportProjectDrawingStrategy;

namespace Daldarix.Raytrace.Neuray.Viewer.Drawing
{
	public class RasterProjectDrawingController : IDrawController, Daldarix.LorbeTra.ProjectDrawing.Controls.IProjectViewDrawingControllerSettings
	{
		private IDrawControl drawControl;
		private readonly IDrawingManager drawingManager;
		private readonly IFrameQueueing frameQueueing;
		private readonly IProjectDrawingManager projectDrawingManager;
		private readonly IProjectCurrents projectCurrents;
		private readonly IProjectDocument projectDocument;
		private readonly IChanges changes;
		private readonly IAnimationChanges animationChanges;
		private readonly IInterfaceEditingState interfaceEditingState;
		private readonly IProjectAssetAcquisitionManager projectAssetAcquisitionManager;
		private readonly IAnimationCurrents animationCurrents;
		private readonly IAnimationSelections animationSelections;
		private readonly IAnimationAssetAccessor animationAssetAccessor;
		private readonly IComposerProductSettings productSettings;
		/// <summary>
		/// Becomes true once a frame has been drawn with a device context and the CleaningVram
		/// handler is attached. While it is false, DoDrawing neither marks the image dirty nor
		/// attaches the handler again. DeviceContext_CleaningVram resets it.
		/// </summary>
		private bool d3dImageBackbufferInitialized;

		/// <summary>
		/// Drawing is enabled and events are subscribed at once, so changes raised before a target
		/// is set still call QueueFrameFor.
		/// </summary>
		public RasterProjectDrawingController(IDrawingManager drawingManager, IFrameQueueing frameQueueing, IProjectDrawingManager projectDrawingManager,
			IProjectCurrents projectCurrents, IProjectDocument projectDocument, IChanges changes, IInterfaceEditingState interfaceEditingState,
			IProjectAssetAcquisitionManager projectAssetAcquisitionManager, IAnimationCurrents animationCurrents,
			IAnimationSelections animationSelections, IAnimationAssetAccessor animationAssetAccessor,
			IAnimationChanges animationChanges, IComposerProductSettings productSettings)
		{
			this.productSettings = productSettings;
			this.animationChanges = animationChanges;
			this.animationAssetAccessor = animationAssetAccessor;
			this.animationSelections = animationSelections;
			this.animationCurrents = animationCurrents;
			this.projectAssetAcquisitionManager = projectAssetAcquisitionManager;
			this.interfaceEditingState = interfaceEditingState;
			this.projectDocument = projectDocument;
			this.changes = changes;
			this.projectCurrents = projectCurrents;
			this.projectDrawingManager = projectDrawingManager;
			this.frameQueueing = frameQueueing;
			this.drawingManager = drawingManager;
			EnableDrawing = true;
			ListenToProjectDocumentChanges();
		}

		public IDrawControl DrawControl { get { return drawControl; } }

		public Rect ViewportTarget
		{
			get { return drawControl.PixelBounds; }
			// The viewport always follows the control's pixel bounds and cannot be set from
			// outside.
			set { throw new NotSupportedException(); }
		}

		/// <summary>
		/// A null target detaches before drawControl is cleared, because UnregisterDrawController
		/// receives the control that was registered. A second non-null target replaces drawControl,
		/// but AttachToFrameQueueing returns early when the controller is already present, so the
		/// queue registration is left as it was.
		/// </summary>
		public void SetControlTarget(IDrawControl target)
		{
			if (target == null)
			{
				DetachFromFrameQueueing();
				drawControl = target;
				return;
			}

			drawControl = target;

			AttachToFrameQueueing();
		}

		public void DoDrawing(QueueFrameType queuedFrameType, int framecount, bool doPresent, IProgressState progressState)
		{
			if (!EnableDrawing) { return; }

			// Discard drawing request if control is zero-sized or hidden
			if (drawControl.PixelWidth <= 0 || drawControl.PixelHeight <= 0 || !drawControl.IsVisible)
			{
				System.Console.Out.WriteLine("Zero-sized or hidden control. Ignoring draw.");
				return;
			}

			BaseFrameContext frameContext = new BaseFrameContext();

			// Frames drawn while the interface is being edited are marked as not final.
			frameContext.FinalDraw = !interfaceEditingState.IsEditing;

			frameContext.DrawIntoD3DImage(drawControl.D3DImage, drawControl.PixelResolution);
			try
			{
				drawControl.D3DImage.Lock();

				frameContext.DrawingSettings.EnableWhiteBalance = true;
				// Assets are acquired on every frame with a throwaway progress state, so
				// acquisition progress is not reported through the caller's progressState.
				LoadAssetsFromCurrents(new DummyProgressState());
				// The strategy is rebuilt for each frame from the control's current document
				// drawing context.
				var displayStrategy = BuildRasterDisplayStrategy();
				displayStrategy.Initialize(animationCurrents, animationSelections, animationAssetAccessor);
				frameContext.DrawingStrategy = displayStrategy;
				// Cameras, lights and the animation path are shown only when the product supports
				// animation.
				frameContext.DrawingSettings.ShowCameras = productSettings.FeatureSettings.SupportsAnimation;
				frameContext.DrawingSettings.ShowLights = productSettings.FeatureSettings.SupportsAnimation;
				frameContext.DrawingSettings.ShowAnimationPath = productSettings.FeatureSettings.SupportsAnimation;
				drawingManager.DrawFrame(frameContext, progressState);

				// The device context exists only after DrawFrame, so the VRAM-cleaning handler is
				// attached here, once per device context.
				if (!d3dImageBackbufferInitialized && frameContext.DeviceContext != null)
				{
					frameContext.DeviceContext.CleaningVram += DeviceContext_CleaningVram;
					d3dImageBackbufferInitialized = true;
				}
			}
			finally
			{
				// The whole image is marked dirty only after a frame has rendered through a device
				// context. If the draw did not reach one, the image is unlocked without being
				// marked dirty.
				if (d3dImageBackbufferInitialized)
				{
					drawControl.D3DImage.AddDirtyRect(new Int32Rect(0, 0, drawControl.D3DImage.PixelWidth, drawControl.D3DImage.PixelHeight));
				}

				drawControl.D3DImage.Unlock();
			}
		}

		/// <summary>
		/// When swap chains or render-target data are cleaned, the handler unsubscribes itself and
		/// clears the flag. The next DoDrawing then attaches to whichever device context DrawFrame
		/// produces.
		/// </summary>
		private void DeviceContext_CleaningVram(object sender, CleaningVramEventArgs e)
		{
			if (e.CleanSwapChains || e.CleanRenderTargetData)
			{
				d3dImageBackbufferInitialized = false;
				((IDeviceContext)sender).CleaningVram -= DeviceContext_CleaningVram;
			}
		}

		private ViewportProjectDrawingStrategy BuildRasterDisplayStrategy()
		{
			var documentBridgeContext = projectDrawingManager.InitializeDocumentDrawingContextForDrawControl(drawControl);
			// The device-wide drawing settings and the toolkit come from the bridge context's
			// parent, read as an adapter context.
			var deviceAdapterContext = documentBridgeContext.Parent as IDeviceAdapterContext;
			return new ViewportProjectDrawingStrategy(documentBridgeContext.DocumentContextProvider, documentBridgeContext.CameraVisualization,
				documentBridgeContext.CameraUser,
				deviceAdapterContext.DeviceContext.GlobalDrawingSettings, documentBridgeContext.LightUser, documentBridgeContext.SceneUser, documentBridgeContext.DecalUser, documentBridgeContext.DropTargetVisualizer,
				documentBridgeContext.ModelVisualization, documentBridgeContext.LightVisualization, documentBridgeContext.AnimationVisualizer,
				deviceAdapterContext.ToolKit, documentBridgeContext.ModelSceneIDMapping, documentBridgeContext.ModelGroundShadowIDMapping,
				documentBridgeContext.PhysicsPathVisualizer, documentBridgeContext.CutPlaneVisualizer, documentBridgeContext.CutPlaneUser);
		}

		private void LoadAssetsFromCurrents(IProgressState progressState)
		{
			projectAssetAcquisitionManager.AcquireRelevantAssets(projectCurrents, false, progressState);
		}

		/// <summary>
		/// Presentation needs no step here, because DoDrawing already marks the D3DImage dirty
		/// before unlocking it.
		/// </summary>
		public void DoDrawingPresentation()
		{
			// noop
		}

		/// <summary>
		/// A missing frame queue is tolerated, and a controller is registered at most once.
		/// </summary>
		private void AttachToFrameQueueing()
		{
			if (frameQueueing == null)
			{
				return;
			}

			if (frameQueueing.IsDrawControllerPresent(this))
			{
				return;
			}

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
		/// Event handlers with different signatures all do the same thing, which is to queue a
		/// frame for this controller.
		/// </summary>
		private void QueueFrame(object sender, EventArgs e)
		{
			frameQueueing.QueueFrameFor(this);
		}

		private void ListenToProjectDocumentChanges()
		{
			projectCurrents.CurrentsChanged += QueueFrame;

			projectDocument.Initialized += QueueFrame;

			changes.ReferenceAdded += QueueFrame;
			changes.ReferenceRemoved += QueueFrame;
			changes.PropertyChanged += changes_PropertyChanged;

			animationChanges.ReferenceAdded += QueueFrame;
			animationChanges.ReferenceRemoved += QueueFrame;
			animationChanges.PropertyChanged += changes_PropertyChanged;

			animationSelections.SelectionChanged += QueueFrame;

			interfaceEditingState.PropertyChanged += interfaceEditingState_PropertyChanged;
		}

		private void changes_PropertyChanged(object sender, DataModelPropertyChangedEventArgs e)
		{
			frameQueueing.QueueFrameFor(this);
		}

		private void interfaceEditingState_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			frameQueueing.QueueFrameFor(this);
		}

		/// <summary>
		/// Checked first in DoDrawing: when false, a queued frame does nothing.
		/// </summary>
		public bool EnableDrawing { private get; set; }
		public IBaseDataModel DropTargetHighlight { private get; set; }
		public UserMaterial DropTargetHighlightMaterial { private get; set; }
		public TextureSet DropTargetHighlightMaterialTextures { private get; set; }
		public bool NextRasterFrameUseAccumulation { get; set; }

		public void DoManualNextRasterAccum()
		{
			NextRasterFrameUseAccumulation = true;
		}

		public Guid DropTargetHighlightMaterialNodeGuid { private get; set; }
	}
}
