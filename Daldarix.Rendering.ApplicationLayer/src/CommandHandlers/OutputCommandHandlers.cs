/*
 * Binds the output panel's commands to handlers that act on the project's render job list, the
 * visible viewport's render output controllers, the file system and the platform upload services.
 * These commands remove, clear, retrigger, reveal, pause or resume and save render jobs, and open,
 * step through, relink or upload output items. The constructor registers each command with its
 * CanExecute and Execute pair in the commandBindings collection inherited from
 * CommandHandlersBase. Upload and relink work runs through the long job manager with progress
 * reporting, and the outcome is shown by its success, error and cancel callbacks. The image
 * publish path shares a static volatile flag between the publishing worker and a response
 * callback, and that callback must set it before the worker can finish.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Daldarix.Common;
using Daldarix.Common.Animation.Physics;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Offline;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.PowerByResources;
using Daldarix.LocalizationResources.RenderingResources;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Queue.Client;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.Properties;
using Daldarix.Rendering.ApplicationLayer.RenderJob;
using Daldarix.Rendering.ApplicationLayer.RenderOutput;
using Daldarix.LorbeTra.Manipulate;
using Daldarix.UI.Commands;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.Types;
using RenderApplication = Daldarix.Common.Base.Types.RenderApplication;

namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers
{
    /// <summary>
    /// Handlers take their target from the routed event's Parameter, as a job view model or an
    /// output viewer view model, or from the output controller's current selection. They use the
    /// services stored by the constructor, and some also resolve services from the document or
    /// viewport context when they run.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class OutputCommandHandlers : CommandHandlersBase
    {
        #region Private Variables

        private readonly IUndoRedoDataProvider _undoRedoDataProvider;
        private readonly IDocumentBaseContext _documentContext;
        private readonly IFeatureSettings _featureSettings;
        private readonly IProgressManager _progressManager;
        private readonly IDocumentManager _documentManager;
        private readonly IProjectCurrents _projectCurrents;
        private readonly ILongJobManager _longJobManager;
        private readonly INotifications _notifications;
        private readonly IContext _context;
        private readonly OutputController _outputController;

        /// <summary>
        /// Limits for ExecuteSendOutputImageToSwym, compared against the file length divided by
        /// 1048576 with integer division. A file is rejected only when the quotient is strictly
        /// greater than the limit.
        /// </summary>
        private const uint _maxImageSizeMb = 50;
        private const uint _maxMovieSizeMb = 100;
        /// <summary>
        /// Extensions come from the format helpers and are matched case-insensitively by
        /// IsSupportedExtension. Both arrays are also joined with ", " into the unsupported-files
        /// message, so changing them changes what the user is told.
        /// </summary>
        private readonly string[] _supportedImageFormats = {
            ImageOutputFormatsExtensions.GetExtension(ImageOutputFormats.PNG),
            ImageOutputFormatsExtensions.GetExtension(ImageOutputFormats.TIFF),
            ImageOutputFormatsExtensions.GetExtension(ImageOutputFormats.JPG),
            ImageOutputFormatsExtensions.GetExtension(ImageOutputFormats.BMP)
        };
        private readonly string[] _supportedMovieFormats = {
            ImageOutputFormatsExtensions.GetAnimExtension(AnimationOutputFormats.MP4),
            ImageOutputFormatsExtensions.GetAnimExtension(AnimationOutputFormats.FLV),
            ImageOutputFormatsExtensions.GetAnimExtension(AnimationOutputFormats.MKV)
        };

        #endregion Private Variables

        #region Constructors

        public OutputCommandHandlers(IComposerProductSettings composerProductSettings, IUndoRedoDataProvider undoRedoDataProvider,
                                     IDocumentBaseContext documentContext,
                                     IProgressManager progressManager,
                                     ILongJobManager longJobManager,
                                     INotifications notifications,
                                     IContext context,
                                     IProjectCurrents projectCurrents,
                                     OutputController outputController)
        {
            _undoRedoDataProvider = undoRedoDataProvider;
            _documentContext = documentContext;
            // Only the feature settings are kept; the product settings object itself is not
            // stored.
            _featureSettings = composerProductSettings.FeatureSettings;
            _projectCurrents = projectCurrents;
            _progressManager = progressManager;
            _longJobManager = longJobManager;
            _notifications = notifications;
            _context = context;
            _outputController = outputController;

            // Resolved once at construction rather than per call; ExecuteRetriggerJob uses it
            // through a null-conditional call.
            _documentManager = context.Get<IDocumentManager>();

            // WPF queries each CanExecute delegate to enable or disable the bound UI and calls the
            // Execute delegate when the command fires.
            commandBindings.Add(new CommandBinding(OutputCommands.RemoveJob, ExecuteRemoveRenderJob, CanExecuteRemoveRenderJob));
            commandBindings.Add(new CommandBinding(OutputCommands.RetriggerJob, ExecuteRetriggerJob, CanExecuteRetriggerJob));
            commandBindings.Add(new CommandBinding(OutputCommands.RevealJobInExpl, ExecuteRevealJobInExplorer, CanExecuteRevealJobInExplorer));
            commandBindings.Add(new CommandBinding(OutputCommands.PauseResumeRendering, ExecutePauseResumeRendering, CanExecutePauseResumeRendering));
            commandBindings.Add(new CommandBinding(OutputCommands.OpenOutputItem, ExecuteOpenOutputItem, CanExecuteOpenOutputItem));
            commandBindings.Add(new CommandBinding(OutputCommands.OpenSelectedOutputItem, ExecuteOpenSelectedOutputItem, CanExecuteOpenSelectedOutputItem));
            commandBindings.Add(new CommandBinding(OutputCommands.SendOutputToSpace, ExecuteSendOutputToSpace, CanExecuteSendOutputToSpace));
            commandBindings.Add(new CommandBinding(OutputCommands.SendOutputImageToSwym, ExecuteSendOutputImageToSwym, CanExecuteSendOutputImageToSwym));
            commandBindings.Add(new CommandBinding(OutputCommands.RelinkOutputItem, ExecuteRelinkOutputItem, CanExecuteRelinkOutputItem));
            commandBindings.Add(new CommandBinding(OutputCommands.NextOutputItem, ExecuteNextOutputItem, CanExecuteNextOutputItem));
            commandBindings.Add(new CommandBinding(OutputCommands.PrevOutputItem, ExecutePrevOutputItem, CanExecutePrevOutputItem));
            commandBindings.Add(new CommandBinding(OutputCommands.SaveCurrentState, ExecuteSaveCurrentState, CanSaveCurrentState));
            commandBindings.Add(new CommandBinding(OutputCommands.ClearJobs, ExecuteClearJobs, CanExecuteClearJobs));
            commandBindings.Add(new CommandBinding(OutputCommands.ClearUnreferencedJobs, ExecuteClearUnreferencedJobs, CanExecuteClearUnreferencedJobs));
        }

        #endregion Constructors

        #region OutputCommands.SendOutputToSpace

        /// <summary>
        /// Enabled only when a platform manager instance exists and CheckFileExistsInServer returns
        /// true.
        /// </summary>
        private void CanExecuteSendOutputToSpace(object sender, CanExecuteRoutedEventArgs e)
        {
            PlatformManager platformManager = PlatformManager.GetInstance();
            e.CanExecute = platformManager != null && platformManager.CheckFileExistsInServer();
        }

        private void ExecuteSendOutputToSpace(object sender, ExecutedRoutedEventArgs e)
        {
            // Parameter is cast directly, so this command must be raised with an
            // OutputImageViewerVm. Every item in its OutputFileUploadList is uploaded.
            OutputImageViewerVm rovmViewModel = (OutputImageViewerVm)e.Parameter;
            List<OutputItemVm> OutputFileUploadList = rovmViewModel.OutputFileUploadList;
            PlatformManager platformManager = PlatformManager.GetInstance();

            if (platformManager != null)
            {
                // sb and success are captured by the worker and by all three callbacks. The worker
                // fills success, and the callbacks read it to build the detail text.
                var sb = new StringBuilder();
                var success = new List<OutputItemDm>();

                // RunLongJob receives the work, then a success callback, an error callback taking
                // the exception, and a cancel callback, in that order.
                _longJobManager.RunLongJob(() =>
                {
                    //Pushing images to 3DEXPERIENCE
                    var job = new ProgressJob
                    {
                        Description = RenderingOptionsResource.ROVM_PlatformPush_ProgressDescription,
                        Category = ProgressCategories.Export,
                        AbortionDelegate = () => { }
                    };

                    // The progress job is disposed when the loop ends. Each item gets its own task
                    // numbered count of maxCount, so the second of five items shows "(2/5)" after
                    // the description.
                    using (var state = _progressManager.CreateJob(job))
                    {
                        var count = 0;
                        int maxCount = OutputFileUploadList.Count;
                        foreach (OutputItemVm item in OutputFileUploadList)
                        {
                            ++count;
                            var description = $"{RenderingOptionsResource.ROVM_PlatformPush_ProgressDescription} ({count}/{maxCount})";
                            using (state.CreateTask(count, maxCount, description))
                            {
                                platformManager.UploadOutputImageToPlatform(item.DataModel.FullName);
                            }
                            // An item is added only after UploadOutputImageToPlatform returns
                            // without throwing. If an upload throws, that item and all later ones
                            // are missing from success and are listed by the error callback.
                            success.Add(item.DataModel);
                        }
                    }
                }, () =>
                {
                    // Lists the data model Name of every uploaded item, one per line, under the
                    // success detail text.
                    foreach (OutputItemDm successItem in success)
                    {
                        sb.Append(successItem.Name);
                        sb.Append(Environment.NewLine);
                    }

                    var detailMsg = RenderingOptionsResource.ROVM_PlatformPushSuccess_Details + Environment.NewLine + Environment.NewLine + sb.ToString();
                    _notifications.ShowWithDetails(string.Format(RenderingOptionsResource.ROVM_3DEXPERIENCE_PlatformPushSuccess, CommonResource.C_Details), detailMsg, NotificationButtons.Ok, NotificationTypes.GenericInformation);
                }, exception =>
                {
                    Log.Error("Error while pushing to 3DEXPERIENCE: " + exception.ToString());
                    // Lists the view model names of items whose data model never reached success,
                    // meaning the failed item and everything after it.
                    foreach (OutputItemVm item in OutputFileUploadList.Where(item => !success.Contains(item.DataModel)))
                    {
                        sb.Append(item.Name);
                        sb.Append(Environment.NewLine);
                    }

                    var detailMsg = RenderingOptionsResource.ROVM_PlatformPushError_Details + Environment.NewLine + Environment.NewLine + sb.ToString();
                    _notifications.ShowWithDetails(string.Format(RenderingOptionsResource.ROVM_3DEXPERIENCE_PushError, CommonResource.C_Details), detailMsg, NotificationButtons.Ok, NotificationTypes.GenericError);

                }, () =>
                {
                    Log.Info("Upload to 3DEXPERIENCE canceled.");
                    // Same selection as the error path: only items not yet uploaded when the job
                    // was cancelled are listed.
                    foreach (OutputItemVm item in OutputFileUploadList.Where(item => !success.Contains(item.DataModel)))
                    {
                        sb.Append(item.Name);
                        sb.Append(Environment.NewLine);
                    }

                    var detailMsg = RenderingOptionsResource.ROVM_PlatformPushCanceled_Details + Environment.NewLine + Environment.NewLine + sb.ToString();
                    _notifications.ShowWithDetails(string.Format(RenderingOptionsResource.ROVM_3DEXPERIENCE_PlatformPushCanceled, CommonResource.C_Details), detailMsg, NotificationButtons.Ok, NotificationTypes.GenericWarning);
                });
            }
        }

        #endregion

        #region OutputCommands.SendOutputImageToSwym

        /// <summary>
        /// Enabled only when the product supports the platform and the platform manager reports a
        /// connection.
        /// </summary>
        private void CanExecuteSendOutputImageToSwym(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _featureSettings.SupportsPlatform && PlatformManager.GetInstance().IsConnected();
        }

        /// <summary>
        /// Case-insensitive ordinal match, so an Extension that differs from a listed entry only in
        /// letter case still counts as supported.
        /// </summary>
        private bool IsSupportedExtension(string[] supportedExtensions, string extension)
        {
            return Array.Exists(supportedExtensions, x => string.Equals(x, extension, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Static and volatile so the publishing worker thread sees the write made by
        /// On3DSwymPublishResponseHandler on another thread. It is shared by every instance of this
        /// class.
        /// </summary>
        private static volatile bool _processedAll3DSwymPublishes = false; // wait for 3DSWYM to finish its processing before exiting upload thread

        private void ExecuteSendOutputImageToSwym(object sender, ExecutedRoutedEventArgs e)
        {
            // Only the first item of the upload list is uploaded to 3DSwym.
            List<OutputItemVm> OutputFileUploadList = ((OutputImageViewerVm)e.Parameter).OutputFileUploadList;

            // Cleared before each send so that a response from an earlier publish cannot end the
            // wait of the next one.
            _processedAll3DSwymPublishes = false;

            // check for unsupported formats and file-size here
            // Max size 50Mb for images, 100Mb for movies and type: Image(jpg, png, tiff, gif) Movie(mp4,gif,avi)
            var invalidItems = new List<OutputItemVm>();
            // Every item is validated, even though only the first one is handed to the browser. A
            // single invalid item aborts the whole command.
            foreach (var outputItem in OutputFileUploadList)
            {
                string extension = outputItem.DataModel.Extension;
                var isSupportedImageFile = IsSupportedExtension(_supportedImageFormats, extension);
                var isSupportedMovieFile = IsSupportedExtension(_supportedMovieFormats, extension);

                // Check for supported format
                if (!isSupportedImageFile && !isSupportedMovieFile)
                {
                    // An unsupported extension skips the size check, so FileInfo is not read for
                    // that item.
                    invalidItems.Add(outputItem);
                    continue;
                }

                // Check for supported size
                long outputFileSizeMb = outputItem.DataModel.FileInfo.Length / 1048576;
                // && binds tighter than ||, so each limit applies only to its own kind. For
                // example, 73,400,320 bytes divides to 70, which rejects an image (70 > 50) but
                // allows a movie (70 ≤ 100). 52,900,000 bytes truncates to 50, which an image
                // still passes.
                if (isSupportedImageFile && outputFileSizeMb > _maxImageSizeMb || isSupportedMovieFile && outputFileSizeMb > _maxMovieSizeMb)
                {
                    invalidItems.Add(outputItem);
                }
            }
            // The notification names no individual files. It only lists the accepted extensions
            // and both size limits, then returns without opening the browser.
            if (invalidItems.Any())
            {
                // Do not show any output items in the promo popup, because they are too specific and should not be overloading it with many
                // details.
                string supportedImagesAndExtensionsString = string.Format(RenderingOptionsResource.ROVM_3DSwym_UnsupportedFiles_Details, string.Join(", ", _supportedImageFormats), _maxImageSizeMb.ToString(), string.Join(", ", _supportedMovieFormats), _maxMovieSizeMb.ToString());
                _notifications.ShowWithDetails(string.Format(RenderingOptionsResource.ROVM_3DSwym_OutputFormatNotSupported, CommonResource.C_Details), supportedImagesAndExtensionsString, NotificationButtons.Ok, NotificationTypes.GenericError);
                return;
            }

            // First() needs at least one item in the list. If no platform manager instance exists,
            // nothing happens. The two handlers are passed so the browser can report the user's
            // publish choices and, later, the publish response.
            PlatformManager.GetInstance()?.Show3DSwymBrowser(OnPublishSwymHandler, On3DSwymPublishResponseHandler, OutputFileUploadList.First().DataModel.FullName);
        }

        /// <summary>
        /// Receives the user's publish choices from the browser and uploads filePathToUpload as a
        /// long job. Success, error and cancel each show their own notification.
        /// </summary>
        private void OnPublishSwymHandler(string communityID, string published,  string title, string description, Dictionary<string, KeyValuePair<string, int>> publishStatusData, string filePathToUpload)
        {
            _longJobManager.RunLongJob(() =>
            {
                // this is the case if publish was canceled
                if (string.IsNullOrEmpty(filePathToUpload))
                {
                    return;
                }

                var job = new ProgressJob
                {
                    Description = RenderingOptionsResource.ROVM_3DSwymPush_ProgressDescription,
                    Category = ProgressCategories.Export,
                    AbortionDelegate = () => { }
                };

                using (IProgressState state = _progressManager.CreateJob(job))
                {
                    // A single task weighted 1f covers the upload and the wait that follows it.
                    using (state.CreateTask(1f, RenderingOptionsResource.ROVM_3DSwymPush_ProgressDescription))
                    {
                        // After the upload call, the worker sleeps 100 ms and then stays in the
                        // loop below. It exits only once On3DSwymPublishResponseHandler has set
                        // _processedAll3DSwymPublishes to true.
                        PlatformManager.GetInstance().UploadImageTo3DSwym(communityID, published, title, description, filePathToUpload, publishStatusData);
                        // wait a moment for 3DSwym to finish its commands
                        Thread.Sleep(100);
                        do
                        {
                            // intentionally empty
                        } while (!_processedAll3DSwymPublishes);
                    }
                }
            }, () =>
            {
                _notifications.Show(RenderingOptionsResource.ROVM_3DSwym_PlatformPushSuccess, NotificationButtons.Ok, NotificationTypes.GenericInformation);
            }, exception =>
            {
                Log.Error("Error while pushing to 3DSwym: " + exception.ToString());
                _notifications.Show(RenderingOptionsResource.ROVM_3DSwym_PlatformPushError, NotificationButtons.Ok, NotificationTypes.GenericError);
            }, () =>
            {
                Log.Info("Upload to 3DSwym canceled.");
                _notifications.Show(RenderingOptionsResource.ROVM_3DSwym_PlatformPushCanceled, NotificationButtons.Ok, NotificationTypes.GenericInformation);
            });
        }

        /// <summary>
        /// Both arguments are ignored; the only effect is releasing the wait in
        /// OnPublishSwymHandler.
        /// </summary>
        private void On3DSwymPublishResponseHandler(bool processedAllPublishItems, Dictionary<string, KeyValuePair<string, int>> publishStatusData)
        {
            _processedAll3DSwymPublishes = true;
        }

        #endregion

        #region OutputCommands.SaveCurrentState

        private void CanSaveCurrentState(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true; // saving current state is always possible
        }

        /// <summary>
        /// Picks the render output controller by the job's render application: Visualize maps to
        /// the inline controller and OfflineRenderer to the offline one. Queue and any other value
        /// throw ArgumentOutOfRangeException. The controller is taken from the currently visible
        /// viewport's context, not from the job.
        /// </summary>
        private void ExecuteSaveCurrentState(object sender, ExecutedRoutedEventArgs e)
        {
            VizJobInfoVm jobVm = e.Parameter as VizJobInfoVm;
            var mainWindowController = _context.Get<MainWindowController>();
            IContext viewportContext = mainWindowController.FindVisibleViewportViewContext();
            IRenderOutputController renderOutputController;

            switch (jobVm.JobInfo.RenderOutputSettings.RenderApplication)
            {
                case RenderApplication.Visualize:
                    renderOutputController = viewportContext.Get<InlineRenderOutputController>();
                    break;
                case RenderApplication.OfflineRenderer:
                    renderOutputController = viewportContext.Get<OfflineRenderOutputController>();
                    break;
                case RenderApplication.Queue:
                    throw new ArgumentOutOfRangeException();;
                default: throw new ArgumentOutOfRangeException();
            }

            // The null-conditional call does nothing if the viewport context returned no
            // controller of the requested type.
            renderOutputController?.SaveCurrentState();
        }

        #endregion

        #region OutputCommands.PauseResumeRendering

        private void CanExecutePauseResumeRendering(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ExecutePauseResumeRendering(object sender, ExecutedRoutedEventArgs e)
        {
            // Parameter is read with as, so a non-VizJobInfoVm parameter leaves jobVm null.
            VizJobInfoVm jobVm = e.Parameter as VizJobInfoVm;
            var mainWindowController = _context.Get<MainWindowController>();
            IContext viewportContext = mainWindowController.FindVisibleViewportViewContext();

            // The view model's IsPaused flag flips before the controller is resolved and told to
            // pause or resume. The same render application mapping as ExecuteSaveCurrentState
            // applies.
            jobVm.IsPaused = !jobVm.IsPaused;

            IRenderOutputController renderOutputController;

            switch (jobVm.JobInfo.RenderOutputSettings.RenderApplication)
            {
                case RenderApplication.Visualize:
                    renderOutputController = viewportContext.Get<InlineRenderOutputController>();
                    break;
                case RenderApplication.OfflineRenderer:
                    renderOutputController = viewportContext.Get<OfflineRenderOutputController>();
                    break;
                case RenderApplication.Queue:
                    throw new ArgumentOutOfRangeException(); ;
                default: throw new ArgumentOutOfRangeException();
            }

            renderOutputController?.PauseResumeRendering();
        }

        #endregion

        #region OutputCommands.RemoveJob

        private void CanExecuteRemoveRenderJob(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Handles unfinished and finished jobs differently. An unfinished job is removed only
        /// after its controller cancels the render, and its files are never touched. A finished job
        /// prompts first: Yes removes the job and cleans its output directory, No removes only the
        /// job, and Cancel leaves everything as it was.
        /// </summary>
        private void ExecuteRemoveRenderJob(object sender, ExecutedRoutedEventArgs e)
        {
            VizJobInfoVm jobVm = e.Parameter as VizJobInfoVm;
            if (jobVm == null)
            {
                return;
            }

            var mainWindowController = _context.Get<MainWindowController>();
            IContext viewportContext = mainWindowController.FindVisibleViewportViewContext();

            // Any status other than Finished, including failed or paused, takes the
            // cancel-and-remove path.
            if (jobVm.ProcessorStatusVm.JobStatus != Daldarix.Cloud.Common.JobStatus.Finished) //job is not finished
            {
                // if job is not finished and to delete that job, we have to try to cancel the running render
                switch (jobVm.JobInfo.RenderOutputSettings.RenderApplication)
                {
                    // If CancelRender returns false, the job stays in the project. Render
                    // applications not listed here, such as Queue, skip cancelling and are removed
                    // directly.
                    case RenderApplication.OfflineRenderer:
                        if (!viewportContext.Get<OfflineRenderOutputController>().CancelRender())
                            return;
                        break;
                    case RenderApplication.Visualize:
                        if (!viewportContext.Get<InlineRenderOutputController>().CancelRender())
                            return;
                        break;
                }

                // Delete job from project
                _undoRedoDataProvider.Project.RenderJobs.Remove(jobVm.RenderJob);
                return;
            }

            string msg = string.Format(ApplicationLayerResource.DM_Delete_All_Files_With_Job_Notification, jobVm.JobName);
            switch (_notifications.Show(msg, NotificationButtons.YesNoCancel, NotificationTypes.GenericQuestion))
            {
                case NotificationResult.Yes:
                    _undoRedoDataProvider.Project.RenderJobs.Remove(jobVm.RenderJob);
                    DeleteFinalOutputDir(jobVm.RenderJob);
                    break;
                case NotificationResult.No:
                    _undoRedoDataProvider.Project.RenderJobs.Remove(jobVm.RenderJob);
                    break;
            }
        }

        #endregion

        #region OutputCommands.ClearJobs

        private void CanExecuteClearJobs(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Goes through all jobs that are not running, in JobId order, and removes every one it
        /// reaches from the project. The prompt decides only whether the job's output directory is
        /// also cleaned. OrderBy buffers the filtered jobs when enumeration starts, so removing
        /// from renderJobs inside the loop does not disturb the iteration.
        /// </summary>
        private void ExecuteClearJobs(object sender, ExecutedRoutedEventArgs e)
        {
            bool toAll = false;
            bool noToAll = false;

            // Delete jobs from project.
            var renderJobs = _undoRedoDataProvider.Project.RenderJobs;
            foreach (var job in renderJobs.Where(job => job.JobInfoDm.IsRunningJob == false).OrderBy(job => job.JobInfoDm.JobId))
            {
                bool toDelete;
                // Once YesToAll or NoToAll has been chosen, later jobs take that answer without a
                // prompt.
                if (toAll)
                {
                    toDelete = true;
                }
                else if (noToAll)
                {
                    toDelete = false;
                }
                else
                {
                    string msg = string.Format(ApplicationLayerResource.DM_Delete_All_Files_With_Job_Notification, job.Name);
                    NotificationResult notificationResult = _notifications.Show(msg, NotificationButtons.YesNoNoToAllCancel, NotificationTypes.GenericQuestion);
                    // Cancel stops at once. Jobs handled earlier stay removed, while the current
                    // job and all later ones remain in the project.
                    if (notificationResult == NotificationResult.Cancel)
                    {
                        return;
                    }
                    // Example: with jobs A, B and C, answering No for A and NoToAll for B removes
                    // all three and keeps every output directory, and C gets no prompt.
                    if (notificationResult == NotificationResult.NoToAll)
                    {
                        noToAll = true;
                        toDelete = false;
                    }
                    else if (notificationResult == NotificationResult.Yes)
                    {
                        toDelete = true;
                    }
                    else if (notificationResult == NotificationResult.YesToAll)
                    {
                        toAll = true;
                        toDelete = true;
                    }
                    else
                    {
                        // No, or any other result, removes the job but keeps its files.
                        toDelete = false;
                    }
                }

                renderJobs.Remove(job);

                if (toDelete)
                {
                    DeleteFinalOutputDir(job);
                }
            }
        }

        #endregion

        #region OutputCommands.ClearUnreferencedJobs

        private void CanExecuteClearUnreferencedJobs(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Collects the jobs first and removes them in a second pass, so the project's list is not
        /// changed while it is being enumerated. IsJobUnreferenced also refreshes each
        /// RenderJobDm's output list as a side effect.
        /// </summary>
        private void ExecuteClearUnreferencedJobs(object sender, ExecutedRoutedEventArgs e)
        {
            var jobsToRemove = new List<IRenderJobDm>();

            foreach (IRenderJobDm job in _undoRedoDataProvider.Project.RenderJobs)
            {
                if (IsJobUnreferenced(job))
                {
                    jobsToRemove.Add(job);
                }
            }

            foreach (IRenderJobDm job in jobsToRemove)
            {
                _undoRedoDataProvider.Project.RenderJobs.Remove(job);
            }
        }
        #endregion

        #region OutputCommands.RetriggerJob

        private void CanExecuteRetriggerJob(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ExecuteRetriggerJob(object sender, ExecutedRoutedEventArgs e)
        {
            // Parameter is passed with as, so a parameter of any other type reaches RepeatRender
            // as null.
            _documentManager?.RepeatRender(e.Parameter as VizJobInfoVm, _projectCurrents);
        }

        #endregion OutputCommands.RetriggerJob

        #region OutputCommands.RevealJobInExpl

        /// <summary>
        /// Enabled only when the job view model has a RenderJob and its FinalOutputDir exists.
        /// Directory.Exists returns false for a null or empty path.
        /// </summary>
        private void CanExecuteRevealJobInExplorer(object sender, CanExecuteRoutedEventArgs e)
        {
            var jobVm = e.Parameter as VizJobInfoVm;
            if (jobVm.RenderJob == null)
            {
                e.CanExecute = false;
                return;
            }
            string outputDir = jobVm.RenderJob.JobInfoDm.FinalOutputDir;
            e.CanExecute = Directory.Exists(outputDir);
        }
        private void ExecuteRevealJobInExplorer(object sender, ExecutedRoutedEventArgs e)
        {
            var jobVm = e.Parameter as VizJobInfoVm;
            string outputDir = jobVm.RenderJob.JobInfoDm.FinalOutputDir;
            // Checked again at execution time because the directory may have been removed after
            // the CanExecute query.
            if (!Directory.Exists(outputDir))
                return;
            System.Diagnostics.Process.Start(outputDir);
        }

        #endregion OutputCommands.RevealJobInExpl

        #region OutputCommands.RelinkOutputItem

        private void CanExecuteRelinkOutputItem(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Relinks the viewer's selected item, not the command parameter, to a file the user picks.
        /// Only a ".mp4" extension, compared after lowercasing, opens the video dialog; every other
        /// extension opens the image dialog. The checksum work runs as a long job using services
        /// resolved from the document context.
        /// </summary>
        private void ExecuteRelinkOutputItem(object sender, ExecutedRoutedEventArgs e)
        {
            var itemToRelink = _outputController.OutputVm.OutputImageViewerVm.SelectedOutputItemVm;

            var fileDialogManager = ((IContext) _documentContext).Get<IFileDialogManager>();
            OpenFileDialog dialog;
            if (Path.GetExtension(itemToRelink.DataModel.FullName).ToLowerInvariant().Equals(".mp4"))
            {
                dialog = fileDialogManager.OpenVideoFileDialog;
            }
            else
            {
                dialog = fileDialogManager.OpenImageFileDialog;
            }
            // Single selection keeps dialog.FileName as the one file used for the relink and for
            // the sibling directory search.
            dialog.Multiselect = false;

            DialogResult result = dialog.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {

                ((IContext)_documentContext).Get<ILongJobManager>().RunLongJob(
                () =>
                {
                    var progressManager = ((IContext)_documentContext).Get<IProgressManager>();
                    using (var progressState = progressManager.CreateJob("Compute Checksum and Relink"))
                    {
                        using (progressState.CreateTask(1f, ApplicationLayerResource.ROVM_Relink_Status, true))
                        {
                            // Check the item which should be relinked with the new file.
                            var checksumManager = ((IContext)_documentContext).Get<RenderJobChecksumManager>();
                            // Re-evaluates the selected item against the chosen file. Then every
                            // other item whose checksum is still invalid is gathered as a
                            // candidate for a directory search.
                            checksumManager.ReEvaluateItem(itemToRelink, dialog.FileName);
                            List<OutputItemVm> missingList = _outputController.OutputVm.OutputImageViewerVm.OutputItemVmList.Where(outputItemVm =>
                                 outputItemVm.IsChecksumValid == false && outputItemVm != itemToRelink).ToList();

                            if (missingList.Count > 0)
                            {
                                // Dispatcher.Invoke is synchronous. The worker waits while the
                                // question is shown on the UI thread, and on Yes each missing item
                                // is re-evaluated against the chosen file's directory on that same
                                // thread.
                                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                {
                                    if (_notifications.Show(RenderingOptionsResource.OCH_Search_in_same_dir_Notification, NotificationButtons.YesNo, NotificationTypes.AssetInformation) == NotificationResult.Yes)
                                    {
                                        foreach (OutputItemVm missingItem in missingList)
                                        {
                                            var directory = new DirectoryInfo(Path.GetDirectoryName(dialog.FileName));
                                            checksumManager.ReEvaluateItem(missingItem, directory);
                                        }
                                    }
                                });
                            }

                            // Update all missing references, because the item could be from multiple render jobs.
                            foreach (VizJobInfoVm job in _outputController.OutputVm.RenderJobs)
                            {
                                // Runs after the optional directory search, refreshing the
                                // missing-reference state of every job, since a relinked item can
                                // belong to several render jobs.
                                job.UpdateAnyReferenceMissing();
                            }
                        }
                    }
                });
            }
        }

        #endregion OutputCommands.RelinkOutputItem

        #region OutputCommands.PrevOutputItem

        private void CanExecutePrevOutputItem(object sender, CanExecuteRoutedEventArgs e)
        {
            // Parameter is read with as, so this command expects an OutputImageViewerVm.
            var outputViewVm = e.Parameter as OutputImageViewerVm;
            OutputItemVm itemToRelink = outputViewVm.SelectedOutputItemVm;

            // Enabled only when the selection sits after position 0. A null list gives 0, and a
            // selection not in the list gives -1; both disable the command.
            int index = outputViewVm.OutputItemVmList?.IndexOf(itemToRelink) ?? 0;
            e.CanExecute = index > 0;
        }

        private void ExecutePrevOutputItem(object sender, ExecutedRoutedEventArgs e)
        {
            var outputViewVm = e.Parameter as OutputImageViewerVm;
            OutputItemVm itemToRelink = outputViewVm.SelectedOutputItemVm;

            // The ?. short-circuits the subtraction as well, so only a null list falls back to 0.
            // With the selection at 3 the index becomes 2 and item 2 is selected. A selection not
            // in the list gives -2, and nothing changes.
            int index = outputViewVm.OutputItemVmList?.IndexOf(itemToRelink) - 1 ?? 0;

            if (index >= 0)
            {
                outputViewVm.SelectedOutputItemVm = outputViewVm.OutputItemVmList[index] as OutputItemVm;
            }
        }

        #endregion OutputCommands.PrevOutputItem

        #region OutputCommands.NextOutputItem

        private void CanExecuteNextOutputItem(object sender, CanExecuteRoutedEventArgs e)
        {
            var outputViewVm = e.Parameter as OutputImageViewerVm;
            OutputItemVm itemBefore = outputViewVm.SelectedOutputItemVm;
            if (outputViewVm.OutputItemVmList == null)
            {
                e.CanExecute = false;
                return;
            }
            // A selection not found gives -1 + 1 = 0, so the command is enabled for any non-empty
            // list and execution then selects the first item.
            int index = outputViewVm.OutputItemVmList.IndexOf(itemBefore) + 1;
            e.CanExecute = index < outputViewVm.OutputItemVmList.Count;
        }

        private void ExecuteNextOutputItem(object sender, ExecutedRoutedEventArgs e)
        {
            var outputViewVm = e.Parameter as OutputImageViewerVm;

            if (outputViewVm.OutputItemVmList == null)
            {
                return;
            }

            OutputItemVm itemBefore = outputViewVm.SelectedOutputItemVm;
            int index = outputViewVm.OutputItemVmList.IndexOf(itemBefore) + 1;

            // With 4 items and the selection at 3, index 4 is not below Count, so the selection
            // stays where it is.
            if (index < outputViewVm.OutputItemVmList.Count)
            {
                outputViewVm.SelectedOutputItemVm = outputViewVm.OutputItemVmList[index] as OutputItemVm;
            }
        }

        #endregion OutputCommands.NextOutputItem

        #region OutputCommands.OpenOutputItem

        /// <summary>
        /// Enabled only when the job exists, has at least one output item, and the first item's
        /// FileInfo exists on disk. Parameter is cast directly to VizJobInfoVm.
        /// </summary>
        private void CanExecuteOpenOutputItem(object sender, CanExecuteRoutedEventArgs e)
        {
            RenderJobDm job = ((VizJobInfoVm)e.Parameter).RenderJob;
            if (job == null)
            {
                e.CanExecute = false;
                return;
            }

            IOutputItemDm output = job.RenderOutputDm.FirstOrDefault();
            if (output == null)
            {
                e.CanExecute = false;
                return;
            }

            e.CanExecute = output.FileInfo != null && output.FileInfo.Exists;
        }

        private void ExecuteOpenOutputItem(object sender, ExecutedRoutedEventArgs e)
        {
            RenderJobDm job = ((VizJobInfoVm)e.Parameter).RenderJob;

            if(job == null)
            {
                return;
            }

            // Only the first output item is opened. OpenOutputItem checks again that the item is
            // non-null and that its file still exists.
            OpenOutputItem(job.RenderOutputDm.FirstOrDefault());
        }
        #endregion OutputCommands.OpenOutputItem

        #region OutputCommands.OpenSelectedOutputItem

        /// <summary>
        /// Enabled whenever the output viewer has a selected item, whether or not its file exists;
        /// OpenOutputItem checks the file.
        /// </summary>
        private void CanExecuteOpenSelectedOutputItem(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _outputController.OutputVm.OutputImageViewerVm.SelectedOutputItemVm != null;
        }

        private void ExecuteOpenSelectedOutputItem(object sender, ExecutedRoutedEventArgs e)
        {
            OpenOutputItem(_outputController?.OutputVm?.OutputImageViewerVm?.SelectedOutputItemVm?.DataModel);
        }
        #endregion OutputCommands.OpenSelectedOutputItem

        #region Misc

        /// <summary>
        /// Opens the item's file with Process.Start using the full path, but only if FileInfo is
        /// set and the file exists. A null item does nothing.
        /// </summary>
        private void OpenOutputItem(IOutputItemDm item)
        {
            if (item == null)
            {
                return;
            }

            if (item.FileInfo != null && item.FileInfo.Exists)
            {
                System.Diagnostics.Process.Start(item.FileInfo.FullName);
            }
        }
        /// <summary>
        /// Cleans the contents of the job's FinalOutputDir through FileHelpers.CleanDirectory when
        /// the directory exists. It returns true when the directory is missing or cleaning
        /// completed. Any exception shows a general error notification, logs the message and
        /// returns false.
        /// </summary>
        private bool DeleteFinalOutputDir(IRenderJobDm job)
        {
            try
            {
                if (Directory.Exists(job.JobInfoDm.FinalOutputDir))
                {
                    FileHelpers.CleanDirectory(job.JobInfoDm.FinalOutputDir);
                }
                return true;
            }
            catch (Exception ex)
            {
                _notifications.ShowException(ExceptionNotificationTypes.GeneralError, PowerByResource.Delete_Cache_Error);
                Log.Error(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// A running job is never treated as unreferenced. Any other job is unreferenced when none
        /// of its output items has a valid checksum, and an empty output list also counts as
        /// unreferenced because Any returns false. Each item is cast to OutputItemDm to read
        /// IsChecksumValid.
        /// </summary>
        private bool IsJobUnreferenced(IRenderJobDm job)
        {
            if (job.JobInfoDm.IsRunningJob)
            {
                return false;
            }

            var jobDm = job as RenderJobDm;
            // Only render output items are saved to file. Update the rendered job
            // itself separately here to keep it up to date.
            if (jobDm != null)
            {
                jobDm.RenderOutputDm = job.RenderOutputDm;
            }

            return !job.RenderOutputDm.Any(x => ((OutputItemDm)x).IsChecksumValid);
        }

        #endregion
    }
}
