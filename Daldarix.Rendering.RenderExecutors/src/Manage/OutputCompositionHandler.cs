/*
 * Composes the frame renderer's current render target into the composer's pixel data list, builds
 * a cached thumbnail from it and writes the composed layers to image files. CompositeImage
 * recomposes only after Initialize or DirtyImage has set the dirty flags, and then only over the
 * current tile, or over the whole target when there is no tile. CompositeThumbnail calls
 * CompositeImage under the same lock, picks the layer that matches the current camera's toon
 * setting, and resizes that layer or takes over its pixel data. SaveImagesToFile writes each
 * composed entry, adding render-pass postfixes, and for two-layer stereo entries it writes left
 * and right images plus a top-bottom or anaglyph image. The dirty flags, the cached thumbnail and
 * the composer's list are the shared state, and both composition methods hold compositionLock
 * while they use it.
 */
namespace Daldarix.Rendering.RenderExecutors.Manage {
  using System.Collections.Generic;
  using System.Linq;
  using Daldarix.Common.Base.Diagnostics;
  using Daldarix.Common.Base;
  using Daldarix.Common.Base.TypeConverters;
  using Daldarix.Common.Base.Types;
  using Daldarix.Common.Base.General;
  using Daldarix.Common.Interfaces.Framework;
  using Daldarix.Common.Interfaces.Image;
  using Daldarix.Common.Image;
  using Daldarix.Common.Interfaces.Progress;
  using Daldarix.Common.Interfaces.Raytrace;
  using Daldarix.Exchange.Imaging.Types;
  using Daldarix.Raytrace.Drawing.Viewer.Interfaces;
  using System.Windows.Media.Imaging;
  using System.IO;
  using System;
  using Daldarix.Common.Interfaces.RenderOutputSettings;
  using Daldarix.Common.DataModel.Currents;

public class OutputCompositionHandler {

    #region Constructor

    public OutputCompositionHandler(
      IRenderOutputComposer renderOutputComposer, 
      FrameRenderer frameRenderer, 
      IImageManager imageManager,
      IRenderDefinitionProv renderDefinitionProv,
      IProjectCurrents projectCurrents) {

      this.renderOutputComposer = renderOutputComposer;

      this._renderDefinitionProv = renderDefinitionProv;
     
      this.projectCurrents = projectCurrents;
      this.imageManager = imageManager;
      this.frameRenderer = frameRenderer;
    }

    #endregion

    #region Public Methods

    #region Initialize / Dirty Image

    /// <summary>
    /// Clears the cached thumbnail, marks both flags dirty and empties the composer's list, so the
    /// next CompositeImage recomposes instead of returning old pixel data.
    /// </summary>
    public void Initialize() {
      this.composedThumbnail = null;
      this.isImageDirty = true;
      this.isThumbnailDirty = true;

      this.ClearPixelData();
    }

    public void ClearPixelData(){
         this.renderOutputComposer.PixelDataList.Clear();
     }

    /// <summary>
    /// Call this when new render data arrives so the next CompositeImage and CompositeThumbnail
    /// rebuild rather than return cached results.
    /// </summary>
    public void DirtyImage() {
      this.isImageDirty = true;
      this.isThumbnailDirty = true;
    }
    #endregion

    #region CompositeImage  

    public IComposedPixelDataList CompositeImage() {
        // CompositeThumbnail already holds this lock when it calls here; C# locks are reentrant on
        // the same thread, so the nested lock does not block.
        lock (this.compositionLock) {
           if (!this.isImageDirty){ 
             return this.renderOutputComposer.PixelDataList;
           }
           
          // The flag is cleared before composing, so a DirtyImage call made during composition
          // still triggers the next rebuild.
          this.isImageDirty = false;

          // Compose the  finished tile (or the whole image if there are no finished tiles)
          Tile finishedTile = this.frameRenderer.GetCurrentTile();
          Int2 bl = finishedTile == null ? new Int2(0, 0) : finishedTile.BL;
          // The tile's TR corner is inclusive, so one is added to get an exclusive upper bound: a
          // tile with BL (0,0) and TR (63,63) gives tr (64,64), which covers 64x64 pixels.
          Int2 tr = finishedTile == null ? new Int2(this.frameRenderer.CurrentRenderTarget.Width, this.frameRenderer.CurrentRenderTarget.Height) : new Int2(finishedTile.TR.x + 1, finishedTile.TR.y + 1);
          this.renderOutputComposer.Compose(this.frameRenderer.CurrentRenderTarget, bl, tr);
          
            // Force alpha to 1 if configured to remove it.
            if(!this._renderDefinitionProv.RenderOutputSettings.MediaSettings.IncludeAlpha){
              // Only the bl..tr region that was just composed has its alpha forced to 1.
              this.renderOutputComposer.ModifyPixels(bl, tr, x => new Color4F(x.r, x.g, x.b, 1f));
            }

          return this.renderOutputComposer.PixelDataList;
       }
     }

   #endregion

