/*
 * Runs a render of the current viewport inside the application and feeds its previews and final
 * image into the render output view. Initialize must run first: it stores the project currents,
 * render definition, device configuration and the current viewport's view context, and it pauses
 * the other viewport renderers. StartRenderingInNewViewport then creates or reuses a render job,
 * disables the viewport tab and calls DoRenderingSetup. It then starts a worker thread, which
 * picks an executor by command type, runs it and restores the camera, time and configuration it
 * saved. PostRenderCleanup closes the run, and changes the worker makes to data models or the UI
 * are posted back through the Dispatcher. Cancel and close paths ask the user first and then stop
 * the running render.
 */
using Daldarix.Cloud.Common;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.Offline;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.Raytrace.Drawing;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.LocalizationResources.ApplicationsResources;
using Daldarix.LocalizationResources.TooltipResources;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls.Helpers;
using Daldarix.Rendering.ApplicationLayer.Contexts;
using Daldarix.Rendering.RenderExecutors.Context;
using Daldarix.Rendering.RenderExecutors.Executors;
using Daldarix.Rendering.RenderExecutors.Manage;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
using Daldarix.Raytrace.RendererApi.Mapper.Offline;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Daldarix.Common.Interfaces.System;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using IMainDocumentContext = Daldarix.Rendering.ApplicationLayer.Contexts.IMainDocumentContext;
using Daldarix.Common.Image;

namespace Daldarix.Rendering.ApplicationLayer.RenderOutput
{
    /// <summary>
    /// Deriving from DispatcherObject ties Dispatcher to the thread that constructed the
    /// controller, so the worker thread can queue UI and data-model updates onto it with
    /// BeginInvoke.
    /// </summary>
    public class InlineRenderOutputController : DispatcherObject, IRenderOutputController
    {

        #region Private Fields

        /// <summary>
        /// Set in DoRenderingSetup from the view context; it stays null when that context's
        /// ICommunicationManagement is not an InlineRenderObserver, and then the worker thread
        /// exits at once.
        /// </summary>
        private InlineRenderObserver _inlineRenderObserver;
        /// <summary>
        /// A new thread is created and started on each StartRenderingInNewViewport call; it runs
        /// StartRenderInThread.
        /// </summary>
        private Thread _liveRenderThread;
        /// <summary>
        /// True from the start of the worker's try block until ResetProjectStats; KillInlineRender
        /// does nothing unless it is set. The worker thread writes it and the UI thread reads it.
        /// </summary>
        private bool _isInlineRendering;
        /// <summary>
        /// Dots per inch handed to the bitmap translator for both preview and completed images.
        /// </summary>
        private const int Dpi = 96;

        private IViewComplexityHeuristicAnalyzer _viewComplexityHeuristicAnalyzer;
        /// <summary>
        /// The fields _currentConfiguration, _playertime and _cameraDataModel hold what
        /// RememberCurrentProjectStats captures, and ResetProjectStats writes them back.
        /// </summary>
        private IConfigurationDataModel _currentConfiguration;
        private IRenderDriver _neurayRenderDriver;
        private RenderDefinition _renderDefinition;
        /// <summary>
        /// The job being rendered, either created or reused in StartRenderingInNewViewport; the
        /// pause, close, cancel and thumbnail paths read its status.
        /// </summary>
        private RenderJobDm _renderJobDm;
        private Guid _currentGuid;
        private readonly IAnimationPlaybackManager _animationPlaybackManager;
        private INeurayViewManager _viewManager;
        private IMainViewContext _viewContext;
        private RenderDeviceConfiguration _renderDeviceConfig;
        private readonly IRenderDefinitionProv _renderDefinitionProv;
        private readonly IUndoRedoDataProvider _undoRedoDataProvider;
        private readonly IMainWindowController _mainWindowController;
        private readonly IMainDocumentContext _mainDocumentContext;
        private readonly IProjectDocument _projectDocument;
        private readonly ILongJobManager _longJobManager;
        private readonly INotifications _notifications;
        private readonly IUserSettings _userSettings;
        private readonly IImageManager _imageManager;
        private readonly ITransactor _transactor;
        private readonly Dictionary<AvalonDock.DocumentContent, OutputImageViewerVm> _renderTabDictionary;
        private float _playertime;
        private ICameraDataModel _cameraDataModel;
        /// <summary>
        /// Keeps ClosingDocument from being subscribed more than once; ClosingDocument clears it so
        /// the next new tab attaches the handler again.
        /// </summary>
        private bool _closingDocumentEventHandlerAttached;
        private readonly ImageTranslatorNoAlphaBitmapSource _bitmapSourceTranslator;
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly DocumentViewModel _documentViewModel;
        private IProjectCurrents _projectCurrents;
        #endregion

