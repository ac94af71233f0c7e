/*
 * Produces a thumbnail image for a data model, choosing how by the model's runtime type after
 * mapping it from its animation copy to its document version. Cameras, part and model nodes, and
 * lights go to the drawing manager, project builder or light renderer. Texture-based models are
 * resampled from the loaded asset image. Materials go to the renderer when one is usable and are
 * otherwise drawn from their animation copy. Decal and multi-layer material results are composited
 * in GDI+ with a small overlay at the top-right corner. A separate entry point steps an
 * image-sequence texture's view model through its frames over time, remembering the last frame
 * file it loaded.
 */
using Daldarix.Common.Base.Events;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Asset;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Graphics;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.Exchange;
using Daldarix.Exchange.Imaging.Types;
using SlimDX;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media;
using System.Drawing.Drawing2D;
using Rectangle = System.Drawing.Rectangle;
using Point = System.Drawing.Point;
using Size = System.Windows.Size;
using Image = Daldarix.Exchange.Imaging.Types.Image;


namespace Daldarix.Raytrace.Neuray.Viewer.Thumbnail
{
    public class DataModelThumbnailBuilder : IThumbnailBuilder<IBaseDataModel>
    {
        private readonly IProjectPackageDataStoreProvider projectDataStoreProvider;
        private readonly IProjectDrawingManager projectDrawingManager;
        private readonly IProjectThumbnailBuilder projectThumbnailBuilder;
        private readonly ICurrentViewportContextProvider currentViewportContextProvider;
        private readonly ImageTranslatorBitmapSource imageTranslatorBitmapSource;
        private readonly MaterialThumbnailRenderer materialThumbnailRenderer;
        private readonly IesProfileThumbnailRenderer iesProfileThumbnailRenderer;
        private readonly INeurayProvider neurayProvider;
        private readonly IAnimationDataProvider animationDataProvider;
        private BitmapToBitmapSourceTranslator bitmapSourceConverter;
        /// <summary>
        /// Path of the last sequence frame loaded by CreateDynamicThumbnailForVideoTexture, used to
        /// skip reloading the same frame. One field serves every view model passed in, so all
        /// sequences share it.
        /// </summary>
        private string dynamicThumbnailFile;
        /// <summary>
        /// Resolution passed to every image translator call.
        /// </summary>
        private const int DefaultDPI = 96;
		// Used to apply material overlay
		private System.Drawing.Bitmap multiLayerOverlay;

		/// <summary>
		/// Loads the overlay from resources on first use and reuses the same Bitmap afterwards.
		/// </summary>
		private Bitmap MultiLayerOverlay
		{
			get
			{
				if (multiLayerOverlay == null)
				{
					multiLayerOverlay = Viewer.Properties.Resources.multi_layer64;
				}
				return multiLayerOverlay;
			}
		}

		/// <summary>
		/// Takes a round trip through GDI+: the thumbnail is converted to a Bitmap, the overlay is
		/// drawn on it, and the result is converted back to a new BitmapSource.
		/// </summary>
		private BitmapSource ApplyMaterialOverlay(BitmapSource thumbnail)
		{
			// Convert BitmapSource to Bitmap
			var bmp = bitmapSourceConverter.Translate(thumbnail, new Common.Interfaces.Progress.DummyProgressState(), DefaultDPI);

			// Get the multi-layer overlay
			var multiLayer = MultiLayerOverlay;

			// Draw on the right
			var g = Graphics.FromImage(bmp);
			// SourceOver blends the overlay by its alpha, so the thumbnail shows through its
			// transparent pixels instead of being overwritten.
			g.CompositingMode = CompositingMode.SourceOver;

			// Right-aligns the overlay at the top edge. An overlay wider than the thumbnail gets a
			// negative x and is clipped on the left.
			int xCoord = bmp.Width - multiLayer.Width;

			g.DrawImage(multiLayer, new Point(xCoord, 0));

			// Convert Bitmap back to BitmapSource
			return bitmapSourceConverter.Translate(bmp, new Common.Interfaces.Progress.DummyProgressState(), DefaultDPI);
		}

