/*
 * Drives frame rendering through a neuray renderer and owns the render targets it draws into.
 * Initialize builds the main target and the renderer, then writes a fresh Options object under the
 * scene's options name. Before each pass, callers choose the main, label, alpha or depth target
 * and can limit the pass to a tile. StartRenderFrame starts a frame, and EndRenderFrame blocks
 * until the FrameReady handler signals syncHandle. The event handlers and the waiting caller share
 * syncHandle, rendererException, notFinished and firstFrame. InlineCallback swaps this renderer's
 * target into the viewport and later restores the viewport's own target.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Daldarix.Cloud.Common;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.Graphics;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Float2 = Daldarix.Common.Base.Types.Float2;
using Daldarix.Raytrace.Neuray.Mapper;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using Daldarix.Raytrace.Neuray.Viewer.View;
using RenderTargetOptions = Daldarix.Common.Interfaces.Raytrace.RenderTargetOptions;
using Daldarix.Rendering.RenderExecutors.Context;

namespace Daldarix.Rendering.RenderExecutors.Manage
{
	public class FrameRenderer
	{
		#region Events

		/// <summary>
		/// Raised again for every event the renderer reports, with this FrameRenderer as sender.
		/// </summary>
		public event EventHandler RenderEvent;

		#endregion

		#region Fields

		private static readonly ILog Log = LogManager.GetLogger();

		private readonly INeurayProvider neurayProvider;
		private readonly ISceneSetupNamesSource neurayViewInitialization;
		private readonly IRenderDefinitionProvider renderDefinitionProvider;
		private readonly IViewportInformation viewportInformation;
		private readonly IProjectCurrents projectCurrents;
		private readonly ITransactor transactor;

		/// <summary>
		/// Created once by InitializeMainTarget and cleared only by ShutdownRenderer, because the
		/// public setter ignores null.
		/// </summary>
		private INeurayRenderer rendererIray;

		private NeurayRenderTargets _neurayrenderTarget;
		/// <summary>
		/// Holds the viewport's own target while the swap from InlineCallback is in place, so it
		/// can be restored later.
		/// </summary>
		private IRenderTarget _mainViewportRenderTarget;
		/// <summary>
		/// Manual-reset handle. StartRenderFrame resets it, RendererIrayFrameReady sets it, and
		/// EndRenderFrame waits on it.
		/// </summary>
		private readonly EventWaitHandle syncHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
		/// <summary>
		/// Written by either event handler and thrown by EndRenderFrame. StartRenderFrame clears it
		/// before each frame.
		/// </summary>
		private RendererException rendererException;
		/// <summary>
		/// Passed to BeginRender. It stays true until the first EndRenderFrame that does not throw,
		/// and SetCurrentTile turns it back on.
		/// </summary>
		private bool firstFrame = true;
		/// <summary>
		/// Returned by EndRenderFrame; the FrameReady handler overwrites it on each frame.
		/// </summary>
		private bool notFinished = true;

		#endregion

		#region Properties

		public IRenderTarget CurrentRenderTarget { get; private set; }
		private IRenderTarget mainTarget;
		private IRenderTarget alphaTarget;
		private IRenderTarget depthTarget;
		private IRenderTarget objectIdTarget;
		private TileSplitter.Tile currentTile;

		#endregion

		#region Construction

		public FrameRenderer(
			INeurayProvider neurayProvider,
			ISceneSetupNamesSource neurayViewInitialization,
			IRenderDefinitionProvider renderDefinitionProvider,
			IViewportInformation viewportInformation,
			ITransactor transactor,
			IProjectCurrents projectCurrents)
		{
			this.neurayProvider = neurayProvider;
			this.renderDefinitionProvider = renderDefinitionProvider;
			this.viewportInformation = viewportInformation;

			this.neurayViewInitialization = neurayViewInitialization;
			this.transactor = transactor;
			this.projectCurrents = projectCurrents;
		}

		public INeurayRenderer RendererIray
		{
			get { return rendererIray; }
			set
			{
				if (value != null) rendererIray = value;
			}
		}

		/// <summary>
		/// Order matters: the renderer must exist before the transaction writes its options. The
		/// using block disposes the transaction once the default Options are applied.
		/// </summary>
		public void Initialize()
		{
			InitializeMainTarget();
			using (ITransactionApi t = transactor.PushTransaction())
			{
				Options options = new Options();
				t.ModifyOptions(neurayViewInitialization.OptionsName, options);
			}
		}

		/// <summary>
		/// Returns 0 when no renderer exists, so it can be read safely after ShutdownRenderer.
		/// </summary>
		public int Iterations
		{
			get
			{
				return rendererIray == null ? 0 : rendererIray.Iterations;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Rebuilds the main target only when the stereo setting changes its layer count, then
		/// widens or narrows it to the new aspect at the current height.
		/// </summary>
		public void AdjustMainTargetAspectRatio(Float2 newAspect, bool stereo)
		{
			if (mainTarget != null)
			{
				int reqLayers = stereo ? 2 : 1;
				if (mainTarget.GetLayerCount(0) != reqLayers)
				{
					mainTarget.Dispose();

					ConstructMainTarget(reqLayers);

					// A rebuilt target first takes the definition resolution, so the height used
					// below comes from the definition.
					mainTarget.SetSize(
						renderDefinitionProvider.RenderDefinition.Resolution.x,
						renderDefinitionProvider.RenderDefinition.Resolution.y);
					CurrentRenderTarget = mainTarget;
				}
				// Width is the height times the aspect ratio, truncated: a height of 1080 with
				// aspect 16:9 gives (int)(1080*16/9) = 1920, so the target becomes 1920x1080.
				Int2 newResolution = new Int2((int)(mainTarget.Height * newAspect.X / newAspect.Y), mainTarget.Height);
				mainTarget.SetSize(newResolution.X, newResolution.Y);
				// The camera mapper gets the same resolution, so the camera projection matches the
				// resized target.
				neurayViewInitialization.CurrentCameraMapper.PushTemporaryResolutionChange(newResolution);
			}
		}

		public void InitializeMainTarget()
		{
			// Any stereo mode other than Mono needs two layers, one per eye.
			int reqLayers = projectCurrents.CurrentCamera.StereoMode != Daldarix.Common.Base.Types.CameraStereoTypes.Mono ? 2 : 1;
			// An existing target is kept, with its size unchanged, unless its layer count no
			// longer matches.
			if (mainTarget == null || mainTarget.GetLayerCount(0) != reqLayers)
			{
				if (mainTarget != null)
				{
					mainTarget.Dispose();
				}

				mainTarget = null;

				ConstructMainTarget(reqLayers);

				mainTarget.SetSize(
					renderDefinitionProvider.RenderDefinition.Resolution.x,
					renderDefinitionProvider.RenderDefinition.Resolution.y);
			}

			CurrentRenderTarget = mainTarget;
			
			// The renderer is created only once, so the event handlers are attached exactly once
			// per renderer instance.
			if (rendererIray == null)
			{
				RenderDefinition renderDefinition = renderDefinitionProvider.RenderDefinition;
				RendererIray = neurayProvider.Neuray.CreateRenderer(
					neurayViewInitialization.SceneName,
					renderDefinition.RendererSelection.ToRendererName(),
					true);
				// Only the Cluster method gets the update interval and video format options; the
				// format is rgba when alpha is shown and rgb otherwise.
				if (renderDefinition.RendererSelection == Daldarix.Common.Interfaces.System.RenderingMethodEnum.Cluster)
				{
					rendererIray.SetOption("batch_update_interval", renderDefinition.UpdateInterval);
					if (renderDefinitionProvider.RenderDefinition.ShowAlpha)
					{
						rendererIray.SetOption("video_format", "rgba");
					}
					else
					{
						rendererIray.SetOption("video_format", "rgb");
					}
				}

				rendererIray.FrameReady += RendererIrayFrameReady;
				rendererIray.RenderEvent += RendererIrayOnRenderEvent;
			}
		}
		
		/// <summary>
		/// connect the local elements to the viewport
		/// </summary>
		/// <param name="deRegister">false=register</param>
		public void InlineCallback(bool deRegister)
		{
			// Outside the NeurayRenderTargets type the cast yields null, and then only the
			// renderer shutdown or target reset further down runs.
			_neurayrenderTarget = viewportInformation as NeurayRenderTargets;

			if (deRegister == false)
			{
				if (_neurayrenderTarget != null)
				{
					// The viewport's own target is saved before being replaced, and deregistering
					// puts it back.
					_mainViewportRenderTarget = _neurayrenderTarget.NormalModeTarget;
					_neurayrenderTarget.NormalModeTarget = CurrentRenderTarget;
					_neurayrenderTarget.PixelScale = 1;
				}
			}
			else
			{
				if (_neurayrenderTarget != null)
				{
					// restore original state
					_neurayrenderTarget.NormalModeTarget = _mainViewportRenderTarget;

					// Tile bounds from (0,0) to int.MaxValue cover the whole image, which lifts
					// any restriction set by SetCurrentTile.
					viewportInformation.SetTileBounds(new Daldarix.Common.Base.Types.Int2(0, 0), new Daldarix.Common.Base.Types.Int2(Int32.MaxValue, Int32.MaxValue));
					neurayViewInitialization.CurrentCameraMapper.ResetCameraResolution(false);

					ShutdownTarget();
				}


				// With ProRender enabled the renderer is kept alive and only the restored viewport
				// target is reset. Otherwise the renderer is disposed.
				if (neurayProvider.EnableProRender)
				{
					// restore rendertarget back to initial size
					if (_mainViewportRenderTarget != null) _mainViewportRenderTarget.Reset();
				}
				else
				{
					ShutdownRenderer();
				}

			}
		}

		/// <param name="layersReq"> 1 = Mono, 2 = Stereo</param>
		private void ConstructMainTarget(int layersReq)
		{
			// The extension is compared case-insensitively, so ".EXR" also selects an HDR target.
			// A null or empty extension falls back to the default target.
			if (!string.IsNullOrEmpty(renderDefinitionProvider.RenderDefinition.OutputExtension))
			{
				string outputExtensionLowerCased = renderDefinitionProvider.RenderDefinition.OutputExtension.ToLowerInvariant();
				if (outputExtensionLowerCased == ".hdr" || outputExtensionLowerCased == ".exr")
				{
					mainTarget = neurayProvider.Neuray.CreateRenderTarget(RenderTargetOptions.Hdr);
				}
				else
				{
					mainTarget = neurayProvider.Neuray.CreateRenderTarget(RenderTargetOptions.Default);
				}
			}
			else
			{
				mainTarget = neurayProvider.Neuray.CreateRenderTarget(RenderTargetOptions.Default);
			}

			// Buffer slot 0 is bound to "result" with one layer per eye.
			mainTarget.SetBufferTarget(0, "result", layersReq);
		}
		


		/// <summary>
		/// Rebuilt only when missing or when its layer count no longer matches the camera's stereo
		/// mode. Unlike the main target, it is resized to the definition resolution every time it
		/// is rebuilt. The next StartRenderFrame draws into object_id.
		/// </summary>
		public void InitializeLabelTarget()
		{
			int reqLayers = projectCurrents.CurrentCamera.StereoMode != CameraStereoTypes.Mono ? 2 : 1;
			if (objectIdTarget == null || objectIdTarget.GetLayerCount(0) != reqLayers)
			{
				if (objectIdTarget != null)
				{
					objectIdTarget.Dispose();
				}

				objectIdTarget = null;
			}

			if (objectIdTarget == null)
			{
				objectIdTarget = neurayProvider.Neuray.CreateRenderTarget(RenderTargetOptions.Label);
				objectIdTarget.SetSize(renderDefinitionProvider.RenderDefinition.Resolution.x, renderDefinitionProvider.RenderDefinition.Resolution.y);
				objectIdTarget.SetBufferTarget(0, "object_id", reqLayers);
			}

			CurrentRenderTarget = objectIdTarget;
		}

		/// <summary>
		/// Same reuse rule as the label target, using an "alpha" buffer; the next frame renders
		/// into it.
		/// </summary>
		public void InitializeAlphaTarget()
		{
			int reqLayers = projectCurrents.CurrentCamera.StereoMode != CameraStereoTypes.Mono ? 2 : 1;
			if (alphaTarget == null || alphaTarget.GetLayerCount(0) != reqLayers)
			{
				if (alphaTarget != null)
				{
					alphaTarget.Dispose();
				}

				alphaTarget = null;
			}

			if (alphaTarget == null)
			{
				alphaTarget = neurayProvider.Neuray.CreateRenderTarget(RenderTargetOptions.Alpha);
				alphaTarget.SetSize(renderDefinitionProvider.RenderDefinition.Resolution.x, renderDefinitionProvider.RenderDefinition.Resolution.y);
				alphaTarget.SetBufferTarget(0, "alpha", reqLayers);
			}

			CurrentRenderTarget = alphaTarget;
		}



		/// <summary>
		/// Same reuse rule as the label target, using a "depth" buffer; the next frame renders into
		/// it.
		/// </summary>
		public void InitializeDepthTarget()
		{
			int reqLayers = projectCurrents.CurrentCamera.StereoMode != CameraStereoTypes.Mono ? 2 : 1;
			if (depthTarget == null || depthTarget.GetLayerCount(0) != reqLayers)
			{
				if (depthTarget != null)
				{
					depthTarget.Dispose();
				}

				depthTarget = null;
			}

			if (depthTarget == null)
			{
				depthTarget = neurayProvider.Neuray.CreateRenderTarget(RenderTargetOptions.Depth);
				depthTarget.SetSize(renderDefinitionProvider.RenderDefinition.Resolution.x, renderDefinitionProvider.RenderDefinition.Resolution.y);
				depthTarget.SetBufferTarget(0, "depth", reqLayers);
			}

			CurrentRenderTarget = depthTarget;
		}


		/// <summary>
		/// Returns null until SetCurrentTile is called; CompositeImage then composes the whole
		/// target.
		/// </summary>
		public TileSplitter.Tile GetCurrentTile()
		{
			return currentTile;
		}

		/// <summary>
		/// The tile bounds go to the viewport before the camera mapper is asked whether any pixels
		/// fall inside. Resetting firstFrame makes the tile's first frame start fresh.
		/// </summary>
		public bool SetCurrentTile(TileSplitter.Tile tile)
		{
			currentTile = tile;
			viewportInformation.SetTileBounds(tile.bl, tile.tr);
			firstFrame = true;
			return neurayViewInitialization.CurrentCameraMapper.HasAnyPixels();
		}

		/// <summary>
		/// The handle and the stored error are cleared before BeginRender, so signals and errors
		/// from earlier frames cannot leak into this one. Requires the renderer to exist.
		/// </summary>
		public void StartRenderFrame()
		{
			Log.Debug("StartRenderFrame. Firstframe = " + firstFrame);
			rendererException = null;
			syncHandle.Reset();
			rendererIray.BeginRender(CurrentRenderTarget, firstFrame);
		}

		public bool EndRenderFrame()
		{
			Log.Debug("EndRenderFrame waiting...");
			// Waits at most 100000 ms (100 s) for the FrameReady handler.
			WaitHandle.WaitAll(new WaitHandle[] { syncHandle }, 100000);
			Log.Debug("EndRenderFrame done.");
			if (rendererException != null)
			{
				throw rendererException;
			}

			// Reached only when no error was stored, so later frames of the same tile pass false
			// to BeginRender.
			firstFrame = false;
			return notFinished;
		}


		public void CancelBackgroundRendering()
		{
			Log.Debug("CancelBackgroundRendering");
			// Requires an existing renderer.
			rendererIray.Cancel(false);
		}

		public void ShutdownRenderer()
		{
			if (rendererIray != null)
			{
				// FrameReady is detached before disposal. Clearing the field lets
				// InitializeMainTarget create a fresh renderer next time.
				rendererIray.FrameReady -= RendererIrayFrameReady;

				rendererIray.Dispose();
				rendererIray = null;
			}
		}

		public void ShutdownTarget()
		{
			// All four targets are disposed and cleared, so each Initialize*Target call after this
			// builds a new one.
			CurrentRenderTarget = null;

			if(mainTarget != null) mainTarget.Dispose();
			if(depthTarget != null) depthTarget.Dispose();
			if(alphaTarget != null) alphaTarget.Dispose();
			if(objectIdTarget != null) objectIdTarget.Dispose();
			mainTarget = null;
			depthTarget = null;
			alphaTarget = null;
			objectIdTarget = null;
		}

		private void RendererIrayOnRenderEvent(object sender, EventArgs eventArgs)
		{
			if (RenderEvent != null)
			{
				RenderEvent(this, eventArgs);
			}

			// Only error-level log events are stored. A later error overwrites an earlier one from
			// the same frame.
			LogEventArgs logEventArgs = eventArgs as LogEventArgs;
			if (logEventArgs != null && logEventArgs.Level == MessageLevel.Error)
			{
				rendererException = new RendererException(logEventArgs.Message);
			}
		}

		private void RendererIrayFrameReady(object sender, FrameReadyEventArgs e)
		{
			Log.Debug("RendererIrayFrameReady");
			// Rendering counts as finished once a frame fails or leaves the image unchanged. For
			// example, IsSuccessful true with ImageUnchanged true gives false.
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

			// Set only after notFinished and the error are written, so EndRenderFrame reads this
			// frame's results when it wakes.
			syncHandle.Set();
		}
		#endregion
	}
}
