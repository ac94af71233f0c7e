/*
 * Starts an offline render of the current project and shows its live output in a document tab of
 * the main window. Initialize saves the project into a fresh temp folder, builds the render
 * definition and picks the device configuration; StartRenderingInBackground or
 * StartRenderingInNewViewport then launches the renderer from that stored state, so Initialize has
 * to run first. In the viewport path, events from ConnectedOfflineRenderer are copied into the
 * RenderOutputViewModel, progress updates drive throttled thumbnail requests, and the returned
 * thumbnail or the finished output file becomes the displayed image. Closing the tab or cancelling
 * asks whether to kill the renderer or only stop monitoring it, unless isStopping says the
 * controller is closing the tab itself.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Offline;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Cloud.Common;
using Daldarix.Common.PlugIns;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.LocalizationResources.ApplicationsResources;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Raytrace.Neuray.Mapper.Offline;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
using Daldarix.UI.Commands;
using Daldarix.UI.Rendering;
using AvalonDock;
using Daldarix.Exchange.Imaging.Types;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    /// <summary>
    /// Handles initiating the offline rendering and creating and maintaining the new viewport that contains
    /// the live rendering output.
    /// </summary>
    public class OfflineRenderOutputController : IRenderOutputController
    {
        /// <summary>
        /// Hosts the output view as a document tab and returns the content whose Closing and Close
        /// calls end the session.
        /// </summary>
        private readonly IMainWindowController mainWindowController;

        private readonly INotifications notifications;
        private readonly IDeveloperSettings developerSettings;
        private readonly IImageManager imageManager;
        private readonly IViewComplexityHeuristicAnalyzer viewComplexityHeuristicAnalyzer;
        /// <summary>
        /// Used only to disconnect a VCA cluster before the renderer process is started.
        /// </summary>
        private readonly ClusterProfilesViewModel clusterProfilesViewModel;

        /// <summary>
        /// Set by Initialize and handed unchanged to whichever start method launches the renderer.
        /// </summary>
        private IComposerProductSettings productSettings;

        /// <summary>
        /// These four are created in StartRenderingInNewViewport and stay null until then, so every
        /// handler, command and Shutdown depends on that call having run.
        /// </summary>
        private RenderOutputView renderOutputView;
        private RenderOutputViewModel renderOutputViewModel;
        private ConnectedOfflineRenderer connectedOfflineRenderer;
        private DocumentContent documentContent;
        private ICommandLine commandLine;

        /// <summary>
        /// Thumbnails and the final image are both translated at this fixed DPI, independent of the
        /// view's reported Dpi.
        /// </summary>
        private const int DefaultDPI = 96;

        private readonly ImageTranslatorNoAlphaBitmapSource bitmapSourceTranslator;

        /// <summary>
        /// Set before the controller closes the tab itself, so the Closing handler closes without
        /// prompting.
        /// </summary>
        private bool isStopping = false;
        /// <summary>
        /// Timer half of the thumbnail throttle; reset when a thumbnail arrives, not when one is
        /// requested.
        /// </summary>
        private DateTime timeAtLastThumbnail = DateTime.Now;
        /// <summary>
        /// Progress value at the last sent request; compared with current progress to decide
        /// whether enough has changed.
        /// </summary>
        private double progressAtLastThumbnail;
        /// <summary>
        /// Allows only one outstanding thumbnail request; cleared by the ThumbnailComplete handler.
        /// </summary>
        private bool thumbnailRequestInProgress;

        private readonly IProjectDocument projectDocument;
        private readonly IUserSettings userSettings;
        private RenderDefinition renderDefinition;
        private INeurayDeviceConfiguration deviceConfiguration;
        /// <summary>
        /// Ensures the first rendered frame triggers one extra thumbnail attempt; later frame
        /// counts only update the view model.
        /// </summary>
        private bool _thumbnailRequested;

        public OfflineRenderOutputController(IProjectDocument projectDocument, IUserSettings userSettings, IMainWindowController mainWindowController, INotifications notifications, IImageManager imageManager,
            IDeveloperSettings developerSettings, IViewComplexityHeuristicAnalyzer viewComplexityHeuristicAnalyzer, ICommandLine commandLine, ClusterProfilesViewModel clusterProfilesViewModel)
        {
            this.projectDocument = projectDocument;
            this.viewComplexityHeuristicAnalyzer = viewComplexityHeuristicAnalyzer;
            this.userSettings = userSettings;
            this.mainWindowController = mainWindowController;

            this.notifications = notifications;
            this.imageManager = imageManager;
            this.developerSettings = developerSettings;
            this.commandLine = commandLine;
            this.clusterProfilesViewModel = clusterProfilesViewModel;
            bitmapSourceTranslator = new ImageTranslatorNoAlphaBitmapSource();
        }

        /// <summary>
        /// Saves the project, builds the definition and chooses the device configuration, then
        /// returns true; any exception from folder creation or saving propagates to the caller.
        /// </summary>
        public bool Initialize(IProjectCurrents projectCurrents, RenderingOptionsViewModel renderingOptionsViewModel,
            IComposerProductSettings settings)
        {
            // The tick-count suffix gives each job its own folder under the temp path, and the
            // definition below points at it.
            var tempFolder = Path.Combine(PathSettings.FolderPaths.TempViz, "RenderJob" + DateTime.Now.Ticks);
            Directory.CreateDirectory(tempFolder);

            // The last argument passes through whether the options describe a queued render.
            projectDocument.SaveUnpackagedProjectData(projectCurrents, tempFolder, true, true, true,
                renderingOptionsViewModel.IsForQueuedRender);

            // The output name is the project file name without its extension, so "Car.abc" gives
            // "Car".
            renderDefinition = renderingOptionsViewModel.BuildRenderDefinition(
                Path.GetFileNameWithoutExtension(projectDocument.Filename),
                tempFolder, false);
            // The estimate is taken from the current view at the moment Initialize runs and
            // travels with the definition to the renderer.
            renderDefinition.FrameComplexityEstimate = viewComplexityHeuristicAnalyzer.EstimateCurrentViewComplexity();

            // If use offline setting is currently enabled, use the current GPU device settings
            if (renderingOptionsViewModel.NeurayDeviceModeViewModel.UseforOffline)
                deviceConfiguration = NeurayDeviceConfiguration.CopyFromUserSettings(userSettings);
            else
                deviceConfiguration = renderingOptionsViewModel.NeurayDeviceModeViewModel.DeviceConfiguration;

            // Delete the temp folder once we've rendered.
            renderDefinition.DeleteFileWhenComplete = true;

            productSettings = settings;
            return true;
        }

        /// <summary>
        /// Returns false after showing an error if an offline renderer is already running;
        /// otherwise launches with the Initialize state and returns at once, passing onComplete to
        /// the starter.
        /// </summary>
        public bool StartRenderingInBackground(Action onComplete)
        {
            if (OfflineRendererStarter.IsOfflineRendererRunning())
            {
                notifications.Show(ApplicationsResource.RA_SOLIDWORKS_Visualize_Offline_Renderer_Message,
                    ApplicationsResource.RA_SOLIDWORKS_Visualize_Offline_Renderer_still_running_Message,
                    NotificationButtons.Ok, NotificationTypes.GenericError);

                return false;
            }

            // Begin rendering... this function simply launches the render and exits
            OfflineRendererStarter.StartOfflineRender(renderDefinition,
                productSettings, deviceConfiguration, commandLine, onComplete);

            return true;
        }

        /// <summary>
        /// Same running check and notification as StartRenderingInBackground, but it launches
        /// nothing; true means a new offline render may start.
        /// </summary>
        public bool CheckOfflineRunning()
        {
            // Since RenderVideo is called in the render dialog, we test this separately to force a pre-emptive
            // re-check for an already offline renderer being running
            if (OfflineRendererStarter.IsOfflineRendererRunning())
            {
                notifications.Show(ApplicationsResource.RA_SOLIDWORKS_Visualize_Offline_Renderer_Message,
                    ApplicationsResource.RA_SOLIDWORKS_Visualize_Offline_Renderer_still_running_Message,
                    NotificationButtons.Ok, NotificationTypes.GenericError);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the view, binds commands and renderer events, creates the view model, adds the
        /// tab and only then calls StartProcess, so no renderer event arrives before its handler
        /// and the view model exist. The DPI and size lambdas read renderOutputViewModel when they
        /// fire, so they use the instance assigned further down.
        /// </summary>
        public void StartRenderingInNewViewport()
        {
            renderOutputView = new RenderOutputView();

            //The RenderOutputView receives the DPI and Size events after the rest of the window is
            //constructed, so we play catch-up by injecting the event values into the current view model.
            renderOutputView.DpiChanged +=
                (s, newDpi) => renderOutputViewModel.Dpi = newDpi;
            // The stored size feeds the thumbnail height calculation in RequestThumbnail.
            renderOutputView.SizeChanged += (s, e) => renderOutputViewModel.Size = e.NewSize;

            // Connect commands
            renderOutputView.CommandBindings.Add(new CommandBinding(RenderCommands.TogglePause,
                ExecuteTogglePauseRender, CanExecuteTogglePauseRender));
            // Pause and Save have CanExecute handlers that disable them while initializing; Cancel
            // and Start are always enabled.
            renderOutputView.CommandBindings.Add(new CommandBinding(RenderCommands.Cancel, ExecuteCancelRender));
            renderOutputView.CommandBindings.Add(new CommandBinding(RenderCommands.Start, ExecuteStartRender));
            renderOutputView.CommandBindings.Add(new CommandBinding(RenderCommands.Save, ExecuteSave, CanExecuteSave));

            connectedOfflineRenderer = new ConnectedOfflineRenderer();
            connectedOfflineRenderer.PropertyChanged += ConnectedOfflineRendererPropertyChanged;
            connectedOfflineRenderer.ThumbnailComplete += ConnectedOfflineRendererThumbnailComplete;
            connectedOfflineRenderer.RendererDisconnectedOrKilled +=
                ConnectedOfflineRendererRendererDisconnectedOrKilled;
            connectedOfflineRenderer.RenderFailed += ConnectedOfflineRendererOnRenderFailed;
            connectedOfflineRenderer.RenderComplete += ConnectedOfflineRendererRenderComplete;
            // Clears the flag that ExecuteSave sets when a save of the unfinished frame is
            // requested.
            connectedOfflineRenderer.RenderSaveRequestComplete +=
                (sender, args) => renderOutputViewModel.SaveUnfinishedJobRunning = false;

            // The driver wraps the same renderer instance and is initialized before the view model
            // receives it.
            var viewModelDriver = new ConnectedOfflineOutputRenderDriver(connectedOfflineRenderer);
            viewModelDriver.Initialize();

            // IsInitializing stays true until the first CurrentProgress change, which keeps the
            // pause and save commands disabled.
            renderOutputViewModel = new RenderOutputViewModel(viewModelDriver, userSettings, renderDefinition)
            {
                AllowRenderContinuation = false, FlipImage = false, IsInitializing = true, AllowFullPixelMode = true
            };

            // Only remote offline renders show the connected cluster name; every other method
            // blanks both cluster fields.
            if (renderDefinition.RendererSelection == RenderingMethodEnum.OfflineRemote)
                renderOutputViewModel.ClusterName = userSettings.ConnectedClusterName;
            else
            {
                renderOutputViewModel.ClusterName = string.Empty;
                renderOutputViewModel.NodeCountString = string.Empty;
            }

            // The view model is bound here, after its cluster fields are set, so the view never
            // sees the blank defaults.
            renderOutputView.DataContext = renderOutputViewModel;

            // Add to the MainWindow
            documentContent = mainWindowController.AddDocumentContent(
                renderOutputView, "Render", "RenderView", true);

            // A completed or failed render closes without a prompt. Otherwise Yes calls Kill, No
            // calls KillMonitorThread, and any other answer cancels the close through the default
            // branch.
            documentContent.Closing += ((sender, args) =>
            {
                // We don't need to ask to close if we are the one stopping the render
                if (isStopping)
                    return;

                if (!renderOutputViewModel.IsCompleted && !renderOutputViewModel.Failed)
                {
                    var result = notifications.Show(ApplicationLayerResource.OROP_Rendering_is_not_complete_Notification,
                        NotificationButtons.YesNoCancel, NotificationTypes.GenericQuestion);

                    switch (result)
                    {
                        default:
                            args.Cancel = true;
                            break;
                        case NotificationResult.Yes:
                            connectedOfflineRenderer.Kill();
                            break;
                        case NotificationResult.No:
                            connectedOfflineRenderer.KillMonitorThread();
                            break;
                    }
                }
            });

            //We have to use a triggering value that's guaranteed to cause a new thumbnail request onload
            progressAtLastThumbnail = -1;

            // If this is VCA connected disconnect so allow offline rendering
            if (userSettings.IsVcaCluster)
                clusterProfilesViewModel.DisconnectSelectedCluster();

            // Started last, after the optional cluster disconnect, with the definition, settings
            // and device configuration stored by Initialize.
            connectedOfflineRenderer.StartProcess(renderDefinition, productSettings, deviceConfiguration, commandLine);
        }

        /// <summary>
        /// Sends at most one request at a time and only when more than 15000 ms have passed since
        /// the last thumbnail arrived or progress has grown by more than 0.05 since the last
        /// request; after a request at 0.30, progress 0.34 is skipped and 0.36 sends.
        /// </summary>
        private void RequestThumbnail()
        {
            if (thumbnailRequestInProgress)
                return;

            var timeMet = (DateTime.Now - timeAtLastThumbnail).TotalMilliseconds > 15000;
            var progressMet = renderOutputViewModel.Progress - progressAtLastThumbnail > 0.5f / 10.0f;
            if (!(timeMet || progressMet))
                return;

            Int2 thumbnailSize;

            // Every mode except ActualSize fits the thumbnail to the view height in device pixels
            // and keeps the render's aspect ratio: a 1920x1080 render in a view 540 units high at
            // DpiScaleY 1.5 gives height 810 and width 810 x 1.777... = 1440.
            switch (renderOutputViewModel.ScalingMode)
            {
                default:
                    var resolutionAspectRatio = (double) renderDefinition.Resolution.X /
                                                (double) renderDefinition.Resolution.Y;
                    var thumbnailHeight = renderOutputViewModel.Size.Height * renderOutputViewModel.Dpi.DpiScaleY;
                    thumbnailSize = new Int2((int) (thumbnailHeight * resolutionAspectRatio), (int) thumbnailHeight);

                    // A view taller than the render would ask for more pixels than exist, so the
                    // full render resolution is used instead.
                    if (thumbnailSize.y > renderDefinition.Resolution.Y)
                        thumbnailSize = renderDefinition.Resolution;

                    break;
                case ScalingModes.ActualSize:
                    thumbnailSize = renderDefinition.Resolution;
                    break;
            }

            // A zero dimension, for example before the view has a size, sends nothing and leaves
            // the throttle state unchanged, so a later progress update tries again.
            if (thumbnailSize.x == 0 || thumbnailSize.y == 0)
                return;

            connectedOfflineRenderer.RequestThumbnail(thumbnailSize);
            progressAtLastThumbnail = renderOutputViewModel.Progress;
            thumbnailRequestInProgress = true;
        }

        /// <summary>
        /// Sets isStopping before killing so any later close of the tab does not prompt; requires
        /// StartRenderingInNewViewport to have run.
        /// </summary>
        public void Shutdown()
        {
            isStopping = true;
            connectedOfflineRenderer.Kill();
        }

        /// <summary>
        /// These forward straight to the renderer; the pause command in the view only flips
        /// IsUserPaused on the view model.
        /// </summary>
        public void Pause() => connectedOfflineRenderer.PauseRendering();
        public void Unpause() => connectedOfflineRenderer.UnPauseRendering();
        
        // Allow partial rendered frames to be saved
        private void ExecuteSave(object sender, ExecutedRoutedEventArgs e)
        {
            // The flag is set before SaveNow and is reset by the RenderSaveRequestComplete
            // handler.
            renderOutputViewModel.SaveUnfinishedJobRunning = true;
            connectedOfflineRenderer.SaveNow();
        }

        /// <summary>
        /// Copies each changed renderer property into the view model by comparing the property
        /// name; names not listed here are ignored.
        /// </summary>
        private void ConnectedOfflineRendererPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(connectedOfflineRenderer.CurrentProgress))
            {
                // The first progress update ends initialization, which enables the pause and save
                // commands.
                if (renderOutputViewModel.IsInitializing)
                    renderOutputViewModel.IsInitializing = false;

                renderOutputViewModel.Progress = connectedOfflineRenderer.CurrentProgress;
                RequestThumbnail();
            }
            else if (e.PropertyName == nameof(connectedOfflineRenderer.FramesRendered))
            {
                renderOutputViewModel.FramesRendered = connectedOfflineRenderer.FramesRendered;
                // Runs only on the first frame with a count above zero; RequestThumbnail still
                // applies its in-progress and throttle checks.
                if (!_thumbnailRequested && connectedOfflineRenderer.FramesRendered > 0)
                {
                    RequestThumbnail();
                    _thumbnailRequested = true;
                }
            }
            else if (e.PropertyName == nameof(connectedOfflineRenderer.CurrentResolution))
            {
                renderOutputViewModel.Resolution = connectedOfflineRenderer.CurrentResolution;
            }
            else if (e.PropertyName == nameof(connectedOfflineRenderer.ElapsedTime))
            {
                renderOutputViewModel.ElapsedTimeSpan = connectedOfflineRenderer.ElapsedTime;
            }
            else if (e.PropertyName == nameof(connectedOfflineRenderer.CurrentState))
            {
                // CurrentState is compared with the localized rendering text; while rendering the
                // status is cleared to null, and any other state is shown as it is.
                var isRendering = connectedOfflineRenderer.CurrentState ==
                                  LocalizationResources.EnumResources.EnumResource.JobStatus_Rendering;

                renderOutputViewModel.Status = isRendering ? null : connectedOfflineRenderer.CurrentState;

                // Only a failure that carries an exception with error code -20 replaces the status
                // with the no-license text; a disconnect sets no exception, so its status stays
                // unchanged.
                if (renderOutputViewModel.Failed)
                {
                    var e2 = renderOutputViewModel.FailureException;
                    if (e2 != null && (int) e2.ErrorCode == -20)
                        renderOutputViewModel.Status = LocalizationResources.RenderingResources
                            .RenderingOptionsResource.OROC_No_license_available;
                }
            }

        }

        private void ConnectedOfflineRendererThumbnailComplete(object sender, RemoteThumbnailEventArgs e)
        {
            // The flag and timer are reset before the size check, so an empty thumbnail still
            // unblocks later requests.
            thumbnailRequestInProgress = false;
            timeAtLastThumbnail = DateTime.Now;

            var thumbnail =  e.ThumbnailData;
            if (thumbnail.PrimaryImageBuffer.Width == 0 || thumbnail.PrimaryImageBuffer.Height == 0)
                return;

            renderOutputViewModel.ImageSource = bitmapSourceTranslator.Translate(e.ThumbnailData,
                new DummyProgressState(), DefaultDPI);

            // A generation 0 collection after each thumbnail, since every one allocates a new
            // image source.
            GC.Collect(0);
        }

        private void ConnectedOfflineRendererRendererDisconnectedOrKilled(object sender, EventArgs e)
        {
            // Marks the job failed without an exception, so the close prompt is skipped and no
            // error-code mapping applies.
            renderOutputViewModel.Failed = true;
            renderOutputViewModel.FailureException = null;
        }

        private void ConnectedOfflineRendererOnRenderFailed(object sender,
            RenderFailureEventArgs renderFailureEventArgs)
        {
            renderOutputViewModel.Failed = true;

            // Wrapping the code and message in a RendererException lets the state handler read
            // ErrorCode.
            renderOutputViewModel.FailureException =
                new RendererException(renderFailureEventArgs.ErrorCode, renderFailureEventArgs.ErrorMessage);
        }

        private void ConnectedOfflineRendererRenderComplete(object sender,
            RenderCompletionEventArgs renderCompletionEventArgs)
        {
            // Progress is set to 1 directly, outside RequestThumbnail, so no thumbnail is
            // requested for completion; the output file is shown instead.
            renderOutputViewModel.OutputFilename = renderCompletionEventArgs.YieldFilename;
            renderOutputViewModel.Progress = 1;
            ShowCompletedImage(renderCompletionEventArgs.YieldFilename);
        }

        /// <summary>
        /// A missing file leaves the display unchanged and returns early, so AllowFullPixelMode is
        /// only set when the file exists.
        /// </summary>
        private void ShowCompletedImage(string filename)
        {
            if (!File.Exists(filename))
                return;

            BitmapSource outputSource;
            // Lowercasing makes the video check case-insensitive, so "clip.MP4" also counts as a
            // video.
            var extension = Path.GetExtension(filename).ToLowerInvariant();
            if (extension == ".flv" || extension == ".mp4" || extension == ".mkv")
            {
                // Videos are never loaded into the view; the path is passed to Process.Start only
                // when the user setting allows it.
                if (userSettings.AutomaticallyOpenOutputVideoFiles)
                    Process.Start(filename);
            }
            else
            {
                // Bitmap images: load and translate into something we can display. Use the same loader we use elsewhere
                var exchangeImage = imageManager.LoadImage(filename, new DummyProgressState());
                outputSource = bitmapSourceTranslator.Translate(exchangeImage, new DummyProgressState(), DefaultDPI);
                renderOutputViewModel.ImageSource = outputSource;
            }

            renderOutputViewModel.AllowFullPixelMode = true;
        }

        private void CanExecuteTogglePauseRender(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disabled until the first progress update ends initialization.
            e.CanExecute = !renderOutputViewModel.IsInitializing;
        }

        private void ExecuteTogglePauseRender(object sender, ExecutedRoutedEventArgs e)
        {
            // Only toggles the view model flag; it does not call Pause or Unpause here.
            renderOutputViewModel.IsUserPaused = !renderOutputViewModel.IsUserPaused;
        }

        /// <summary>
        /// Unlike the Closing handler, this prompts for any render that is not completed, including
        /// a failed one. Yes kills, No stops monitoring, and any other answer returns without
        /// closing.
        /// </summary>
        private void ExecuteCancelRender(object sender, ExecutedRoutedEventArgs e)
        {
            if (!renderOutputViewModel.IsCompleted)
            {
                var result = notifications.Show(ApplicationLayerResource.OROP_Rendering_is_not_complete_Notification,
                    NotificationButtons.YesNoCancel, NotificationTypes.GenericQuestion);

                if (result == NotificationResult.No)
                    connectedOfflineRenderer.KillMonitorThread();
                else if (result == NotificationResult.Yes)
                    connectedOfflineRenderer.Kill();
                else
                    return;
            }

            // Set before Close so the Closing handler does not ask the same question again.
            isStopping = true;
            documentContent.Close();
        }

        private void ExecuteStartRender(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void CanExecuteSave(object sender, CanExecuteRoutedEventArgs e)
        {
            // Same rule as pausing: no saving before the first progress update.
            e.CanExecute = !renderOutputViewModel.IsInitializing;
        }
    }
}
