/*
 * Renders a turntable animation as a numbered image sequence, turning the scene through angles
 * interpolated from the start angle to the end angle across the frames from StartFrame to EndFrame
 * inclusive, and can encode the images into a movie. DoRender runs the frame loop and reserves the
 * movie path; DoCompleteRender, called afterwards, either encodes the movie when encoding is
 * asynchronous or returns the path the loop already encoded to. The DoInbetweenFrameStuff override
 * polls offline communication and, under a lock on the shared NextFrameCommandStore, saves the
 * current frame, cancels background rendering or reports a stop.
 */
namespace Daldarix.Rendering.RenderExecutors.Executors
{
   using System;
   using System.Diagnostics;
   using System.IO;

   using Daldarix.Raytrace.Neuray.Viewer.Render;
   using Cloud.Common;
   using Common.Animation.AnimationCore.Manage;
   using Common.Base.Diagnostics;
   using Common.Base.ExtensionMethods;
   using Common.DataModel.Currents;
   using Common.DataModel.DataProvider;
   using Common.DataModel.Manage;
   using Common.Image.MovieWriter;
   using Common.Interfaces;
   using Common.Interfaces.Animation;
   using Common.Interfaces.Image;
   using Common.Interfaces.System;
   using Common.Interfaces.UI;
   using LocalizationResources.ApplicationLayerResources;
   using LocalizationResources.OfflineRendererResources;
   using Raytrace.Neuray.Mapper.Interfaces;
   using IDelayedBatchOperator = Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IDelayedBatchOperator;
   using Context;
   using Manage;

   public class TurntableRenderingExecutor : CommonRenderingExecutor
   {
      private readonly OfflineCommunicationManagement _offlineCommunicationManagement;
      /// <summary>
      /// Its flags are read and cleared only while a lock on the store object is held.
      /// </summary>
      private readonly NextFrameCommandStore nextFrameCommandStore;
      private readonly ISystemTrayIcon systemTrayIcon;

      private readonly TurntableAnimator turntableAnimator;
      private readonly INotifications notifications;

      /// <summary>
      /// Frame index in progress; a save request in DoInbetweenFrameStuff uses it to rebuild the
      /// current frame's file name.
      /// </summary>
      private Int32 currentFrameRendering;
      /// <summary>
      /// Set by DoRendering and read by DoCompleteRender; null before DoRendering runs.
      /// </summary>
      private String currentAviOutputPath;

      public TurntableRenderingExecutor(IDataProvider dataProvider, IUndoRedoManager changer, OfflineImageSaving offlineImageSaving,
                                        IImageManager imageManager, OfflineRenderingStatus status, IRenderDefinitionProvider renderDefinitionProvider,
                                        IRenderExecutorExecutorContext viewContext, OfflineCommunicationManagement offlineCommunicationManagement,
                                        NextFrameCommandStore nextFrameCommandStore, ISystemTrayIcon systemTrayIcon, TurntableAnimator turntableAnimator,
                                        INotifications notifications, IDelayedBatchOperator delayedBatchOperator,
                                        RenderPasses renderPasses, IUserSettings userSettings, IProjectCurrents projectCurrents)
         : base(status, viewContext, renderDefinitionProvider, delayedBatchOperator, dataProvider, changer, offlineImageSaving, imageManager, renderPasses, userSettings, projectCurrents)
      {
         this.notifications = notifications;
         this.turntableAnimator = turntableAnimator;
         this.systemTrayIcon = systemTrayIcon;
         this.nextFrameCommandStore = nextFrameCommandStore;
         _offlineCommunicationManagement = offlineCommunicationManagement;
      }

      public String DoRender()
      {
         String result;

         // Wraps the frame loop in a timer and prints the elapsed time to the console; the
         // returned value comes unchanged from DoRendering.
         using (FunctionTimer timer = new FunctionTimer("Time to render"))
         {
            result = DoRendering();
            Console.Out.WriteLine("Time to render turntable: " + timer.GetElapsed());
         }

         return result;
      }

