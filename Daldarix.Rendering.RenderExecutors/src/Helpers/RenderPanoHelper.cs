using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.TypeConverters;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.Rendering.RenderOutputWebResources;

namespace Daldarix.Rendering.RenderExecutors.Helpers {


  /// <summary>
  /// Helper for panorama renderings
  /// </summary>
  public static class RenderPanoHelper {

    private static readonly string AnaglyphSuffix = "_anaglyph";
    private static readonly string TopBottomSuffix = "_topbottom";

    public const string ExeName = "RunMe.exe";
    /// <summary>
    /// Prepares the camera for a pano rendering
    /// </summary>
    /// <param name="changer"></param>
    /// <param name="camera"></param>
    /// <param name="backupCameraType"></param>
    public static void PrepareCamera(IChanger changer, ICameraDataModel camera, CameraTypes backupCameraType) {
      // Only need to prepare cameras that are not already panoramic.
      if (backupCameraType == CameraTypes.Spherical) {
        return;
      }

      // Ensure the panoramic characteristics
      changer.ChangeProperty(camera, "CameraType", CameraTypes.Spherical);
      // A vertical field of view of PI/2 together with a 2:1 aspect ratio sets up the panoramic
      // frame.
      changer.ChangeProperty(camera, "PerspectiveVFieldOfView", (float)System.Math.PI / 2f);
      changer.ChangeProperty(camera, "AspectRatio", new Float2(2f, 1f));
      changer.ChangeProperty(camera, "IsAimable", false);
    }

    /// <summary>
    /// Writes an HTML viewer which can be copied with the rendering output.
    /// </summary>
    /// <returns><c>true</c> if the page was created, <c>false</c> otherwise</returns>
    public static bool CreateWebPage(string path, IRenderOutputSettings renderOutputSettings, CameraStereoTypes stereoType) {
      // Web viewer is only available for "as images" pano output
      if (renderOutputSettings.CaptureMode != RenderOutputCaptureMode.UseImages) {
        return false;
      }

      // Unzip panolens
      string unzipPath = FileHelpers.UnzipResource("Panolens", RenderExecutorResources.PanolensZip);
      if (string.IsNullOrEmpty(unzipPath)) {
        return false;
      }

      // Copy folder
      FileHelpers.CopyDirectory(unzipPath, path);

      // Update html file
      string isStereo = stereoType == CameraStereoTypes.StereoTwoUp ? "true" : "false";
      Dictionary<string, string> definitions = new Dictionary<string, string> {
        { @"$(UseStereoImagePanorama)", isStereo },
        { @"$(ImageFileExt)", renderOutputSettings.MediaSettings.ImageFormat.GetExtension()}
      };
      // The placeholders in panoramic.js are filled in the copied output; unzipPath is passed as
      // the source.
      RenderVrHelper.ReplaceDefinitions(unzipPath, path, @"js\panoramic.js", definitions);

      // Move pano file
      Directory.CreateDirectory(Path.Combine(path, "images"));
      string monoImagePath = Path.Combine(path, RenderOutputNamingHelper.BuildPanoOutputFilename(renderOutputSettings));
      string anaglyphImagePath = Path.Combine(path, RenderOutputNamingHelper.BuildPanoOutputFilename(renderOutputSettings, AnaglyphSuffix));
      string topBottomImagePath = Path.Combine(path, RenderOutputNamingHelper.BuildPanoOutputFilename(renderOutputSettings, TopBottomSuffix));
      // A stereo image takes priority over the mono one, and anaglyph is checked first.
      if (File.Exists(anaglyphImagePath)) {
        monoImagePath = anaglyphImagePath;
      }
      else if (File.Exists(topBottomImagePath)) {
        monoImagePath = topBottomImagePath;
      }

      // The image is copied and then deleted instead of moved, so an existing target is
      // overwritten.
      File.Copy(monoImagePath, OutputImagePath(path, renderOutputSettings), true);
      File.Delete(monoImagePath);

      // Delete temp unzip folder
      Directory.Delete(unzipPath, true);

      return true;
    }

    public static bool IsPanoExecutable(string filePath) {
      return Path.GetFileName(filePath).Equals(ExeName, System.StringComparison.InvariantCultureIgnoreCase);
    }

    public static string OutputImagePath(string path, IRenderOutputSettings renderOutputSettings) {
      return Path.Combine(path, @"images", RenderOutputNamingHelper.BuildPanoOutputFilename(renderOutputSettings));
    }

    /// <summary>
    /// Starts the viewer executable that CreateWebPage copied into the output folder.
    /// </summary>
    public static void ViewResult(string jobOutputPath)
    {
      Process renderPanoProcess = new Process();
      renderPanoProcess.StartInfo.FileName = Path.Combine(jobOutputPath, ExeName);
      renderPanoProcess.Start();
    }
  }
}
