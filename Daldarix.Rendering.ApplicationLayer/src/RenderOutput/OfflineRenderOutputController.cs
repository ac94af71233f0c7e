/*
 * Drives a render that runs in a separate offline renderer process and mirrors its state into the
 * main document's output view models. Initialize must run first to store the render definition,
 * device configuration and product settings. StartRenderingInNewViewport then opens the output
 * view, hooks its Closing event, subscribes to a fresh ConnectedOfflineRenderer, creates or reuses
 * a RenderJobDm in the project and launches the process. Renderer events push progress, frame
 * count, elapsed time and status to the output controller and throttle preview requests, and
 * preview and completion images become the viewer source and a thumbnail. ReWatchJob instead polls
 * a detached job on a background thread and builds its output once it finishes.
 */
using System;
using System.ComponentModel;

using System.IO;
using System.Threading;
using AvalonDock;
using Daldarix.Cloud.Common;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces.DataStore;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.LocalizationResources.ApplicationsResources;
using Daldarix.LocalizationResources.RenderingResources;
using Daldarix.Raytrace.RendererApi.Mapper.Offline;
using ConnectedOfflineOutputRenderDriver = Daldarix.Raytrace.Neuray.Mapper.Offline.ConnectedOfflineOutputRenderDriver;
using Daldarix.Rendering.ApplicationLayer.Contexts;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.ApplicationLayer.RenderJob;

namespace Daldarix.Rendering.ApplicationLayer.RenderOutput
{
    /// <summary>
    /// Deriving from DispatcherObject ties Dispatcher to the thread that constructed this
    /// controller; WatchRenderJob hands that Dispatcher on because it runs on its own thread.
    /// </summary>
    public class OfflineRenderOutputController : System.Windows.Threading.DispatcherObject, IRenderOutputController
    {
        /// <summary>
        /// DPI passed to the bitmap translator for both preview images and the final completed
        /// image.
        /// </summary>
        const int DefaultDpi = 96;

        // Render progress
        private readonly IMainWindowController _mainWindowController;

        // Render data
        private readonly IUndoRedoDataProvider _undoRedoDataProvider;
        private readonly INotifications _notifications;
        private readonly IDeveloperSettings _developerSettings;
        private readonly IImageManager _imageManager;
        private readonly IMainDocumentContext _mainDocumentContext;
        private readonly ILongJobManager _longJobManager;
        private readonly IProjectDocument _projectDocument;
        private readonly IUserSettings _userSettings;
        private readonly DocumentViewModel _documentViewModel;
        /// <summary>
        /// Stops ClosingDocument from being attached more than once across repeated starts;
        /// ClosingDocument clears it in every branch, so the next start attaches the handler again.
        /// </summary>
        private bool _closingDocumentEventHandlerAttached;
        /// <summary>
        /// Set when a preview is requested and cleared when ThumbnailComplete arrives, so at most
        /// one preview request is outstanding at a time; Initialize also clears it.
        /// </summary>
        private bool _previewRequestInProgress;
        /// <summary>
        /// One-shot flag: once the first rendered frames have triggered a preview, later previews
        /// come only from progress events.
        /// </summary>
        private bool _thumbnailRequested;
        /// <summary>
        /// Progress value recorded at the last preview request and compared with
        /// OutputController.Progress in RequestPreview; the start sets it to -1 so the first
        /// progress check always passes.
        /// </summary>
        private double _progressAtLastThumbnail;
        /// <summary>
        /// Updated when a preview completes, not when it is requested; RequestPreview uses it to
        /// force a refresh every 15 seconds even if progress stalls.
        /// </summary>
        private DateTime _timeAtLastPreviewRequest = DateTime.Now;
        private RenderJobDm _renderJobDm;
        private Guid _currentGuid;
        private IRenderDeviceConfiguration _deviceConfiguration;
        /// <summary>
        /// Replaced by a new instance on every StartRenderingInNewViewport and null before the
        /// first one; Shutdown checks for null, but PauseResumeRendering, SaveCurrentState and
        /// ClosingDocument expect a render to have been started.
        /// </summary>
        private ConnectedOfflineRenderer _connectedOfflineRenderer;
        private RenderDefinition _renderDefinition;
        /// <summary>
        /// Created once in the constructor and reused to translate every preview and completed
        /// image.
        /// </summary>
        private ImageTranslatorNoAlphaBitmapSource _bitmapSourceTranslator;
        private IComposerProductSettings _productSettings;
        private ICommandLine _commandLine;
        private static readonly Daldarix.Common.Base.Diagnostics.ILog _logger = Daldarix.Common.Base.Diagnostics.LogManager.GetLogger();

