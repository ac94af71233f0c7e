/*
 * Renders one frame to the next free file name in the render definition's output folder, and
 * handles save, open, cancel and stop requests between render steps. DoRender prepares the folder
 * and the file name, then DoRendering calls the inherited RenderAndSave as frame 0 of 1 while a
 * FunctionTimer measures it. DoInbetweenFrameStuff reads and clears the flags of the shared
 * NextFrameCommandStore under a lock. It writes to the chosen file name each time a save is
 * requested.
 */
using System;
using System.Diagnostics;
using System.IO;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.System;
using Daldarix.LocalizationResources.OfflineRendererResources;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using IDelayedBatchOperator = Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IDelayedBatchOperator;
using Daldarix.Raytrace.Neuray.Viewer.Render;
using Daldarix.Rendering.RenderExecutors.Context;
using Daldarix.Rendering.RenderExecutors.Manage;

namespace Daldarix.Rendering.RenderExecutors.Executors
{
    public class SingleFrameRenderingExecutor : CommonRenderingExecutor
    {
        private readonly ICommunicationManagement communicationManagement;
        private readonly NextFrameCommandStore nextFrameCommandStore;
        private readonly ISystemTrayIcon systemTrayIcon;
        /// <summary>
        /// Chosen in DoRender and reused by every save and by DoCompleteRender.
        /// </summary>
        private string outputFilename;

        public SingleFrameRenderingExecutor(
            IDataProvider dataProvider,
            IUndoRedoManager changer,
            OfflineImageSaving offlineImageSaving,
            IImageManager imageManager,
            OfflineRenderingStatus status,
            IRenderDefinitionProvider renderDefinitionProvider,
            IRenderExecutorExecutorContext viewContext,
            ICommunicationManagement communicationManagement,
            NextFrameCommandStore nextFrameCommandStore,
            ISystemTrayIcon systemTrayIcon,
            IDelayedBatchOperator delayedBatchOperator,
            RenderPasses renderPasses,
            IUserSettings userSettings,
            IProjectCurrents projectCurrents)
            : base(
                   status,
                   viewContext,
                   renderDefinitionProvider,
                   delayedBatchOperator,
                   dataProvider,
                   changer,
                   offlineImageSaving,
                   imageManager,
                   renderPasses,
                   userSettings,
                   projectCurrents)
        {
            this.systemTrayIcon = systemTrayIcon;
            this.nextFrameCommandStore = nextFrameCommandStore;
            this.communicationManagement = communicationManagement;
        }

        public string DoRender()
        {
            // The folder must exist before a free file name is searched for and before any save
            // writes into it.
            if(!Directory.Exists(RenderDef.OutputPath))
            {
                Directory.CreateDirectory(RenderDef.OutputPath);
            }

            // The name is picked once per DoRender call, so all saves during this render go to the
            // same file.
            outputFilename = ImageOutputHelper.GetNextAvailableOutputFilename(RenderDef.OutputPath,
                                                                RenderDef.OutputPrefix,
                                                                RenderDef.OutputExtension);

            // The using block disposes the timer after the elapsed time has been printed.
            using(var timer = new FunctionTimer("Time to render"))
            {
                DoRendering();
                Console.Out.WriteLine("Time to render: " + timer.GetElapsed());
            }

            return outputFilename;
        }

        /// <summary>
        /// Recalled from the background image manager once the image bits have updated
        /// </summary>
        public string DoCompleteRender()
        {
            return outputFilename;
        }

        private void DoRendering()
        {
            // Index 0 of a total of 1 marks this as the only frame.
            RenderAndSave(outputFilename, 0, 1);
            // Set after RenderAndSave returns, marking frame 0 as finished.
            status.AnimationFrameComplete = 0;
        }

        protected override bool DoInbetweenFrameStuff()
        {
            // Polling runs on every step, before the lock on the command store is taken.
            communicationManagement.DoPolling();
            lock(nextFrameCommandStore)
            {
                // Every save request writes to the same outputFilename, and the flag is cleared so
                // that each request is handled once.
                if(nextFrameCommandStore.DoSaveImage)
                {
                    OfflineImageSaving.SaveImages(outputFilename, Get360ImageMetadata());
                    systemTrayIcon.SetBalloon(string.Format(OfflineRendererResource.RenderingExecutor_Image_Saved_at_SysTray, outputFilename));
                    nextFrameCommandStore.DoSaveImage = false;

                    communicationManagement.SendSaveRenderOutput(outputFilename);
                }

                // Checked independently of saving; an open request stays pending until a save
                // has written the output file.
                if(nextFrameCommandStore.DoOpenSavedImage && File.Exists(outputFilename))
                {
                    Process.Start(outputFilename);
                    nextFrameCommandStore.DoOpenSavedImage = false;
                }

                if(nextFrameCommandStore.DoCancelBackgroundRendering)
                {
                    // Cancelling background rendering does not end the step loop; only
                    // DoKillRenderer does that.
                    ViewContext.FrameRenderer.CancelBackgroundRendering();
                    nextFrameCommandStore.DoCancelBackgroundRendering = false;
                }

                // False is the only stop signal here. Unlike in the panoramic executor, saving an
                // image does not end the render.
                if(nextFrameCommandStore.DoKillRenderer)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