   #region ComposeThumbnail 
   public Image CompositeThumbnail(Int2 requestedRes) {

      lock (this.compositionLock) {
        IComposedPixelDataList pixelDataList = this.CompositeImage();

        // Get CompositeImage layer for full image rendering case
        Image imageForCompositon = this.GetImageForThumbnailComposition(pixelDataList);

        // Error case
        if (imageForCompositon == null) {
          // The previous thumbnail is returned, and it is null if none has been built yet.
          return this.composedThumbnail;
        }

        // Determine size of thumbnail image.
        Int2 res = requestedRes;
        if (imageForCompositon.Width != requestedRes.x) {
          // Height is kept and width follows the aspect ratio: a 1920x1080 layer with a requested
          // (200,100) gives an aspect of about 1.778 and res (177,100).
          double aspect = (float)imageForCompositon.Width / (float)imageForCompositon.Height;
          res = new Int2((int)(requestedRes.y * aspect), requestedRes.y);
        }

        // Case when thumbnail is up-to-date
        if (!this.isThumbnailDirty && this.composedThumbnail.Width == res.x && this.composedThumbnail.Height == res.y) {
          return this.composedThumbnail;
        }

        Log.Info("Constructing thumbnail with resolution " + res.ToString());
        this.isThumbnailDirty = false;

        // Allocate buffers if neccessary
        if (this.composedThumbnail == null || res.x != this.composedThumbnail.Width || res.y != this.composedThumbnail.Height) {
          this.composedThumbnail = new Image() {
            PrimaryImageBuffer = new ImageBuffer(ImageBufferFormat.ARGB8, res.x, res.y)
          };
        }

        // If size and format match, take over the pixel data instead of resampling it
        if (this.composedThumbnail.Width == imageForCompositon.Width && this.composedThumbnail.Height == imageForCompositon.Height && 
            this.composedThumbnail.PrimaryImageBuffer.Format == imageForCompositon.PrimaryImageBuffer.Format) {

          // The source buffer's pixel data is assigned directly, which skips resampling when size
          // and format already match.
          this.composedThumbnail.PrimaryImageBuffer.PixelData = imageForCompositon.PrimaryImageBuffer.PixelData;
        }
        else {
          
          // The layer is bilinearly resampled into the ARGB8 thumbnail buffer, and progress
          // reporting is discarded.
          ImageBufferResizer.ResizeBilinearly(imageForCompositon.PrimaryImageBuffer, this.composedThumbnail.PrimaryImageBuffer, new DummyProgressState());
        }

        return this.composedThumbnail;
      }
    }
   #endregion

  #region GetImageForCompostion
     public Image GetImageForThumbnailComposition(IComposedPixelDataList pixelDataList) {
       
      // Error case. Propably won't ever happen but better safe than sorry
      if (pixelDataList.Count <= 0) {
        // CompositeThumbnail treats null as the error case.
        return null;
      }

      // Get active RenderLayer: Toon if the current camera has toon enabled, NonToon otherwise
      RenderLayers renderLayer = this.projectCurrents.CurrentCamera.ToonEnabled ? RenderLayers.Toon : RenderLayers.NonToon;

      // Find the right layer for thumbnail generation
      Image imageForCompositon = null;
      foreach (IComposedPixelData pixelData in pixelDataList) {
        if (pixelData.RenderLayer == renderLayer) {

          if (pixelData.Layers.Count <= 0) {
            // A matching entry with no layers ends the search, and the fallback below handles it.
            break; // Error case
          }

          imageForCompositon = pixelData.Layers[0];
          break;
        }
      }

      // Default to first layer if we didn't find one
      if (imageForCompositon == null && pixelDataList[0].Layers.Count > 0) {
        // The first layer of the first entry is used as the fallback; if that entry has no layers,
        // null is returned.
        imageForCompositon = pixelDataList[0].Layers[0];
      }

      return imageForCompositon;
    
 }
   #endregion

 #region SaveImagesToFile 

