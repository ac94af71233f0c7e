/*
 * Renders an inclusive frame range of an animation as numbered images and can encode them into a
 * movie. DoRendering moves the animation clock frame by frame, renders and saves each frame into
 * the animation folder and, when encoding is synchronous, encodes the movie right away.
 * DoCompleteRender performs the encoding in the non-synchronous case. It depends on the movie path
 * that DoRender sets, so it must run afterwards. The result is the movie path, the image folder,
 * or an empty string after a kill request, a failed frame or a failed encode. Between frames,
 * DoInbetweenFrameStuff handles save, open, cancel and kill requests from the shared command
 * store.
 */
using System;
using System.Diagnostics;
using System.IO;

using Daldarix.Cloud.Common;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Image.MovieWriter;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.LocalizationResources.OfflineRendererResources;
using Daldarix.Raytrace.Neuray.Viewer.Render;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using IDelayedBatchOperator = Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IDelayedBatchOperator;
using Daldarix.Rendering.RenderExecutors.Context;
using Daldarix.Rendering.RenderExecutors.Manage;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Rendering.RenderExecutors.Executors
{
    public class AnimationRenderingExecutor : CommonRenderingExecutor
    {
        private readonly OfflineCommunicationManagement _offlineCommunicationManagement;

        /// <summary>
        /// Holds request flags. DoInbetweenFrameStuff reads and resets them under a lock on this
        /// object, and DoRendering also checks DoKillRenderer before each frame.
        /// </summary>
        private readonly NextFrameCommandStore nextFrameCommandStore;

        private readonly ISystemTrayIcon systemTrayIcon;

        private readonly INotifications notifications;

        private readonly IAnimationPlaybackManager animationPlaybackManager;

        /// <summary>
        /// Absolute frame number being rendered; a save request uses it to name the file.
        /// </summary>
        private int currentFrameRendering;

        /// <summary>
        /// Movie path chosen in DoRendering and reused by DoCompleteRender.
        /// </summary>
        private string currentAviOutputPath;

        public AnimationRenderingExecutor(IDataProvider dataProvider,
            IUndoRedoManager changer, 
            OfflineImageSaving offlineImageSaving,
            IImageManager imageManager,
            OfflineRenderingStatus status,
            IRenderDefinitionProvider renderDefinitionProvider,
            IRenderExecutorExecutorContext viewContext,
            OfflineCommunicationManagement offlineCommunicationManagement,
            NextFrameCommandStore nextFrameCommandStore,
            ISystemTrayIcon systemTrayIcon,
            INotifications notifications,
            IAnimationPlaybackManager animationPlaybackManager,
            IDelayedBatchOperator delayedBatchOperator,
            RenderPasses renderPasses, 
            IUserSettings userSettings,
            IProjectCurrents projectCurrents) : base(status, viewContext, renderDefinitionProvider, delayedBatchOperator, dataProvider, changer, offlineImageSaving, imageManager, renderPasses, userSettings, projectCurrents)
        {
            this.animationPlaybackManager = animationPlaybackManager;
            this.notifications = notifications;
            this.systemTrayIcon = systemTrayIcon;
            this.nextFrameCommandStore = nextFrameCommandStore;
            _offlineCommunicationManagement = offlineCommunicationManagement;
        }

        public string DoRender()
        {
            string result;
            using (var timer = new FunctionTimer("Time to render"))
            {
                result = DoRendering();
                Console.Out.WriteLine($"Time to render turntable: {timer.GetElapsed()}");
            }
            return result;
        }

        public string DoCompleteRender()
        {
            var rendercommand = RenderDef.Command as AnimationRenderDefinitionCommand;

            // Without movie encoding there is no movie, so the empty string is returned.
            if (!rendercommand.DoMovieEncoding)
                return "";

            // Synchronous encoding already ran at the end of DoRendering, so only its path is
            // returned.
            if (rendercommand.SynchronousEncoding)
                return currentAviOutputPath;

            // Any existing movie at the chosen path is deleted before encoding into it.
            if (File.Exists(currentAviOutputPath)) File.Delete(currentAviOutputPath);

            for (int frame = rendercommand.StartFrame; frame <= rendercommand.EndFrame; ++frame)
            {
                BuildAnimationFrameOutputFilename(rendercommand.AnimationOutputFolder, frame);
            }

            // This is a printf-style pattern: the prefix, an underscore, a four-digit frame
            // number, the stereo postfix and the extension. With prefix Shot, an empty postfix and
            // .png it is Shot_%04d.png, which matches the names BuildAnimationFrameOutputFilename
            // produces when encoding is on.
            string filter = RenderDef.OutputPrefix + "_%04d" + this.GetStereoPostfix() + RenderDef.OutputExtension;

            // FramesPerSecond takes OutputFPS cast to int, so any fractional part is dropped.
            MovieEncoderSettings mes = new MovieEncoderSettings
            {
                RenderName = RenderDef.OutputPrefix, 
                ImagesPath = rendercommand.AnimationOutputFolder,
                Filter = filter, 
                FramesPerSecond = (int) rendercommand.OutputFPS,
                OutputFilePath = currentAviOutputPath,
                Inject360Metadata = Write360MovieMetadata(),
                Is3DTopBottom = Is3DTopBottom()
            };

            // On failure the user sees a notification and the caller gets an empty string.
            if (!new MovieEncoder().EncodeMovie(mes))
            {
                notifications.Show(ApplicationLayerResource.RR_Failed_to_create_movie_Notification,
                    NotificationButtons.Ok, NotificationTypes.GenericError);

                return string.Empty;
            }

                return currentAviOutputPath;
            
        }

        private string DoRendering()
        {
            var rendercommand = RenderDef.Command as AnimationRenderDefinitionCommand;

            // The image folder is created first; CreateDirectory has no effect on a folder that
            // already exists.
            Directory.CreateDirectory(rendercommand.AnimationOutputFolder);
            if (!Directory.Exists(RenderDef.OutputPath))
            {
                Directory.CreateDirectory(RenderDef.OutputPath);
            }

            // The movie path is picked in OutputPath from the prefix and the animation extension
            // before any frame renders. Both encoding paths write to it.
            currentAviOutputPath = ImageOutputHelper.GetNextAvailableOutputFilename(RenderDef.OutputPath, RenderDef.OutputPrefix, rendercommand.AnimationExtension.GetAnimExtension());

            // When encoding is on, an existing file at that path is removed before rendering
            // starts.
            if (rendercommand.DoMovieEncoding && File.Exists(currentAviOutputPath))
                File.Delete(currentAviOutputPath);

            // Frames run from StartFrame through EndFrame inclusive. If StartFrame is greater than
            // EndFrame, the loop body never runs.
            currentFrameRendering = rendercommand.StartFrame;
            while (currentFrameRendering <= rendercommand.EndFrame)
            {
                // Time is the frame number divided by OutputFPS; for example, frame 50 at 25 fps
                // is 2, shown in the status as 2.000.
                float animationtime = currentFrameRendering/rendercommand.OutputFPS;

                // A kill request stops the run before the next frame starts and returns the empty
                // string.
                if (nextFrameCommandStore.DoKillRenderer)
                {
                    return string.Empty;
                }
                 
                // The animation is moved to this frame's time before the frame is rendered.
                animationPlaybackManager.CurrentTime = animationtime;

                var singleFrame = BuildAnimationFrameOutputFilename(rendercommand.AnimationOutputFolder, currentFrameRendering);

                var statusMessage = string.Format(OfflineRendererResource.AnimationRenderingExecutor_Rendering_frame_at_time_StatusMsg, currentFrameRendering, rendercommand.EndFrame, String.Format("{0:0.000}", animationtime));
                status.CurrentState = statusMessage;
                status.CurrentSeriesState = statusMessage;

                // The progress index is relative to StartFrame and the total is the length of the
                // inclusive range, so StartFrame 10 and EndFrame 19 give indexes 0 to 9 of 10.
                if (!RenderAndSave(singleFrame, currentFrameRendering - rendercommand.StartFrame, rendercommand.EndFrame - rendercommand.StartFrame + 1))
                {
                     return string.Empty;
                }

                // Unlike the index passed to RenderAndSave, AnimationFrameComplete receives the
                // absolute frame number.
                status.AnimationFrameComplete = currentFrameRendering;
                currentFrameRendering++;
            }

            // Encoding runs here only when it is both requested and synchronous. Otherwise
            // DoCompleteRender handles it and the image folder is returned below.
            if (rendercommand.DoMovieEncoding && rendercommand.SynchronousEncoding)
            {
                string filter = RenderDef.OutputPrefix + "_%04d" + this.GetStereoPostfix() + RenderDef.OutputExtension;

                MovieEncoderSettings mes = new MovieEncoderSettings()
                {
                    RenderName = RenderDef.OutputPrefix,
                    ImagesPath = rendercommand.AnimationOutputFolder,
                    Filter =  filter,
                    FramesPerSecond =  (int)rendercommand.OutputFPS,
                    OutputFilePath = currentAviOutputPath, 
                    Inject360Metadata = Write360MovieMetadata(),
                    Is3DTopBottom = Is3DTopBottom()
                };
                if (!new MovieEncoder().EncodeMovie(mes))
                {
                    notifications.Show(ApplicationLayerResource.RR_Failed_to_create_movie_Notification, NotificationButtons.Ok, NotificationTypes.GenericError);

                    return string.Empty;
                }
                
                return currentAviOutputPath;
            }

            
            return rendercommand.AnimationOutputFolder;
        }

        /// <summary>
        /// Returns false only while DoKillRenderer is set. The flag is not cleared here, so
        /// DoRendering's own check also stops before the next frame.
        /// </summary>
        protected override bool DoInbetweenFrameStuff()
        {
            _offlineCommunicationManagement.DoPolling();

            lock (nextFrameCommandStore)
            {
                if (nextFrameCommandStore.DoSaveImage)
                {
                    var rendercommand = (AnimatedRenderDefinitionCommand)RenderDef.Command;
                    var path = rendercommand.AnimationOutputFolder;
                    // The saved file gets the name of the frame being rendered, which is the same
                    // path DoRendering passes to RenderAndSave for that frame.
                    var singleFrame = BuildAnimationFrameOutputFilename(path, currentFrameRendering);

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
                    // Cancellation uses ViewContext's frame renderer.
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

        string BuildAnimationFrameOutputFilename(string path, int frame)
        {
            // Numbering starts at 1 (frame + 1). With movie encoding, StartFrame is subtracted so
            // that numbering restarts at 0001. With StartFrame 10, frame 10 gives _0001 when
            // encoding and _0011 when not.
            var currentFrame = frame + 1;
            var animationRenderDefinitionCommand = (RenderDef.Command as AnimatedRenderDefinitionCommand);
            if (animationRenderDefinitionCommand.DoMovieEncoding)
            {
                currentFrame -= animationRenderDefinitionCommand.StartFrame;
            }

            // D4 pads to at least four digits, and numbers above 9999 simply get longer.
            return Path.Combine(path, RenderDef.OutputPrefix + "_" + (currentFrame).ToString("D4") + RenderDef.OutputExtension);
        }
    }
}