        #region Object Construction and Destruction
        public InlineRenderOutputController(IMainDocumentContext mainDocumentContext, IMainWindowController mainWindowController
            , IProjectDocument projectDocument, IUndoRedoDataProvider undoRedoDataProvider, IUserSettings userSettings
            , IAnimationPlaybackManager animationPlaybackManager, IRenderDefinitionProv renderDefinitionProv
            , IImageManager imageManager, ITransactor transactor
            , INotifications notifications, ILongJobManager longJobManager, MainWindowViewModel mainWindowViewModel
            , DocumentViewModel documentViewModel)
        {
            _projectDocument = projectDocument;
            _undoRedoDataProvider = undoRedoDataProvider;
            _userSettings = userSettings;
            _mainWindowController = mainWindowController;
            _animationPlaybackManager = animationPlaybackManager;
            _mainWindowViewModel = mainWindowViewModel;
            _documentViewModel = documentViewModel;
            _renderDefinitionProv = renderDefinitionProv;
            _imageManager = imageManager;
            _transactor = transactor;
            _mainDocumentContext = mainDocumentContext;
            _notifications = notifications;
            _longJobManager = longJobManager;

            // Converts exchange images into bitmap sources without alpha for the image viewer.
            _bitmapSourceTranslator = new ImageTranslatorNoAlphaBitmapSource();

            _renderTabDictionary = new Dictionary<AvalonDock.DocumentContent, OutputImageViewerVm>();
        }

        #endregion

        #region IRenderOutputController

        /// <summary>
        /// Returns false only when the current viewport's context is not an IMainViewContext. The
        /// other renderers are paused before that check, so they are paused whatever the result.
        /// </summary>
        public bool Initialize(IProjectCurrents projectCurrents, Daldarix.Common.Interfaces.Offline.IRenderDefinition renderDefinition,
                                IRenderDeviceConfiguration deviceConfiguration, IComposerProductSettings settings)
        {
            _projectCurrents = projectCurrents;

            // Hard casts to the concrete types, so another implementation of either interface
            // throws InvalidCastException here.
            _renderDefinition = (RenderDefinition)renderDefinition;
            _renderDeviceConfig = (RenderDeviceConfiguration)deviceConfiguration;

            // The viewport cast is a hard cast, while the `as` leaves _viewContext null when the
            // context is of another type; DoRenderingSetup checks for that null.
            _viewContext = ((ViewportViewModel)_mainWindowViewModel.CurrentViewport).Context as IMainViewContext;

            // pause all other renderers -- this just includes renderers for other viewports
            _mainWindowViewModel.PauseAllRenderers(RendererPausedReason.InlineRendering);

            if (_viewContext == null)
                return false;

            // Makes this viewport's context the one the render executors run against.
            _viewContext.Get<RenderExecutorContextProv>().RenderExecutorContext = _viewContext;

            _viewComplexityHeuristicAnalyzer = _viewContext.Get<IViewComplexityHeuristicAnalyzer>();
            // The estimate is stored before ToRenderOutputSettings is called, so the conversion
            // sees it; the resulting settings feed both the new job info and the progressive
            // limits in DoRenderingSetup.
            _renderDefinition.FrameComplexityEstimate = _viewComplexityHeuristicAnalyzer.EstimateCurrentViewComplexity();
            _renderDefinitionProv.RenderOutputSettings = _renderDefinition.ToRenderOutputSettings(_undoRedoDataProvider.Project);

            return true;
        }

