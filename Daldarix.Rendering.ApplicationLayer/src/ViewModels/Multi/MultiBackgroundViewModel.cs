/*
 * Saves the environment textures of a multi-selection of backgrounds as image files into a folder
 * the user picks. The save command opens a folder browser that starts in the first subfolder of
 * the user's environments folder. It passes the chosen folder, with HDR as the format, to a
 * long-running job. The job snapshots each data model and name, skips physical-sky environments,
 * and fetches each texture, acquiring it first if it is not loaded. It then writes each texture
 * through BackgroundViewModel.SaveEnvironmentTextureToFile under a file name built from the view
 * model's name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.FolderBrowser;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.ExtensionMethods;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Multi
{
    [Obfuscation(Exclude = true)]

    public class MultiBackgroundViewModel : MultiDataModelViewModel<BackgroundViewModel>,
        IMultiBackgroundViewModel
    {
        /// <summary>
        /// Injected services, all used on the save path: picking the start folder, owning the
        /// dialog, running the background job, reporting progress, and finding, acquiring and
        /// writing textures.
        /// </summary>
        private readonly IUserFolders _userFolder;
        private readonly IMainWindowController _mainWindowController;
        private readonly ILongJobManager _longJobManager;
        private readonly IProgressManager _progressManager;
        private readonly IProjectAssetAcquisitionManager _projectAssetAcquisitionManager;
        private readonly IAnimationAssetAccessor _animationAssetAccessor;
        private readonly IImageManager _imageManager;
        private readonly IProjectDocumentHelpers _projectDocumentHelpers;

        public MultiBackgroundViewModel(IUiChanger uiChanger, IUserSettings userSettings, IUserFolders userFolder, IMainWindowController mainWindowController, ILongJobManager longJobManager, IProgressManager progressManager, IProjectAssetAcquisitionManager projectAssetAcquisitionManager, IAnimationAssetAccessor animationAssetAccessor, IImageManager imageManager, IProjectDocumentHelpers projectDocumentHelpers) : base(uiChanger, userSettings)
        {
            _userFolder = userFolder;
            _mainWindowController = mainWindowController;
            _longJobManager = longJobManager;
            _progressManager = progressManager;
            _projectAssetAcquisitionManager = projectAssetAcquisitionManager;
            _animationAssetAccessor = animationAssetAccessor;
            _imageManager = imageManager;
            _projectDocumentHelpers = projectDocumentHelpers;
        }

        /// <summary>
        /// Null when ViewModels is null; otherwise each read builds a new list of the items that
        /// implement IBaseDataModelViewModel.
        /// </summary>
        public IList<IBaseDataModelViewModel> BaseViewModels =>
            ViewModels?.OfType<IBaseDataModelViewModel>().ToList();

        private DelegateCommand _saveToFileCommand;

        public DelegateCommand SaveToFileCommand
        {
            get
            {
                // The command is created on first read and the same instance is returned
                // afterwards.
                return _saveToFileCommand ?? (_saveToFileCommand =
                           new DelegateCommand(SaveToFolder));
            }
        }
        private void SaveToFolder()
        {
            // The start path is the first subdirectory the file system enumerates under the
            // environments folder. If there is none, the environments folder path itself is used.
            // If that folder does not exist, its path string is still set as the start path.
            var dExpandedDirInfo = Directory.Exists(_userFolder.EnvironmentsFolder) ? new DirectoryInfo(_userFolder.EnvironmentsFolder).EnumerateDirectories().FirstOrDefault() : null;

            var folderBrowser = new WpfFolderBrowserDialog
            {
                SelectedPath = dExpandedDirInfo?.FullName ?? _userFolder.EnvironmentsFolder
            };

            // ShowDialog returns a nullable bool, and only an explicit true continues; cancelling
            // or closing the dialog saves nothing. The main window owns the dialog.
            if (folderBrowser.ShowDialog(Window.GetWindow(_mainWindowController.Window)) !=
                true)
            {
                return;
            }

            var folder = folderBrowser.SelectedPath;
            // A selected path that does not exist as a directory ends the command silently.
            if (!Directory.Exists(folder))
            {
                return;
            }

            // This entry point always writes HDR.
            SaveToFolder(folder, ImageOutputFormats.HDR);
        }

        private void SaveToFolder(string folder, ImageOutputFormats format)
        {
            // Pairs of data model and name are captured here, before the job starts, so the job
            // works over the selection as it was when the command ran.
            var tuples = ViewModels.Select(viewModel => new
            { DataModel = viewModel.DataModel, FileName = viewModel.Name }).ToList();

            _longJobManager.RunLongJob(() =>
            {
                using (IProgressState progressState = _progressManager.CreateJob(
                     Daldarix
                         .LocalizationResources
                         .ApplicationLayerResources
                         .ApplicationLayerResource
                         .MMVM_Saving_Environments_ProgressState))
                {
                    // i numbers the progress tasks from 1, counting only the environments that
                    // reach the task step.
                    int i = 0;
                    // Names compare case-insensitively, so "Studio" and "studio" clash and the
                    // second becomes "studio (2)".
                    var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var tuple in tuples)
                    {
                        if (tuple.DataModel.EnablePhysicalSky)
                        {
                            //now skip over the physical sky environments.
                            continue;
                        }

                        using (progressState.CreateTask(++i, ViewModels.Count))
                        {
                            var environmentalTextureDataModel = tuple.DataModel.Texture;
                            var textureWrapper =
                                _animationAssetAccessor.GetAsset(environmentalTextureDataModel) as
                                    ITextureWrapper;

                            if (textureWrapper == null)
                            {
                                // A throwaway progress state is passed so that acquisition does
                                // not report into the outer job. The asset is then looked up a
                                // second time.
                                var acquisitionProgressState = new DummyProgressState();
                                _projectAssetAcquisitionManager.AcquireRelevantAssets(
                                    environmentalTextureDataModel, true,
                                    null, acquisitionProgressState);
                                textureWrapper =
                                    _animationAssetAccessor.GetAsset(
                                        environmentalTextureDataModel) as
                                        ITextureWrapper;
                            }

                            if (textureWrapper == null)
                            {
                                // If the texture still cannot be found, this environment is
                                // skipped and the later ones are still saved.
                                continue;
                            }

                            // The file name is the view model's name plus the extension for the
                            // format. For example, "Studio" in HDR format is saved as "Studio"
                            // followed by the HDR extension, inside the chosen folder. The name is
                            // made a valid file name and unique within this save.
                            var baseName = Path.GetInvalidFileNameChars().Aggregate(tuple.FileName ?? string.Empty, (current, illegalChar) => current.Replace(illegalChar, '_'));
                            // A null name becomes an empty base name. For three views all named
                            // "Studio", the loop yields "Studio", "Studio (2)" and "Studio (3)",
                            // because Add returns false for a name already taken.
                            var name = baseName;
                            for (var n = 2; !usedNames.Add(name); n++)
                                name = baseName + " (" + n + ")";
                            // The full path is the folder, the unique name, and the extension that
                            // the format supplies.
                            BackgroundViewModel.SaveEnvironmentTextureToFile(
                                Path.Combine(folder, name) + format.GetExtension(),
                                tuple.DataModel,
                                environmentalTextureDataModel,
                                textureWrapper.AssetImage, _imageManager, _projectDocumentHelpers,
                                changer);
                        }
                    }
                }
            });
        }
    }
}
