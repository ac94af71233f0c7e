namespace Daldarix.Rendering.RenderExecutors.Helpers {
  using System;
  using System.IO;
  using Daldarix.Common.Base;
  using Daldarix.Common.Base.ExtensionMethods;
  using Daldarix.Common.Base.Renderer;
  using Daldarix.Common.Base.TypeConverters;
  using Daldarix.Common.Base.Types;
  using Daldarix.Common.DataModel.DataModels;
  using Daldarix.Common.Image.MovieWriter;
  using Daldarix.Common.Interfaces.RenderOutputSettings;
  using Daldarix.Common.Interfaces.UI;
  using Daldarix.LocalizationResources.ApplicationLayerResources;


  public static class RenderAnimHelper {
    #region Public Methods

    /// <summary>
    /// Encodes an animation from multiple frames.
    /// <param name="camera">Current camera</param>
    /// <param name="renderOutputSettings">The current render output settings. Required to determine output formats</param>
    /// <param name="notifications">used to show notifications</param>
    /// </summary>
    public static string DoMovieEncoding(string path, IRenderOutputSettings renderOutputSettings, INotifications notifications, IAnimationSetDataModel animationSet = null, ICameraDataModel camera = null) {
      // Movie encoder can only be used while saving an animation to file and the extension is supported by the movie writer.
      if ((renderOutputSettings.CaptureMode != RenderOutputCaptureMode.BakeAnimation) || renderOutputSettings.AnimationSettings.AnimationType != RenderOutputAnimationType.AnimationSequence) {
        return string.Empty;
      }

      string animationSetString = "";
      if (animationSet != null)
      {
          animationSetString = "_" + animationSet.Name;
      }

      // Compute render name.
      string renderName = renderOutputSettings.OutputSettings.JobName;

      // Compute output filename.
      string moviePath = Path.Combine(path, renderName + animationSetString + renderOutputSettings.MediaSettings.VideoFormat.GetExtension());

      // Remove an existing movie file.
      if (File.Exists(moviePath)) {
        File.Delete(moviePath);
      }

      // Compute movie encoder settings.
      string imagePostfixFilter = string.Format("{0}{1}_%0{2}d{3}{4}", renderName, animationSetString, MovieEncoder.NumberOfDigits, RenderAnimHelper.GetStereoPostfix(camera), renderOutputSettings.MediaSettings.ImageFormat.GetExtension());
      MovieEncoderSettings encoderSettings = new MovieEncoderSettings() {
        RenderName = renderName,
        ImagesPath = path,
        Filter = imagePostfixFilter,
        FramesPerSecond = (int)renderOutputSettings.AnimationFramesPerSecond,
        OutputFilePath = moviePath,
        Inject360Metadata = RenderAnimHelper.Write360MovieMetadata(renderOutputSettings, camera),
        Is3DTopBottom = Is3DTopBottom(camera)
      };

      // Try encoding the movie.
      MovieEncoder encoder = new MovieEncoder();
      if (!encoder.EncodeMovie(encoderSettings)) {
        notifications.Show(ApplicationLayerResource.RR_Failed_to_create_movie_Notification, NotificationButtons.Ok, NotificationTypes.GenericError);
        return string.Empty;
      }

      return moviePath;
    }
   

    /// <summary>
  /// Determines if metadata has to be written to the image, based on the current camera. It is true if the camera is a panoramic camera.
  /// </summary>
  public static bool Write360Metadata(IRenderOutputSettings renderOutputSettings, ICameraDataModel camera) {

      if (camera == null)
      {
        return false;
      }

      // Returns false for progressive GPU rendering even when the camera is panoramic.
      return (camera.CameraType == CameraTypes.Spherical) && ((renderOutputSettings.QualitySettings.RenderingMethod != Daldarix.Common.Interfaces.System.RenderingMethodEnum.GpuProgressive)); // Doesn't work 360 (non layered renders with previz viewer).
    }

    #endregion

    public static bool IsMovieFile(string filePath, string extension) {
      return Path.GetExtension(filePath).Equals(extension, StringComparison.InvariantCultureIgnoreCase);
    }

    #region Private Methods

    private static bool Write360MovieMetadata(IRenderOutputSettings renderOutputSettings, ICameraDataModel camera) {
      // Movie encoder can only be used while saving an animation to file and the extension is supported by the movie writer.
      if (renderOutputSettings.CaptureMode != RenderOutputCaptureMode.BakeAnimation) {
        return false;
      }

      if (camera == null)
      {
        return false;
      }

      // 360 metadata goes only into MP4 movies that are built from an animation sequence.
      return Write360Metadata(renderOutputSettings, camera) && (renderOutputSettings.AnimationSettings.AnimationType == RenderOutputAnimationType.AnimationSequence) && //Only injected if the "As movie" output format is selected.
             ((renderOutputSettings.MediaSettings.VideoFormat == AnimationOutputFormats.MP4));
    }

    private static bool Is3DTopBottom(ICameraDataModel camera) {
      if (camera == null)
      {
        return false;
      }

      return (camera.CameraType == CameraTypes.Spherical) && (camera.StereoMode == CameraStereoTypes.StereoTwoUp);
    }

    /// <summary>
    /// Returns an empty string when no stereo postfix applies, so mono frame names get no extra
    /// part.
    /// </summary>
    private static string GetStereoPostfix(ICameraDataModel camera) {
      if (camera == null)
      {
        return string.Empty;
      }

        switch (camera.StereoMode) {
            case CameraStereoTypes.StereoTwoUp:
                return (new EnumLocalizedValueConverter()).Convert(StereoPostfix.TopBottom);
            case CameraStereoTypes.StereoAnaglyph:
                return (new EnumLocalizedValueConverter()).Convert(StereoPostfix.Anaglyph);
            default:
                return string.Empty;
        }
    }

      #endregion
    }
}
