/*
 * Renders one image per selected camera in a batch job and adds each result file to the render
 * output list. DoRenderWork collects the selected cameras from all worlds. For each camera it sets
 * that camera's viewport aspect, toon and post-processing state, makes it the current camera,
 * resizes the main target and calls the base RenderAndSave. DoInbetweenFrameStuff, the
 * between-frame override, polls the communication channel and carries out commands queued in
 * NextFrameCommandStore. Both methods use _currentCameraRendering, so a save requested mid-series
 * is named after the camera being rendered at that moment.
 */
namespace Daldarix.Rendering.RenderExecutors.Executors
{
    using System.Diagnostics;
    using System.Linq;
    using Common.Base.Types;
    using Common.DataModel.Currents;
    using Common.DataModel.DataProvider;
    using Common.Interfaces.Image;
    using Common.DataModel.DataModels;
    using Common.DataModel.RenderJob;
    using OfflineRendererResources = LocalizationResources.OfflineRendererResources;
    using Raytrace.RendererApi.Mapper.Interfaces;
    using Manage;
    using Context;
    using Helpers;

    public class MultiCamerasRenderingExecutor : CommonRenderingExecutor
    {
        readonly ISystemTrayIcon _systemTrayIcon;
        readonly OfflineCommunicationManagement _offlineCommunicationManagement;
        readonly NextFrameCommandStore _nextFrameCommandStore;
        readonly FrameRenderer _frameRenderer;
        readonly IViewportInformation _viewport;

        /// <summary>
        /// Set by DoRenderWork before each camera renders and read by DoInbetweenFrameStuff to name
        /// an on-demand save; it is null until the first camera starts.
        /// </summary>
        string _currentCameraRendering;

        public MultiCamerasRenderingExecutor(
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
            _systemTrayIcon = systemTrayIcon;
            _nextFrameCommandStore = nextFrameCommandStore;
            _offlineCommunicationManagement = offlineCommunicationManagement;
            _frameRenderer = frameRenderer;
            _viewport = viewport;
        }

        protected override string ExecutorDescription => "Multiple Cameras";

        protected override void DoRenderWork()
        {
            // Pairs every camera with its world, keeps those whose Guid is selected in the output
            // settings, then drops the world, so the order follows the project's worlds and camera
            // lists rather than the order of the selection.
            var cameras = DataProvider.Project.Worlds
                .SelectMany(world => world.Cameras, (world, camera) => new {world, camera})
                .Where(b => RenderOutputSettings.OutputSettings.Cameras.Contains(b.camera.Guid))
                .Select(b => b.camera)
                .ToList();

            // frame is 1-based for the status text, while RenderAndSave and AnimationFrameComplete
            // get frame - 1; with 3 cameras the messages count 1 to 3 and the indices run 0 to 2.
            var frame = 1;
            var frameCount = cameras.Count;
            foreach (var camera in cameras)
            {
                // Aspect, toon and post-processing are reapplied for every camera, since each
                // camera carries its own values.
                _viewport.SetCameraAspectRatio(camera.AspectRatio);

                _frameRenderer.AdjustToon(camera);
                _frameRenderer.UpdatePostprocessing(camera);

                ProjectCurrents.CurrentCamera = camera;
                _currentCameraRendering = camera.Name;

                // Besides the aspect ratio, passes whether the camera uses any stereo mode other
                // than Mono.
                _frameRenderer.AdjustMainTargetAspectRatio(RenderOutputSettings, camera.AspectRatio, 
                    camera.StereoMode != CameraStereoTypes.Mono);

                ViewContext.OutputCompositionHandler.Initialize();

                var fileName = RenderOutputNamingHelper.BuildCameraOutputFilename(JobOutputPath, RenderOutputSettings,
                    camera.Name);
                var rendering =
                    string.Format(OfflineRendererResources.OfflineRendererResource.AllCameraRenderingExecutor_Rendering_camera_StatusMsg, frame,
                        frameCount, camera.Name);

                Status.CurrentSeriesState = rendering;
                // Read after AdjustMainTargetAspectRatio, so the status shows the target size as
                // adjusted for this camera.
                Status.CurrentResolution = new Int2(_frameRenderer.CurrentRenderTarget.Width,
                    _frameRenderer.CurrentRenderTarget.Height);
                var outputFileCandidates = RenderAndSave(fileName, frame - 1, frameCount);
                // An empty result ends the whole series, not just this camera: later cameras are
                // skipped and AnimationFrameComplete is not advanced.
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
            // Polls first, then checks and resets each command flag while holding the store's
            // lock, so the check and the reset happen together.
            _offlineCommunicationManagement.DoPolling();
            lock (_nextFrameCommandStore)
            {
                if (_nextFrameCommandStore.DoSaveImage)
                {
                    // Uses the same arguments as the series filename in DoRenderWork, so an
                    // on-demand save targets the same file name the current camera's render uses.
                    var outputfilepath =
                        RenderOutputNamingHelper.BuildCameraOutputFilename(JobOutputPath, RenderOutputSettings,
                            _currentCameraRendering
                        );
                    OfflineImageSaving.SaveImages(outputfilepath, Get360ImageMetadata());
                    _systemTrayIcon.SetBalloon(
                        string.Format(OfflineRendererResources.OfflineRendererResource.RenderingExecutor_Image_Saved_at_SysTray,
                            outputfilepath));
                    _nextFrameCommandStore.DoSaveImage = false;
                    _offlineCommunicationManagement.SendSaveRenderOutput(outputfilepath);
                    // The open request is only acted on together with a save request; without one,
                    // DoOpenSavedImage stays set.
                    if (_nextFrameCommandStore.DoOpenSavedImage)
                    {
                        Process.Start(outputfilepath);
                        _nextFrameCommandStore.DoOpenSavedImage = false;
                    }
                }

                if (_nextFrameCommandStore.DoCancelBackgroundRendering)
                {
                    ViewContext.FrameRenderer.CancelBackgroundRendering();
                    _nextFrameCommandStore.DoCancelBackgroundRendering = false;
                }

                // The kill flag is not cleared, so every later call also returns false; the lock
                // is released on return.
                if (_nextFrameCommandStore.DoKillRenderer)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
