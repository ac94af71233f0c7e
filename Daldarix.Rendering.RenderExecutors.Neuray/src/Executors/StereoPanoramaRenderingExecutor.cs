/*
 * Renders a stereo panorama as two still images, a left eye and a right eye, into a new
 * timestamped folder under the render definition's output path. Perform creates the folder and
 * renders left before right; for each eye the camera mapper enters spherical output mode with that
 * eye's offset, one image named after the eye is rendered and saved, and spherical mode is ended
 * again. The eyeBeingRendered field ties RenderView to the DoInbetweenFrameStuff override: it
 * names the file a save request writes, and while it is empty that override returns false.
 * DoRender and DoCompleteRender both return the folder path.
 */
namespace Daldarix.Rendering.RenderExecutors.Executors
{
   using System;
   using System.Diagnostics;
   using System.IO;

   using Daldarix.Common.Interfaces.System;
   using Context;

   using Daldarix.Common.DataModel.Currents;
   using Daldarix.Common.DataModel.DataProvider;
   using Daldarix.Common.DataModel.Manage;
   using Daldarix.Common.Interfaces.Image;
   using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
   using IDelayedBatchOperator = Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IDelayedBatchOperator;
   using Daldarix.Raytrace.Neuray.Viewer.Render;
   using Manage;

   public class StereoPanoramaRenderingExecutor : CommonRenderingExecutor
   {
      protected readonly OfflineCommunicationManagement OfflineCommunicationManagement;
      protected readonly ISystemTrayIcon systemTrayIcon;
      protected readonly IPositionChanger posChanger;
      protected readonly IUndoRedoManager changer;
      protected readonly NextFrameCommandStore nextFrameCommandStore;

      /// <summary>
      /// Name of the eye in progress, set only inside RenderView and emptied when it finishes.
      /// </summary>
      private String eyeBeingRendered;

      /// <summary>
      /// Set by CreateOutputFolder; DoRender and DoCompleteRender return it, so it is null if no
      /// folder was created.
      /// </summary>
      protected String outputPath;

      private readonly ISceneSetupNamesSource neurayViewInitialization;

      public StereoPanoramaRenderingExecutor(IPositionChanger posChanger, OfflineRenderingStatus status,
                                             IRenderExecutorExecutorContext viewContext, IRenderDefinitionProvider renderDefinitionProvider,
                                             IDelayedBatchOperator delayedBatchOperator, IDataProvider dataProvider,
                                             IUndoRedoManager changer, OfflineImageSaving offlineImageSaving,
                                             IImageManager imageManager, RenderPasses renderPasses,
                                             OfflineCommunicationManagement offlineCommunicationManagement, ISystemTrayIcon systemTrayIcon,
                                             IProjectCurrents projectCurrents, NextFrameCommandStore nextFrameCommandStore,
                                             ISceneSetupNamesSource neurayViewInitialization, IUserSettings userSettings)
         : base(status, viewContext, renderDefinitionProvider, delayedBatchOperator, dataProvider, changer, offlineImageSaving, imageManager, renderPasses, userSettings, projectCurrents)
      {
         this.posChanger = posChanger;
         this.changer = changer;
         this.OfflineCommunicationManagement = offlineCommunicationManagement;
         this.systemTrayIcon = systemTrayIcon;
         this.nextFrameCommandStore = nextFrameCommandStore;
         this.neurayViewInitialization = neurayViewInitialization;
      }

      public String DoRender()
      {
         this.Perform();

         return this.outputPath;
      }

      /// <summary>
      /// Virtual so a subclass can change the sequence; CreateOutputFolder is protected so such a
      /// subclass can reuse it with another base name.
      /// </summary>
      protected virtual void Perform()
      {
         this.CreateOutputFolder("_StereoPanorama_");
         this.RenderFramesLeft();
         this.RenderFramesRight();
      }

      protected void CreateOutputFolder(String baseName)
      {
         // Project name, base name, then local time as yyyy-MM-dd-HHmmss, so two runs within the
         // same second share one folder; Directory.CreateDirectory does not fail on an existing
         // directory.
         String name = String.Format("{0}{1}{2}", RenderDef.ProjectName, baseName, DateTime.Now.ToString("yyyy-MM-dd-HHmmss"));
         this.outputPath = Path.Combine(RenderDef.OutputPath, name);
         Directory.CreateDirectory(this.outputPath);
      }

      private void RenderFramesLeft()
      {
         // The left and right offsets are equal and opposite.
         this.RenderView("Left", -0.06f, 1, 2);
      }

      private void RenderFramesRight()
      {
         this.RenderView("Right", 0.06f, 1, 2);
      }

      private void RenderView(String eyeName, Single eyeOffset, Int32 current, Int32 total)
      {
         try
         {
            this.eyeBeingRendered = eyeName;

            this.neurayViewInitialization.CurrentCameraMapper.BeginSphericalOutputMode(eyeOffset);
            // The image goes to outputPath/eyeName plus the extension, e.g. Left.png, and
            // RenderAndSave receives frame index current - 1, which is 0 for both eyes.
            this.RenderAndSave(Path.Combine(outputPath, eyeName) + this.renderDefinitionProvider.RenderDefinition.OutputExtension, current - 1, total);
         }
         finally
         {
            // Runs even when rendering throws, so spherical mode is always ended and the eye name
            // cleared, which makes later DoInbetweenFrameStuff calls return false.
            this.neurayViewInitialization.CurrentCameraMapper.EndSphericalOutputMode();
            this.eyeBeingRendered = "";
         }
      }

      /// <summary>
      /// Nothing is encoded for a panorama, so completion only returns the folder.
      /// </summary>
      public String DoCompleteRender()
      {
         return this.outputPath;
      }

      /// <summary>
      /// Polls first, then handles save, cancel and stop requests while holding the store's lock.
      /// </summary>
      protected override Boolean DoInbetweenFrameStuff()
      {
         this.OfflineCommunicationManagement.DoPolling();

         lock (nextFrameCommandStore)
         {
            if (this.nextFrameCommandStore.DoSaveImage)
            {
               // A save request rewrites the current eye's image, at the same path RenderView
               // renders to.
               String filename = Path.Combine(this.outputPath, this.eyeBeingRendered) + this.renderDefinitionProvider.RenderDefinition.OutputExtension;
               OfflineImageSaving.SaveImages(filename, Get360ImageMetadata());
               // Cleared after handling so one request saves once.
               this.nextFrameCommandStore.DoSaveImage = false;

               this.OfflineCommunicationManagement.SendSaveRenderOutput(filename);
               if (this.nextFrameCommandStore.DoOpenSavedImage)
               {
                  Process.Start(filename);
                  this.nextFrameCommandStore.DoOpenSavedImage = false;
               }
            }

            if (this.nextFrameCommandStore.DoCancelBackgroundRendering)
            {
               this.ViewContext.FrameRenderer.CancelBackgroundRendering();
               this.nextFrameCommandStore.DoCancelBackgroundRendering = false;
            }

            // Returns false when the kill flag is set or when no eye is in progress, that is,
            // outside RenderView; the kill flag is not cleared, so later calls stay false.
            if (this.nextFrameCommandStore.DoKillRenderer || String.IsNullOrEmpty(eyeBeingRendered))
            {
               return false;
            }
         }

         return true;
      }
   }
}