        /// <summary>
        /// Returns true when no offline renderer is running; otherwise it shows an error
        /// notification and returns false.
        /// </summary>
        public bool CheckOfflineRunning()
        {
            if (OfflineRendererStarter.IsOfflineRendererRunning())
            {
                _notifications.Show(ApplicationsResource.RA_SOLIDWORKS_Visualize_Offline_Renderer_Message, ApplicationsResource.RA_SOLIDWORKS_Visualize_Offline_Renderer_still_running_Message, NotificationButtons.OK, NotificationTypes.GenericError);
                return false;
            }
            return true;
        }

        public void InlineRendererPreviewComplete(Daldarix.Exchange.Imaging.Types.Image thumbnailData)
        {
            // An image with zero width or height is skipped entirely, so no thumbnail or viewer
            // update happens.
            if(thumbnailData.PrimaryImageBuffer.Width == 0 || thumbnailData.PrimaryImageBuffer.Height == 0)
                return;
            var fullsizeBitmap = _bitmapSourceTranslator.Translate(thumbnailData, new DummyProgressState(), Dpi);
            Size out_s;
            // The full-size bitmap goes to the viewer, and the copy resized with 200 becomes the
            // job thumbnail.
            var scaleImage = _imageManager.DoResize(thumbnailData, new DummyProgressState(), 200, out out_s);
            // Without an output controller or output view model, both images are built but
            // discarded.
            if (_mainDocumentContext.OutputController?.OutputVm != null)
            {
                _mainDocumentContext.OutputController.OutputVm.RenderingJobInfoVm.Thumbnail = scaleImage;
                // The viewer image is replaced only when the rendering job is the selected one, so
                // a user looking at another job keeps seeing that job.
                if(_mainDocumentContext.OutputController.OutputVm.RenderingJobInfoVm == _mainDocumentContext.OutputController.OutputVm.SelectedJobInfoVm)
                    _mainDocumentContext.OutputController.OutputVm.OutputImageViewerVm.ViewerImageSource = fullsizeBitmap;
            }
            // Collects generation 0 after each preview so the short-lived per-preview bitmaps are
            // released promptly.
            GC.Collect(0);
        }

        public void ShowCompletedImage(string filename)
        {
            // Files the image manager cannot load are ignored without any change.
            if (!_imageManager.FileLoadSupportInfo.SupportsFilePath(filename))
                return;
            var dataFile = _imageManager.LoadImage(filename, new DummyProgressState());
            var fullsizeBitmap = _bitmapSourceTranslator.Translate(dataFile, new DummyProgressState(), Dpi);
            Size out_s;
            var scaleImage = _imageManager.DoResize(dataFile, new DummyProgressState(), 200, out out_s);
            var job = _mainDocumentContext.OutputController.OutputVm;

            // The thumbnail is stored against the current job in the project's thumbnail store as
            // well as shown in the view model.
            _undoRedoDataProvider.ProjectDataStore.ThumbnailStore.UpdateValue(_renderJobDm, scaleImage);
            job.RenderingJobInfoVm.Thumbnail = scaleImage;
            if (job.RenderingJobInfoVm == job.SelectedJobInfoVm)
            {
                job.OutputImageViewerVm.ViewerImageSource = fullsizeBitmap;
                // Raising OutputItemVmList refreshes the output list bindings after the final
                // image is set.
                job.OutputImageViewerVm.RaisePropertyChanged("OutputItemVmList");
            }
        }

        #endregion

        #region Inline Rendering Handlers