        /// <summary>
        /// Only stores dependencies; no renderer or job exists until Initialize and
        /// StartRenderingInNewViewport have run.
        /// </summary>
        public OfflineRenderOutputController(IProjectDocument projectDocument, IUserSettings userSettings,
                                             IMainWindowController mainWindowController,
                                             INotifications notifications,
                                             IImageManager imageManager,
                                             IDeveloperSettings developerSettings, ICommandLine commandLine,
                                             IMainDocumentContext mainDocumentContext,
                                             ILongJobManager longJobManager,
                                             DocumentViewModel documentViewModel,
                                             IUndoRedoDataProvider undoRedoDataProvider)
        {
            this._projectDocument = projectDocument;
            this._userSettings = userSettings;
            _mainWindowController = mainWindowController;
            _notifications = notifications;
            _notifications = notifications;
            _imageManager = imageManager;
            _developerSettings = developerSettings;
            _commandLine = commandLine;
            _mainDocumentContext = mainDocumentContext;
            _longJobManager = longJobManager;
            _documentViewModel = documentViewModel;
            _undoRedoDataProvider = undoRedoDataProvider;
            _bitmapSourceTranslator = new ImageTranslatorNoAlphaBitmapSource();
        }

        /// <summary>
        /// Stores configuration for the next start and always returns true. The cast throws
        /// InvalidCastException if renderDefinition is any IRenderDefinition other than
        /// RenderDefinition.
        /// </summary>
        public bool Initialize(Daldarix.Common.DataModel.Currents.IProjectCurrents projectCurrents, Common.Interfaces.Offline.IRenderDefinition renderDefinition, IRenderDeviceConfiguration deviceConfiguration, IComposerProductSettings settings)
        {
            _deviceConfiguration = deviceConfiguration;
            _renderDefinition = (RenderDefinition)renderDefinition;
            _renderDefinition.DeleteFileWhenComplete = true;
            _previewRequestInProgress = false;
            _productSettings = settings;
            return true;
        }

        /// <summary>
        /// Adopts the job only when it is a different reference, but starts a new watcher thread on
        /// every call, so two calls for the same job run two watchers.
        /// </summary>
        public void ReWatchJob(Daldarix.Common.DataModel.RenderJob.IRenderJobDm renderJobDm)
        {
            if (renderJobDm != _renderJobDm)
            {
                _renderJobDm = (RenderJobDm)renderJobDm;
                _currentGuid = renderJobDm.Guid;
            }

            // A background thread, so a watcher still polling does not keep the process alive at
            // exit.
            Thread t = new Thread(WatchRenderJob) { IsBackground = true, Name = "Offline Render Job Progress Watcher" };
            t.Start();
            return;
        }