		/// <summary>
		/// Converts a BitmapSource to a BitmapImage given a certain width.
		/// </summary>
		/// <param name="source">The source to be converted.</param>
		/// <param name="width">The desired width of the BitmapImage.</param>
		/// <returns>A resized BitmapImage.</returns>
		private BitmapImage BitmapSourceToBitmapImage(BitmapSource source, int width)
		{
			BitmapImage result = new BitmapImage();
			PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();

			using (MemoryStream stream = new MemoryStream())
			{
				// The image is PNG-encoded and decoded again so that DecodePixelWidth can resample
				// it. With only the width set, the height follows the source aspect ratio. The
				// bytes are copied into a second stream that is not disposed, so the image can
				// still read them after the using block closes the first one.
				pngBitmapEncoder.Frames.Add(BitmapFrame.Create(source));
				pngBitmapEncoder.Save(stream);
				result.BeginInit();
				result.StreamSource = new MemoryStream(stream.ToArray());
				result.DecodePixelWidth = width;
				result.EndInit();
			}
			return result;
		}

		/// <summary>
		/// Converts a BitmapImage to a Bitmap
		/// </summary>
		/// <param name="bitmapImage">The BitmapImage to convert.</param>
		/// <returns>The converted Bitmap object.</returns>
		private Bitmap BitmapImageToBitmap(BitmapImage bitmapImage)
		{
			using (MemoryStream outStream = new MemoryStream())
			{
				PngBitmapEncoder enc = new PngBitmapEncoder();
				enc.Frames.Add(BitmapFrame.Create(bitmapImage));
				enc.Save(outStream);
				// A GDI+ Bitmap built from a stream needs that stream for its whole life. Wrapping
				// it in a second Bitmap makes a copy that outlives the disposed stream.
				return new Bitmap(new System.Drawing.Bitmap(outStream));
			}
		}

		/// <summary>
		/// Applies a Decal Material Thumbnail Overlay
		/// </summary>
		/// <param name="thumbnail">The Source image to be overlay'ed.</param>
		/// <returns>An overlay'ed Source image.</returns>
		private BitmapSource ApplyDecalOverlay(IDecalDataModel decal, BitmapSource thumbnail)
		{
			// With no material, or with no thumbnail stored yet for that material, the texture
			// thumbnail is returned without an overlay.
			if (decal.Material == null)
			{
				return thumbnail;
			}

			BitmapSource decalThumb = projectDataStoreProvider.ProjectDataStore.ThumbnailStore.GetValue(decal.Material);
			if (decalThumb == null)
			{
				return thumbnail;
			}

			// The material thumbnail is shrunk to 32 pixels wide and cleared of the bitmap's
			// default transparent color before it is composited.
			BitmapImage resizedDecalThumb = BitmapSourceToBitmapImage(decalThumb, 32);
			Bitmap bmpDecalThumb = BitmapImageToBitmap(resizedDecalThumb);
			bmpDecalThumb.MakeTransparent();

			// Convert BitmapSource to Bitmap
			var bmp = bitmapSourceConverter.Translate(thumbnail, new Common.Interfaces.Progress.DummyProgressState(), DefaultDPI);

			// Draw on the right
			var g = Graphics.FromImage(bmp);
			g.CompositingMode = CompositingMode.SourceOver;

			// Places the material swatch in the top-right corner. For example, a 128-wide texture
			// thumbnail with the 32-wide swatch gives x = 96.
			int xCoord = bmp.Width - bmpDecalThumb.Width;

			g.DrawImage(bmpDecalThumb, new  Point(xCoord, 0));

			// Convert Bitmap back to BitmapSource
			return bitmapSourceConverter.Translate(bmp, new Common.Interfaces.Progress.DummyProgressState(), DefaultDPI);
		}

