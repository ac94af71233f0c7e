/*
 * Renders every camera of every world in the project into one timestamped output folder, with one
 * image per camera. DoRender times the run and returns that folder, or an empty string once
 * RenderAndSave reports failure. DoCompleteRender returns the same folder, so it only has a value
 * after DoRender has run. For each camera, the loop makes it the project's current camera, resizes
 * the main render target to the camera's aspect ratio and publishes progress to the shared status
 * object. DoInbetweenFrameStuff overrides the base hook and handles save, open, cancel and kill
 * requests from the shared command store, using the name of the camera being rendered.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
using Daldarix.Cloud.Common;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Rendering.RenderExecutors.Executors
{
    public class AllCameraRenderingExecutor : CommonRenderingExecutor
    {
        private readonly OfflineCommunicationManagement _offlineCommunicationManagement;

        /// <summary>
        /// Holds request flags; every read and reset of them in this class happens while holding a
        /// lock on this object.
        /// </summary>
        private readonly NextFrameCommandStore nextFrameCommandStore;

        private readonly ISystemTrayIcon systemTrayIcon;

        private readonly FrameRenderer frameRenderer;

        /// <summary>
        /// Name of the camera now being rendered; DoInbetweenFrameStuff uses it to rebuild that
        /// camera's output filename.
        /// </summary>
        private string currentCameraRendering;

        /// <summary>
        /// Folder created by DoRendering; it stays null until DoRender has run.
        /// </summary>
        private string currentAnimationOutputPath;

        public AllCameraRenderingExecutor(IUndoRedoManager changer,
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

            // The elapsed time is written to standard output only after DoRendering returns,
            // whether the run finished or stopped early.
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
            // each run gets its own folder unless two runs start in the same second.
            var cameraName = $"{RenderDef.ProjectName}_Cameras_{DateTime.Now:MMddyyyy_HHmmss}";
            currentAnimationOutputPath = Path.Combine(RenderDef.OutputPath, cameraName);
            Directory.CreateDirectory(currentAnimationOutputPath);

            // Cameras are flattened in world order. A project with no cameras gives zero passes,
            // and the empty folder's path is still returned.
            var allCameras = DataProvider.Project.Worlds.SelectMany(world => world.Cameras, (world, camera) => camera).ToList();

            // current is 1-based for the status text, while RenderAndSave and
            // AnimationFrameComplete receive current-1, so the third of five cameras is index 2 of
            // count 5.
            var current = 1;
            var count = allCameras.Count;

            foreach (var camera in allCameras)
            {
                ProjectCurrents.CurrentCamera = camera;
                currentCameraRendering = camera.Name;
                // The target is resized before its width and height are copied into
                // CurrentResolution, so the status reports this camera's resolution. Any stereo
                // mode other than Mono passes true.
                frameRenderer.AdjustMainTargetAspectRatio(camera.AspectRatio, camera.StereoMode != CameraStereoTypes.Mono);

                var outputFilename = BuildCameraOutputFilename(currentAnimationOutputPath, camera.Name);
                var statusMessage = string.Format(OfflineRendererResource.AllCameraRenderingExecutor_Rendering_camera_StatusMsg, current, count, camera.Name);
                status.CurrentState = statusMessage;
                status.CurrentSeriesState = statusMessage;
                status.CurrentResolution = new Int2(frameRenderer.CurrentRenderTarget.Width, frameRenderer.CurrentRenderTarget.Height);

                // A false result ends the whole run at once: later cameras are skipped and the
                // empty string is returned, but the folder and images already written remain.
                if (!RenderAndSave(outputFilename, current-1, count))
                {
                    return string.Empty;
                }

                status.AnimationFrameComplete = current-1;
                current++;
            }

            return currentAnimationOutputPath;
        }

        /// <summary>
        /// Returns false only while DoKillRenderer is set. The flag is never cleared here, so every
        /// later call also returns false.
        /// </summary>
        protected override bool DoInbetweenFrameStuff()
        {
            _offlineCommunicationManagement.DoPolling();

            lock (nextFrameCommandStore)
            {
                // A save request writes to the same path DoRendering passes to RenderAndSave for
                // this camera.
                if (nextFrameCommandStore.DoSaveImage)
                {
                    var path = currentAnimationOutputPath;
                    var singleFrame = BuildCameraOutputFilename(path, currentCameraRendering);

                    OfflineImageSaving.SaveImages(singleFrame, Get360ImageMetadata());

                    systemTrayIcon.SetBalloon(string.Format(OfflineRendererResource.RenderingExecutor_Image_Saved_at_SysTray, singleFrame));
                    nextFrameCommandStore.DoSaveImage = false;

                    _offlineCommunicationManagement.SendSaveRenderOutput(singleFrame);

                    // The open request is only checked inside a save, so without a pending save it
                    // stays set until the next one.
                    if (nextFrameCommandStore.DoOpenSavedImage)
                    {
                        Process.Start(singleFrame);
                        nextFrameCommandStore.DoOpenSavedImage = false;
                    }
                }

                if (nextFrameCommandStore.DoCancelBackgroundRendering)
                {
                    // Cancellation goes through ViewContext's frame renderer, not the injected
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
        /// Example: project Demo, camera Front and extension .png give Demo_Camera_Front.png inside
        /// the folder. Cameras with equal names in different worlds map to the same file.
        /// </summary>
        string BuildCameraOutputFilename(string path, string cameraName)
        {
            var outExtension = RenderDef.OutputExtension;

            var outfileName = $"{RenderDef.ProjectName}_Camera_{cameraName}{outExtension}";

            return Path.Combine(path, outfileName);
        }
    }
}