        private void WatchRenderJob()
        {
            try
            {
                // Polls every 2 seconds while a directory exists at the job's output Filename
                // path; the loop ends once that directory is gone, and only then is the final
                // output folder examined.
                while (Directory.Exists(_renderJobDm.JobInfoDm.RenderOutputSettings.Filename))
                {
                    Thread.Sleep(2000);
                }
                // The null-conditional chain yields null when job info is missing, and
                // Directory.Exists(null) returns false, so no output is built in that case.
                var outputFolder = _renderJobDm?.JobInfoDm?.FinalOutputDir;

                if (Directory.Exists(outputFolder))
                {
                    // Passes this object's Dispatcher because this line runs on the watcher
                    // thread, not the thread that created the controller.
                    QueueRenderOutputController.CreateRenderOutputDmFromOutputPath(_renderJobDm, outputFolder, Dispatcher, true);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a missing job, ends the watcher thread after
                // logging and showing a generic load error.
                _logger.Error("Error retrieving render output from detached offline rendering: " + ex.Message);
                _notifications.Show(RenderingOptionsResource.OV_Cannot_load_render_job_NotificationText, NotificationButtons.Ok,
                                    NotificationTypes.GenericError);
            }
        }



        /// <summary>
        /// Returns true only when no offline renderer process is running; otherwise it shows a
        /// warning and returns false.
        /// </summary>
        public bool CheckOfflineRunning()
        {
            if (OfflineRendererStarter.IsOfflineRendererRunning())
            {
                _notifications.Show(ApplicationsResource.RA_SOLIDWORKS_Visualize_Offline_Renderer_Message,
                    ApplicationsResource.RA_SOLIDWORKS_Visualize_Offline_Renderer_still_running_Message, NotificationButtons.Ok,
                    NotificationTypes.GenericError);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handles the output view's Closing event. If the job is neither locally complete nor
        /// cancelled, the user picks Yes/No/Cancel: Yes only stops the renderer's monitor thread
        /// instead of calling Kill, No cancels the render and removes the job from the project, and
        /// Cancel keeps the view open by setting args.Cancel.
        /// </summary>
        public void ClosingDocument(object sender, CancelEventArgs args)
        {
            if (!_renderJobDm.JobInfoDm.ProcessorStatus.JobStatus.Equals(JobStatus.LocalComplete) &&
                   !_renderJobDm.JobInfoDm.ProcessorStatus.JobStatus.Equals(JobStatus.LocalCancelled))
            {
                NotificationResult result =
                    _notifications.Show(ApplicationLayerResource.OROP_Rendering_is_not_complete_Notification, NotificationButtons.YesNoCancel, NotificationTypes.GenericQuestion);
                if (result == NotificationResult.Yes)
                {
                    _connectedOfflineRenderer.KillMonitorThread();
                }
                else if (result == NotificationResult.No)
                {
                    CancelRenderInternal();
                }
                else
                {
                    args.Cancel = true;
                }
            }
            _closingDocumentEventHandlerAttached = false;
        }

        /// <summary>
        /// With no job given, a new job with a fresh Guid is created and added to the project's
        /// RenderJobs; a given job is reused and its submission date restamped. Initialize must
        /// have run, since _renderDefinition, _deviceConfiguration and _productSettings are all
        /// used here.
        /// </summary>
        public void StartRenderingInNewViewport(RenderJobDm renderJobDm = null)
        {
            var documentContent = _mainWindowController.ShowRenderOutputView();
            // ShowRenderOutputView may return null, in which case no Closing handler is attached
            // for this run.
            if (_closingDocumentEventHandlerAttached == false && documentContent != null)
            {
                documentContent.Closing += ClosingDocument;
                _closingDocumentEventHandlerAttached = true;
            }

            // Each start creates a new renderer. The handlers below route its events back into
            // this controller, and Shutdown removes the named ones.
            _connectedOfflineRenderer = new ConnectedOfflineRenderer();
            _connectedOfflineRenderer.PropertyChanged += ConnectedOfflineRendererPropertyChanged;
            _connectedOfflineRenderer.ThumbnailComplete += ConnectedOfflineRendererPreviewComplete;
            _connectedOfflineRenderer.RendererDisconnectedOrKilled += ConnectedOfflineRendererRendererDisconnectedOrKilled;
            _connectedOfflineRenderer.RenderFailed += ConnectedOfflineRendererOnRenderFailed;
            _connectedOfflineRenderer.RenderComplete += ConnectedOfflineRendererRenderComplete;
            // Clears the flag SaveCurrentState sets, so the save indicator stays on until the
            // renderer reports that the save request has finished.
            _connectedOfflineRenderer.RenderSaveRequestComplete += (sender, args) => { _mainDocumentContext.OutputController.OutputVm.RenderingJobInfoVm.SaveUnfinishedJobRunning = false;  };
            
            // Initializes a driver around the renderer before the process starts; the driver
            // itself is not kept in a field.
            new ConnectedOfflineOutputRenderDriver(_connectedOfflineRenderer).Initialize();

            // These output settings, built from the definition against the current project, go
            // both into the new job's info and into StartProcess, so both describe the same
            // render.
            var renderOutputSettings = _renderDefinition.ToRenderOutputSettings(_undoRedoDataProvider.Project);

            if (renderJobDm == null)
            {
                _currentGuid = System.Guid.NewGuid();
                var vizJobInfoDm = new VizJobInfoDm("username", _currentGuid, renderOutputSettings, _deviceConfiguration);
                vizJobInfoDm.OriginalSubmissionDate = DateTime.UtcNow;
                _renderJobDm = new RenderJobDm();
                _renderJobDm.JobInfoDm = vizJobInfoDm;
                _undoRedoDataProvider.Project.RenderJobs.Add(_renderJobDm);
            }
            else
            {
                _renderJobDm = renderJobDm;
                _currentGuid = renderJobDm.Guid;
                _renderJobDm.JobInfoDm.OriginalSubmissionDate = DateTime.UtcNow;
            }
            
            // Reset so the first progress check always passes: with Progress 0, 0 - (-1) = 1,
            // which exceeds the 0.05 threshold.
            _progressAtLastThumbnail = -1;
            _connectedOfflineRenderer.JobStatus = JobStatus.Started;
            _mainDocumentContext.OutputController.OutputVm.RenderingInProgress = true;
            _connectedOfflineRenderer.StartProcess(renderOutputSettings, _productSettings, _deviceConfiguration, _commandLine);
        }

        /// <summary>
        /// Throttles preview requests. Nothing is sent while a request is outstanding. Otherwise a
        /// preview needs progress to have grown by more than 0.05 since the last request, or more
        /// than 15 seconds to have passed since the last preview completed.
        /// </summary>
        private void RequestPreview()
        {
            if (_previewRequestInProgress)
            {
                return;
            }
            bool doThumbnail = (_mainDocumentContext.OutputController.Progress - _progressAtLastThumbnail) > 0.05f;
            bool doThumbTime = (DateTime.Now - _timeAtLastPreviewRequest).TotalMilliseconds > 15000;
            if ((!doThumbnail && !doThumbTime))
            {
                return;
            }

            Int2 previewSize;
            var vm = _mainDocumentContext.OutputController.OutputVm.OutputImageViewerVm;
            // ActualSize requests the full render resolution. Other modes fit the viewer's height
            // in device pixels, keep the render's aspect ratio and cap the result at full
            // resolution.
            if (vm.ScalingMode == ScalingModes.ActualSize)
            {
                previewSize = _renderDefinition.Resolution;
            }
            else
            {
                // The cast to double avoids integer division. Example: at 1920x1080 the aspect is
                // about 1.778; a viewer height of 500 at DpiScaleY 1.5 gives 750 px and a 1333x750
                // preview, while a height of 800 gives 1200, which exceeds 1080, so the full
                // 1920x1080 is requested.
                var aspect = (double)_renderDefinition.Resolution.X / _renderDefinition.Resolution.Y;
                var height = vm.Size.Height * vm.Dpi.DpiScaleY;
                previewSize = new Int2((int)(height * aspect), (int)height);
                if (previewSize.y > _renderDefinition.Resolution.Y)
                {
                    previewSize = _renderDefinition.Resolution;
                }
            }
            // A zero dimension returns before the in-progress flag is set, so the next progress or
            // frame event simply tries again.
            if (previewSize.x == 0 || previewSize.y == 0)
            {
                return;
            }
            _connectedOfflineRenderer.RequestPreview(previewSize);
            // Records the progress and marks the request outstanding until
            // ConnectedOfflineRendererPreviewComplete clears the flag.
            _progressAtLastThumbnail = _renderJobDm.JobInfoDm.ProcessorStatus.Progress;
            _previewRequestInProgress = true;
        }

        /// <summary>
        /// Unsubscribes the named handlers, then kills the renderer; it does nothing if no render
        /// has been started.
        /// </summary>
        public void Shutdown()
        {
            if (_connectedOfflineRenderer != null)
            {
                _connectedOfflineRenderer.PropertyChanged -= ConnectedOfflineRendererPropertyChanged;
                _connectedOfflineRenderer.ThumbnailComplete -= ConnectedOfflineRendererPreviewComplete;
                _connectedOfflineRenderer.RendererDisconnectedOrKilled -= ConnectedOfflineRendererRendererDisconnectedOrKilled;
                _connectedOfflineRenderer.RenderFailed -= ConnectedOfflineRendererOnRenderFailed;
                _connectedOfflineRenderer.RenderComplete -= ConnectedOfflineRendererRenderComplete;
                _connectedOfflineRenderer.Kill();
            }
        }

        /// <summary>
        /// Chooses the action from the job's status: any status other than LocalPaused pauses, and
        /// LocalPaused resumes.
        /// </summary>
        public void PauseResumeRendering()
        {
            if (!_renderJobDm.JobInfoDm.ProcessorStatus.JobStatus.Equals(JobStatus.LocalPaused))
            {
                _connectedOfflineRenderer.PauseRendering();
            }
            else
            {
                _connectedOfflineRenderer.UnPauseRendering();
            }
        }

        /// <summary>
        /// The flag set here is cleared by the RenderSaveRequestComplete handler attached in
        /// StartRenderingInNewViewport.
        /// </summary>
        public void SaveCurrentState()
        {
            _mainDocumentContext.OutputController.OutputVm.RenderingJobInfoVm.SaveUnfinishedJobRunning = true;
            _connectedOfflineRenderer.SaveNow();
        }

        /// <summary>
        /// Copies renderer properties to the output controller by property name; names not listed
        /// are ignored.
        /// </summary>
        private void ConnectedOfflineRendererPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ConnectedOfflineRenderer.CurrentProgress):
                    // The first progress report ends the initializing state.
                    if (_mainDocumentContext.OutputController.IsInitializing)
                    {
                        _mainDocumentContext.OutputController.IsInitializing = false;
                    }
                    // Converts the renderer's fraction to a whole percent, truncating: 0.257
                    // becomes 25.
                    _mainDocumentContext.OutputController.Progress = (int)(_connectedOfflineRenderer.CurrentProgress * 100);
                    RequestPreview();
                    break;

                case nameof(ConnectedOfflineRenderer.FramesRendered):
                    _mainDocumentContext.OutputController.FramesRendered = _connectedOfflineRenderer.FramesRendered;
                    if (!_thumbnailRequested && _connectedOfflineRenderer.FramesRendered > 0)
                    {
                        // Show thumbnail (output image may be all black until we calculate a few frames)
                        RequestPreview();
                        _thumbnailRequested = true;
                    }
                    break;

                case nameof(ConnectedOfflineRenderer.ElapsedTime):
                    _mainDocumentContext.OutputController.ElapsedTime = _connectedOfflineRenderer.ElapsedTime;
                    _mainDocumentContext.OutputController.ElapsedTime = _connectedOfflineRenderer.ElapsedTime;
                    break;

                case nameof(ConnectedOfflineRenderer.JobStatus):
                    _mainDocumentContext.OutputController.JobStatus = _connectedOfflineRenderer.JobStatus;
                    break;
            }
        }

