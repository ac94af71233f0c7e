/*
 * Renders a sun-study animation: for each frame in the configured time span it sets the sky
 * animator to a time of day, then renders, saves and records the frame. Frame numbers come from
 * the start and end times multiplied by the frame rate. The frame in progress is kept in a field
 * so the between-frame handler can save under the same name. After the loop the animator is shut
 * down, and for movie output the frame files are encoded and replaced by the movie file. Save,
 * open, cancel and kill requests arrive through the shared NextFrameCommandStore and are read
 * under a lock.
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
using Daldarix.Common.Base.Types;
using Daldarix.Raytrace.Drawing.Viewer.Render;
using Daldarix.Common.Interfaces.Progress;
using Float4 = Daldarix.Common.Base.Types.Float4;

namespace Daldarix.Rendering.RenderExecutors.Executors
{
	public class SkyStudyRenderingExecutor : CommonRenderingExecutor
	{
        private readonly OfflineCommunicationManagement _offlineCommunicationManagement;
        private readonly NextFrameCommandStore nextFrameCommandStore;
        private readonly ISystemTrayIcon systemTrayIcon;
        private readonly SkyStudyAnimator skyStudyAnimator;
        private readonly INotifications notifications;
        private readonly ISceneSetupNamesSource _rendererViewInitialization;
		/// <summary>
		/// Written by the render loop and read by DoInbetweenFrameStuff to name the frame being
		/// saved.
		/// </summary>
		private int currentFrameRendering;

        public SkyStudyRenderingExecutor(IDataProvider dataProvider, IUndoRedoManager changer, 
			OfflineImageSaving offlineImageSaving, IImageManager imageManager, 
			OfflineRenderingStatus status, 
			IRenderDefinitionProv renderDefinitionProv, 
			IRenderExecutorExecutorContext viewContext, OfflineCommunicationManagement offlineCommunicationManagement, 
			NextFrameCommandStore nextFrameCommandStore,
			ISystemTrayIcon systemTrayIcon,
			SkyStudyAnimator skyStudyAnimator,
			INotifications notifications,
            IDelayedBatchOperator delayedBatchOperator,
			ISceneSetupNamesSource rendererViewInitialization,
			IProjectCurrents projectCurrents )
            : base(status, viewContext, renderDefinitionProv, delayedBatchOperator, dataProvider, offlineImageSaving, imageManager, projectCurrents)
		{
			this.notifications = notifications;
			_rendererViewInitialization = rendererViewInitialization;
			this.skyStudyAnimator = skyStudyAnimator;
            this.systemTrayIcon = systemTrayIcon;
            this.nextFrameCommandStore = nextFrameCommandStore;
            _offlineCommunicationManagement = offlineCommunicationManagement;
		}

		protected override string ExecutorDescription
		{
			get
			{
				return "Sun Study";
			}
		}

        protected override void DoRenderWork()
        {
            // Initialize runs once before any SetupFrame call, and Shutdown follows the loop.
            skyStudyAnimator.Initialize();

            // Frames are 1-based: at 25 frames per second, 0 s to 10 s gives frames 1 to 250, a
            // count of 250. If the end frame is below the start frame, the loop does not run.
            int frameStart = (int)Math.Round( RenderOutputSettings.AnimationSettings.AnimationStartTime.TotalSeconds * RenderOutputSettings.AnimationFramesPerSecond ) + 1;
            int frameEnd = (int)Math.Round( RenderOutputSettings.AnimationSettings.AnimationEndTime.TotalSeconds * RenderOutputSettings.AnimationFramesPerSecond );
            // Times of day are taken in hours for SetupFrame.
            float timeStart = (float)RenderOutputSettings.AnimationSettings.AnimationStartTime.TotalHours;
            float timeEnd = (float)RenderOutputSettings.AnimationSettings.AnimationEndTime.TotalHours;

            for ( currentFrameRendering = frameStart; currentFrameRendering <= frameEnd; currentFrameRendering++ )
            {
                // The fraction is the frame's position from frameStart divided by frame count, so the
                // last frame lands exactly on timeEnd. For 6 h to 18 h over 250 frames, frame 125 gives
                // 12 h.
                float time = timeStart + ( timeEnd - timeStart ) * ( (float)( currentFrameRendering - frameStart + 1 ) / (float)( frameEnd - frameStart + 1 ) );
                // Times below zero are clamped to 0 before the animator sees them.
                if (time < 0)
				{
					time = 0;
				}
                skyStudyAnimator.SetupFrame( time );

				// The environment mapper is set to full resolution for every frame, before that
				// frame renders.
				_rendererViewInitialization.CurrentEnvironmentMapper.SetFullResolutionMode();

                var filename = RenderOutputNamingHelper.BuildAnimationFrameOutputFilename( JobOutputPath, RenderOutputSettings, currentFrameRendering );

			    Status.CurrentSeriesState = string.Format( OfflineRendererResource.SkyStudyRenderingExecutor_Rendering_frame_StatusMsg, currentFrameRendering + 1, frameEnd - frameStart + 1 );

                // An empty result ends DoRenderWork here. Otherwise every returned file is
                // recorded and the frame is marked complete.
                var outputs = RenderAndSave( filename, currentFrameRendering, frameEnd - frameStart + 1 );
                if( !outputs.Any() )
                    return;

                foreach( var file in outputs )
                {
                    RenderOutput.Add( new OutputItemDm(file) );
                }

                Status.AnimationFrameComplete = currentFrameRendering;
            }

            skyStudyAnimator.Shutdown();

            // For movie output the encoded file replaces the per-frame items, so RenderOutput ends
            // with one entry.
            if (RenderOutputSettings.AnimationSettings.AnimationType == RenderOutputAnimationType.Movie)
            {
                var filename = RenderAnimHelper.DoMovieEncoding( JobOutputPath, RenderOutputSettings, notifications, null, CurrentCamera() );
                RenderOutput.Clear();
                RenderOutput.Add( new OutputItemDm(filename) );
            }
        }

        /// <summary>
        /// Polls first, then handles each request under the store lock. False comes back only while
        /// DoKillRenderer is set, and this method never clears it.
        /// </summary>
        protected override bool DoInbetweenFrameStuff()
        {
            _offlineCommunicationManagement.DoPolling();

            lock (nextFrameCommandStore)
            {
                if (nextFrameCommandStore.DoSaveImage)
                {
                    // The save goes to the file name of the frame currently rendering, the same
                    // name the loop uses.
                    var filename = RenderOutputNamingHelper.BuildAnimationFrameOutputFilename( JobOutputPath, RenderOutputSettings, currentFrameRendering );
                    OfflineImageSaving.SaveImages( filename, Get360ImageMetadata() );

                    systemTrayIcon.SetBalloon(string.Format(OfflineRendererResource.RenderingExecutor_Image_Saved_at_SysTray, filename));

                    nextFrameCommandStore.DoSaveImage = false;

                    _offlineCommunicationManagement.SendSaveRenderOutput(filename);

                    // Opening happens only together with a save, and the open flag is cleared
                    // after the process starts.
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
