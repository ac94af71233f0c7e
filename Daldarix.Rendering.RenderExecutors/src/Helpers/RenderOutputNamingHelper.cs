using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.TypeConverters;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Image.MovieWriter;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.NodePropertiesResources;
using Daldarix.LocalizationResources.UICommandResources;

namespace Daldarix.Rendering.RenderExecutors.Helpers {


    /// <summary>
    /// Helpers for renderoutput file naming
    /// </summary>
    public static class RenderOutputNamingHelper {

        /// <summary>
        /// Besides the characters the OS rejects in file names, '~' is also removed.
        /// </summary>
        private static readonly List<char> _invalidCharacters = Path.GetInvalidFileNameChars().Concat(new[] { '~' }).ToList();

        /// <summary>
        /// Builds the output folder path from user settings. Also creates the output directory.
        /// </summary>
        /// <param name="renderOutputSettings">Render output settings</param>
        /// <returns>Output folder path</returns>
        public static string BuildJobOutputPath(IRenderOutputSettings renderOutputSettings) {
            // Build folder name
            string jobOutputPath = Path.Combine(renderOutputSettings.OutputSettings.OutputFolder, renderOutputSettings.OutputSettings.JobName);

            // Check if folder exists
            if (LongDirectory.Exists(jobOutputPath)) {
                Log.Warn("Output folder (" + jobOutputPath + ") already exists prior to rendering. This could lead to problems during the render process and potential loss of data.");
            }
            else {
                // Create output folder
                LongDirectory.CreateDirectory(jobOutputPath);
            }

            return jobOutputPath;
        }

        /// <summary>
        /// Builds the animation frame output filename from user settings
        /// </summary>
        /// <param name="path">Complete path of the output folder</param>
        /// <param name="renderOutputSettings">Render output settings</param>
        /// <param name="frame">Frame number</param>
        /// <returns>Output filename</returns>
        public static string BuildAnimationFrameOutputFilename(string path, IRenderOutputSettings renderOutputSettings, int frame, string animationSetName = null) {
            // Build filename
            int frameWithOffset = (frame + 1);
            if (renderOutputSettings.CaptureMode == RenderOutputCaptureMode.BakeAnimation) {
                // Animation to File
                int frameOffset = (int)System.Math.Round(renderOutputSettings.AnimationSettings.AnimationStartTime.TotalSeconds * renderOutputSettings.AnimationFramesPerSecond);
                frameWithOffset -= (frameOffset + 1);
            }

            // A null set name still yields two underscores, e.g. Job__0001.png; the padding has to
            // agree with the encoder's %0Nd filter.
            return Path.Combine(path, renderOutputSettings.OutputSettings.JobName + "_" + animationSetName + "_" + frameWithOffset.ToString().PadLeft((int)MovieEncoder.NumberOfDigits, '0') + renderOutputSettings.MediaSettings.ImageFormat.GetExtension());
        }

        /// <summary>
        /// Builds the camera output filename from user settings
        /// </summary>
        /// <param name="path">Complete path of the output folder</param>
        /// <param name="renderOutputSettings">Render output settings</param>
        /// <param name="cameraName">Camera name to build the filename for</param>
        /// <returns>Output filename</returns>
        public static string BuildCameraOutputFilename(string path, IRenderOutputSettings renderOutputSettings, string cameraName) {
            return BuildGenericOutputFilename(path, renderOutputSettings, CommonResource.C_Camera, cameraName);
        }

        /// <summary>
        /// Builds the configuration filename from the render settings
        /// </summary>
        /// <param name="path">Complete path of the output folder</param>
        /// <param name="renderOutputSettings">Render output settings</param>
        /// <param name="configurationName">Configuration name to build the filename for</param>
        /// <returns>Output filename</returns>
        public static string BuildConfigurationOutputFilename(string path, IRenderOutputSettings renderOutputSettings, string configurationName) {
            // An empty configuration name is replaced with a localized placeholder so the file
            // name never has an empty segment.
            string filename = string.IsNullOrEmpty(configurationName) ? UICommandResource.ConfigurationCommands_No_Configuration_Command : configurationName;
            return BuildGenericOutputFilename(path, renderOutputSettings, CommonResource.C_Configuration, filename);
        }

        /// <summary>
        /// Builds the modelset output filename from user settings
        /// </summary>
        /// <param name="path">Complete path of the output folder</param>
        /// <param name="renderOutputSettings">Render output settings</param>
        /// <param name="modelSetName">Model set name to build the filename for</param>
        /// <param name="cameraName">If provided cameraName will be appended to modeSetName</param>
        /// <returns>Output filename</returns>
        public static string BuildModelSetOutputFilename(string path, IRenderOutputSettings renderOutputSettings, string modelSetName, string cameraName = null) {
            string filename = string.IsNullOrWhiteSpace(cameraName) ? modelSetName : modelSetName + "_" + cameraName;
            return BuildGenericOutputFilename(path, renderOutputSettings, NodePropertiesResource.NP_Model_Set, filename);
        }

        private const string PanoFilename = "panorama";

        /// <summary>
        /// Builds the pano output filename from user settings
        /// </summary>
        /// <returns>Output filename</returns>
        public static string BuildPanoOutputFilename(IRenderOutputSettings renderOutputSettings, string suffix = "") {
            // Returns only a file name, with no folder.
            return PanoFilename + suffix + renderOutputSettings.MediaSettings.ImageFormat.GetExtension();
        }

        /// <summary>
        /// Builds the vr output filename from user settings
        /// </summary>
        /// <param name="path">Complete path of the output folder</param>
        /// <param name="renderOutputSettings">Render output settings</param>
        /// <returns>Output filename</returns>
        public static string BuildVrOutputFilename(string path, IRenderOutputSettings renderOutputSettings, int index) {
            // The index is zero-padded to six digits, e.g. 7 gives Frame000007.
            return Path.Combine(path, @"Data\images", string.Format("Frame{0:D6}{1}", index, renderOutputSettings.MediaSettings.ImageFormat.GetExtension()));
        }

        private static string BuildGenericOutputFilename(string path, IRenderOutputSettings renderOutputSettings, string scope, string name) {
            return Path.Combine(path, renderOutputSettings.OutputSettings.JobName + "_" + scope + "_" + name + renderOutputSettings.MediaSettings.ImageFormat.GetExtension());
        }

        /// <summary>
        /// Builds an interactive stereo filename from config settings.
        /// </summary>
        /// <param name="filename">The common file name</param>
        /// <param name="stereoMode">The stereo mode</param>
        /// <returns>Output filename</returns>
        public static string BuildInteractiveStereoFilename(string filename, CameraStereoTypes stereoMode) {

            // Off adds no postfix; every stereo mode other than TopBottom gets the anaglyph
            // postfix.
            return Path.Combine(
              Path.GetDirectoryName(filename),
              Path.GetFileNameWithoutExtension(filename) + (stereoMode == CameraStereoTypes.Mono ? "" : "_" + (new EnumLocalizedValueConverter()).Convert(stereoMode == CameraStereoTypes.StereoTwoUp ? StereoPostfix.TopBottom : StereoPostfix.Anaglyph)) +
              Path.GetExtension(filename));
        }

        /// <summary>
        /// Remove invalid characters from a string.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string CleanUpName(string name) {
            // Only leading and trailing spaces are trimmed; a name made only of invalid characters
            // comes back empty.
            return new string(name.Trim()
                .Where(c => !_invalidCharacters.Contains(c))
                .ToArray());
        }
    }
}