      /// <summary>
      /// Must follow DoRendering, which sets the movie path. Returns an empty string when movie
      /// encoding is off, String.Empty when asynchronous encoding fails, and the movie path
      /// otherwise.
      /// </summary>
      public String DoCompleteRender()
      {
         var rd = RenderDef.Command as TurntableRenderDefinitionCommand;
         if (!rd.DoMovieEncoding)
         {
            return "";
         }

         if (!rd.SynchronousEncoding)
         {
            // Only the asynchronous path encodes here, so a file left at the movie path is removed
            // before encoding.
            if (File.Exists(currentAviOutputPath))
            {
               File.Delete(currentAviOutputPath);
            }

            for (Int32 currentFrame = rd.StartFrame; currentFrame <= rd.EndFrame; currentFrame++)
            {
               BuildAnimationFrameOutputFilename(rd.AnimationOutputFolder, currentFrame);
            }

            // Pattern prefix_%04d, then the stereo postfix and the extension; the four-digit
            // number matches the D4 numbering used for frame files.
            String filter = RenderDef.OutputPrefix + "_%04d" + this.GetStereoPostfix() + RenderDef.OutputExtension;

            MovieEncoderSettings settings = new MovieEncoderSettings
                                                         {
                                                            RenderName = RenderDef.OutputPrefix,
                                                            ImagesPath = rd.AnimationOutputFolder,
                                                            Filter = filter,
                                                            FramesPerSecond = (Int32)rd.OutputFPS,
                                                            OutputFilePath = currentAviOutputPath,
                                                            Inject360Metadata = Write360MovieMetadata(),
                                                            Is3DTopBottom = this.Is3DTopBottom()
                                                         };

            MovieEncoder encoder = new MovieEncoder();
            // A failed encode shows an error notification and yields String.Empty instead of the
            // movie path.
            if (!encoder.EncodeMovie(settings))
            {
               notifications.Show(ApplicationLayerResource.RR_Failed_to_create_movie_Notification, NotificationButtons.OK, NotificationTypes.GenericError);
               return String.Empty;
            }
         }

         return currentAviOutputPath;
      }

      /// <summary>
      /// Creates the output folder if needed, reserves the movie path, renders each frame, and
      /// encodes at the end only when encoding is synchronous.
      /// </summary>
      private String DoRendering()
      {
         var rd = RenderDef.Command as TurntableRenderDefinitionCommand;
         if (!Directory.Exists(RenderDef.OutputPath))
         {
            Directory.CreateDirectory(RenderDef.OutputPath);
         }

         // Computed even without movie encoding, so DoCompleteRender always has a path.
         currentAviOutputPath = ImageOutputHelper.GetNextAvailableOutputFilename(RenderDef.OutputPath, RenderDef.OutputPrefix, rd.AnimationExtension.GetAnimExtension());
         // The synchronous path writes the movie at the end of this method, so an existing file at
         // that path is removed before the first frame.
         if (rd.DoMovieEncoding && rd.SynchronousEncoding && File.Exists(currentAviOutputPath))
         {
            File.Delete(currentAviOutputPath);
         }

         // Initialized once, before the loop's first SetupFrame call.
         turntableAnimator.Initialize();
         currentFrameRendering = rd.StartFrame;

         while (currentFrameRendering <= rd.EndFrame)
         {
            // The casts avoid integer division: StartAngle 0, EndAngle 360, TotalFrames 120 and
            // frame 30 give 0 + 360 * 0.25 = 90, where 30 / 120 in integers would be 0. No
            // clamping is applied to the angle.
            Single angle = rd.StartAngle + (rd.EndAngle - rd.StartAngle) * ((Single)currentFrameRendering / (Single)rd.TotalFrames);

            SetupDocumentForTurntableAngle(angle);
            String animationFilename = BuildAnimationFrameOutputFilename(rd.AnimationOutputFolder, currentFrameRendering);

            // One-based display with an inclusive total: StartFrame 0 and EndFrame 119 show frame
            // 1 of 120.
            String msg = String.Format(OfflineRendererResource.SkyStudyRenderingExecutor_Rendering_frame_StatusMsg, currentFrameRendering + 1, rd.EndFrame - rd.StartFrame + 1);
            status.CurrentState = msg;
            status.CurrentSeriesState = msg;
            // A failed render stops the loop and returns String.Empty; no movie is encoded and
            // frames already saved remain.
            if (!RenderAndSave(animationFilename, currentFrameRendering, rd.EndFrame - rd.StartFrame + 1))
            {
               return String.Empty;
            }

            // Records the finished frame before moving on.
            status.AnimationFrameComplete = currentFrameRendering;
            currentFrameRendering++;
         }

         if (rd.DoMovieEncoding && rd.SynchronousEncoding)
         {
            String filter = RenderDef.OutputPrefix + "_%04d" + this.GetStereoPostfix() + RenderDef.OutputExtension;
            MovieEncoderSettings settings = new MovieEncoderSettings
                                                         {
                                                            RenderName = RenderDef.OutputPrefix,
                                                            ImagesPath = rd.AnimationOutputFolder,
                                                            Filter = filter,
                                                            FramesPerSecond = (Int32)rd.OutputFPS,
                                                            OutputFilePath = currentAviOutputPath,
                                                            Inject360Metadata = Write360MovieMetadata(),
                                                            Is3DTopBottom = this.Is3DTopBottom()
                                                         };

            MovieEncoder encoder = new MovieEncoder();
            if (!encoder.EncodeMovie(settings))
            {
               notifications.Show(ApplicationLayerResource.RR_Failed_to_create_movie_Notification, NotificationButtons.OK, NotificationTypes.GenericError);
               return String.Empty;
            }
         }

         // Success returns the image folder, not the movie path.
         return rd.AnimationOutputFolder;
      }

