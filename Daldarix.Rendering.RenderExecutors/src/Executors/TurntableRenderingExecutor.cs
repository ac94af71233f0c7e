/*
 * Renders a turntable animation: each frame turns the scene through an equal share of a full
 * rotation, then the frame is rendered, saved and recorded. The loop counts frames from the start
 * and end times multiplied by the frame rate. It keeps the frame in progress in a field, which the
 * between-frame handler uses to save under the same name. The animator is shut down after the loop
 * or on the first failed frame. For movie output the frame files are replaced by one encoded
 * movie. Requests from the shared NextFrameCommandStore are read under a lock.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Daldarix.Common.Animation.AnimationCore.Manage;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.OfflineRendererResources;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Rendering.RenderExecutors.Context;
using Daldarix.Rendering.RenderExecutors.Helpers;
using Daldarix.Rendering.RenderExecutors.Manage;

namespace Daldarix.Rendering.RenderExecutors.Executors
{
	public class TurntableRenderingExecutor : CommonRenderingExecutor
	{
	    private readonly OfflineCommunicationManagement _offlineCommunicationManagement;
	    private readonly NextFrameCommandStore nextFrameCommandStore;
	    private readonly ISystemTrayIcon systemTrayIcon;
	    private readonly TurntableAnimator turntableAnimator;
	    private readonly INotifications notifications;
		/// <summary>
		/// Set by the render loop and read by DoInbetweenFrameStuff to name a requested save.
		/// </summary>
		private int currentFrameRendering;

        public TurntableRenderingExecutor(IDataProvider dataProvider, IUndoRedoManager changer, OfflineImageSaving offlineImageSaving, IImageManager imageManager, OfflineRenderingStatus status, IRenderDefinitionProv renderDefinitionProv, IRenderExecutorExecutorContext viewContext, OfflineCommunicationManagement offlineCommunicationManagement, NextFrameCommandStore nextFrameCommandStore, ISystemTrayIcon systemTrayIcon, TurntableAnimator turntableAnimator, INotifications notifications, IDelayedBatchOperator delayedBatchOperator, IProjectCurrents projectCurrents)
            : base(status, viewContext, renderDefinitionProv, delayedBatchOperator, dataProvider, offlineImageSaving, imageManager, projectCurrents)
		{
			this.notifications = notifications;
			this.turntableAnimator = turntableAnimator;
            this.systemTrayIcon = systemTrayIcon;
			this.nextFrameCommandStore = nextFrameCommandStore;
            _offlineCommunicationManagement = offlineCommunicationManagement;
		}

		protected override string ExecutorDescription
		{
			get
			{
				return "Turntable";
			}
		}

        protected override void DoRenderWork()
        {
            turntableAnimator.Initialize();
            
            // Frames are 1-based: at 30 frames per second, 0 s to 4 s renders frames 1 to 120.
            int frameStart = (int)Math.Round( RenderOutputSettings.AnimationSettings.AnimationStartTime.TotalSeconds * RenderOutputSettings.AnimationFramesPerSecond ) + 1;
            int frameEnd = (int)Math.Round( RenderOutputSettings.AnimationSettings.AnimationEndTime.TotalSeconds * RenderOutputSettings.AnimationFramesPerSecond );

            for ( currentFrameRendering = frameStart; currentFrameRendering <= frameEnd; currentFrameRendering++ )
            {
                // SetupFrame takes degrees: the rendered frames make one full turn, the first at 0.
                turntableAnimator.SetupFrame( 360f * ( currentFrameRendering - frameStart ) / ( frameEnd - frameStart + 1 ) );

                var filename = RenderOutputNamingHelper.BuildAnimationFrameOutputFilename( JobOutputPath, RenderOutputSettings, currentFrameRendering );

			    // Reuses the sun-study status text, filled with the frame number plus one and the
			    // frame count.
			    Status.CurrentSeriesState = string.Format( OfflineRendererResource.SkyStudyRenderingExecutor_Rendering_frame_StatusMsg, currentFrameRendering + 1, frameEnd - frameStart + 1 );

                var outputs = RenderAndSave( filename, currentFrameRendering, frameEnd - frameStart + 1 );
                // A failed render still shuts the animator down before leaving, and the movie step
                // is skipped.
                if( !outputs.Any() )
                {
                    turntableAnimator.Shutdown();
                    return;
                }

                foreach( var file in outputs )
                {
                    RenderOutput.Add( new OutputItemDm(file) );
                }

                Status.AnimationFrameComplete = currentFrameRendering;
            }

            turntableAnimator.Shutdown();

            // RenderOutput is cleared so that the movie file is its only item.
            if (RenderOutputSettings.AnimationSettings.AnimationType == RenderOutputAnimationType.Movie)
            {
                var filename = RenderAnimHelper.DoMovieEncoding( JobOutputPath, RenderOutputSettings, notifications, null, CurrentCamera() );
                RenderOutput.Clear();
                RenderOutput.Add( new OutputItemDm(filename) );
            }
        }

        /// <summary>
        /// Polls the communication manager, then handles requests under the store lock. False is
        /// returned only while DoKillRenderer is set, and that flag stays set.
        /// </summary>
        protected override bool DoInbetweenFrameStuff()
        {
            _offlineCommunicationManagement.DoPolling();

			lock (nextFrameCommandStore)
			{
				if (nextFrameCommandStore.DoSaveImage)
				{
                    // Saves under the name of the frame in progress. Opening is handled only
                    // inside this save branch, after the save has been reported.
                    var filename = RenderOutputNamingHelper.BuildAnimationFrameOutputFilename( JobOutputPath, RenderOutputSettings, currentFrameRendering );
                    OfflineImageSaving.SaveImages( filename, Get360ImageMetadata() );

                    systemTrayIcon.SetBalloon(string.Format(OfflineRendererResource.RenderingExecutor_Image_Saved_at_SysTray, filename));
				   
					nextFrameCommandStore.DoSaveImage = false;

				    _offlineCommunicationManagement.SendSaveRenderOutput(filename);

                    if (nextFrameCommandStore.DoOpenSavedImage)
                    {
                        Process.Start(filename);
                        nextFrameCommandStore.DoOpenSavedImage = false;
                    }
                }

                if (nextFrameCommandStore.DoCancelBackgroundRendering)
                {
                    ViewContext.FrameRenderer.CancelBackgroundRendering();
                    nextFrameCommandStore.DoCancelBackgroundRendering = false;
                }

                if ( nextFrameCommandStore.DoKillRenderer )
                {
                    return false;
                }

                return true;
			}
        }
    }
}
