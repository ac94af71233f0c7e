/*
 * Saves the textures of all decals in the multi-selection to one folder as PNG files. The save
 * command asks for a folder, starting in the textures folder, then hands it to a long job. That
 * job walks a snapshot of the decals, loads each texture if needed, and writes it through
 * DecalViewModel.SaveDecalTextureToFile, with one progress task per decal. File names come from
 * the decal names, with invalid characters replaced and repeated names numbered.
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
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Image;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.FolderBrowser;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.ExtensionMethods;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Multi
{
    [Obfuscation(Exclude = true)]
    public class MultiDecalViewModel : MultiDataModelViewModel<DecalViewModel>, IMultiDecalViewModel
    {
        #region Constructor and private fields

        private readonly IUserFolders _userFolder;
        private readonly IMainWindowController _mainWindowController;
        private readonly ILongJobManager _longJobManager;
        private readonly IProgressManager _progressManager;
        private readonly IProjectAssetAcquisitionManager _projectAssetAcquisitionManager;
        private readonly IAnimationAssetAccessor _animationAssetAccessor;
        private readonly IImageManager _imageManager;
        private readonly IProjectDocumentHelpers _projectDocumentHelpers;

        public MultiDecalViewModel(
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

        #region IMultiDecalViewModel Members

        /// <summary>
        /// Null when there are no view models; otherwise each read builds a new list.
        /// </summary>
        public IList<IBaseDataModelViewModel> BaseViewModels => ViewModels?.OfType<IBaseDataModelViewModel>().ToList();

        private DelegateCommand _saveToFileCommand;

        public DelegateCommand SaveToFileCommand
        {
            // Created on first read and reused afterwards.
            get { return _saveToFileCommand ?? (_saveToFileCommand = new DelegateCommand(SaveToFolder)); }
        }

        #endregion

        #region Save to folder

        private void SaveToFolder()
        {
            // The initial path is the first subfolder of the textures folder if there is one, else
            // the textures folder.
            var lastFolder = Directory.Exists(_userFolder.TexturesFolder) ? new DirectoryInfo(_userFolder.TexturesFolder).EnumerateDirectories().FirstOrDefault() : null;
            var saveFolderDialog = new WpfFolderBrowserDialog { SelectedPath = lastFolder?.FullName ?? _userFolder.TexturesFolder };
            // The dialog is owned by the window that holds the main window's content.
            var window = Window.GetWindow(_mainWindowController.Window);
            // A cancelled or closed dialog ends the command.
            if (saveFolderDialog.ShowDialog(window) != true)
                return;

            var folder = saveFolderDialog.SelectedPath;

            // A missing target folder ends the command without any message.
            if (!Directory.Exists(folder))
                return;

            // The format is fixed to PNG; only the other overload takes it as an argument.
            SaveToFolder(folder, ImageOutputFormats.PNG);
        }

        private void SaveToFolder(string folder, ImageOutputFormats format)
        {
            // The data model and name pairs are snapshotted on the calling thread before the
            // background job runs.
            var tuples = ViewModels
                .Select(viewModel => new { Node = viewModel.DataModel, viewModel.Name })
                .ToList();

            _longJobManager.RunLongJob(() =>
            {
                // The progress job covers the whole save and is closed when the loop ends,
                // including after skipped decals.
                using (var progressState = _progressManager.CreateJob(ApplicationLayerResource.MMVM_Saving_Decals_ProgressState))
                {
                    var count = 0;
                    // Case is ignored, so names that differ only in case, and would map to the
                    // same file on a case-insensitive file system, are still made distinct.
                    var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var tuple in tuples)
                    {
                        // The progress total uses the live ViewModels count rather than the
                        // snapshot's.
                        using (progressState.CreateTask(++count, ViewModels.Count))
                        {
                            // ensure the texture is loaded
                            var inventoryTextureDataModel = tuple.Node.Texture;
                            // The texture is taken from the accessor if it is already held;
                            // acquisition runs only on a miss.
                            var textureAsset = _animationAssetAccessor.GetAsset(inventoryTextureDataModel) as ITextureWrapper;
                            
                            if (textureAsset == null)
                            {
                                // Acquisition reports into a dummy state, so per-decal progress
                                // stays with the outer task.
                                _projectAssetAcquisitionManager.AcquireRelevantAssets(inventoryTextureDataModel, true, null, new DummyProgressState());
                                textureAsset = _animationAssetAccessor.GetAsset(inventoryTextureDataModel) as ITextureWrapper;
                            }

                            // A decal with an unavailable texture is skipped; the remaining
                            // decals are still saved.
                            if (textureAsset == null)
                                continue;

                            // Decals are always written as PNG here. The name is made a valid
                            // file name and unique within this save.
                            var baseName = ToSafeFileName(tuple.Name);
                            var name = baseName;
                            // HashSet.Add returns false for a name already used, and the suffix
                            // then counts up from 2. For example, decals named Logo, logo and Logo
                            // are saved as Logo, logo (2) and Logo (3), because Logo (2) collides
                            // with logo (2).
                            for (var i = 2; !usedNames.Add(name); i++)
                                name = baseName + " (" + i + ")";
                            // The extension comes from the output format.
                            var filename = Path.Combine(folder, name) + format.GetExtension();
                            DecalViewModel.SaveDecalTextureToFile(filename, tuple.Node, inventoryTextureDataModel, textureAsset.AssetImage, _imageManager, _projectDocumentHelpers, changer);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Turns a decal name into a file name by replacing each invalid file name character with
        /// an underscore; for example, a/b becomes a_b.
        /// </summary>
        private static string ToSafeFileName(string name)
        {
            var invalid = Path.GetInvalidFileNameChars();
            var safe = new string((name ?? string.Empty).Select(c => invalid.Contains(c) ? '_' : c).ToArray());
            // A null or empty name becomes a single underscore, so every file still gets a base
            // name.
            return safe.Length == 0 ? "_" : safe;
        }

        #endregion
    }
}
