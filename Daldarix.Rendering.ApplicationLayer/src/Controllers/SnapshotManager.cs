/*
 * Takes snapshots in two ways, a viewport drawing and a composited render, and handles each the
 * same way. The bitmap is built inside a progress job, saved to a free file name in the given
 * folder, paired with the current camera when the user setting asks for it, shown as feedback, and
 * then the suggested name is refreshed. Both paths and the constructor share
 * GetNextAvailableFilename, which reads the output format setting, takes the prefix from the
 * project file name and creates the folder if it is missing. Any exception in either path is
 * logged and shown to the user as a notification, not rethrown.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.Raytrace.Drawing.Viewer.Render;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using System.Reflection;
using Daldarix.Common.AppFramework;
using Daldarix.Common.Base.General;
using Daldarix.Raytrace.Neuray.Viewer.Snapshot;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.ExtensionMethods;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    /// <summary>
    /// Saves viewport or render snapshots under the next free numbered file name, optionally with
    /// the current camera, and keeps the suggested next file name up to date.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class SnapshotManager : ISnapshotManager
    {
        private readonly INeuraySnapshotManager _renderSnapshotManager;
        private readonly IUserFolders userFolders;
        private readonly IProjectDocument projectDocument;
        private readonly IProgressManager progressManager;
        private readonly IImageManager imageManager;
        private readonly MainViewportController viewportController;
        private readonly IUserSettings userSettings;
        private readonly DocumentViewModel documentViewModel;
        private readonly INotifications notifications;

        private string imageFilenamePrefix;
        /// <summary>
        /// Holds only the file name, never the full path; the constructor fills it from the images
        /// folder, later refreshes from whatever folder was passed in.
        /// </summary>
        private string currentSnapshotFileName;

        public string CurrentSnapshotFileName
        {
            get => currentSnapshotFileName;
            private set
            {
                // An equal value returns before notifying, so refreshing when no new file appeared
                // raises no event.
                if(currentSnapshotFileName == value)
                    return;

                currentSnapshotFileName = value;
                OnCurrentSnapshotFileNameChanged();
            }
        }

        public SnapshotManager(INeuraySnapshotManager renderSnapshotManager, 
            IUserFolders userFolders, IProgressManager progressManager, IImageManager imageManager,
            IProjectDocument projectDocument, MainViewportController viewportController, IUserSettings userSettings,
            DocumentViewModel documentViewModel,INotifications notifications)
        {
            _renderSnapshotManager = renderSnapshotManager;
            this.documentViewModel = documentViewModel;
            this.userSettings = userSettings;
            this.viewportController = viewportController;
            this.projectDocument = projectDocument;
            this.imageManager = imageManager;
            this.progressManager = progressManager;
            this.userFolders = userFolders;
            this.notifications = notifications;

            // Set through the field so no change event is raised during construction.
            currentSnapshotFileName = Path.GetFileName(GetNextAvailableFilename());
        }

        private string GetNextAvailableFilename()
        {
            // Used only by the constructor; the take and refresh methods pass their own folder
            // instead of the images folder.
            return GetNextAvailableFilename(userFolders.ImagesFolder);
        }

        /// <summary>
        /// Also creates the output folder when it is missing and stores the project-based prefix; a
        /// project with no file name uses "Untitled". Enum.Parse throws if the format setting is
        /// not an ImageOutputFormats name.
        /// </summary>
        private string GetNextAvailableFilename(string outputFolder)
        {
            // The setting text is matched to the enum names ignoring case, and the parsed value
            // decides the extension passed below.
            var format = (ImageOutputFormats)Enum.Parse(typeof(ImageOutputFormats), userSettings.OutputFormat, true);
            imageFilenamePrefix = Path.GetFileNameWithoutExtension(projectDocument.Filename);
            if (string.IsNullOrEmpty(imageFilenamePrefix))
            {
                imageFilenamePrefix = "Untitled";
            }
            if (!LongDirectory.Exists(outputFolder))
            {
                LongDirectory.CreateDirectory(outputFolder);
            }
            // Returns a full path; callers that only want the display name strip it with
            // Path.GetFileName.
            return ImageOutputHelper.GetNextAvailableOutputFilename(outputFolder, imageFilenamePrefix, format.GetExtension());
        }

        private static readonly ILog log = LogManager.GetLogger();

        public void TakeDrawingSnapshot(string outputFolder)
        {
            try
            {
                BitmapImage drawingSnapshot;
                // The size comes from the draw control's current actual width and height, read
                // before the progress job starts.
                var size = new Size(viewportController.View.DrawControl.ActualWidth,
                    viewportController.View.DrawControl.ActualHeight);

                // Task weights are cumulative progress marks: building ends at 0.5, saving at 1.0.
                using (var progressState = progressManager.CreateJob(ApplicationLayerResource.SM_Taking_snapshot_ProgressState))
                {
                    using (progressState.CreateTask(0.5f, ApplicationLayerResource.SM_Building_snapshot_ProgressState))
                    {
                        // If building fails, the exception skips saving, camera and refresh and
                        // goes to the catch below.
                        drawingSnapshot = _renderSnapshotManager.DrawingSnapshot(progressState,size);
                    }

                    // The name is chosen only after the snapshot is built, just before saving.
                    string outputFile = GetNextAvailableFilename(outputFolder);

                    using (progressState.CreateTask(1.0f, ApplicationLayerResource.SM_Saving_snapshot_ProgressState))
                    {
                        imageManager.SaveBitmapSource(drawingSnapshot, outputFile, 1.0f, progressState);
                    }

                    if (userSettings.ScreenshotSaveCamera)
                    {
                        // The camera is written after the image, so its file can reuse the base
                        // name of the image just saved.
                        SaveCurrentCamera(outputFile);
                    }
                }

                if (drawingSnapshot != null)
                {
                    // Unlike the render path, feedback here is shown after the progress job has
                    // been disposed.
                    viewportController.ShowSnapshotFeedback(drawingSnapshot);
                }

                // Recomputed after saving, so the suggested name moves past the file just written.
                RefreshSnapshotFileName(outputFolder);
            }
            catch (Exception ex)
            {
                // Any failure in building, naming, saving or camera writing lands here, and
                // RefreshSnapshotFileName is not reached, so the suggested name stays unchanged.
                log.Error("Could not save Snapshot!",ex);
                notifications.Show(String.Format(ApplicationLayerResource.SM_Could_Not_Save_Snapshot_Message,
                    ex.Message), NotificationButtons.OK, NotificationTypes.GenericError);
            }
        }

        public void TakeRenderSnapshot(string outputFolder)
        {
            try
            {
                using (var progressState = progressManager.CreateJob(ApplicationLayerResource.SM_Taking_snapshot_ProgressState))
                {
                    BitmapImage compositedImage;
                    // Progress marks for a render snapshot: compositing to 0.3, saving to 0.8,
                    // camera and feedback to 1.0.
                    using(progressState.CreateTask(0.3f))
                    {
                        // No viewport size is passed; the render snapshot manager produces the
                        // composited image itself, reporting into the same progress state.
                        compositedImage = _renderSnapshotManager.NeurayCompositedSnapshot(progressState);
                    }

                    // As in the drawing path, the free name is picked only after the image exists,
                    // right before saving.
                    string outputFile = GetNextAvailableFilename(outputFolder);
                    using (progressState.CreateTask(0.8f))
                    {
                        imageManager.SaveBitmapSource(compositedImage, outputFile, 1.0f, progressState);
                    }

                    // This last task wraps both the camera file and the feedback, so progress
                    // reaches 1.0 only after both are done.
                    using (progressState.CreateTask(1.0f))
                    {
                        if (userSettings.ScreenshotSaveCamera)
                        {
                            SaveCurrentCamera(outputFile);
                        }

                        if (compositedImage != null)
                        {
                            viewportController.ShowSnapshotFeedback(compositedImage);
                        }
                    }
                }

                RefreshSnapshotFileName(outputFolder);
            }
            catch (Exception ex)
            {
                // Same handling as the drawing path: the error is logged, the user sees the
                // message text, and the suggested name is left as it was.
                log.Error("Could not save Snapshot!",ex);
                notifications.Show(String.Format(ApplicationLayerResource.SM_Could_Not_Save_Snapshot_Message,
                    ex.Message), NotificationButtons.OK, NotificationTypes.GenericError);
            }
        }

        public void RefreshSnapshotFileName(string outputFolder)
        {
            // Goes through the property setter, so CurrentSnapshotFileNameChanged fires only when
            // the next free name actually differs.
            CurrentSnapshotFileName = Path.GetFileName(GetNextAvailableFilename(outputFolder));
        }

        /// <summary>
        /// The camera file takes the snapshot's base name in the cameras folder and never
        /// overwrites: "chair" becomes "chair (2)", then "chair (3)". Without a current camera
        /// nothing is saved.
        /// </summary>
        private void SaveCurrentCamera(string screenshotFile)
        {
            // Without a current camera the image is still kept; only the camera file is skipped.
            if (documentViewModel.CurrentCamera == null)
                return;

            var baseFilename = Path.GetFileNameWithoutExtension(screenshotFile);
            var outputFile = Path.Combine(userFolders.CamerasFolder,
                $"{baseFilename}.{DaldarixFileOperations.CAMERA_DEFAULT_FILE_EXTENSION}");
            // The counter starts at 2 because the unnumbered name counts as the first; a free base
            // name leaves the loop untouched.
            int i = 2;

            //while such a file already exists, keep appending numbers to the filename: "chair (2)", "chair (3)", ...
            while (File.Exists(outputFile))
            {
                outputFile = Path.Combine(userFolders.CamerasFolder,
                    $"{baseFilename} ({i}).{DaldarixFileOperations.CAMERA_DEFAULT_FILE_EXTENSION}");
                i++;
            }

            // Saves to the first name the loop found free; with "chair" and "chair (2)" already
            // present this writes "chair (3)".
            documentViewModel.CurrentCamera.SaveToFile(outputFile);
        }

        /// <summary>
        /// Raised only through the private setter, so construction and unchanged names never raise
        /// it.
        /// </summary>
        public event EventHandler<EventArgs> CurrentSnapshotFileNameChanged;

        private void OnCurrentSnapshotFileNameChanged()
        {
            CurrentSnapshotFileNameChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