        /// <summary>
        /// A null job opens a new render output tab and creates a job added to the project. A
        /// non-null job is reused: it is marked Processing and its submission date is reset.
        /// </summary>
        public void StartRenderingInNewViewport(RenderJobDm renderJobDm)
        {
            // disable other viewport tabs
            var viewportOutputDocument = _mainWindowController.Window.DockingManager.MainDocumentPane.Items.OfType<AvalonDock.DocumentContent>().FirstOrDefault(x => x.ContentTypeDescription == "Viewport");
            // The viewport tab is disabled during the render. Tooltips are enabled and shown on
            // the disabled element so the reason stays visible, and PostRenderCleanup re-enables
            // the tab.
            if (viewportOutputDocument != null)
            {
                viewportOutputDocument.IsEnabled = false;
                System.Windows.Controls.ToolTipService.SetIsEnabled(viewportOutputDocument, true);
                System.Windows.Controls.ToolTipService.SetShowOnDisabled(viewportOutputDocument, true);
                viewportOutputDocument.ToolTip = TooltipResource.MainViewport_Tab_While_live_Render_Tooltip;
            }

            // if null, then create new tab 
            if (renderJobDm == null)
            {
                var renderDocument = _mainWindowController.ShowRenderOutputView();

                // The job info takes the current Windows user name, the output settings set by
                // Initialize and the device configuration, with the submission date in UTC.
                var vizJobInfoDm = new VizJobInfoDm(Environment.UserName, _currentGuid, _renderDefinitionProv.RenderOutputSettings, _renderDeviceConfig) {OriginalSubmissionDate = DateTime.UtcNow};
                _renderJobDm = new RenderJobDm { JobInfoDm = vizJobInfoDm };
                _undoRedoDataProvider.Project.RenderJobs.Add(_renderJobDm);

                // _currentGuid is taken from the new job after it exists.
                _currentGuid = _renderJobDm.Guid;
                // The closing handler is attached only once and only when a document was actually
                // returned.
                if (!_closingDocumentEventHandlerAttached && renderDocument != null)
                {
                    renderDocument.Closing += ClosingDocument;
                    _closingDocumentEventHandlerAttached = true;
                }
            }
            else // a render tab was already open and we're going to use it.
            {
                _renderJobDm = renderJobDm;
                _currentGuid = renderJobDm.Guid;
                _renderJobDm.JobInfoDm.ProcessorStatus.JobStatus = JobStatus.Processing;
                _renderJobDm.JobInfoDm.OriginalSubmissionDate = DateTime.UtcNow;
            }

            // Flags are raised before setup and thread start so the UI reflects the render from
            // its first frame.
            _mainWindowViewModel.CurrentDocument.IsInlineRendering = true;
            _mainDocumentContext.OutputController.OutputVm.RenderingInProgress = true;
            _documentViewModel.PauseLiveThumbnailUpdate = true;
            DoRenderingSetup();

            // The render runs off the UI thread so the window stays responsive. A Thread created
            // this way is a foreground thread by default.
            _liveRenderThread = new Thread(StartRenderInThread) { Name = "InlineRenderThread" };
            _liveRenderThread.Start();
        }

