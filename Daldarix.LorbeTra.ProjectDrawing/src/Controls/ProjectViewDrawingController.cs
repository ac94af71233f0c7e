/*
 * Abstract base for a controller that renders one project view into a draw control through the
 * drawing manager. Property setters and the currents, document, change and selection events all
 * request a redraw through FrameQueueing.QueueFrameFor. DoDrawing builds a per-frame context from
 * a cloned settings copy and a fresh viewport strategy, lets the subclass bind its draw target,
 * draws, and then calls FinishSetFrameDrawTarget in a finally block. OnBuiltUp and OnTearingDown
 * subscribe and unsubscribe the same handlers, so they must be called as a pair.
 */
using System;
using System.Windows;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Graphics.Framework;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Selection;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Microsoft.Practices.ObjectBuilder;

namespace Daldarix.LorbeTra.ProjectDrawing.Controls
{
	public abstract class ProjectViewDrawingController : IProjectViewDrawingController, IDrawController, IProjectViewDrawingControllerSettings, IBuilderAware
	{
		private Daldarix.Common.Interfaces.Drawing.IDrawControl drawControl;

		private readonly IProjectSelection projectSelection;

		private readonly IProjectCurrents projectCurrents;

		private readonly IProjectDocument projectDocument;

		private readonly IChanges changes;

		private readonly IDrawingManager drawingManager;

		private readonly DrawingSettings drawingSettings;

		private readonly IProjectDrawingManager projectDrawingManager;

		/// <summary>
		/// Normalized sub-rectangle of the view; the default (0,0,1,1) is the whole view and leaves
		/// snapshot tiling off.
		/// </summary>
		private Rect viewportTarget = new Rect(0.0, 0.0, 1.0, 1.0);

		private bool enableDrawing = true;

		private IBaseDataModel dropTargetHighlight;

		private UserMaterial dropTargetMaterial;

		private TextureSet dropTargetTextures;

		/// <summary>
		/// Setting this back to false queues a frame.
		/// </summary>
		private bool forceDisableDrawing;

		protected IFrameQueueing FrameQueueing { get; private set; }

		public Daldarix.Common.Interfaces.Drawing.IDrawControl DrawControl
		{
			get
			{
				return drawControl;
			}
			protected set
			{
				drawControl = value;
			}
		}

		public Rect ViewportTarget
		{
			get
			{
				return viewportTarget;
			}
			set
			{
				viewportTarget = value;
			}
		}

		public bool EnableDrawing
		{
			get
			{
				return enableDrawing;
			}
			set
			{
				// Only a real change counts; re-enabling queues a frame so the view catches up,
				// while disabling queues nothing.
				if (enableDrawing != value)
				{
					enableDrawing = value;
					if (enableDrawing)
					{
						FrameQueueing.QueueFrameFor(this);
					}
				}
			}
		}

		public bool ForceDisableDrawing
		{
			get
			{
				return forceDisableDrawing;
			}
			set
			{
				if (forceDisableDrawing != value)
				{
					forceDisableDrawing = value;
					if (!forceDisableDrawing)
					{
						FrameQueueing.QueueFrameFor(this);
					}
				}
			}
		}

		public IBaseDataModel DropTargetHighlight
		{
			get
			{
				return dropTargetHighlight;
			}
			set
			{
				// Setting the same value again does not trigger a redraw.
				if (value != dropTargetHighlight)
				{
					dropTargetHighlight = value;
					FrameQueueing.QueueFrameFor(this);
				}
			}
		}

		public UserMaterial DropTargetHighlightMaterial
		{
			get
			{
				return dropTargetMaterial;
			}
			set
			{
				if (value != dropTargetMaterial)
				{
					dropTargetMaterial = value;
					FrameQueueing.QueueFrameFor(this);
				}
			}
		}

		public TextureSet DropTargetHighlightMaterialTextures
		{
			get
			{
				return dropTargetTextures;
			}
			set
			{
				// Unlike the other setters, this queues a frame even when the same value is set
				// again.
				dropTargetTextures = value;
				FrameQueueing.QueueFrameFor(this);
			}
		}

		/// <summary>
		/// DoManualNextRasterAccum sets this to true.
		/// </summary>
		public bool NextRasterFrameUseAccumulation { get; set; }

		public abstract void SetControlTarget(Daldarix.Common.Interfaces.Drawing.IDrawControl dc);

		/// <summary>
		/// FrameQueueing must be non-null, because every setter and event handler calls it.
		/// </summary>
		protected ProjectViewDrawingController(IProjectSelection projectSelection, IFrameQueueing frameQueueing, IProjectCurrents projectCurrents, IProjectDocument projectDocument, IChanges changes, IDrawingManager drawingManager, DrawingSettings drawingSettings, IProjectDrawingManager projectDrawingManager)
		{
			this.projectDrawingManager = projectDrawingManager;
			this.projectSelection = projectSelection;
			FrameQueueing = frameQueueing;
			this.projectCurrents = projectCurrents;
			this.projectDocument = projectDocument;
			this.changes = changes;
			this.drawingManager = drawingManager;
			this.drawingSettings = drawingSettings;
		}