      private void SetupDocumentForTurntableAngle(Single angle)
      {
         turntableAnimator.SetupFrame(angle);
      }

      /// <summary>
      /// Order matters: polling runs before the flags are read, a save may open the file, then a
      /// cancel request is passed to the frame renderer, and the kill check comes last. Only the
      /// kill flag makes this return false, and since it is not reset every later call returns
      /// false too.
      /// </summary>
      protected override Boolean DoInbetweenFrameStuff()
      {
         _offlineCommunicationManagement.DoPolling();

         // The lock makes each read-and-clear of a flag atomic with respect to other code locking
         // the same store.
         lock (nextFrameCommandStore)
         {
            if (nextFrameCommandStore.DoSaveImage)
            {
               //Save to next file number.
               String animFolder = ((AnimatedRenderDefinitionCommand)RenderDef.Command).AnimationOutputFolder;
               // Same index and folder as the loop, so the saved file is the current frame's
               // image.
               String animFilename = BuildAnimationFrameOutputFilename(animFolder, currentFrameRendering);
               OfflineImageSaving.SaveImages(animFilename, Get360ImageMetadata());
               systemTrayIcon.SetBalloon(String.Format(OfflineRendererResource.RenderingExecutor_Image_Saved_at_SysTray, animFilename));
               // Cleared once handled so a single request saves once.
               nextFrameCommandStore.DoSaveImage = false;

               _offlineCommunicationManagement.SendSaveRenderOutput(animFilename);
               // Checked only inside a save request; DoOpenSavedImage alone does nothing.
               if (nextFrameCommandStore.DoOpenSavedImage)
               {
                  Process.Start(animFilename);
                  nextFrameCommandStore.DoOpenSavedImage = false;
               }
            }

            if (nextFrameCommandStore.DoCancelBackgroundRendering)
            {
               ViewContext.FrameRenderer.CancelBackgroundRendering();
               // Reset after passing the request on, so each cancel request reaches the renderer
               // once.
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
      /// Returns path/prefix_NNNN plus the extension with a one-based, at least four-digit number.
      /// With movie encoding on, numbering restarts at StartFrame: StartFrame 5 and frame 5 give 6
      /// - 5 = 1, Turn_0001; with encoding off the same frame is Turn_0006.
      /// </summary>
      private String BuildAnimationFrameOutputFilename(String path, Int32 frame)
      {
         Int32 newFrameVal = frame + 1;
         var rd = RenderDef.Command as AnimatedRenderDefinitionCommand;
         if (rd.DoMovieEncoding)
         {
            newFrameVal -= rd.StartFrame;
         }

         return Path.Combine(path, RenderDef.OutputPrefix + "_" + newFrameVal.ToString("D4") + RenderDef.OutputExtension);
      }
   }
}