        /// <summary>
        /// Prepares the view context in a fixed order: it starts viewport rendering, pauses the
        /// animation at the definition's time and sets the driver's inline conditions with the
        /// denoiser flag. It then writes progressive limits, initializes the frame renderer and
        /// composition, and fetches the observer. A null context makes every step a no-op.
        /// </summary>
        public void DoRenderingSetup()
        {
            //this is so relieved to see that if this is null, the methods that call it don't throw exceptions! You HAVE to respect this happening.
            if (_viewContext == null)
                return;

            var viewportManager = _viewContext.Get<INeurayViewportManager>();
            viewportManager.InitializeViewportRendering();

            _animationPlaybackManager.Pause();
            _animationPlaybackManager.CurrentTime = _renderDefinition.AnimationTime;

            _neurayRenderDriver = _viewContext.Get<IRenderDriver>();
            _neurayRenderDriver.SetRenderConditionsForInline(_renderDefinition.DenoiserEnabled);

            _viewManager = _viewContext.Get<INeurayViewManager>();
            // The options and camera resolution change inside a non-broadcast transaction.
            using (var transaction = _transactor.PushNonBroadcastTransaction())
            {
                var options = new Options();
                // Max samples is the definition's frame count when the termination criterion is
                // FrameCount, for example 500 gives 500; any other criterion gets the fixed
                // 100000.
                options.AssignAttribute("progressive_rendering_max_samples", (_renderDefinitionProv.RenderOutputSettings.QualitySettings.TerminationCriterion == Common.Base.Renderer.RefineUntils.FrameCount ? (int)_renderDefinitionProv.RenderOutputSettings.QualitySettings.FrameCount : 100000));
                // With TimeLimit, milliseconds become whole seconds through the int cast, for
                // example 90500 ms gives 90.5 and then 90; any other criterion gets the fixed
                // 100000.
                options.AssignAttribute("progressive_rendering_max_time", (_renderDefinitionProv.RenderOutputSettings.QualitySettings.TerminationCriterion == Common.Base.Renderer.RefineUntils.TimeLimit ? (int)TimeSpan.FromMilliseconds(_renderDefinitionProv.RenderOutputSettings.QualitySettings.RenderMilliseconds).TotalSeconds : 100000));
                transaction.ModifyOptions(_viewManager.OptionsName, options);
                _viewManager.ViewportCamera.ResetCameraResolution(true);
            }


            _viewContext.FrameRenderer.Initialize();
            // InlineCallback is set false for the run here and back to true in PostRenderCleanup.
            _viewContext.FrameRenderer.InlineCallback(false);

            _viewContext.OutputCompositionHandler.Initialize();

            // With `as`, a communication manager of another type gives null, and the
            // null-conditional then skips Initialize.
            _inlineRenderObserver = _viewContext.Get<ICommunicationManagement>() as InlineRenderObserver;
            _inlineRenderObserver?.Initialize();
        }


        /// <summary>
        /// Any status other than Paused requests a pause; this method does not set the Paused
        /// status itself. Only Paused resumes, and only then is the status set back to Processing.
        /// </summary>
        public void PauseResumeRendering()
        {
            if (((_renderJobDm.JobInfoDm.ProcessorStatus.JobStatus) != JobStatus.Paused))
            {
                _inlineRenderObserver.PauseRendering();
            }
            else
            {
                _inlineRenderObserver.ResumeRendering();
                _renderJobDm.JobInfoDm.ProcessorStatus.JobStatus = JobStatus.Processing;
            }
        }

        /// <summary>
        /// A sender that is not a DocumentContent returns without clearing the attach flag. A
        /// completed job closes without a prompt. Otherwise, while a render job is current, any
        /// answer but Yes cancels the close. Yes stops the thumbnail updater and the render, drops
        /// the tab entry and reports the cancel.
        /// </summary>
        public void ClosingDocument(object sender, CancelEventArgs args)
        {
            if (!(sender is AvalonDock.DocumentContent))
                return;
            if (!_renderJobDm.JobInfoDm.ProcessorStatus.JobStatus.Equals(JobStatus.Completed))
            {
                if (_mainDocumentContext.OutputController.CurrentRenderJobDm != null)
                {
                    var result = _notifications.Show(ApplicationLayerResource.Inline_Rendering_is_not_complete_Notification, NotificationButtons.YesNoCancel, NotificationTypes.GenericQuestion);
                    if (result != NotificationResult.Yes)
                    {
                        args.Cancel = true;
                        return;
                    }
                    _inlineRenderObserver.KillThumbnailUpdaterThread();
                    KillInlineRender();
                    _renderTabDictionary.Remove(sender as AvalonDock.DocumentContent);
                    _mainDocumentContext.OutputController.RenderCanceled();
                }
            }
            // Cleared so a later new tab re-attaches the closing handler.
            _closingDocumentEventHandlerAttached = false;
        }