		/// <summary>
		/// Only stores the services it is given. The Bitmap-to-BitmapSource converter is created
		/// here rather than injected.
		/// </summary>
		public DataModelThumbnailBuilder(ICurrentViewportContextProvider currentViewportContextProvider,
			ImageTranslatorBitmapSource imageTranslatorBitmapSource,
			IProjectDrawingManager projectDrawingManager,
			IProjectPackageDataStoreProvider projectDataStoreProvider,
			MaterialThumbnailRenderer materialThumbnailRenderer,
			INeurayProvider neurayProvider,
			IAnimationDataProvider animationDataProvider,
			IProjectThumbnailBuilder projectThumbnailBuilder,
            IesProfileThumbnailRenderer iesProfileThumbnailRenderer)
        {
            this.currentViewportContextProvider = currentViewportContextProvider;
            this.animationDataProvider = animationDataProvider;
            this.neurayProvider = neurayProvider;
            this.materialThumbnailRenderer = materialThumbnailRenderer;
            this.projectDataStoreProvider = projectDataStoreProvider;
            this.projectDrawingManager = projectDrawingManager;
            this.imageTranslatorBitmapSource = imageTranslatorBitmapSource;
            this.projectThumbnailBuilder = projectThumbnailBuilder;
            this.iesProfileThumbnailRenderer = iesProfileThumbnailRenderer;

            this.bitmapSourceConverter = new BitmapToBitmapSourceTranslator();
        }

