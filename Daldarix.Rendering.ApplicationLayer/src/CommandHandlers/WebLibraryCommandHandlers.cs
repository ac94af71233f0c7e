/*
 * Handles three web-library download commands: one for the main library's current browser and two
 * for the easy mode material and environment browsers. Each can-execute check requires a non-empty
 * selection made up only of web files that all report IsDownloaded as false. The main-library
 * command also requires that the local library is not being browsed. Executing takes the selected
 * web files that are files and downloads them one by one inside a long job, each under its own
 * progress job. All those progress jobs share one abortion delegate, which stops the loop and
 * cancels and reports the whole batch; download errors appear as notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.UI.Commands;

namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class WebLibraryCommandHandlers : CommandHandlersBase
    {
        /// <summary>
        /// Supplies the main library's CurrentLibrary browser and the BrowseLocalLibrary flag,
        /// which disables the main download command.
        /// </summary>
        private readonly MainLibraryViewModel libraryViewModel;
        private readonly ILongJobManager longJobManager;
        private readonly IProgressManager progressManager;
        private readonly INotifications notifications;
        /// <summary>
        /// Source of the WebMaterials and WebEnvironments browsers used by the two easy mode
        /// commands.
        /// </summary>
        private readonly EasyModeViewModel easyModeViewModel;

        public WebLibraryCommandHandlers(MainLibraryViewModel libraryViewModel, ILongJobManager longJobManager, IProgressManager progressManager, INotifications notifications, EasyModeViewModel easyModeViewModel)
        {
            this.libraryViewModel = libraryViewModel;
            this.longJobManager = longJobManager;
            this.progressManager = progressManager;
            this.notifications = notifications;
            this.easyModeViewModel = easyModeViewModel;

            commandBindings.Add(new System.Windows.Input.CommandBinding(WebLibraryCommands.DownloadWebFiles, DownloadFilesHandler, CanDownloadFiles));
            commandBindings.Add(new System.Windows.Input.CommandBinding(WebLibraryCommands.DownloadEasyModeMaterialWebFiles, DownloadMaterialFilesHandler, CanDownloadMaterialFiles));
            commandBindings.Add(new System.Windows.Input.CommandBinding(WebLibraryCommands.DownloadEasyModeEnvironmentWebFiles, DownloadEnvironmentFilesHandler, CanDownloadEnvironmentFiles));
        }

        private void CanDownloadEnvironmentFiles(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            var currentLibrary = easyModeViewModel.WebEnvironments;
            e.CanExecute = CanDownloadEasyModeFiles(currentLibrary);
        }

        private void CanDownloadMaterialFiles(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            var currentLibrary = easyModeViewModel.WebMaterials;
            e.CanExecute = CanDownloadEasyModeFiles(currentLibrary);
        }

        private bool CanDownloadEasyModeFiles(ILibraryBrowserViewModel currentLibrary)
        {
            // A null or empty selection can't be downloaded.
            if (currentLibrary.SelectedFiles != null && currentLibrary.SelectedFiles.Count > 0)
            {
                if (currentLibrary.SelectedFiles.All(x => x is IWebFileViewModel))
                {
                    // IsDownloaded must be known and false for every file. Selections whose flags
                    // are false, false and null return false, as does any selection with a file
                    // already downloaded.
                    return currentLibrary.SelectedFiles.OfType<IWebFileViewModel>().All(x => x.IsDownloaded.HasValue && !x.IsDownloaded.Value);
                }
            }
            return false;
        }


        private void CanDownloadFiles(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            var currentLibrary = libraryViewModel.CurrentLibrary;
            // The && chain short-circuits, so SelectedFiles is enumerated only after the null and
            // count checks pass. Apart from the local-library test, this matches
            // CanDownloadEasyModeFiles.
            e.CanExecute = !libraryViewModel.BrowseLocalLibrary && 
                           currentLibrary.SelectedFiles != null && 
                           currentLibrary.SelectedFiles.Count > 0 && 
                           currentLibrary.SelectedFiles.All(x => x is IWebFileViewModel) &&
                           currentLibrary.SelectedFiles.OfType<IWebFileViewModel>().All(x => x.IsDownloaded.HasValue && !x.IsDownloaded.Value);
        }

        private void DownloadEnvironmentFilesHandler(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            DownloadFiles(easyModeViewModel.WebEnvironments);
        }

        private void DownloadMaterialFilesHandler(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            DownloadFiles(easyModeViewModel.WebMaterials);
        }

        private void DownloadFilesHandler(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            DownloadFiles(libraryViewModel.CurrentLibrary);
        }

        private void DownloadFiles(ILibraryBrowserViewModel currentLibrary)
        {
            // A null browser ends here without starting a long job.
            if (currentLibrary == null)
                return;
            // ToList fixes the batch at the time the command runs. Items that aren't web files, or
            // whose IsAFile is false, are dropped, so the count used in progress and cancel
            // messages can be smaller than the selection.
            var selectedFiles = currentLibrary.SelectedFiles.OfType<IWebFileViewModel>().Where(x => x.IsAFile).ToList();
            var currentLibraryName = currentLibrary.Title;
            var canceled = false;
            // The lambda and the loop below share the captured canceled flag. Cancelling sets the
            // flag first, then cancels and reports every file in the batch under the lower-cased
            // library title.
            var canceledDelegate = new AbortionDelegate(() => { canceled = true; DownloadCanceled(currentLibraryName.ToLower(), selectedFiles); });
            // Each download waits for its file, so the batch runs as a long job off the UI thread
            // and stops at the file being downloaded when the batch is cancelled.
            longJobManager.RunLongJob(() =>
            {
                // The flag is checked before each file, so after a cancel the remaining files
                // aren't started.
                for (var i = 0; i < selectedFiles.Count && !canceled; i++)
                {
                    // The position passed to the progress message is one-based: the third of five
                    // files is passed as 3 with a total of 5.
                    var counter = i+1;
                    var webFile = selectedFiles[i];
                    DownloadFilesAsync(webFile, counter, selectedFiles.Count, currentLibraryName, canceledDelegate);
                }
            });
        }

        private void DownloadFilesAsync(IWebFileViewModel webFile, int index, int totalFiles, string libraryName, AbortionDelegate canceledDelegate)
        {
            // Each file gets its own progress job, whose description carries only the batch size.
            // Because the abortion delegate is shared, cancelling any one of these jobs cancels
            // the whole batch.
            var progressJob = new ProgressJob
            {
                Description = string.Format(ApplicationLayerResource.WLCH_Downloading_files_ProgressState, totalFiles),
                Category = ProgressCategories.Load,
                AbortionDelegate = canceledDelegate
            };

            // Both the progress state and the job are disposed when DownloadWebFile returns, the
            // state first, before the loop moves on to the next file.
            using (progressJob)
            using (var progressState = progressManager.CreateJob(progressJob))
            {
                var downloadingMessage = string.Format(ApplicationLayerResource.WLVH_Downloading_ProgressState, libraryName.ToLower(), webFile.ParsingName, index, totalFiles);
                WebFileDownloadHelper.DownloadWebFile(libraryName, webFile, progressState, downloadingMessage, OnDownloadFailure);
            }
        }

        private void OnDownloadFailure(string err)
        {
            // Shows the error text passed in by the download helper, with only an OK button.
            notifications.Show(ApplicationLayerResource.ALR_File_Download_Error_Notification, err, NotificationButtons.OK, NotificationTypes.AssetLoadingError);
        }

        private void DownloadFailed(Exception exception)
        {
            Log.Error("Error downloading weblibrary file!", exception);
            notifications.ShowException(ExceptionNotificationTypes.Download, null);
        }


        private void DownloadCanceled(string fileType, List<IWebFileViewModel> selectedFiles)
        {
            // fileType is the lower-cased library title, and the count covers the whole filtered
            // batch, not just the files still pending.
            var msg = string.Format(ApplicationLayerResource.WLCH_Download_of_Message, selectedFiles.Count, fileType);
            foreach (var selectedWebFile in selectedFiles)
            {
                // CancelDownload is called on every file in the batch before a single information
                // notification is shown.
                selectedWebFile.CancelDownload();
            }
            notifications.Show(msg, NotificationButtons.OK, NotificationTypes.AssetInformation);
        }
    }
}