        /// <summary>
        /// Returns false only when the user answers anything but Yes. A completed job returns true
        /// without a prompt.
        /// </summary>
        public bool CancelRender()
        {
            if (!_renderJobDm.JobInfoDm.ProcessorStatus.JobStatus.Equals(JobStatus.Completed))
            {
                var result = _notifications.Show(ApplicationLayerResource.Inline_Rendering_is_not_complete_Notification, NotificationButtons.YesNoCancel,
                    NotificationTypes.GenericQuestion);
                if (result != NotificationResult.Yes)
                    return false;
                // Communication is terminated before the thumbnail updater thread and the render
                // are stopped.
                _inlineRenderObserver.TerminateCommunication();
                _inlineRenderObserver.KillThumbnailUpdaterThread();
                KillInlineRender();
                _mainDocumentContext.OutputController.RenderCanceled();
                _mainDocumentContext.OutputController.OutputVm.RenderingInProgress = false;
            }
            return true;
        }

        public void SaveCurrentState()
        {
            // The flag is set before the save request so the job view knows an unfinished job is
            // being saved.
            _mainDocumentContext.OutputController.OutputVm.RenderingJobInfoVm.SaveUnfinishedJobRunning = true;
            _inlineRenderObserver.SaveRenderImageNow();
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Runs on the worker thread. Exceptions from the render are logged rather than rethrown,
        /// and the reset and cleanup calls after the try run whether or not it threw. The early
        /// null return skips them.
        /// </summary>
        private void StartRenderInThread()
        {
            if (_inlineRenderObserver == null)
                return; // special return when aborting at last moment...it is possible

            try
            {
                _isInlineRendering = true;
                // The snapshot is taken before the executor changes the camera, animation time or
                // configuration.
                RememberCurrentProjectStats();

                var renderJob = DoRenderingWork();//the rendering was complete

                // Reached only when DoRenderingWork returns without throwing.
                _inlineRenderObserver.JobComplete(renderJob);
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Exception from Live Do RenderWork():  " + ex + "'.");
            }

            ResetProjectStats();
            PostRenderCleanup();
        }

        private void RememberCurrentProjectStats()
        {
            _cameraDataModel = _projectCurrents.CurrentCamera;
            _playertime = _animationPlaybackManager.CurrentTime;
            _currentConfiguration = _projectCurrents.CurrentConfiguration;
        }

        /// <summary>
        /// Blocks the worker until the executor finishes. The output is assigned to the job through
        /// an asynchronous dispatcher call, so the job may not hold it yet when JobComplete runs.
        /// </summary>
        private RenderOutputDm DoRenderingWork()
        {
            var command = _renderDefinition.Command;
            var executor = GetRenderingExecutor(command);
            var output = executor.DoRender();
            Dispatcher.BeginInvoke((Action)(() => { _renderJobDm.RenderOutputDm = output; }));
            return output;
        }

        /// <summary>
        /// The type tests run in fixed order, so the first matching type wins; any other command,
        /// null included, uses the single-frame executor.
        /// </summary>
        private CommonRenderingExecutor GetRenderingExecutor(RenderDefinitionCommand command)
        {
            if (command is TurntableRenderDefinitionCommand)
                return _viewContext.TurntableExecutor;
            if (command is AnimationRenderDefinitionCommand)
                return _viewContext.AnimationExecutor;
            if (command is SkyStudyRenderDefinitionCommand)
                return _viewContext.SkyStudyExecutor;
            if (command is AllCamerasRenderDefinitionCommand)
                return _viewContext.MultiCamerasExecutor;
            if (command is PanoramicRenderDefinitionCommand)
                return _viewContext.PanoramicExecutor;
            if (command is PanoTurntableRenderDefinitionCommand)
                return _viewContext.PanoTurntableExecutor;
            if (command is AllConfigurationsRenderDefinitionCommand)
                return _viewContext.MultiConfigurationsExecutor;
            return _viewContext.SingleFrameExecutor;
        }

        /// <summary>
        /// Does nothing unless the worker is rendering. It blocks its caller for three seconds
        /// after the kill request. The wait cursor it sets is reset to the arrow by
        /// PostRenderCleanup's dispatched action.
        /// </summary>
        private void KillInlineRender()
        {
            if (_isInlineRendering)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                _inlineRenderObserver.KillRender();

                Thread.Sleep(3000); // wait 3 seconds to let connection clean up

                _mainWindowViewModel.CurrentDocument.IsInlineRendering = false;
                var viewportOutputDocument = _mainWindowController.Window.DockingManager.MainDocumentPane.Items.OfType<AvalonDock.DocumentContent>().FirstOrDefault(x => x.ContentTypeDescription == "Viewport");
                if (viewportOutputDocument != null)
                {
                    viewportOutputDocument.ToolTip = null;
                }
            }
        }

