/*
 * Applies reset and file export to several camera view models at once. Reset calls each camera's
 * Reset inside one composite command from the UI changer. SaveToFolder() picks a target folder
 * with a dialog. The folder overload then snapshots each camera's data model and name and runs a
 * long job that writes one camera document per camera through ICameraFileOperator, with one
 * progress task per camera. GetCameraFilePath builds each file name and, when asked, numbers it to
 * avoid files already on disk.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.AppFramework;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.FolderBrowser;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Multi
{
    public class MultiCameraViewModel : MultiDataModelViewModel<CameraViewModel>, IMultiCameraViewModel
    {
        #region Constructor and private fields

        private readonly IFeatureSettings featureSettings;
        private readonly IUserFolders userFolders;
        private readonly IMainWindowController mainWindowController;
        private readonly ILongJobManager longJobManager;
        private readonly IProgressManager progressManager;
        private readonly ICameraFileOperator cameraFileOperator;

        public MultiCameraViewModel(
            IUiChanger changer,
            IComposerProductSettings productSettings,
            IUserFolders userFolders,
            IMainWindowController mainWindowController,
            ILongJobManager longJobManager,
            IProgressManager progressManager,
            ICameraFileOperator cameraFileOperator,
            IUserSettings userSettings)
            : base (changer, userSettings)
        {
            // Captured once at construction and returned by FeatureSettings.
            featureSettings = productSettings.FeatureSettings;
            this.userFolders = userFolders;
            this.mainWindowController = mainWindowController;
            this.longJobManager = longJobManager;
            this.progressManager = progressManager;
            this.cameraFileOperator = cameraFileOperator;
        }

        #endregion

        #region IMultiCameraViewModel Members

        public IList<IBaseDataModelViewModel> BaseViewModels => ViewModels?.OfType<IBaseDataModelViewModel>().ToList();

        public override IList<CameraViewModel> ViewModels
        {
            // Only the setter is overridden; after the base stores the list, SelectionInfo is
            // refreshed with its count, or 0 for a null list.
            set
            {
                base.ViewModels = value;
                SelectionInfo = string.Format(ApplicationLayerResource.MCVM_Cameras_Selected_SelectionInfo, viewModels?.Count ?? 0);
            }
        }

        /// <summary>
        /// Constant false for this multi view model.
        /// </summary>
        public bool IsSingleSelection => false;

        public CameraTabTabItem CurrentCameraTabTabItem
        {
            // Reads and writes go straight to user settings, so the chosen tab is kept there
            // rather than in this object.
            get { return userSettings.SelectedCameraTabTabItem; }
            set { userSettings.SelectedCameraTabTabItem = value; }
        }

        public IFeatureSettings FeatureSettings => featureSettings;

        private RelayCommand resetCommand;

        public ICommand ResetCommand
        {
            get { return resetCommand ?? (resetCommand = new RelayCommand(param => Reset())); }
        }

        private RelayCommand saveToFileCommand;

        public ICommand SaveToFileCommand
        {
            get { return saveToFileCommand ?? (saveToFileCommand = new RelayCommand(param => SaveToFolder())); }
        }

        #endregion

        #region Reset

        private void Reset()
        {
            // All resets are grouped in one composite command, which closes when the using block
            // ends, even if a reset throws.
            using (changer.BeginCompositeCommand())
            {
                foreach (var node in ViewModels)
                    node.Reset();
            }
        }

        #endregion

        #region SaveToFolder

        private void SaveToFolder()
        {
            // As for plates: preselect the first subdirectory found under CamerasFolder, otherwise
            // CamerasFolder itself.
            var lastFolder = Directory.Exists(userFolders.CamerasFolder) ? new DirectoryInfo(userFolders.CamerasFolder).EnumerateDirectories().FirstOrDefault() : null;
            var saveFolderDialog = new WpfFolderBrowserDialog
            { SelectedPath = lastFolder?.FullName ?? userFolders.CamerasFolder };
            var window = Window.GetWindow(mainWindowController.Window);
            // A cancelled or closed dialog ends the command with nothing saved.
            if (saveFolderDialog.ShowDialog(window) != true)
                return;

            var folder = saveFolderDialog.SelectedPath;

            // A selected path that is not an existing directory ends the command without saving.
            if (!Directory.Exists(folder))
                return;

            SaveToFolder(folder);
        }

        private void SaveToFolder(string folder)
        {
            // Snapshot taken on the calling thread before the long job starts, so the job iterates
            // this list.
            var tuples = ViewModels
                .Select(viewModel => new { Node = viewModel.DataModel, viewModel.Name })
                .ToList();

            longJobManager.RunLongJob(() =>
            {
                using (var progressState = progressManager.CreateJob(ApplicationLayerResource.MCVM_Saving_Cameras_ProgressState))
                {
                    var count = 0;
                    foreach (var tuple in tuples)
                    {
                        // Each camera gets its own progress task, numbered from 1 and labelled
                        // with the camera's name.
                        using (var task = progressState.CreateTask(++count, ViewModels.Count, string.Format(ApplicationLayerResource.MCVM_Saving_ProgressState, tuple.Name)))
                        {
                            // Unique mode numbers the name against files already in the folder.
                            var filename = GetCameraFilePath(tuple.Name, folder, true);
                            cameraFileOperator.SaveCameraDocumentFile(filename, tuple.Node);
                            Thread.Sleep(10);
                            // Reports the task's progress as 1 before the task is disposed.
                            task.SetProgress(1);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Sanitizes the name, appends the camera extension and joins it to the folder; with unique
        /// false the path is returned even if a file already exists there.
        /// </summary>
        private string GetCameraFilePath(string name, string folder, bool unique)
        {
            // Each invalid file-name character becomes '_', so "Front/Left" gives "Front_Left".
            var filename = System.IO.Path.GetInvalidFileNameChars().Aggregate(name, (current, illegalChar) => current.Replace(illegalChar, '_'));
            var shortName = string.Format("{0}.{1}", filename, DaldarixFileOperations.CAMERA_DEFAULT_FILE_EXTENSION);
            var filepath = System.IO.Path.Combine(folder, shortName);

            if (!unique)
                return filepath;

            // Probes suffixes 1, 2, 3 and so on until no file exists. With "Cam.<ext>" present,
            // "Cam 1.<ext>" is tried next. The number is separated by a space and has no brackets.
            var count = 1;
            while (File.Exists(filepath))
            {
                shortName = string.Format("{0} {1}.{2}", filename, count++, DaldarixFileOperations.CAMERA_DEFAULT_FILE_EXTENSION);
                filepath = System.IO.Path.Combine(folder, shortName);
            }

            return filepath;
        }

        #endregion

    }
}