        /// <summary>
        /// Clears the in-progress flag and restarts the 15-second timer before checking the image,
        /// so an empty preview still allows the next request.
        /// </summary>
        private void ConnectedOfflineRendererPreviewComplete(object sender, RemotePreviewEventArgs e)
        {
            _previewRequestInProgress = false;
            _timeAtLastPreviewRequest = DateTime.Now;
            Exchange.Imaging.Types.Image image = e.PreviewData;
            if ((image.PrimaryImageBuffer.Width == 0) || (image.PrimaryImageBuffer.Height == 0))
            {
                return;
            }
            // Builds both the full viewer bitmap and a thumbnail, resized by the image manager
            // with 200 as the target size, from the same preview image.
            var bitmapSource = _bitmapSourceTranslator.Translate(image, new Common.Interfaces.Progress.DummyProgressState(), DefaultDpi);
            var scaled = _imageManager.DoResize(image, new Common.Interfaces.Progress.DummyProgressState(), 200, out System.Windows.Size scaledSize);
            _mainDocumentContext.OutputController.OutputVm.RenderingJobInfoVm.Thumbnail = scaled;
            _mainDocumentContext.OutputController.OutputVm.OutputImageViewerVm.ViewerImageSource = bitmapSource;
            GC.Collect(0);
        }