		public void DoDrawing(QueueFrameType queuedFrameType, int framecount, bool doPresent, IProgressState progressState)
		{
			// DrawControl must already be assigned, since it is read without a check. Hidden,
			// disabled or tiny controls are skipped: a 2x100 control draws nothing because both
			// sides must exceed 2 pixels.
			if (DrawControl.IsVisible && DrawControl.PixelHeight > 2 && DrawControl.PixelWidth > 2 && enableDrawing)
			{
				IDocumentDrawingBridgeContext documentDrawingBridgeContext = projectDrawingManager.InitializeDocumentDrawingContextForDrawControl(DrawControl);
				// A PresentFrame first tries to re-present the existing image, and a full frame is
				// drawn only when RePresentDrawControl returns false. Every other frame type
				// always draws.
				if (queuedFrameType != QueueFrameType.PresentFrame || !drawingManager.RePresentDrawControl(DrawControl))
				{
					IViewportProjectDrawingStrategy drawingStrategy = documentDrawingBridgeContext.CreateViewportDrawingStrategy();
					drawingStrategy.SimpleCurrents = projectCurrents;
					drawingStrategy.Selection = projectSelection;
					drawingStrategy.DropTarget = dropTargetHighlight;
					drawingStrategy.DropTargetMaterial = dropTargetMaterial;
					drawingStrategy.DropTargetMaterialTextureSet = dropTargetTextures;
					BaseFrameContext baseFrameContext = new BaseFrameContext();
					// Cloning keeps the tiling values written below out of the shared
					// drawingSettings.
					baseFrameContext.DrawingSettings = (DrawingSettings)drawingSettings.Clone();
					baseFrameContext.DrawingStrategy = drawingStrategy;
					// Frame 0 starts a new accumulation with a single sample and later frames
					// blend into it; for example, framecount 3 gives AccumulationFrame 3 with
					// BlendSamples.
					if (queuedFrameType == QueueFrameType.AccumulationFrameVisible || queuedFrameType == QueueFrameType.AccumulationFrameNonVisible)
					{
						baseFrameContext.AccumulationFrame = framecount;
						if (framecount == 0)
						{
							baseFrameContext.AccumulationMode = AccumulationModes.SingleSample;
						}
						else
						{
							baseFrameContext.AccumulationMode = AccumulationModes.BlendSamples;
						}
						SetFrameDrawTarget(queuedFrameType, baseFrameContext);
					}
					else
					{
						// Non-accumulation frames blend only when the settings force a fixed blend
						// value.
						if (drawingSettings.ForceEnableAccumBlending)
						{
							baseFrameContext.AccumulationMode = AccumulationModes.FixedBlendValue;
							baseFrameContext.AccumulationBlendValue = drawingSettings.ForceEnableAccumBlendingValue;
						}
						SetFrameDrawTarget(queuedFrameType, baseFrameContext);
					}
					try
					{
						// The viewport center is mapped from the 0..1 range to -1..1. For the
						// rectangle (0.5,0,0.5,0.5) the center is (0.75,0.25), so the shift center
						// is (0.5,-0.5), the crop is (0.5,0.5) and tiling is on. For (0,0,1,1) the
						// result is shift (0,0), crop (1,1) and tiling off.
						Float2 viewportCenter = new Float2(viewportTarget.X, viewportTarget.Y) + new Float2(viewportTarget.Width / 2.0, viewportTarget.Height / 2.0);
						baseFrameContext.DrawingSettings.TilingShiftCenter = viewportCenter * 2f - new Float2(1f, 1f);
						baseFrameContext.DrawingSettings.TilingShiftCrop = new Float2(viewportTarget.Width, viewportTarget.Height);
						baseFrameContext.DrawingSettings.EnableSnapshotTiling = viewportTarget.Width != 1.0 || viewportTarget.Height != 1.0;
						drawingManager.DrawFrame(baseFrameContext, progressState, doPresent);
					}
					finally
					{
						// This runs even if DrawFrame throws, so the subclass can release the
						// target it set.
						FinishSetFrameDrawTarget();
					}
				}
			}
		}

		/// <summary>
		/// Each of these changes queues a redraw. OnTearingDown removes the handler again.
		/// </summary>
		public void OnBuiltUp(string id)
		{
			projectCurrents.CurrentsChanged += OnDrawingRelevantChange;
			projectDocument.Initialized += OnDrawingRelevantChange;
			changes.ReferenceAdded += OnDrawingRelevantChange;
			changes.ReferenceRemoved += OnDrawingRelevantChange;
			changes.PropertyChanged += OnDrawingRelevantChange;
			projectSelection.SelectionChanged += OnDrawingRelevantChange;
		}

		public void OnTearingDown()
		{
			projectCurrents.CurrentsChanged -= OnDrawingRelevantChange;
			projectDocument.Initialized -= OnDrawingRelevantChange;
			changes.ReferenceAdded -= OnDrawingRelevantChange;
			changes.ReferenceRemoved -= OnDrawingRelevantChange;
			changes.PropertyChanged -= OnDrawingRelevantChange;
			projectSelection.SelectionChanged -= OnDrawingRelevantChange;
		}

		/// <summary>
		/// All six subscribed events share this handler, and each one only queues a frame.
		/// </summary>
		private void OnDrawingRelevantChange(object sender, EventArgs e)
		{
			FrameQueueing.QueueFrameFor(this);
		}

		/// <summary>
		/// The subclass binds its draw target into the frame context before DrawFrame;
		/// FinishSetFrameDrawTarget undoes that binding afterwards.
		/// </summary>
		protected abstract void SetFrameDrawTarget(QueueFrameType queuedFrameType, BaseFrameContext frameContext);

		protected abstract void FinishSetFrameDrawTarget();

		public abstract void DoDrawingPresentation();

		public void DoManualNextRasterAccum()
		{
			NextRasterFrameUseAccumulation = true;
		}
	}
}
