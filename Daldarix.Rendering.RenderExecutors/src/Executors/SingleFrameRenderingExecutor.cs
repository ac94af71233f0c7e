/*
 * Renders one still image to the next free file name in the job folder and records every file the
 * render produced as output. Between frames it polls the communication manager. Then, under a lock
 * on the shared NextFrameCommandStore, it carries out pending save, open, cancel and kill
 * requests, clearing each handled flag except the kill request.
 */
using System;
using System.Diagnostics;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.Interfaces.Image;
using Daldarix.LocalizationResources.OfflineRendererResources;
using Daldarix.Raytrace.Drawing.Viewer.Render;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Rendering.RenderExecutors.Context;
using Daldarix.Rendering.RenderExecutors.Manage;
using Daldarix.Common.Base.ExtensionMethods;
using Float4 = Daldarix.Common.Base.Types.Float4;

namespace Daldarix.Rendering.RenderExecutors.Executors
{
	public class SingleFrameRenderingExecutor : CommonRenderingExecutor
	{
		#region Fields

	    private readonly ICommunicationManagement _communicationManagement;

	    private readonly ISystemTrayIcon _systemTrayIcon;
		private readonly NextFrameCommandStore _nextFrameCommandStore;

	    /// <summary>
	    /// Set by DoRenderWork before rendering, and reused by the between-frame handler as the
	    /// target for saving and opening.
	    /// </summary>
	    private string _outputFilename;

		#endregion

		public SingleFrameRenderingExecutor( IDataProvider dataProvider, OfflineImageSaving offlineImageSaving, IImageManager imageManager,
			OfflineRenderingStatus status,
			IRenderDefinitionProv renderDefinitionProv,
			IRenderExecutorExecutorContext viewContext, ICommunicationManagement communicationManagement,
			NextFrameCommandStore nextFrameCommandStore, 
			ISystemTrayIcon systemTrayIcon,
			IDelayedBatchOperator delayedBatchOperator,
			IProjectCurrents projectCurrents )
            : base(status, viewContext, renderDefinitionProv, delayedBatchOperator, dataProvider, offlineImageSaving, imageManager, projectCurrents)
		{
			_systemTrayIcon = systemTrayIcon;
			_nextFrameCommandStore = nextFrameCommandStore;
		    _communicationManagement = communicationManagement;
		}

		protected override string ExecutorDescription
		{
			get
			{
				return "Single Image";
			}
		}

        protected override void DoRenderWork(  )
        {
            // The name is built from the job path, the job name and the image format's extension,
            // together with the overwrite setting.
            _outputFilename = ImageOutputHelper.GetNextAvailableOutputFilename( JobOutputPath,
                                                                                RenderOutputSettings.OutputSettings.JobName,
                                                                                RenderOutputSettings.MediaSettings.ImageFormat.GetExtension(), RenderOutputSettings.OverwriteExistingOutput );

            DoRendering();
        }

        private void DoRendering()
        {
            // The render is frame 0 of a total of 1. Each file name returned becomes an output
            // item, and an empty result adds none.
            foreach ( var filename in RenderAndSave( _outputFilename,0,1 ) )
            {
                RenderOutput.Add( new OutputItemDm(filename) );
            }
            Status.AnimationFrameComplete = 0;
        }

		protected override bool DoInbetweenFrameStuff()
		{
            _communicationManagement.DoPolling();

			lock (_nextFrameCommandStore)
			{
				if (_nextFrameCommandStore.DoSaveImage)
				{
                    // The image is saved with 360 metadata under the same output name. Then the
                    // tray shows a balloon, the flag is cleared and the save is reported through
                    // the communication manager.
                    OfflineImageSaving.SaveImages( _outputFilename, Get360ImageMetadata() );

					_systemTrayIcon.SetBalloon(string.Format(OfflineRendererResource.RenderingExecutor_Image_Saved_at_SysTray, _outputFilename));

					_nextFrameCommandStore.DoSaveImage = false;

				    _communicationManagement.SendSaveRenderOutput(_outputFilename);
				}

				if (_nextFrameCommandStore.DoOpenSavedImage)
				{
					// The open flag is cleared before the existence check, so a request made
					// before the file exists is dropped rather than kept for later.
					_nextFrameCommandStore.DoOpenSavedImage = false;
                    if ( System.IO.File.Exists( _outputFilename ) )
                        Process.Start( _outputFilename );
				}

                if (_nextFrameCommandStore.DoCancelBackgroundRendering)
                {
                    ViewContext.FrameRenderer.CancelBackgroundRendering();
                    _nextFrameCommandStore.DoCancelBackgroundRendering = false;
                }

				// The kill flag is left set, so false is returned while it stays set and true
				// otherwise.
				if (_nextFrameCommandStore.DoKillRenderer)
				{
					return false;
				}

				return true;
			}
		}
	}
}
