/*
 * Turns the current render target into cached images, thumbnails and saved files. CompositeImage
 * composes the current tile, or the whole target, and recomposes only after DirtyImage or
 * Initialize marks the cache stale. CompositeThumbnail reuses that result and resamples it into a
 * reused thumbnail buffer. SaveImagesToFile writes one image for mono cameras, or per-eye images
 * plus a combined image for stereo. Both compose methods take the same lock; the lock is
 * re-entrant, so the nested call is allowed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.TypeConverters;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.Offline;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
using StereoPostfix = Daldarix.Common.Base.Types.StereoPostfix;
using Image = Daldarix.Exchange.Imaging.Types.Image;

namespace Daldarix.Rendering.RenderExecutors.Manage
{
	public class OutputCompositionHandler
	{
		#region Fields

		private readonly IRenderOutputComposer renderOutputComposer;
		private readonly FrameRenderer frameRenderer;
		private readonly IImageManager imageManager;
		private readonly IRenderDefinitionProvider renderDefinitionProvider;
		private readonly IProjectCurrents projectCurrents;
		/// <summary>
		/// Kept between calls and rebuilt only when the requested thumbnail size changes.
		/// </summary>
		private Image composedThumbnail;
		private bool isImageDirty = true;
		private bool isThumbnailDirty = true;

		private static readonly ILog Log = LogManager.GetLogger();
		#endregion

		#region Construction

		public OutputCompositionHandler(IRenderOutputComposer renderOutputComposer, 
			FrameRenderer frameRenderer,
			IImageManager imageManager, 
			IRenderDefinitionProvider renderDefinitionProvider,
			IProjectCurrents projectCurrents)
		{
			this.renderOutputComposer = renderOutputComposer;
			this.renderDefinitionProvider = renderDefinitionProvider;
			this.projectCurrents = projectCurrents;
			this.imageManager = imageManager;
			this.frameRenderer = frameRenderer;
		}

		#endregion


		#region Methods

		public void Initialize()
		{
			composedThumbnail = null;
			isImageDirty = true;
			isThumbnailDirty = true;
		}

		/// <summary>
		/// Call after new frame data arrives; otherwise CompositeImage keeps returning the earlier
		/// composition.
		/// </summary>
		public void DirtyImage()
		{
			isImageDirty = true;
			isThumbnailDirty = true;
		}

		public List<Image> CompositeImage()
		{
			lock (compositionLock)
			{
				if (!isImageDirty)
				{
					return renderOutputComposer.ComposedPixelData;
				}

				isImageDirty = false;

				TileSplitter.Tile tile = frameRenderer.GetCurrentTile();
				Int2 blPixel = tile != null ? tile.bl : new Int2(0, 0);
				// The tile's top-right corner is inclusive, so one is added to make an exclusive
				// bound: tr (63,63) becomes (64,64), a 64x64 region starting at (0,0).
				Int2 trPixel = tile != null ? new Int2(tile.tr.x+1, tile.tr.y+1) : new Int2(frameRenderer.CurrentRenderTarget.Width, frameRenderer.CurrentRenderTarget.Height);
				renderOutputComposer.Compose(frameRenderer.CurrentRenderTarget, blPixel, trPixel);

				// Without alpha display, alpha is forced to 1 over the same region, making the
				// output opaque.
				if (!renderDefinitionProvider.RenderDefinition.ShowAlpha)
				{
					renderOutputComposer.ModifyPixels(blPixel, trPixel, (c) => new Color4F(c.r, c.g, c.b, 1));
				}

				return renderOutputComposer.ComposedPixelData;
			}
		}

		private readonly object compositionLock = new object();
		public Image CompositeThumbnail(Int2 requestedRes)
		{
			lock (compositionLock)
			{
				Image composedImage = CompositeImage()[0];

				// Compute resolution, preserve aspect ratio
				Int2 res = requestedRes;
				// The size is recomputed only when the composed width differs from the requested
				// width; the requested height is kept. A 1920x1080 image with a 256x256 request
				// gives aspect 1.7777778, so res is (int)(256*1.7777778) = 455 by 256.
				if (composedImage.Width != requestedRes.x)
				{
					double aspect = composedImage.Width / (float)composedImage.Height;
					res = new Int2((int)(requestedRes.y * aspect), requestedRes.y);
				}

				// We are done if the thumbnail is up to date.
				if (!isThumbnailDirty && composedThumbnail.Width == res.x && composedThumbnail.Height == res.y)
				{
					return composedThumbnail;
				}

				Log.Info("Constructing thumbnail with resolution " + res);
				isThumbnailDirty = false;

				// Correct thumbnail size if needed...
				if (composedThumbnail == null || res.x != composedThumbnail.Width || res.y != composedThumbnail.Height)
				{
					composedThumbnail = new Image
					{
						PrimaryImageBuffer = new ImageBuffer(ImageBufferFormat.ARGB8, res.x, res.y)
					};
				}

				// If both images are the same size and format, we may not need to resize anything
				if (composedThumbnail.Width == composedImage.Width
					&& composedThumbnail.Height == composedImage.Height
					&& composedThumbnail.PrimaryImageBuffer.Format == composedImage.PrimaryImageBuffer.Format)
				{
					// Same size and format: the composed pixel data is assigned to the thumbnail
					// directly, with no resampling.
					composedThumbnail.PrimaryImageBuffer.PixelData = composedImage.PrimaryImageBuffer.PixelData;
				}
				else
				{
					// Runs when the sizes differ, and also when the sizes match but the formats
					// differ. No progress is reported.
					ImageBufferResizer.ResizeBilinearly(
						composedImage.PrimaryImageBuffer,
						composedThumbnail.PrimaryImageBuffer,
						new DummyProgressState());
				}

				return composedThumbnail;
			}
		}

		public void SaveImagesToFile(List<Image> result, string filename, BitmapMetadata metadata = null)
		{
			// Math.Round uses banker's rounding by default, so 299.6 becomes 300 and 72.5 becomes
			// 72.
			int dpi = (int)Math.Round(renderDefinitionProvider.RenderDefinition.PrintDPI);
			CameraStereoTypes stereoMode = projectCurrents.CurrentCamera.StereoMode;
			if (stereoMode == CameraStereoTypes.Mono)
			{
				imageManager.SaveImage(result[0], filename, 1, new DummyProgressState(), dpi, metadata);
			}
			else
			{
				// Save the images...
				imageManager.SaveImage(result[1], GetFilenameWithStereoPostfix(filename, StereoPostfix.Left), 1, new DummyProgressState(), dpi, metadata);
				imageManager.SaveImage(result[0], GetFilenameWithStereoPostfix(filename, StereoPostfix.Right), 1, new DummyProgressState(), dpi, metadata);

				// ...and a combined postprocessed version.
				if (stereoMode == CameraStereoTypes.StereoAnaglyph)
				{
					Image anaglyphImage = ImageCombiner.CombineImagesAnaglyphStereo(result[1], result[0]);
					imageManager.SaveImage(anaglyphImage, GetFilenameWithStereoPostfix(filename, StereoPostfix.Anaglyph), 1, new DummyProgressState(), dpi, metadata);
				}
				else if (stereoMode == CameraStereoTypes.StereoTwoUp)
				{
					Image framePackedImage = ImageCombiner.CombineImagesTopBottom(result[1], result[0]);
					imageManager.SaveImage(framePackedImage, GetFilenameWithStereoPostfix(filename, StereoPostfix.TopBottom), 1, new DummyProgressState(), dpi, metadata);
				}
			}
		}

		/// <summary>
		/// Keeps the directory and extension and inserts the localized postfix text between the
		/// base name and the extension.
		/// </summary>
		private static string GetFilenameWithStereoPostfix(string filename, StereoPostfix sp)
		{
			EnumLocalizedValueConverter enumTypeConverter = new EnumLocalizedValueConverter();
			string postfix = enumTypeConverter.Convert(sp);
			return System.IO.Path.Combine(
				System.IO.Path.GetDirectoryName(filename),
				System.IO.Path.GetFileNameWithoutExtension(filename) + postfix +
				System.IO.Path.GetExtension(filename));
		}
		#endregion
	}
}
