/*
 * Renders the scene named by the scene-setup names source, frame by frame, into a main render
 * target sized from the render output settings. InitializeMainTarget builds the target and creates
 * the renderer once, subscribing to its FrameReady and RenderEvent callbacks. InlineCallback then
 * swaps the target into the viewport, and later restores the viewport and tears everything down. A
 * manual-reset wait handle links StartRenderFrame, which resets it, to the FrameReady callback,
 * which sets it. Errors from either callback are kept in one field and thrown by EndRenderFrame,
 * while SetCurrentTile narrows the viewport to one tile and marks the next frame as first.
 */
using System;
using System.Threading;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.Common.Interfaces.System;
using Daldarix.Raytrace.Drawing.Viewer.Interfaces;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Rendering.RenderExecutors.Manage
{
	/// <summary>
	/// Owns the renderer and its render target. Each frame is StartRenderFrame followed by
	/// EndRenderFrame, which blocks until the renderer's FrameReady callback fires.
	/// </summary>
	public class FrameRenderer
	{
		#region Events

		/// <summary>
		/// Raised for every renderer RenderEvent, with this object as sender and the renderer's own
		/// event arguments.
		/// </summary>
		public event EventHandler RenderEvent;

		#endregion

		#region Fields

		private static readonly ILog Log = LogManager.GetLogger();

		private readonly IRendererApiProvider rendererApiProvider;
		private readonly ISceneSetupNamesSource rendererViewInitialization;
		private readonly IRenderDefinitionProv renderDefinitionProv;
		private readonly IViewportInformation viewportInformation;
		private readonly IProjectCurrents projectCurrents;
		private readonly ITransactor transactor;

		private IRenderer renderer;

		private IRenderTargets _viewportRenderTargets;
		private IRenderTarget _mainViewportRenderTarget;
		private ITileSplitter tileSplitter;
		/// <summary>
		/// Starts unsignalled. StartRenderFrame resets it, RendererFrameReady sets it, and
		/// EndRenderFrame waits on it.
		/// </summary>
		private readonly EventWaitHandle syncHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
		/// <summary>
		/// Cleared at the start of each frame. It is filled by error-level log events or frame
		/// exceptions, and EndRenderFrame throws it.
		/// </summary>
		private RendererException rendererException;
		/// <summary>
		/// Passed to BeginRender. It is true initially and after SetCurrentTile, and false once
		/// EndRenderFrame has returned without throwing.
		/// </summary>
		private bool firstFrame = true;
		/// <summary>
		/// True while the last frame succeeded and changed the image; EndRenderFrame returns it as
		/// "render another frame".
		/// </summary>
		private bool notFinished = true;

		#endregion

		#region Properties

		public IRenderTarget CurrentRenderTarget { get; private set; }
		/// <summary>
		/// CurrentRenderTarget points at this target after InitializeMainTarget or a mono/stereo
		/// rebuild; ShutdownTarget clears both.
		/// </summary>
		private IRenderTarget mainTarget;
		private Tile currentTile;

		/// <summary>
		/// The renderer's own splitter, created on first use.
		/// </summary>
		public ITileSplitter TileSplitter
		{
			get { return tileSplitter ?? (tileSplitter = rendererApiProvider.RendererApi.CreateTileSplitter()); }
		}

		#endregion

		#region Construction

		public FrameRenderer(
			IRendererApiProvider rendererApiProvider,
			ISceneSetupNamesSource rendererViewInitialization,
			IRenderDefinitionProv renderDefinitionProv,
			IViewportInformation viewportInformation,
			ITransactor transactor,
			IProjectCurrents projectCurrents)
		{
			this.rendererApiProvider = rendererApiProvider;
			this.renderDefinitionProv = renderDefinitionProv;
			this.viewportInformation = viewportInformation;

			this.rendererViewInitialization = rendererViewInitialization;
			this.transactor = transactor;
			this.projectCurrents = projectCurrents;
		}

		public IRenderer Renderer
		{
			get { return renderer; }
			set
			{
				// Null is ignored, so only ShutdownRenderer can clear the renderer.
				if (value != null) renderer = value;
			}
		}

		/// <summary>
		/// The target and renderer are set up first; then the options declared under OptionsName
		/// are replaced with fresh Options in one transaction.
		/// </summary>
		public void Initialize()
		{
			InitializeMainTarget();
			using (ITransactionApi t = transactor.PushTransaction())
			{
				Options options = new Options();
				t.ModifyOptions(rendererViewInitialization.OptionsName, options);
			}
		}

		public int Iterations
		{
			get
			{
				return renderer == null ? 0 : renderer.Iterations;
			}
		}

		public int RenderUpdateCount
		{
			get
			{
				return renderer == null ? 0 : renderer.RenderUpdateCount;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Does nothing without a main target. The new resolution is also pushed to the camera
		/// mapper as a temporary change, which deregistering in InlineCallback resets.
		/// </summary>
		public void AdjustMainTargetAspectRatio(IRenderOutputSettings renderOutputSettings, Float2 newAspect, bool stereo)
		{
			if (mainTarget != null)
			{
				// The target is rebuilt only when switching between mono and stereo; otherwise
				// only its size changes.
				if (mainTarget.Stereo != stereo)
				{
					mainTarget.Dispose();

					ConstructMainTarget(stereo);

					mainTarget.SetSize(
						(int)renderOutputSettings.SizeSettings.ReferenceWidthPixels,
						(int)renderOutputSettings.SizeSettings.ReferenceHeightPixels);
					CurrentRenderTarget = mainTarget;
				}
				// Height is kept and width follows the aspect: height 1080 with aspect 16:9 gives
				// (int)(1080 * 16 / 9) = 1920.
				Int2 newResolution = new Int2((int)(mainTarget.Height * newAspect.X / newAspect.Y), mainTarget.Height);
				mainTarget.SetSize(newResolution.X, newResolution.Y);
				rendererViewInitialization.CurrentCameraMapper.PushTemporaryResolutionChange(newResolution);
			}
		}

		/// <summary>
		/// Applies the camera's toon settings to the main target.
		/// </summary>
		public void AdjustToon(ICameraDataModel camera)
		{
			if (mainTarget != null && camera != null)
			{
				mainTarget.UpdateToon(camera.ToonEnabled, camera.ToonBaseCanvas, camera.ToonEdgeColor, camera.ToonDetailLevel);
			}
		}

		/// <summary>
		/// Applies the camera's post-processing to the main target.
		/// </summary>
		public void UpdatePostprocessing(ICameraDataModel camera)
		{
			if (mainTarget != null && camera != null)
			{
				mainTarget.PostProcessing = camera.PostProcessingData;
			}
		}

		public void InitializeMainTarget()
		{
			// The stereo mode is read directly, so a current camera must be set before this call.
			ICameraDataModel camera = projectCurrents.CurrentCamera;
			bool stereo = camera.StereoMode != CameraStereoTypes.Mono;
			IRenderOutputSettings renderOutputSettings = renderDefinitionProv.RenderOutputSettings;
			// The target is rebuilt only when missing or when the stereo mode changed; otherwise
			// it keeps its size, and only toon and post-processing are reapplied below.
			if (mainTarget == null || mainTarget.Stereo != stereo)
			{
				if (mainTarget != null)
				{
					mainTarget.Dispose();
				}

				mainTarget = null;

				ConstructMainTarget(stereo);

				mainTarget.SetSize(
					(int)renderOutputSettings.SizeSettings.ReferenceWidthPixels,
					(int)renderOutputSettings.SizeSettings.ReferenceHeightPixels);
			}

			AdjustToon(camera);
			UpdatePostprocessing(camera);
			CurrentRenderTarget = mainTarget;

			// The renderer is created only once, so later calls keep the rendering method chosen
			// at creation.
			if (renderer == null)
			{
				Renderer = rendererApiProvider.RendererApi.CreateRenderer(
					rendererViewInitialization.SceneName,
					renderOutputSettings.QualitySettings.RenderingMethod,
					true);
				// The batch update interval is set only for cluster rendering.
				if (renderOutputSettings.QualitySettings.RenderingMethod == RenderingMethodEnum.Cluster)
				{
					renderer.SetOption("batch_update_interval", renderOutputSettings.UpdateInterval);
				}

				renderer.FrameReady += RendererFrameReady;
				renderer.RenderEvent += RendererOnRenderEvent;
			}
		}

		/// <summary>
		/// connect the local elements to the viewport
		/// </summary>
		/// <param name="deRegister">false=register</param>
		public void InlineCallback(bool deRegister)
		{
			// Registering swaps this renderer's current target into the viewport and keeps the old
			// one, which deregistering restores. Nothing is swapped if the viewport holds no
			// render targets.
			_viewportRenderTargets = viewportInformation as IRenderTargets;

			// Register: keep the viewport's target for later, show ours, and use a pixel scale of
			// 1.
			if (deRegister == false)
			{
				if (_viewportRenderTargets != null)
				{
					_mainViewportRenderTarget = _viewportRenderTargets.NormalModeTarget;
					_viewportRenderTargets.NormalModeTarget = CurrentRenderTarget;
					_viewportRenderTargets.PixelScale = 1;
				}
			}
			else
			{
				if (_viewportRenderTargets != null)
				{
					// restore original state
					_viewportRenderTargets.NormalModeTarget = _mainViewportRenderTarget;

					// The full-range bounds are the same defaults OfflineViewportInformation
					// starts with.
					viewportInformation.SetTileBounds(new Int2(0, 0), new Int2(Int32.MaxValue, Int32.MaxValue));
					rendererViewInitialization.CurrentCameraMapper.ResetCameraResolution(false);

					ShutdownTarget();
				}

				// ProRender keeps its renderer for the viewport.
				if (!rendererApiProvider.EnableProRender)
				{
					ShutdownRenderer();
				}
			}
		}

		/// <param name="stereo">true: one layer per eye</param>
		private void ConstructMainTarget(bool stereo)
		{
			// Only .hdr and .exr, in any case, get an HDR target. Any other extension uses the
			// default target.
			string outputExtension = renderDefinitionProv.RenderOutputSettings.MediaSettings.ImageFormat.GetExtension();
			// A null extension becomes empty and so gets the default target.
			string outputExtensionLowerCased = (outputExtension ?? string.Empty).ToLowerInvariant();
			if (outputExtensionLowerCased == ".hdr" || outputExtensionLowerCased == ".exr")
			{
				mainTarget = rendererApiProvider.RendererApi.CreateRenderTarget(RenderTargetOptions.Hdr);
			}
			else
			{
				mainTarget = rendererApiProvider.RendererApi.CreateRenderTarget(RenderTargetOptions.Default);
			}

			// One canvas per asked render pass, else the beauty pass alone.
			RenderLayers renderPasses = renderDefinitionProv.RenderOutputSettings.QualitySettings.RenderPassesOptions;
			if (renderPasses != RenderLayers.None)
			{
				mainTarget.SetMultiCanvases(renderPasses);
			}
			else
			{
				mainTarget.SetSingleCanvas(RenderLayers.Beauty);
			}

			mainTarget.Stereo = stereo;
			mainTarget.DenoiserEnabled = renderDefinitionProv.RenderOutputSettings.QualitySettings.DenoiserEnabled;
		}

		public Tile GetCurrentTile()
		{
			return currentTile;
		}

		public bool SetCurrentTile(Tile tile)
		{
			currentTile = tile;
			// Narrows the viewport to the tile. The result says whether the camera mapper sees any
			// pixels, so a caller can skip empty tiles.
			viewportInformation.SetTileBounds(tile.BL, tile.TR);
			firstFrame = true;
			return rendererViewInitialization.CurrentCameraMapper.HasAnyPixels();
		}

		public void StartRenderFrame()
		{
			Log.Debug("StartRenderFrame. Firstframe = " + firstFrame);
			rendererException = null;
			syncHandle.Reset();
			// Needs a renderer, so InitializeMainTarget must have run first.
			renderer.BeginRender(CurrentRenderTarget, firstFrame);
		}

		public bool EndRenderFrame()
		{
			Log.Debug("EndRenderFrame waiting...");
			// The wait lasts at most 100000 ms. Its result is not checked, so on timeout the
			// method goes on with whatever notFinished holds.
			WaitHandle.WaitAll(new WaitHandle[] { syncHandle }, 100000);
			Log.Debug("EndRenderFrame done.");
			if (rendererException != null)
			{
				throw rendererException;
			}

			firstFrame = false;
			// True asks the caller to render another frame; false after a failed or unchanged
			// frame.
			return notFinished;
		}


		public void CancelBackgroundRendering()
		{
			Log.Debug("CancelBackgroundRendering");
			// Asks the renderer to cancel, passing false.
			renderer.Cancel(false);
		}

		public void ShutdownRenderer()
		{
			if (renderer != null)
			{
				renderer.FrameReady -= RendererFrameReady;
				renderer.RenderEvent -= RendererOnRenderEvent;

				renderer.Dispose();
				renderer = null;
			}
		}

		public void ShutdownTarget()
		{
			// The public reference is cleared before the target is disposed.
			CurrentRenderTarget = null;

			if(mainTarget != null) mainTarget.Dispose();
			mainTarget = null;
		}

		private void RendererOnRenderEvent(object sender, EventArgs eventArgs)
		{
			if (RenderEvent != null)
			{
				RenderEvent(this, eventArgs);
			}

			// An error-level log message replaces any stored error.
			LogEventArgs logEventArgs = eventArgs as LogEventArgs;
			if (logEventArgs != null && logEventArgs.Level == MessageLevel.Error)
			{
				rendererException = new RendererException(logEventArgs.Message);
			}
		}

		private void RendererFrameReady(object sender, FrameReadyEventArgs e)
		{
			Log.Debug("RendererFrameReady");
			// A failed frame, or one that left the image unchanged, ends the frame loop through
			// EndRenderFrame's result.
			notFinished = e.IsSuccessful && !e.ImageUnchanged;
			if (e.Exception != null)
			{
				// A frame exception replaces a stored error only when there is none or its code is
				// Other.
				if (rendererException == null || rendererException.ErrorCode == RendererErrorCodeEnum.Other)
				{
					rendererException = e.Exception;
				}
			}

			// Signalled only after notFinished and the error are stored, so the thread waiting in
			// EndRenderFrame reads the results of this frame.
			syncHandle.Set();
		}
		#endregion
	}
}
