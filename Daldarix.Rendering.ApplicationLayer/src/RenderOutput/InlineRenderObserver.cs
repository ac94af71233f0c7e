/*
 * Connects an in-process offline render to the output view. Initialize subscribes to the rendering
 * status's PropertyChanged, and each change of state, frame count, progress or saved path is
 * posted to the dispatcher to update the output controller and its view models. When a frame
 * exists, a change of state or frame count starts a background thread. That thread builds a
 * thumbnail sized to the viewer, converts it to 8-bit pixels on the dispatcher and hands it to the
 * inline output controller. Pause, resume, kill and save requests are passed on as flags in the
 * shared next-frame command store.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Daldarix.Cloud.Common;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.Image;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Rendering.ApplicationLayer.RenderJob;
using Daldarix.Rendering.RenderExecutors.Manage;

namespace Daldarix.Rendering.ApplicationLayer.RenderOutput
{
    /// <summary>
    /// Deriving from DispatcherObject ties Dispatcher to the thread that built this object, and
    /// every view-model update from event handlers or the worker thread is posted there with
    /// BeginInvoke.
    /// </summary>
    public class InlineRenderObserver : DispatcherObject, ICommunicationManagement
    {
        private readonly IRenderDefinitionProv _renderDefinitionProv;
        private readonly RenderExecutorContextProv _viewRenderContextProv;
        private readonly InlineRenderOutputController _inlineRenderOutputController;
        private readonly NextFrameCommandStore _nextFrameCommandStore;
        private readonly OfflineRenderingStatus _offlineRenderingStatus;
        private readonly OutputController _outputController;
        /// <summary>
        /// Only one thumbnail thread is tracked, and UpdatePreview starts no new one while it is
        /// alive.
        /// </summary>
        private Thread _thumbnailPreviewCreatorThread;
        /// <summary>
        /// Set to true by Initialize and to false by KillThumbnailUpdaterThread; it only gates new
        /// thumbnail threads.
        /// </summary>
        private bool _allowThumbnailProcessing;

        public InlineRenderObserver(OfflineRenderingStatus offlineRenderingStatus, IRenderDefinitionProv renderDefinitionProv, RenderExecutorContextProv viewRenderContextProv, InlineRenderOutputController inlineRenderOutputController, NextFrameCommandStore nextFrameCommandStore, OutputController outputController)
        {
            _offlineRenderingStatus = offlineRenderingStatus;
            _renderDefinitionProv = renderDefinitionProv;
            _viewRenderContextProv = viewRenderContextProv;
            _inlineRenderOutputController = inlineRenderOutputController;
            _nextFrameCommandStore = nextFrameCommandStore;
            _outputController = outputController;
        }

        /// <summary>
        /// DoKillRenderer must be cleared here because JobComplete does nothing while it is set.
        /// CurrentState is set before the handler is attached, so this Starting value does not pass
        /// through this subscription.
        /// </summary>
        public void Initialize()
        {
            _offlineRenderingStatus.CurrentState = JobStatus.Starting;
            _nextFrameCommandStore.DoKillRenderer = false;
            _allowThumbnailProcessing = true;
            _offlineRenderingStatus.PropertyChanged += offlineRenderingStatus_PropertyChanged;
        }

        public void TerminateCommunication()
        {
            _offlineRenderingStatus.PropertyChanged -= offlineRenderingStatus_PropertyChanged;
        }

        /// <summary>
        /// Status arrives through PropertyChanged, so there is nothing to poll.
        /// </summary>
        public void DoPolling()
        {
        }

        public void SendSaveRenderOutput(string fileName)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _outputController.OutputVm.OutputImageViewerVm.SavedImagePath = fileName;
                _outputController.OutputVm.OutputImageViewerVm.IsImageSaved = true;
                _outputController.OutputVm.RenderingJobInfoVm.SaveUnfinishedJobRunning = false;
            }));
        }

        public void JobComplete(IRenderOutputDm output)
        {
            // After a kill request, completion is dropped entirely: the state stays as it was and
            // no image is shown.
            if (_nextFrameCommandStore.DoKillRenderer)
            {
                return;
            }

            Dispatcher.BeginInvoke(new Action(() =>
            {
                _outputController.OutputVm.OutputImageViewerVm.OutputDirectory = _renderDefinitionProv.RenderOutputSettings.OutputSettings.OutputFolder;
            }));

            // Setting Completed raises PropertyChanged, so the handler posts the new status and
            // may start one last thumbnail.
            _offlineRenderingStatus.CurrentState = JobStatus.Completed;

            // Posted after the output-directory update at the same priority, so the directory is
            // already set when the image is shown.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _inlineRenderOutputController.ShowCompletedImage(
                    OutputImageViewerVm.PickPreferredImageFilenameFromList(
                        output.Select(x => x.Path).ToList()));
            }));
        }

        private void offlineRenderingStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matches on exact property-name strings and ignores any other name.
            switch (e.PropertyName)
            {
                case "CurrentState":
                    ReportJobStatusUpdate();
                    UpdatePreview();
                    break;
                case "Frames":
                    ReportFramesUpdate();
                    UpdatePreview();
                    break;
                case "RenderProgress":
                    UpdateProgressStats();
                    break;
                case "SavedImagePath":
                    SendSaveRenderOutput(_offlineRenderingStatus.SavedImagePath);
                    break;
            }
        }

        private void ReportJobStatusUpdate()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _outputController.JobStatus = _offlineRenderingStatus.CurrentState;
            }));
        }

        private void UpdatePreview()
        {
            // No thumbnail is made before the first frame.
            if(_offlineRenderingStatus.Frames > 0 && _allowThumbnailProcessing)
            {
                // An update that arrives while a thumbnail is still being built is dropped, not
                // queued.
                if(_thumbnailPreviewCreatorThread != null && _thumbnailPreviewCreatorThread.IsAlive)
                {
                    return;
                }

                _thumbnailPreviewCreatorThread = new Thread(CreateThumbnailFromRenderTarget) { Name = "InlineRenderOutputThumbPreview" };
                _thumbnailPreviewCreatorThread.Start();
            }
        }

        private void ReportFramesUpdate()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _outputController.FramesRendered = _offlineRenderingStatus.Frames;
            }));
        }

        private void UpdateProgressStats()
        {
            // The status values are read when the post runs, not when the event fired, so the
            // latest values are shown.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // RenderProgress is a fraction, so 0.537 becomes 53 after truncation.
                _outputController.Progress = (int)(_offlineRenderingStatus.RenderProgress * 100);
                _outputController.ElapsedTime = _offlineRenderingStatus.ElapsedTime;
                _outputController.TimeRemaining = _offlineRenderingStatus.RemainingTimeEstimate;

                // The first progress report clears the initializing state.
                if (_outputController.IsInitializing)
                {
                    _outputController.IsInitializing = false;
                }
            }));
        }

        public void KillThumbnailUpdaterThread()
        {
            _allowThumbnailProcessing = false;

            // New threads are blocked by the flag first, then the running one is aborted, and the
            // caller waits in 100 ms steps until it ends.
            if (_thumbnailPreviewCreatorThread != null && _thumbnailPreviewCreatorThread.IsAlive)
            {
                _thumbnailPreviewCreatorThread.Abort();
                while (_thumbnailPreviewCreatorThread.IsAlive)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private void CreateThumbnailFromRenderTarget()
        {
            // Runs on the worker thread, and stops if the output view model is not there.
            if(_outputController?.OutputVm == null) return;

            var renderDefinition = _renderDefinitionProv.RenderOutputSettings;
            var resolution = new Int2((int)renderDefinition.SizeSettings.ReferenceWidthPixels, (int)renderDefinition.SizeSettings.ReferenceHeightPixels);

            Int2 imageSize;
            // ActualSize uses the full reference resolution. Otherwise the image fits the viewer
            // height in device pixels and keeps the aspect ratio. For 1920x1080 and a 400-unit
            // viewer at DpiScaleY 1.5, the height is 600 and the width is 1066. A viewer height of
            // 800 gives 1200, which is above 1080, so 1920x1080 is used instead.
            if (_outputController.OutputVm.OutputImageViewerVm.ScalingMode == ScalingModes.ActualSize)
            {
                imageSize = resolution;
            }
            else
            {
                var requestedAspectRatio = (double)resolution.X / resolution.Y;

                var requestedHeight = _outputController.OutputVm.OutputImageViewerVm.Size.Height * _outputController.OutputVm.OutputImageViewerVm.Dpi.DpiScaleY;
                imageSize = new Int2((int)(requestedHeight * requestedAspectRatio), (int)requestedHeight);

                if (imageSize.y > resolution.Y)
                {
                    imageSize = resolution;
                }
            }

            // A viewer that has not been laid out has a height of 0, which gives a 0x0 size, so no
            // thumbnail is built.
            if (imageSize.x == 0 || imageSize.y == 0)
            {
                return;
            }

            // The thumbnail is built on this worker thread; only its delivery is posted to the
            // dispatcher.
            var thumbnailImage = _viewRenderContextProv.RenderExecutorContext.Get<ICurrentRenderingThumbnailBuilder>().BuildCurrentThumbnail(imageSize);

            if (thumbnailImage != null)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    SendThumbnail(thumbnailImage);
                }));
            }
        }

        /// <summary>
        /// Runs on the dispatcher. Errors, such as an unsupported format, are logged and only that
        /// preview is skipped.
        /// </summary>
        private void SendThumbnail(Image thumbnailImage)
        {
            try
            {
                var imageBuffer = thumbnailImage.PrimaryImageBuffer;
                byte[] bgraPixelData;

                if (imageBuffer.Format == ImageBufferFormat.ARGB8)
                {
                    // ARGB8 data is passed on unchanged.
                    bgraPixelData = imageBuffer.PixelData;
                }
                else if (imageBuffer.Format == ImageBufferFormat.ARGB16F)
                {
                    bgraPixelData = PixelDataConverter.ARGB16FToBGRA8(imageBuffer.PixelData, imageBuffer.Width, imageBuffer.Height);
                }
                else
                {
                    throw new NotImplementedException("Unimplemented thumbnail image format.");
                }

                // The buffer is overwritten in place and marked ARGB8, so the consumer always gets
                // 8-bit data.
                thumbnailImage.PrimaryImageBuffer.PixelData = bgraPixelData;
                thumbnailImage.PrimaryImageBuffer.Format = ImageBufferFormat.ARGB8;
                _inlineRenderOutputController.InlineRendererPreviewComplete(thumbnailImage);
            }
            catch (Exception e)
            {
                Log.Error("Exception in Recv Thumbnail: ", e);
            }
        }

        /// <summary>
        /// Unlike the handlers, pause and resume set JobStatus directly rather than posting it.
        /// Both raise the same cancel flag and differ only in IsPaused and the status shown.
        /// </summary>
        public void PauseRendering()
        {
            _offlineRenderingStatus.IsPaused = true;
            _nextFrameCommandStore.DoCancelBackgroundRendering = true;
            _outputController.JobStatus = JobStatus.Paused;
        }

        public void ResumeRendering()
        {
            _offlineRenderingStatus.IsPaused = false;
            _nextFrameCommandStore.DoCancelBackgroundRendering = true;
            _outputController.JobStatus = JobStatus.Running;
        }

        public void KillRender()
        {
            // Only sets a flag, and it also turns any later JobComplete into a no-op until
            // Initialize clears it.
            _nextFrameCommandStore.DoKillRenderer = true;
        }

        public void SaveRenderImageNow()
        {
            // Only requests a save. The saved path comes back through the SavedImagePath change
            // and SendSaveRenderOutput.
            _nextFrameCommandStore.DoSaveImage = true;
        }
    }
}