        /// <summary>
        /// Clears the rendering flag and posts the restores to the UI thread, where the time and
        /// camera fields are also cleared. The all-cameras branch returns early, so the
        /// configuration restore runs only when that branch is not taken.
        /// </summary>
        private void ResetProjectStats()
        {
            _isInlineRendering = false;

            if ((_renderDefinition.Command is AnimatedRenderDefinitionCommand))
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    _animationPlaybackManager.CurrentTime = _playertime;
                    _playertime = 0f;
                }));
            }
            if (_renderDefinition.Command is AllCamerasRenderDefinitionCommand && _cameraDataModel != null)
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    _projectCurrents.CurrentCamera = _cameraDataModel;
                    _cameraDataModel = null;
                }));
                return;
            }
            if (_renderDefinition.Command is AllConfigurationsRenderDefinitionCommand && _currentConfiguration != null)
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    _projectCurrents.CurrentConfiguration = _currentConfiguration;
                    _currentConfiguration = null;
                }));
            }
        }

        private void PostRenderCleanup()
        {
            // These steps run on the worker before any UI work is posted.
            _inlineRenderObserver.TerminateCommunication();

            _viewContext.FrameRenderer.InlineCallback(true); // so the stop image doesn't geet overwritten by updateing

            _viewContext.OutputCompositionHandler.ClearPixelData(); //so there is no resume when next pausedrender does a grabframebuffer

            // The UI-thread part re-enables the viewport tab and live thumbnails.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                // rollback the control enable on other viewport tabs
                var viewportOutputDocument = _mainWindowController.Window.DockingManager.MainDocumentPane.Items.OfType<AvalonDock.DocumentContent>().FirstOrDefault(x => x.ContentTypeDescription == "Viewport");
                if (viewportOutputDocument != null)
                {
                    viewportOutputDocument.ToolTip = null;
                    viewportOutputDocument.IsEnabled = true;
                }
                _documentViewModel.PauseLiveThumbnailUpdate = false;

                //detect whether the document is disposing or not.
                if (_mainWindowViewModel.CurrentDocument.IsLoaded)
                {
                    // The status reset, flag clearing, driver revert and renderer unpause happen
                    // only while the current document is loaded. The cursor is reset in either
                    // case.
                    _mainDocumentContext.OfflineRenderingStatus.Reset();

                    _mainWindowViewModel.CurrentDocument.IsInlineRendering = false;

                    //detect whether the outputVm has been changed
                    if (_mainDocumentContext.OutputController.OutputVm != null)
                        _mainDocumentContext.OutputController.OutputVm.RenderingInProgress = false;

                    _neurayRenderDriver.RevertRenderConditionsForInline();

                    _mainWindowViewModel.UnpauseAllRenderers(RendererPausedReason.InlineRendering);
                }
                Mouse.OverrideCursor = Cursors.Arrow;
            }));
        }


        #endregion

        #region Private Variables

        /// <summary>
        /// One static logger is shared by all instances.
        /// </summary>
        static readonly ILog Log = LogManager.GetLogger();

        #endregion
    }
}
