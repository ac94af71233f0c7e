/*
 * Renders one image per selected project configuration, all through the current camera, and adds
 * each result file to the render output list. DoRenderWork makes each configuration current in
 * turn, reapplies the camera's aspect, toon and post-processing settings, and calls the base
 * RenderAndSave. DoInbetweenFrameStuff, the between-frame override, polls the communication
 * channel and carries out save, open, cancel and kill commands from NextFrameCommandStore under
 * its lock. currentConfigurationsRendering links the two methods, so an on-demand save is named
 * after the configuration rendering at that time.
 */
namespace Daldarix.Rendering.RenderExecutors.Executors
{
    using System.Diagnostics;
    using System.Linq;
    using Common.Base.Types;
    using Common.DataModel.Currents;
    using Common.DataModel.DataProvider;
    using Common.Interfaces.Image;
    using Common.DataModel.RenderJob;
    using OfflineRendererResources = LocalizationResources.OfflineRendererResources;
    using Raytrace.RendererApi.Mapper.Interfaces;
    using Manage;
    using Context;
    using Helpers;

    public class MultiConfigurationsRenderingExecutor : CommonRenderingExecutor
    {
        readonly OfflineCommunicationManagement _offlineCommunicationManagement;
        readonly NextFrameCommandStore nextFrameCommandStore;
        readonly ISystemTrayIcon systemTrayIcon;
        readonly FrameRenderer frameRenderer;
        readonly IViewportInformation viewport;

        /// <summary>
        /// Name of the configuration being rendered, or an empty string when that configuration is
        /// null; it names both series files and on-demand saves.
        /// </summary>
        string currentConfigurationsRendering;

        public MultiConfigurationsRenderingExecutor(
            OfflineImageSaving offlineImageSaving,
            IImageManager imageManager,
            OfflineRenderingStatus status,
            IRenderDefinitionProv renderDefinitionProv,
            IRenderExecutorExecutorContext viewContext,
            OfflineCommunicationManagement offlineCommunicationManagement,
            NextFrameCommandStore nextFrameCommandStore,
            ISystemTrayIcon systemTrayIcon,
            IDataProvider dataProvider,
            IProjectCurrents projectCurrents,
            IDelayedBatchOperator delayedBatchOperator,
            FrameRenderer frameRenderer,
            IViewportInformation viewport) : base(status, viewContext, renderDefinitionProv, delayedBatchOperator,
            dataProvider, offlineImageSaving, imageManager, projectCurrents)
        {
            this.systemTrayIcon = systemTrayIcon;
            this.nextFrameCommandStore = nextFrameCommandStore;
            _offlineCommunicationManagement = offlineCommunicationManagement;
            this.frameRenderer = frameRenderer;
            this.viewport = viewport;
        }

        protected override string ExecutorDescription => "Multiple Configurations";

        protected override void DoRenderWork()
        {
            // A deferred query; unless it is replaced by the list below, Count() and foreach each
            // run it again, filtering the project's configurations by the selected Guids in
            // project order.
            var configurations = DataProvider.Project.Configurations.Where(configuration =>
                RenderOutputSettings.OutputSettings.Configurations.Contains(configuration.Guid));
            if (ProjectCurrents.CurrentConfiguration == null)
            {
                // When no configuration is current, a null entry is placed first and the result is
                // materialised; Union keeps only one null, and the loop renders it with an empty
                // name before the selected configurations.
                configurations = new[] { ProjectCurrents.CurrentConfiguration }.Union(configurations).ToList();
            }

            // 1-based counter for the status message; the base receives frame - 1, so with 4
            // configurations the indices are 0 to 3.
            var frame = 1;
            var framecount = configurations.Count();
            foreach (var configuration in configurations)
            {
                // Made current before any render setup, so this frame is rendered with the
                // configuration.
                ProjectCurrents.CurrentConfiguration = configuration;
              
                currentConfigurationsRendering = configuration?.Name ?? string.Empty;

                // The camera never changes in this series, but its aspect, stereo flag, toon and
                // post-processing settings are still applied on every iteration.
                var camera = ProjectCurrents.CurrentCamera;
                viewport.SetCameraAspectRatio(camera.AspectRatio);

                frameRenderer.AdjustMainTargetAspectRatio(RenderOutputSettings, camera.AspectRatio,
                    camera.StereoMode != CameraStereoTypes.Mono);
                frameRenderer.AdjustToon(camera);

                frameRenderer.UpdatePostprocessing(camera);

                ViewContext.OutputCompositionHandler.Initialize();
                var fileName = RenderOutputNamingHelper.BuildConfigurationOutputFilename(JobOutputPath,
                    RenderOutputSettings, currentConfigurationsRendering);
                var rendering =
                    string.Format(OfflineRendererResources.OfflineRendererResource.AllConfigurationsRenderingExecutor_Rendering_configuration_StatusMsg,
                        frame, framecount, currentConfigurationsRendering);

                Status.CurrentSeriesState = rendering;
                // Read after the main target has been adjusted, so the reported resolution matches
                // this frame.
                Status.CurrentResolution = new Int2(frameRenderer.CurrentRenderTarget.Width, frameRenderer.CurrentRenderTarget.Height);
                // Count() here runs the query again when it was not turned into a list, giving the
                // same total as framecount while the project's configurations are unchanged.
                var outputFileCandidates = RenderAndSave(fileName, frame - 1, configurations.Count());
                // No output files stops the remaining configurations as well, leaving
                // AnimationFrameComplete at the previous frame.
                if (!outputFileCandidates.Any()) return;
                foreach (var o in outputFileCandidates)
                {
                    RenderOutput.Add(new OutputItemDm(o));
                }

                Status.AnimationFrameComplete = frame - 1;
                ++frame;
            }
        }

        protected override bool DoInbetweenFrameStuff()
        {
            // Polling happens outside the lock; the flags are then read and reset while the store
            // stays locked.
            _offlineCommunicationManagement.DoPolling();
            lock (nextFrameCommandStore)
            {
                if (nextFrameCommandStore.DoSaveImage)
                {

                    // Built with the same arguments as the series filename, so the on-demand save
                    // uses the name of the configuration currently rendering.
                    string outputfilepath =
                       RenderOutputNamingHelper.BuildConfigurationOutputFilename(JobOutputPath,
                           RenderOutputSettings, currentConfigurationsRendering
                        );
                    OfflineImageSaving.SaveImages(outputfilepath, Get360ImageMetadata());
                    systemTrayIcon.SetBalloon(string.Format(OfflineRendererResources.OfflineRendererResource.RenderingExecutor_Image_Saved_at_SysTray, outputfilepath));
                    nextFrameCommandStore.DoSaveImage = false;
                    _offlineCommunicationManagement.SendSaveRenderOutput(outputfilepath);
                    // Only checked inside the save branch, so an open request without a save
                    // remains pending.
                    if (nextFrameCommandStore.DoOpenSavedImage)
                    {
                        Process.Start(outputfilepath);
                        nextFrameCommandStore.DoOpenSavedImage = false;
                    }
                }

                if (nextFrameCommandStore.DoCancelBackgroundRendering)
                {
                    ViewContext.FrameRenderer.CancelBackgroundRendering();
                    nextFrameCommandStore.DoCancelBackgroundRendering = false;
                }

                // DoKillRenderer is never reset here; once it is set, this method returns false on
                // every call.
                if (nextFrameCommandStore.DoKillRenderer)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
