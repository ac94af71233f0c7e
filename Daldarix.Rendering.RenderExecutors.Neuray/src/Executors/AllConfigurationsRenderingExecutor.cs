/*
 * Renders the current camera once for each project configuration, plus one leading pass with no
 * configuration, and writes one image per pass into a timestamped folder. DoRender times the run
 * and returns the folder path, or an empty string when RenderAndSave fails. DoCompleteRender only
 * returns the folder that DoRender set. Each pass makes the configuration the project's current
 * one, resizes the main render target to the current camera's aspect ratio and publishes progress
 * to the shared status. DoInbetweenFrameStuff handles save, open, cancel and kill requests from
 * the shared command store and names saved files after the configuration being rendered.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Daldarix.Cloud.Common;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Image;
using Daldarix.LocalizationResources.OfflineRendererResources;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using IDelayedBatchOperator = Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IDelayedBatchOperator;
using Daldarix.Rendering.RenderExecutors.Context;
using Daldarix.Rendering.RenderExecutors.Manage;
using Daldarix.Raytrace.Neuray.Viewer.Render;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Rendering.RenderExecutors.Executors
{
    public class AllConfigurationsRenderingExecutor : CommonRenderingExecutor
    {
        private readonly OfflineCommunicationManagement _offlineCommunicationManagement;

        /// <summary>
        /// Holds request flags; every read and reset of them here happens while holding a lock on
        /// this object.
        /// </summary>
        private readonly NextFrameCommandStore nextFrameCommandStore;

        private readonly ISystemTrayIcon systemTrayIcon;
        private readonly FrameRenderer frameRenderer;

        /// <summary>
        /// Display name of the configuration being rendered, or "No Configuration" for the null
        /// pass. It is used in filenames and status text.
        /// </summary>
        private string currentConfigurationsRendering;

        /// <summary>
        /// Folder created by DoRendering; it stays null until DoRender has run.
        /// </summary>
        private string currentAnimationOutputPath;

        public AllConfigurationsRenderingExecutor(IUndoRedoManager changer,
            OfflineImageSaving offlineImageSaving,
            IImageManager imageManager,
            OfflineRenderingStatus status,
            IRenderDefinitionProvider renderDefinitionProvider,
            IRenderExecutorExecutorContext viewContext,
            OfflineCommunicationManagement offlineCommunicationManagement,
            NextFrameCommandStore nextFrameCommandStore,
            ISystemTrayIcon systemTrayIcon,
            IDataProvider dataProvider,
            IProjectCurrents projectCurrents,
            IDelayedBatchOperator delayedBatchOperator,
            RenderPasses renderPasses,
            FrameRenderer frameRenderer, IUserSettings userSettings) : base(status, viewContext, renderDefinitionProvider, delayedBatchOperator, dataProvider, changer, offlineImageSaving, imageManager, renderPasses, userSettings, projectCurrents)
        {
            this.systemTrayIcon = systemTrayIcon;
            this.nextFrameCommandStore = nextFrameCommandStore;
            _offlineCommunicationManagement = offlineCommunicationManagement;
            this.frameRenderer = frameRenderer;
        }

        public string DoRender()
        {
            var result = string.Empty;

            using (var timer = new FunctionTimer("Time to render"))
            {
                result = DoRendering();

                Console.Out.WriteLine($"Time to render all cameras: {timer.GetElapsed()}");
            }

            return result;
        }

        public string DoCompleteRender()
        {
            return currentAnimationOutputPath;
        }

        private string DoRendering()
        {
            // The timestamp is month, day, four-digit year, then 24-hour time to the second, so
            // runs started in different seconds get separate folders.
            var configName = $"{RenderDef.ProjectName}_Configurations_{DateTime.Now.ToString("MMddyyyy_HHmmss")}";
            currentAnimationOutputPath = Path.Combine(RenderDef.OutputPath, configName);
            Directory.CreateDirectory(currentAnimationOutputPath);

            var allConfigurations = DataProvider.Project.Configurations.Select(configuration => configuration);
            // The one-element array holds a single null, so the first pass renders with no
            // configuration. Union also drops entries equal to an earlier one, so a configuration
            // listed twice is rendered once. For example, three distinct configurations give four
            // passes, with null first.
            allConfigurations = new IConfigurationDataModel[1].Union(allConfigurations);

            // Materialising the list keeps the Union from being re-evaluated by each Count() call
            // and by the loop.
            allConfigurations = allConfigurations.ToList();
            
            var current = 1;
            var count = allConfigurations.Count();

            foreach (var configuration in allConfigurations)
            {
                // On the first pass null is assigned as the current configuration.
                ProjectCurrents.CurrentConfiguration = configuration;
                currentConfigurationsRendering = configuration?.Name ?? "No Configuration";
                // The camera is read from the project's current camera and is not changed here, so
                // every pass resizes the target using the same camera's aspect ratio.
                var camera = ProjectCurrents.CurrentCamera;
                frameRenderer.AdjustMainTargetAspectRatio(camera.AspectRatio, camera.StereoMode != CameraStereoTypes.Mono);

                var outputFilename = BuildConfigurationOutputFilename(currentAnimationOutputPath, currentConfigurationsRendering);
                var statusMessage = string.Format(OfflineRendererResource.AllConfigurationsRenderingExecutor_Rendering_configuration_StatusMsg, current, count, currentConfigurationsRendering);
                status.CurrentState = statusMessage;
                status.CurrentSeriesState = statusMessage;
                // The target is resized before its size is copied, so CurrentResolution reflects
                // the adjusted target.
                status.CurrentResolution = new Int2(frameRenderer.CurrentRenderTarget.Width, frameRenderer.CurrentRenderTarget.Height);

                // The index is zero-based and the total includes the null pass, so three
                // configurations give indexes 0 to 3 of 4. A false result skips the remaining
                // configurations and returns the empty string.
                if (!RenderAndSave(outputFilename, current - 1, allConfigurations.Count()))
                {
                    return string.Empty;
                }

                status.AnimationFrameComplete = current - 1;
                current++;
            }

            return currentAnimationOutputPath;
        }

        /// <summary>
        /// Returns false only while DoKillRenderer is set. The flag is not cleared here, so later
        /// calls keep returning false.
        /// </summary>
        protected override bool DoInbetweenFrameStuff()
        {
            _offlineCommunicationManagement.DoPolling();

            lock (nextFrameCommandStore)
            {
                // A save request writes to the same path DoRendering passes to RenderAndSave for
                // the configuration being rendered.
                if (nextFrameCommandStore.DoSaveImage)
                {
                    var path = currentAnimationOutputPath;
                    var singleFrame = BuildConfigurationOutputFilename(path, currentConfigurationsRendering);

                    OfflineImageSaving.SaveImages(singleFrame, Get360ImageMetadata());

                    systemTrayIcon.SetBalloon(string.Format(OfflineRendererResource.RenderingExecutor_Image_Saved_at_SysTray, singleFrame));
                    nextFrameCommandStore.DoSaveImage = false;

                    _offlineCommunicationManagement.SendSaveRenderOutput(singleFrame);

                    // The open request is only checked inside a save, so without a pending save it
                    // stays set.
                    if (nextFrameCommandStore.DoOpenSavedImage)
                    {
                        Process.Start(singleFrame);
                        nextFrameCommandStore.DoOpenSavedImage = false;
                    }
                }

                if (nextFrameCommandStore.DoCancelBackgroundRendering)
                {
                    // Cancellation uses ViewContext's frame renderer rather than the injected
                    // frameRenderer field.
                    ViewContext.FrameRenderer.CancelBackgroundRendering();
                    nextFrameCommandStore.DoCancelBackgroundRendering = false;
                }

                if (nextFrameCommandStore.DoKillRenderer)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Two configurations with the same name map to the same file.
        /// </summary>
        string BuildConfigurationOutputFilename(string path, string configurationName)
        {
            var outExtension = RenderDef.OutputExtension;
            // There is no project-name prefix here. A configuration named Day with extension .png
            // gives Configuration_Day.png, and the null pass gives "Configuration_No
            // Configuration.png".
            return Path.Combine(path, $"Configuration_{configurationName}{outExtension}");
        }
    }
}