        /// <summary>
        /// Returns null when no viewport is visible, since every branch needs the viewport's
        /// context. Type tests run in order and the first match returns. The camera branch uses a
        /// 512-pixel width and height = 512 × Y / X, truncated; a 16:9 ratio gives 512 × 9 / 16 =
        /// 288.
        /// </summary>
        public BitmapSource BuildThumbnail(IBaseDataModel inDataModel, Common.Interfaces.Progress.IProgressState progressState)
        {
            var viewContext = currentViewportContextProvider.FindVisibleViewportViewContext();
            if (viewContext == null)
            {
                return null;
            }

            // Get the document version of the animation DataModel
            var dataModel = animationDataProvider.GetMappedDataModelAnimationToDocument(inDataModel);

            // A model with no animation-to-document mapping is used as given.
            if (dataModel == null)
            {
                dataModel = inDataModel;
            }

            var currents = viewContext.Get<IProjectCurrents>();
            var assetAccessor = viewContext.Get<IAssetAccessor>();
            var animationAssetAccessor = viewContext.Get<IAnimationAssetAccessor>();



            BitmapSource image;

            if (dataModel is ICameraDataModel)
            {
                var cameraDataModel = dataModel as ICameraDataModel;
                int width = 512;
                int height = ((int)(width * cameraDataModel.AspectRatio.Y / cameraDataModel.AspectRatio.X));

                var animationCurrents = viewContext.Get<IAnimationCurrents>();
                // The current camera is shown by the project-file thumbnail at the camera's size.
                // Any other camera is drawn from its own view.
                if (animationCurrents.CurrentCamera.Guid == dataModel.Guid)
                {
                    return projectThumbnailBuilder.BuildProjectFileThumbnail(new Size(width, height), progressState);
                }
                else
                {
                    return projectDrawingManager.DrawCameraThumbnail(dataModel, animationAssetAccessor, new Size(width, height), animationCurrents, progressState);
                }
            }
            if (dataModel is IPartInstanceDataModel || dataModel is IModelInstanceDataModel || dataModel is IInventoryPartDataModel)
            {
                // Geometry nodes are drawn without materials into a fixed 64×64 box.
                return projectDrawingManager.DrawNodeThumbnailWithoutMaterials(dataModel, assetAccessor, new Size(64, 64), currents, progressState);
            }
            if (dataModel is IInventoryTextureDataModel)
            {
                // Texture-based models pass a bounding box that BuildThumbnailForTextureNode
                // shrinks on one axis to fit the texture's aspect ratio.
                return this.BuildThumbnailForTextureNode(dataModel as IInventoryTextureDataModel, new Size(128, 128), progressState);
            }
            if (dataModel is IDecalDataModel)
            {
                BitmapImage bmp = this.BuildThumbnailForTextureNode((dataModel as IDecalDataModel).Texture, new Size(128, 128), progressState);
                return ApplyDecalOverlay(dataModel as IDecalDataModel, bmp);
            }
            if (dataModel is IBackgroundDataModel)
            {
                return this.BuildThumbnailForTextureNode((dataModel as IBackgroundDataModel).Texture, new Size(256, 128), progressState);
            }
            if (dataModel is IBackgroundPlateDataModel)
            {
                return this.BuildThumbnailForTextureNode((dataModel as IBackgroundPlateDataModel).Texture, new Size(256, 144), progressState);
            }
            if (dataModel is IForegroundPlateDataModel)
            {
                return this.BuildThumbnailForTextureNode((dataModel as IForegroundPlateDataModel).Texture, new Size(256, 144), progressState);
            }
            
            image = null;
            // The renderer counts as usable only if it is initialized and the visible viewport is
            // not in software drawing mode. A missing viewport view model leaves it counted as
            // usable.
            bool isConnectedToRenderer = neurayProvider.IsInitialized;
            if (isConnectedToRenderer)
            {
                var viewportViewModel = viewContext.Get<IViewportViewModel>();
                if (viewportViewModel != null)
                {
                    if (viewportViewModel.DisplayMethod == DisplayMethodEnum.SoftwareDrawing)
                    {
                        isConnectedToRenderer = false;
                    }
                }
            }
            if (dataModel is ILightDataModel)
            {
                if (isConnectedToRenderer)
                {
                    // Without a usable renderer a light gets null, which the queue reports as a
                    // failed build.
                    image = iesProfileThumbnailRenderer.RenderThumbnail(dataModel as ILightDataModel, true);
                }
                return image;
            }
            if (dataModel is IInventoryMaterialDataModel)
            {
                // Multi-layer and color materials are never sent to the renderer and always take
                // the drawing fallback below.
                isConnectedToRenderer = isConnectedToRenderer && !(((dataModel as IInventoryMaterialDataModel).Material is MultiLayerRuntimeMaterial) || (((dataModel as IInventoryMaterialDataModel).Material is ColorMaterial)));

				if (isConnectedToRenderer)
				{                
					image = materialThumbnailRenderer.RenderThumbnail(dataModel as IInventoryMaterialDataModel, true);
				}

				// Reached when the renderer was not used or returned nothing. The material is then
				// drawn from its animation copy with the animation currents.
				if (image == null)
				{

                    var animationCurrents = viewContext.Get<IAnimationCurrents>();

                    //Before Drawing, Let's make sure our DistTextures are there
                    //This is to make sure simulated materials are loaded and are rendered with the proper Textures Distilled
                    var animationDataModel = animationDataProvider.GetMappedDataModelDocumentToAnimation(dataModel);
                    var matDataModel = (InventoryMaterialDataModel)animationDataModel;
                    // A generic MDL material with no distilled textures is distilled synchronously
                    // before drawing, so this call blocks until distillation ends.
                    if ((matDataModel.Material is GenericMdlMaterial) && (matDataModel.DistTextures.Count == 0))
                    {
                        DistillationManager.DistillSync(matDataModel);
                    }

                    image = projectDrawingManager.DrawNodeThumbnail(animationDataModel, animationAssetAccessor, new Size(128, 128), animationCurrents, progressState);

                }

				// The multi-layer marker is added whichever path produced the image.
				if ((dataModel as IInventoryMaterialDataModel).Material is MultiLayerRuntimeMaterial)
				{
					image = ApplyMaterialOverlay(image);
				}

                return image;
            }

            // Types not handled above get no thumbnail.
            return null;
        }

