/*
 * Converts in both directions between the RenderDefinition built by the rendering options and the
 * IRenderOutputSettings carried by render jobs. ToRenderOutputSettings copies the shared fields
 * one to one and moves the output, media, quality and size values into the settings' sub-objects.
 * It then picks the capture mode from the runtime type of the command. ToRenderDefinition reverses
 * this, choosing the command from the capture mode or, failing that, from how many cameras or
 * configurations are listed. Frame numbers and animation times are converted through the frame
 * rate.
 */
using System;
using System.Linq;
using Daldarix.Cloud.Common;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Interfaces.RenderOutputSettings;

namespace Daldarix.Rendering.ApplicationLayer.RenderOutput
{
    public static class RenderDefinitionExtensions
    {
        /// <summary>
        /// Builds the render output settings that the executors read from a render definition built
        /// by the rendering options: the output prefix becomes the job name, the output path the
        /// output folder, and the command the capture mode. For the all-cameras and
        /// all-configurations commands every camera or configuration of the given project is listed.
        /// </summary>
        public static IRenderOutputSettings ToRenderOutputSettings(this RenderDefinition renderDefinition, IProjectDataModel project = null)
        {
            // The concrete settings type is created because its sub-settings are cast to concrete
            // types below. The location and application enums are cast by underlying value between
            // their two enum types.
            var settings = new Daldarix.RenderOutputSettings.Settings.RenderOutputSettings
            {
                FrameComplexityEstimate = renderDefinition.FrameComplexityEstimate,
                AnimationTime = renderDefinition.AnimationTime,
                Filename = renderDefinition.Filename,
                ProjectName = renderDefinition.ProjectName,
                DeleteFileWhenComplete = renderDefinition.DeleteFileWhenComplete,
                RenderEngine = renderDefinition.RenderEngine,
                ClusterHeadNode = renderDefinition.ClusterHeadNode,
                MaterialsFile = renderDefinition.MaterialsFile,
                MaterialsLocation = renderDefinition.MaterialsLocation,
                MaterialsTarget = renderDefinition.MaterialsTarget,
                EnableFinalThumbnail = renderDefinition.EnableFinalThumbnail,
                ThumbnailResolution = renderDefinition.ThumbnailResolution,
                RenderLocation = (RenderLocation)renderDefinition.RenderLocation,
                RenderApplication = (RenderApplication)renderDefinition.RenderApplication,
                UpdateInterval = renderDefinition.UpdateInterval
            };

            settings.OutputSettings.JobName = renderDefinition.OutputPrefix;
            settings.OutputSettings.OutputFolder = renderDefinition.OutputPath;
            // A null or empty extension leaves the image format at the settings default.
            if (!string.IsNullOrEmpty(renderDefinition.OutputExtension))
            {
                settings.MediaSettings.ImageFormat = renderDefinition.OutputExtension.GetOutputFormat();
            }
            settings.MediaSettings.IncludeAlpha = renderDefinition.ShowAlpha;

            settings.QualitySettings.RenderingMethod = renderDefinition.RendererSelection;
            settings.QualitySettings.TerminationCriterion = (RefineUntils)renderDefinition.RefineUntil;
            // Render time is stored in whole milliseconds, and the cast drops any fraction, so 1.5
            // ms becomes 1.
            settings.QualitySettings.RenderMilliseconds = (long)renderDefinition.RenderTime.TotalMilliseconds;
            settings.QualitySettings.FrameCount = (uint)renderDefinition.FrameCount;
            settings.QualitySettings.DenoiserEnabled = renderDefinition.DenoiserEnabled;
            settings.QualitySettings.RenderPassesOptions = renderDefinition.RenderPassesOptions;
            settings.TilingStrategy = renderDefinition.TilingStrategy;

            // The size values can be set only through the concrete size settings type, so a
            // SizeSettings of any other type throws InvalidCastException.
            var sizeSettings = (Daldarix.RenderOutputSettings.Settings.RenderOutputSizeSettings)settings.SizeSettings;
            sizeSettings.ReferenceWidthPixels = (uint)renderDefinition.Resolution.X;
            sizeSettings.ReferenceHeightPixels = (uint)renderDefinition.Resolution.Y;
            sizeSettings.PrintResolutionDpi = renderDefinition.PrintDPI;

            // Matches on the runtime type of the command. Any command that matches no case leaves
            // CaptureMode as the new settings object set it.
            switch (renderDefinition.Command)
            {
                case AnimatedRenderDefinitionCommand animated:
                    settings.CaptureMode = RenderOutputCaptureMode.Animation;
                    settings.AnimationFramesPerSecond = animated.OutputFPS;
                    settings.AnimationSettings.AnimationType = animated.DoMovieEncoding ? RenderOutputAnimationType.Video : RenderOutputAnimationType.ImageSequence;
                    settings.MediaSettings.VideoFormat = animated.AnimationExtension;
                    // A zero or negative frame rate leaves the start and end times unset, which
                    // also avoids dividing by zero.
                    if (animated.OutputFPS > 0)
                    {
                        // Frames are 1-based: the start time is the start of the first frame.
                        settings.AnimationSettings.AnimationStartTime = TimeSpan.FromSeconds((Math.Max(1, animated.StartFrame) - 1) / animated.OutputFPS);
                        // The end time is the end of the last frame. Example at 30 fps for frames
                        // 31 to 60: start = (31 − 1) / 30 = 1 s and end = 60 / 30 = 2 s. Frames
                        // below 1 are clamped to 1, so frame 0 starts at 0 s.
                        settings.AnimationSettings.AnimationEndTime = TimeSpan.FromSeconds(Math.Max(1, animated.EndFrame) / animated.OutputFPS);
                    }
                    break;
                case PanoramicRenderDefinitionCommand _:
                    settings.CaptureMode = RenderOutputCaptureMode.Panoramic;
                    break;
                case PanoTurntableRenderDefinitionCommand panoTurntable:
                    settings.CaptureMode = RenderOutputCaptureMode.PanoTurntableHtml;
                    var interactiveSettings = (Daldarix.RenderOutputSettings.Settings.RenderOutputInteractiveSettings)settings.InteractiveSettings;
                    // The casts narrow the orbit count to ushort and the images per orbit to uint.
                    interactiveSettings.NumOrbits = (ushort)panoTurntable.NumOrbits;
                    interactiveSettings.NumImagesPerOrbit = (uint)panoTurntable.NumOrbitalImages;
                    interactiveSettings.StartAngle = panoTurntable.StartAngle;
                    interactiveSettings.EndAngle = panoTurntable.EndAngle;
                    break;
                // The when guards let these two cases match only when a project is given; without
                // one, no list is filled. Null entries are skipped, and cameras from all worlds
                // are listed by Guid.
                case AllCamerasRenderDefinitionCommand _ when project != null:
                    settings.OutputSettings.Cameras.AddRange(project.Worlds.SelectMany(world => world.Cameras).Where(camera => camera != null).Select(camera => camera.Guid));
                    break;
                case AllConfigurationsRenderDefinitionCommand _ when project != null:
                    settings.OutputSettings.Configurations.AddRange(project.Configurations.Where(configuration => configuration != null).Select(configuration => configuration.Guid));
                    break;
            }

            return settings;
        }
            /// <summary>
        /// The render definition of a job's output settings, for rendering the job again through the
        /// output controllers, which start from a render definition: the reverse of
        /// <see cref="ToRenderOutputSettings"/>, the capture mode giving the command.
        /// </summary>
        public static RenderDefinition ToRenderDefinition(this IRenderOutputSettings settings)
        {
            // Read through the concrete size type, as in ToRenderOutputSettings.
            var sizeSettings = (Daldarix.RenderOutputSettings.Settings.RenderOutputSizeSettings)settings.SizeSettings;
            // The shared fields copy straight back. The enums are cast by underlying value, the
            // image format becomes an extension again, and the whole milliseconds become a
            // TimeSpan.
            var renderDefinition = new RenderDefinition
            {
                FrameComplexityEstimate = settings.FrameComplexityEstimate,
                AnimationTime = settings.AnimationTime,
                Filename = settings.Filename,
                ProjectName = settings.ProjectName,
                DeleteFileWhenComplete = settings.DeleteFileWhenComplete,
                RenderEngine = settings.RenderEngine,
                ClusterHeadNode = settings.ClusterHeadNode,
                MaterialsFile = settings.MaterialsFile,
                MaterialsLocation = settings.MaterialsLocation,
                MaterialsTarget = settings.MaterialsTarget,
                EnableFinalThumbnail = settings.EnableFinalThumbnail,
                ThumbnailResolution = settings.ThumbnailResolution,
                RenderLocation = (Daldarix.Common.Interfaces.Offline.RenderLocation)settings.RenderLocation,
                RenderApplication = (Daldarix.Common.Interfaces.Offline.RenderApplication)settings.RenderApplication,
                UpdateInterval = settings.UpdateInterval,
                OutputPrefix = settings.OutputSettings.JobName,
                OutputPath = settings.OutputSettings.OutputFolder,
                OutputExtension = settings.MediaSettings.ImageFormat.GetExtension(),
                ShowAlpha = settings.MediaSettings.IncludeAlpha,
                RendererSelection = settings.QualitySettings.RenderingMethod,
                RefineUntil = (Daldarix.Common.Interfaces.Offline.RefineUntils)settings.QualitySettings.TerminationCriterion,
                RenderTime = TimeSpan.FromMilliseconds(settings.QualitySettings.RenderMilliseconds),
                FrameCount = (int)settings.QualitySettings.FrameCount,
                DenoiserEnabled = settings.QualitySettings.DenoiserEnabled,
                RenderPassesOptions = settings.QualitySettings.RenderPassesOptions,
                TilingStrategy = settings.TilingStrategy,
                Resolution = new Int2((int)sizeSettings.ReferenceWidthPixels, (int)sizeSettings.ReferenceHeightPixels),
                PrintDPI = sizeSettings.PrintResolutionDpi
            };

            switch (settings.CaptureMode)
            {
                case RenderOutputCaptureMode.Animation:
                    // Frames are recovered from the times by rounding. At 30 fps, times of 1 s and
                    // 2 s give StartFrame round(30) + 1 = 31 and EndFrame round(60) = 60, undoing
                    // the forward example.
                    float fps = settings.AnimationFramesPerSecond;
                    renderDefinition.Command = new AnimationRenderDefinitionCommand
                    {
                        OutputFPS = fps,
                        DoMovieEncoding = settings.AnimationSettings.AnimationType == RenderOutputAnimationType.Video,
                        AnimationExtension = settings.MediaSettings.VideoFormat,
                        StartFrame = (int)Math.Round(settings.AnimationSettings.AnimationStartTime.TotalSeconds * fps) + 1,
                        EndFrame = (int)Math.Round(settings.AnimationSettings.AnimationEndTime.TotalSeconds * fps)
                    };
                    break;
                case RenderOutputCaptureMode.Panoramic:
                    renderDefinition.Command = new PanoramicRenderDefinitionCommand();
                    break;
                case RenderOutputCaptureMode.Panoturntable:
                    var interactiveSettings = (Daldarix.RenderOutputSettings.Settings.RenderOutputInteractiveSettings)settings.InteractiveSettings;
                    renderDefinition.Command = new PanoTurntableRenderDefinitionCommand
                    {
                        NumOrbits = interactiveSettings.NumOrbits,
                        NumOrbitalImages = (int)interactiveSettings.NumImagesPerOrbit,
                        StartAngle = interactiveSettings.StartAngle,
                        EndAngle = interactiveSettings.EndAngle
                    };
                    break;
                default:
                    // Any other capture mode is decided by the lists, cameras first. More than one
                    // camera gives all cameras, otherwise more than one configuration gives all
                    // configurations, otherwise a single frame.
                    renderDefinition.Command = settings.OutputSettings.Cameras.Count > 1 ? new AllCamerasRenderDefinitionCommand()
                        : settings.OutputSettings.Configurations.Count > 1 ? new AllConfigurationsRenderDefinitionCommand()
                        : (RenderDefinitionCommand)new SingleFrameRenderDefinitionCommand();
                    break;
            }

            return renderDefinition;
        }
    }
}