     public List<string> SaveImagesToFile(IComposedPixelDataList pixelDataList, string filename, BitmapMetadata metadata = null) {
      List<string> savedFilenames = new List<string>();
      int dpi = (int)Math.Round(this._renderDefinitionProv.RenderOutputSettings.SizeSettings.PrintResolutionDpi);
      CameraStereoTypes stereoType = this.projectCurrents.CurrentCamera.StereoMode;
      // With render passes on, each entry's filename gets its render layer as a postfix; otherwise
      // every entry uses the same filename.
      bool renderPasses = this._renderDefinitionProv.RenderOutputSettings.QualitySettings.RenderPassesOptions != RenderLayers.None;

      foreach (IComposedPixelData composedPixelData in pixelDataList) {
        string postfixedFilename = renderPasses ? OutputCompositionHandler.GetFilenameWithEnumPostfix(filename, composedPixelData.RenderLayer) : filename;
        postfixedFilename = LongFile.ExtendPathIfNeeded(postfixedFilename);
        // An entry with one layer is a mono image; otherwise Layers[1] is saved as the left eye
        // and Layers[0] as the right eye.
        if (composedPixelData.Layers.Count == 1) {
          this.SaveImage(composedPixelData.Layers[0], postfixedFilename, dpi, metadata);
          savedFilenames.Add(postfixedFilename);
        }
        else {
          // The postfix goes before the extension, so job.png becomes job_ followed by the
          // localized Left value, then .png.
          string saveFilenameLayer0 = OutputCompositionHandler.GetFilenameWithEnumPostfix(postfixedFilename, StereoPostfix.Left);
          if (this.SaveImage(composedPixelData.Layers[1], saveFilenameLayer0, dpi, metadata)) {
            savedFilenames.Add(saveFilenameLayer0);
          }

          string saveFilenameLayer1 = OutputCompositionHandler.GetFilenameWithEnumPostfix(postfixedFilename, StereoPostfix.Right);
          if (this.SaveImage(composedPixelData.Layers[0], saveFilenameLayer1, dpi, metadata)) {
            savedFilenames.Add(saveFilenameLayer1);
          }

          // Save additional "stereo" images for stereoscopic setups.
          if (stereoType == CameraStereoTypes.StereoTwoUp) {
            string saveFilenameLayerTopBottom;
            if (this.SaveStereoImage(composedPixelData.Layers, postfixedFilename, StereoPostfix.TopBottom, ImageCombiner.CombineImagesTopBottom, dpi, metadata, out saveFilenameLayerTopBottom)) {
              savedFilenames.Add(saveFilenameLayerTopBottom);
            }
          }
          else {
            string saveFilenameLayerAnaglyph;
            if (this.SaveStereoImage(composedPixelData.Layers, postfixedFilename, StereoPostfix.Anaglyph, ImageCombiner.CombineImagesAnaglyphStereo, dpi, metadata, out saveFilenameLayerAnaglyph)) {
              savedFilenames.Add(saveFilenameLayerAnaglyph);
            }
          }
        }
      }

      return savedFilenames;
    }

     #endregion

     #region SaveStereoImage 
     /// <summary>
     /// The combined image is saved under the postfixed name; the out filename is set even when the
     /// save fails, and the caller adds it only on success.
     /// </summary>
     private bool SaveStereoImage(List<Image> stereoImages, string filename, StereoPostfix stereoPostfix, ImageCombinerDelegate combiner, int dpi, BitmapMetadata metadata, out string filenameWithPostfix) {
      // The layers hold the right eye first, while the combiner expects the left eye first.
      Image stereoImage = combiner(stereoImages[1], stereoImages[0]);
      filenameWithPostfix = OutputCompositionHandler.GetFilenameWithEnumPostfix(filename, stereoPostfix);
      return this.SaveImage(stereoImage, filenameWithPostfix, dpi, metadata);
    }
     #endregion

     #region SaveImage 
     /// <summary>
     /// An exception is logged and turned into false, so one failing file does not stop the
     /// remaining saves.
     /// </summary>
     private bool SaveImage(Image image, string filename, int dpi, BitmapMetadata metadata)  {
       try {
          this.imageManager.SaveImage(image, filename, 1, new DummyProgressState(), dpi, metadata);
       }
       catch (Exception ex) {
           Log.Error("Error saving image " + filename + ".", ex);
           return false;
       }

       return true;
     }

     #endregion

     #region Get File Names
     /// <summary>
     /// The postfix is the enum value's localized text, so filenames depend on the active language.
     /// </summary>
     private static string GetFilenameWithEnumPostfix(string filename, object enumValue) {
            EnumLocalizedValueConverter conv = new EnumLocalizedValueConverter();
            string postfix = conv.Convert(enumValue);
            return OutputCompositionHandler.GetFilenameWithPostfix(filename, postfix);
      }

    /// <summary>
    /// The directory and extension are kept, and "_" plus the postfix is inserted after the base
    /// name.
    /// </summary>
    private static string GetFilenameWithPostfix(string filename, string postfix) {
      return Path.Combine(
        Path.GetDirectoryName(filename),
        Path.GetFileNameWithoutExtension(filename) + "_" + postfix + Path.GetExtension(filename));
    }

    #endregion

    #endregion

    #region Private Delegates

    /// <summary>
    /// Combiners take the left eye first, which is why SaveStereoImage swaps the layer order.
    /// </summary>
    private delegate Image ImageCombinerDelegate(Image left, Image right);

    #endregion

    #region Private Fields


    private readonly IRenderOutputComposer renderOutputComposer;
    private readonly FrameRenderer frameRenderer;
    private readonly IImageManager imageManager;
    private readonly IRenderDefinitionProv _renderDefinitionProv;
    private readonly IProjectCurrents projectCurrents;
    private Image composedThumbnail;
    /// <summary>
    /// Both flags start true, so the first CompositeImage and CompositeThumbnail calls build their
    /// results.
    /// </summary>
    private bool isImageDirty = true;
    private bool isThumbnailDirty = true;
    private readonly object compositionLock = new object();
    private static readonly ILog Log = LogManager.GetLogger();

    #endregion
  }
}