        /// <summary>
        /// Shows, as the view model's thumbnail, the image-sequence frame due at this moment at the
        /// texture's frame rate, so a caller ticking on a timer plays the sequence in the palette.
        /// A video file, or a sequence whose frame file is gone, keeps its thumbnail.
        /// </summary>
        public void CreateDynamicThumbnailForVideoTexture(IDocumentBaseContext context, IBaseDataModelViewModel viewModel)
        {
            var videoTexture = viewModel?.BaseDataModel as IVideoTextureDataModel;
            if (videoTexture == null || !videoTexture.IsImageSequence || videoTexture.Files == null || videoTexture.Files.Length == 0)
            {
                return;
            }

            // Picks the frame from wall-clock time: seconds since midnight × FPS, truncated,
            // modulo the frame count. For example, 3600.5 s at 24 fps gives 86412, and with 10
            // files that is 86412 % 10 = 2.
            int frame = (int)(DateTime.Now.TimeOfDay.TotalSeconds * videoTexture.FPS) % videoTexture.Files.Length;
            string frameFile = videoTexture.Files[frame];
            // Skips work when the due frame is the one already shown, or when its file no longer
            // exists.
            if (frameFile == dynamicThumbnailFile || !File.Exists(frameFile))
            {
                return;
            }

            var thumbnail = new BitmapImage();
            thumbnail.BeginInit();
            // OnLoad reads the file completely during EndInit, and Freeze lets the image be used
            // from other threads.
            thumbnail.CacheOption = BitmapCacheOption.OnLoad;
            thumbnail.DecodePixelWidth = 128;
            thumbnail.UriSource = new Uri(frameFile);
            thumbnail.EndInit();
            thumbnail.Freeze();
            dynamicThumbnailFile = frameFile;
            viewModel.Thumbnail = thumbnail;
        }

        /// <summary>
        /// Returns null for a missing model or one with no asset wrapper. Throws
        /// MinorApplicationException if the wrapper is not a texture wrapper or has no image.
        /// </summary>
        private BitmapImage BuildThumbnailForTextureNode(IInventoryTextureDataModel dataModel, Size sz, Common.Interfaces.Progress.IProgressState progressState)
        {
            if (dataModel == null || !projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.ContainsKey(dataModel))
            {
                return null;
            }

            var wrapper = projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.GetValue(dataModel) as ITextureWrapper;
            if (wrapper == null || wrapper.AssetImage == null)
            {
                throw new MinorApplicationException("Tried to build texture thumbnail, but the asset failed to load.");
            }
            
            Image img = wrapper.AssetImage;

            if (dataModel.TextureOperations.EnableRGBEExpansion)
            {
                // With RGBE expansion enabled, the image buffer is marked as RGBE8 before
                // resampling so that format is used when it is translated.
                img.PrimaryImageBuffer.Format = ImageBufferFormat.RGBE8;
            }
            // Fits the box to the texture aspect ratio, and sz is a copy so the caller's size is
            // untouched. With a 256×128 box, aspect 4.0 gives 256×64. With a 128×128 box, aspect
            // 0.5 gives 64×128. A NaN aspect fails both tests and leaves the box as passed.
            float aspect = wrapper.AspectRatio;
            if (aspect >= 1.0f)
            {
                sz.Height = sz.Width / aspect;
            }
            else if (aspect < 1.0f)
            {
                sz.Width = sz.Height * aspect;
            }
            return BuildThumbnailForImage(img, sz, progressState);
        }

		/// <summary>
		/// These thumbnails will be sized to avoid diminishment of the aspect ratio when resampling
		/// </summary>
		private BitmapImage BuildThumbnailForImage(Image image, Size size, Common.Interfaces.Progress.IProgressState progressState)
        {
            // Resampling runs under the first progress task, and translation plus PNG encoding
            // under the second. The size is truncated to whole pixels, so 63.9 becomes 63.
            ImageBuffer rImg;
            using(progressState.CreateTask(0.5f))
            {
                rImg = ImageBufferResizer.ResizeBySampling(image.PrimaryImageBuffer, (int)size.Width, (int)size.Height, progressState);
            }
            using(progressState.CreateTask(1.0f))
            {
                var dimage = new Image() { PrimaryImageBuffer = rImg };
                BitmapSource source = imageTranslatorBitmapSource.Translate(dimage, progressState, DefaultDPI);
                // The stream stays open as the image's source. Freezing the result lets the queue
                // hand it to the UI thread.
                MemoryStream stream = new MemoryStream(65536);
                PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
                pngBitmapEncoder.Frames.Add(BitmapFrame.Create(source));
                pngBitmapEncoder.Save(stream);
                var result = new BitmapImage();
                result.BeginInit();
                result.StreamSource = stream;
                result.EndInit();
                result.Freeze();

                return result;
            }
        }
    }
}
