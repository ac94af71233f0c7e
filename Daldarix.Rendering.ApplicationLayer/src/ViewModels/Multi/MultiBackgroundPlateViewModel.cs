/*
 * Exports the texture of each plate in this multi view model into one folder the user picks.
 * SaveToFolder() asks for the folder on the UI thread. The format overload then snapshots each
 * plate's data model and name and hands the export to the long-job manager, which reports progress
 * per plate. For each plate, the texture asset is looked up, acquired on demand if it is absent,
 * and written through BackgroundPlateViewModel.SaveBackplateTextureToFile. Each file gets a
 * sanitized name that is unique within the run. Plates whose texture still cannot be obtained are
 * skipped.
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
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.FolderBrowser;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.ExtensionMethods;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Multi
{
    /// <summary>
    /// Acts on several BackgroundPlateViewModel instances at once; the plate list comes from the
    /// base MultiDataModelViewModel through ViewModels.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class MultiBackgroundPlateViewModel : MultiDataModelViewModel<BackgroundPlateViewModel>, IMultiBackgroundPlateViewModel
    {
        #region Constructor and private fields

        /// <summary>
        /// Supplies PlatesFolder, the starting point for the folder dialog.
        /// </summary>
        private readonly IUserFolders _userFolder;
        private readonly IMainWindowController _mainWindowController;
        private readonly ILongJobManager _longJobManager;
        private readonly IProgressManager _progressManager;
        /// <summary>
        /// Used only when a plate's texture asset is not yet available, to acquire it before a
        /// second lookup.
        /// </summary>
        private readonly IProjectAssetAcquisitionManager _projectAssetAcquisitionManager;
        private readonly IAnimationAssetAccessor _animationAssetAccessor;
        private readonly IImageManager _imageManager;
        private readonly IProjectDocumentHelpers _projectDocumentHelpers;

        public MultiBackgroundPlateViewModel(
            IUiChanger uiChanger,
            IUserSettings userSettings,
            IUserFolders userFolder,
            IMainWindowController mainWindowController,
            ILongJobManager longJobManager,
            IProgressManager progressManager,
            IProjectAssetAcquisitionManager projectAssetAcquisitionManager,
            IAnimationAssetAccessor animationAssetAccessor,
            IImageManager imageManager,
            IProjectDocumentHelpers projectDocumentHelpers)
            : base(uiChanger, userSettings)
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

        #endregion

        #region IMultiBackgroundPlateViewModel Members

        /// <summary>
        /// Rebuilt as a new list on every read; null when ViewModels is null.
        /// </summary>
        public IList<IBaseDataModelViewModel> BaseViewModels => ViewModels?.OfType<IBaseDataModelViewModel>().ToList();

        private DelegateCommand _saveToFileCommand;

        public DelegateCommand SaveToFileCommand
        {
            // Created lazily on first read and then reused, so every binding sees the same command
            // instance.
            get { return _saveToFileCommand ?? (_saveToFileCommand = new DelegateCommand(SaveToFolder)); }
        }

        #endregion

        #region Save to folder

        private void SaveToFolder()
        {
            // Preselects the first subdirectory that enumeration returns under PlatesFolder; if
            // PlatesFolder does not exist or has no subdirectories, the dialog starts at
            // PlatesFolder itself.
            var lastFolder = Directory.Exists(_userFolder.PlatesFolder) ? new DirectoryInfo(_userFolder.PlatesFolder).EnumerateDirectories().FirstOrDefault() : null;
            var saveFolderDialog = new WpfFolderBrowserDialog { SelectedPath = lastFolder?.FullName ?? _userFolder.PlatesFolder };
            var window = Window.GetWindow(_mainWindowController.Window);
            // Cancelling or closing the dialog (a false or null result) ends the command with
            // nothing saved.
            if (saveFolderDialog.ShowDialog(window) != true)
                return;

            var folder = saveFolderDialog.SelectedPath;

            // A selected path that does not exist as a directory is ignored silently rather than
            // created.
            if (!Directory.Exists(folder))
                return;

            // The command always exports as JPEG; only this call fixes the format.
            SaveToFolder(folder, ImageOutputFormats.JPG);
        }

        private void SaveToFolder(string folder, ImageOutputFormats format)
        {
            // Names and data models are captured here, on the calling thread, before the job
            // starts, so the job iterates this list.
            var tuples = ViewModels
                .Select(viewModel => new { Node = viewModel.DataModel, viewModel.Name })
                .ToList();

            // Everything inside runs as a long job; the progress job is disposed when the loop
            // ends, including when an exception leaves it.
            _longJobManager.RunLongJob(() =>
            {
                using (var progressState = _progressManager.CreateJob(ApplicationLayerResource.MMVM_Saving_Backplates_ProgressState))
                {
                    var count = 0;
                    // Case-insensitive, so "Sky" and "sky" count as the same name, as they do for
                    // Windows file names; it tracks only names issued in this run, not files
                    // already in the folder.
                    var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var tuple in tuples)
                    {
                        // Task positions are 1-based: the first plate reports 1 of the total.
                        using (progressState.CreateTask(++count, ViewModels.Count))
                        {
                            // ensure the texture is loaded
                            var inventoryTextureDataModel = tuple.Node.Texture;
                            var textureAsset = _animationAssetAccessor.GetAsset(inventoryTextureDataModel) as ITextureWrapper;

                            if (textureAsset == null)
                            {
                                // Acquisition gets a DummyProgressState, so its own progress is
                                // not reported into this job; the asset is then looked up again.
                                _projectAssetAcquisitionManager.AcquireRelevantAssets(inventoryTextureDataModel, true, null, new DummyProgressState());
                                textureAsset = _animationAssetAccessor.GetAsset(inventoryTextureDataModel) as ITextureWrapper;
                            }

                            // A plate whose texture cannot be loaded is skipped; the remaining
                            // plates are still saved.
                            if (textureAsset == null)
                                continue;

                            // The extension is appended to the combined path, so a plate named
                            // "Sky" saved as JPEG gives "<folder>\Sky" plus the JPEG extension.
                            // The name is made a valid file name and unique within this save.
                            var baseName = Path.GetInvalidFileNameChars().Aggregate(tuple.Name ?? string.Empty, (current, illegalChar) => current.Replace(illegalChar, '_'));
                            var name = baseName;
                            // Add fails for a name already issued, so suffixes from 2 upward are
                            // tried until one is free; plates named "Sky", "sky" and "SKY" become
                            // "Sky", "sky (2)" and "SKY (3)", because "SKY (2)" collides with "sky
                            // (2)".
                            for (var i = 2; !usedNames.Add(name); i++)
                                name = baseName + " (" + i + ")";
                            var filename = Path.Combine(folder, name) + format.GetExtension();
                            // The texture image, data models, image manager, document helpers and
                            // the base changer are all passed on; the file itself is written
                            // there.
                            BackgroundPlateViewModel.SaveBackplateTextureToFile(filename, tuple.Node, inventoryTextureDataModel, textureAsset.AssetImage, _imageManager, _projectDocumentHelpers, changer);
                        }
                    }
                }
            });
        }

        #endregion
    }
}