        /// <summary>
        /// Returns silently if the image manager cannot load this file type. Otherwise it works
        /// like a preview update but also stores the thumbnail in the project's thumbnail store
        /// under this job.
        /// </summary>
        private void ShowCompletedImage(string filename)
        {
            if (!_imageManager.FileLoadSupportInfo.SupportsFilePath(filename))
            {
                return;
            }

            var image = _imageManager.LoadImage(filename, new Common.Interfaces.Progress.DummyProgressState());
            var bitmapSource = _bitmapSourceTranslator.Translate(image, new Common.Interfaces.Progress.DummyProgressState(), DefaultDpi);
            var scaled = _imageManager.DoResize(image, new Common.Interfaces.Progress.DummyProgressState(), 200, out System.Windows.Size scaledSize);
            _undoRedoDataProvider.ProjectDataStore.ThumbnailStore.UpdateValue(_renderJobDm, scaled);
            _mainDocumentContext.OutputController.OutputVm.RenderingJobInfoVm.Thumbnail = scaled;
            _mainDocumentContext.OutputController.OutputVm.OutputImageViewerVm.ViewerImageSource = bitmapSource;
        }

        /// <summary>
        /// A disconnect or kill marks the render failed with no exception, unlike RenderFailed,
        /// which carries the renderer's error code and message.
        /// </summary>
        private void ConnectedOfflineRendererRendererDisconnectedOrKilled(object sender, EventArgs e)
        {
            _mainDocumentContext.OutputController.OutputVm.OutputImageViewerVm.Failed = true;
            _mainDocumentContext.OutputController.OutputVm.OutputImageViewerVm.FailureException = null;
        }

