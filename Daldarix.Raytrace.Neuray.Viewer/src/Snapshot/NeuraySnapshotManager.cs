/*
 * Produces frozen bitmap images of the view. Two of them read the normal-mode copy of the last
 * ray-traced frame under its lock, and one of these passes it through the render output composer
 * first. Both return null until a frame with positive width exists. The third draws the current
 * view with a raster viewport strategy at a requested pixel size. The frame images are encoded to
 * PNG in memory and decoded back, so the result is a BitmapImage independent of the buffer.
 */
#region Using

using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Graphics.Framework;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.Raytrace.Neuray.Viewer.Extensions;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
using Daldarix.Raytrace.Neuray.Viewer.Render;

#endregion

namespace Daldarix.Raytrace.Neuray.Viewer.Snapshot
{
	/// <summary>
	/// Pictures of a view: its last ray-traced frame as it is, the same frame composed as a render
	/// output is (watermark included), and a raster drawing of the view at a given size.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public class NeuraySnapshotManager : INeuraySnapshotManager
	{
		/// <summary>
		/// Resolution given to the translator for the composed image.
		/// </summary>
		private const int DefaultDPI = 96;

		private readonly INeurayRenderTargets neurayTargets;
		private readonly RenderOutputComposer renderOutputComposer;
		private readonly ImageTranslatorBitmapSource imageTranslatorBitmapSource;
		private readonly IDeviceManager deviceManager;
		private readonly IProjectDrawingManager projectDrawingManager;
		private readonly IDrawController drawController;
		private readonly IAnimationCurrents animationCurrents;
		private readonly IAnimationAssetAccessor animationAssetAccessor;

		public NeuraySnapshotManager(INeurayRenderTargets neurayTargets, RenderOutputComposer renderOutputComposer, ImageTranslatorBitmapSource imageTranslatorBitmapSource,
			IDeviceManager deviceManager, IProjectDrawingManager projectDrawingManager, IDrawController drawController, IAnimationCurrents animationCurrents,
			IAnimationAssetAccessor animationAssetAccessor)
		{
			this.neurayTargets = neurayTargets;
			this.renderOutputComposer = renderOutputComposer;
			this.imageTranslatorBitmapSource = imageTranslatorBitmapSource;
			this.deviceManager = deviceManager;
			this.projectDrawingManager = projectDrawingManager;
			this.drawController = drawController;
			this.animationCurrents = animationCurrents;
			this.animationAssetAccessor = animationAssetAccessor;
		}

		/// <summary>
		/// The last frame composed as a render output is; null before the first frame.
		/// </summary>
		public BitmapImage NeurayCompositedSnapshot(IProgressState progressState)
		{
			var buffer = neurayTargets.NormalModeCopy?.NeurayTargetBuffer;
			// A width of zero or less means the copy holds no frame yet.
			if (buffer == null || buffer.Width <= 0)
			{
				return null;
			}

			BitmapSource source;
			// Holding the buffer's lock keeps code that locks the same buffer from changing it
			// while the composer and translator read it.
			lock (buffer)
			{
				// Composes the whole frame from origin (0, 0) over the buffer's full width and
				// height, for example 1920 by 1080 for a frame of that size.
				renderOutputComposer.Compose(buffer, new Int2(0, 0), new Int2(buffer.Width, buffer.Height));
				// Only the first composed pixel data set is turned into the image.
				source = imageTranslatorBitmapSource.Translate(renderOutputComposer.ComposedPixelData[0], progressState, DefaultDPI);
			}
			return ToBitmapImage(source);
		}

		/// <summary>
		/// The last frame as the renderer gave it; null before the first frame.
		/// </summary>
		public BitmapImage NeuraySnapshot(IProgressState progressState)
		{
			var buffer = neurayTargets.NormalModeCopy?.NeurayTargetBuffer;
			if (buffer == null || buffer.Width <= 0)
			{
				return null;
			}

			BitmapSource source;
			lock (buffer)
			{
				// The conversion stays inside the lock; only the finished BitmapSource leaves it.
				source = buffer.ToBitmapSource();
			}
			return ToBitmapImage(source);
		}

		/// <summary>
		/// The view drawn by the raster viewport strategy at the resolution, without overlays.
		/// </summary>
		public BitmapImage DrawingSnapshot(IProgressState progressState, Size resolution)
		{
			var drawControl = drawController.DrawControl;
			var snapshotManager = deviceManager.GetDeviceContextForTarget(drawControl).Get<IDrawingSnapshotManager>();
			var strategy = projectDrawingManager.ConstructStrategyInBridgeContext<ViewportProjectDrawingStrategy>(drawControl);
			strategy.Initialize(animationCurrents, null, animationAssetAccessor);

			var drawingSettings = new DrawingSettings
			{
				EnableSnapshotMode = true,
				ShowWorldAxes = false,
				ShowOverlays = false,
				ShowManipulators = false,
				ShowCameras = false,
				ShowAnimationPath = false,
				ShowPhysicsPath = false
			};
			// The resolution is truncated to whole pixels, so 800.6 by 600.9 draws at 800 by 600.
			return snapshotManager.DoSimpleSnapshot(strategy, drawingSettings, new Int2((int)resolution.Width, (int)resolution.Height), false, progressState);
		}

		private static BitmapImage ToBitmapImage(BitmapSource source)
		{
			var stream = new MemoryStream();
			var encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(source));
			encoder.Save(stream);
			// Rewinds the stream so BitmapImage decodes the PNG from its start rather than from
			// the end where Save left it.
			stream.Position = 0;

			var image = new BitmapImage();
			image.BeginInit();
			image.StreamSource = stream;
			image.EndInit();
			// Freezing makes the image read-only and usable from threads other than the one that
			// built it.
			image.Freeze();
			return image;
		}
	}
}