        private void ConnectedOfflineRendererOnRenderFailed(object sender, RenderFailureEventArgs renderFailureEventArgs)
        {
            _mainDocumentContext.OutputController.OutputVm.OutputImageViewerVm.Failed = true;
            _mainDocumentContext.OutputController.OutputVm.OutputImageViewerVm.FailureException =
                new RendererException(renderFailureEventArgs.ErrorCode, renderFailureEventArgs.ErrorMessage);
        }

        /// <summary>
        /// Sets progress to 100 and ends the in-progress state. It replaces the job's output with
        /// one OutputItemDm per reported file, raises a change for OutputItemVmList so the viewer
        /// refreshes its list, then shows the preferred image among the outputs.
        /// </summary>
        private void ConnectedOfflineRendererRenderComplete(object sender, RenderCompletionEventArgs e)
        {
            _mainDocumentContext.OutputController.Progress = 100;
            _mainDocumentContext.OutputController.OutputVm.RenderingInProgress = false;

            var resDm = new RenderOutputDm();
            _mainDocumentContext.OutputController.OutputVm.OutputImageViewerVm.OutputDirectory = e.YieldOutputDirectory;

            foreach (string path in e.YieldOutputFilenameList)
            {
                resDm.Add(new OutputItemDm(path));
            }
            _renderJobDm.RenderOutputDm = resDm;

            _mainDocumentContext.OutputController.OutputVm.OutputImageViewerVm.RaisePropertyChanged("OutputItemVmList");
            ShowCompletedImage(OutputImageViewerVm.PickPreferredImageFilenameFromList(e.YieldOutputFilenameList));
        }

        private void CanExecuteTogglePauseRender(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !_mainDocumentContext.OutputController.OutputVm.OutputImageViewerVm.IsInitializing;
        }

        private void ExecuteTogglePauseRender(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            _mainDocumentContext.OutputController.OutputVm.OutputImageViewerVm.IsUserPaused = !_mainDocumentContext.OutputController.OutputVm.OutputImageViewerVm.IsUserPaused;
        }

        /// <summary>
        /// If the render is not yet complete, the user must confirm with OK; any other answer
        /// returns false and leaves the render running. It returns true when the render was already
        /// complete or has now been cancelled.
        /// </summary>
        public bool CancelRender()
        {
            if (!_mainDocumentContext.OutputController.OutputVm.OutputImageViewerVm.IsCompleted)
            {
                var message = ApplicationLayerResource.Inline_Rendering_is_not_complete_Notification;
                NotificationResult result = _notifications.Show(message, NotificationButtons.OkCancel, NotificationTypes.GenericQuestion);
                if (result != NotificationResult.OK)
                {
                    return false;
                }
                CancelRenderInternal();
            }

            return true;
        }


        /// <summary>
        /// Marks the job LocalCancelled when its status chain is present, shuts the renderer down,
        /// ends the in-progress state and removes the job from the project's RenderJobs.
        /// </summary>
        private void CancelRenderInternal()
        {
            if (_renderJobDm?.JobInfoDm?.ProcessorStatus?.JobStatus != null)
            {
                _renderJobDm.JobInfoDm.ProcessorStatus.JobStatus = JobStatus.LocalCancelled;
            }
            Shutdown();
            _mainDocumentContext.OutputController.OutputVm.RenderingInProgress = false;
            _undoRedoDataProvider.Project.RenderJobs.Remove(_renderJobDm);
        }



        private void ExecuteStartRender(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
        }

        private void CanExecuteSave(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !_mainDocumentContext.OutputController.OutputVm.OutputImageViewerVm.IsInitializing;
        }
    }
}
