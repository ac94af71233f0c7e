/*
 * Abstract view model for material nodes that wraps an IInventoryMaterialDataModel. It offers
 * lazily created commands to copy and paste materials through the clipboard manager, save to the
 * user's material library or a chosen file, and hide the parts that use the material. Saving
 * builds a missing thumbnail on the calling thread first, then writes the file inside a long job.
 * It follows the current viewport's selection: a change of CurrentViewport, or a SelectionChanged
 * event on the subscribed selection, rebuilds TextureMapping on the dispatcher thread. Edits to
 * data models go through the changer, and batches are grouped in one composite command.
 */
using Daldarix.Common.AppFramework;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Selection;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.FolderBrowser;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using IInventoryMaterialDataModel = Daldarix.Common.DataModel.DataModels.IInventoryMaterialDataModel;
using IMainWindowController = Daldarix.Rendering.ApplicationLayer.IMainWindowController;
using IPartInstanceDataModel = Daldarix.Common.DataModel.DataModels.IPartInstanceDataModel;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Materials
{
    /// <summary>
    /// Base viewmodel of all Material nodes
    /// </summary>
    public abstract class BaseMaterialViewModel : BaseDataModelViewModel<IInventoryMaterialDataModel>
    {
        #region Statics
        /// <summary>
        /// Keys of TextureDescriptors; each descriptor also receives the same string as its first
        /// constructor argument.
        /// </summary>
        protected const string BumpMapItem = "BumpMapItem";
        protected const string DiffuseMapItem = "DiffuseMapItem";
        protected const string MetallicMapItem = "MetallicMapItem";
        protected const string RoughnessMapItem = "RoughnessMapItem";
        protected const string SpecularMapItem = "SpecularMapItem";
        protected const string AlphaMapItem = "AlphaMapItem";
        protected const string AnisotropicMapItem = "AnisotropicMapItem";

        /// <summary>
        /// Used as the GroupType value, as the fallback file name when the material has no name,
        /// and as the property name that ApplyMaterial passes to ChangeProperty.
        /// </summary>
        protected const string NODE_TYPE_NAME = "Material";
        #endregion
        #region readonly
        /// <summary>
        /// Holds the same composerProductSettings instance that is also passed to the base
        /// constructor; FeatureSettings reads through it.
        /// </summary>
        protected readonly IComposerProductSettings ProductSettings;
        protected readonly ILongJobManager _longJobManager;
        protected readonly IFileDialogManager _fileDialogManager;
        protected readonly IUserFolders _userFolders;
        protected readonly IMaterialFileOperator _materialFileOperator;
        protected readonly IMainWindowController _mainWindowController;
        protected readonly IThumbnailBuilder<IBaseDataModel> _thumbnailBuilder;
        protected readonly IAnimationDataProvider _animationDataProvider;
        protected readonly IMainWindowViewModel _currentViewportProvider;
        protected readonly IClipboardManager _clipboardManager;
        protected readonly IContext _context;
        protected readonly IProjectDocumentHelpers _projectDocumentHelpers;
        protected readonly DocumentViewModel _documentViewModel;
        protected readonly IProjectAssetAcquisitionManager _projectAssetAcquisitionManager;
        #endregion

        #region Members
        /// <summary>
        /// Kept in a field for the life of the view model; the constructor registers it to call
        /// UpdateTextureMapping when CurrentViewport changes.
        /// </summary>
        private PropertyObserver<IMainWindowViewModel> mainWindowViewModelWatcher;
        /// <summary>
        /// Set by Dispose(bool) so that the cleanup runs at most once, whether it is reached from
        /// Dispose() or from the finalizer.
        /// </summary>
        private bool disposed;
        private RelayCommand copyMaterialCommand;
        private RelayCommand saveToLibraryCommand;
        private RelayCommand saveToFileCommand;
        private RelayCommand hideAllPartsCommand;
        private RelayCommand hideSelectedPartsCommand;
        private TextureMappingViewModel textureMapping;
        /// <summary>
        /// Selection whose SelectionChanged event is currently subscribed; it is replaced only
        /// through the CurrentSelection setter, which GetSelectedPartInstances calls.
        /// </summary>
        private IAnimationSelections currentSelection;
        private RelayCommand pasteMaterialCommand;
        #endregion

        #region Constructor
        /// <summary>
        /// Stores the injected services. BuildTextureDescriptors reads suffix lists from
        /// userSettings, which comes from the base class, so it is called only after the base
        /// constructor has run.
        /// </summary>
        public BaseMaterialViewModel(IUiChanger changer, IProjectPackageDataStoreProvider projectPackageDataStoreProvider, ICurrentViewportContextProvider currentViewportContextProvider, IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue, IUserSettings userSettings, IUiPositionChanger positionChanger, IAnimationAssetAccessor animationAssetAccessor, IDeveloperSettings developerSettings, IComposerProductSettings composerProductSettings, ILongJobManager longJobManager,
            IFileDialogManager fileDialogManager, IMaterialFileOperator materialFileOperator, IUserFolders userFolders, IMainWindowController mainWindowController, IThumbnailBuilder<IBaseDataModel> thumbnailBuilder, IAnimationDataProvider animationDataProvider, IMainWindowViewModel currentViewportProvider, IClipboardManager clipboardManager, IContext context, IProjectDocumentHelpers projectDocumentHelpers, DocumentViewModel documentViewModel, IProjectAssetAcquisitionManager projectAssetAcquisitionManager)
            : base(changer, projectPackageDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings, positionChanger, animationAssetAccessor, developerSettings, composerProductSettings)
        {
            ProductSettings = composerProductSettings;
            _fileDialogManager = fileDialogManager;
            _materialFileOperator = materialFileOperator;
            _longJobManager = longJobManager;
            _userFolders = userFolders;
            _mainWindowController = mainWindowController;
            _thumbnailBuilder = thumbnailBuilder;
            _animationDataProvider = animationDataProvider;
            _currentViewportProvider = currentViewportProvider;
            _clipboardManager = clipboardManager;
            _context = context;
            _projectDocumentHelpers = projectDocumentHelpers;
            _documentViewModel = documentViewModel;
            _projectAssetAcquisitionManager = projectAssetAcquisitionManager;
            BuildTextureDescriptors();

            mainWindowViewModelWatcher = new PropertyObserver<IMainWindowViewModel>(currentViewportProvider);
            // When the user switches viewports, the texture mapping is recomputed against the new
            // viewport's selection.
            mainWindowViewModelWatcher.RegisterHandler(x => x.CurrentViewport, x => UpdateTextureMapping());
        }

        /// <summary>
        /// The finalizer passes false, so only the disposed flag is set and the UI cursor is left
        /// untouched off the UI thread.
        /// </summary>
        ~BaseMaterialViewModel()
        {
            Dispose(false);
        }

        #endregion

        #region IDisposable members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Standard dispose pattern: the Mouse cursor override is cleared only on an explicit
        /// Dispose, because WPF input state belongs to the UI thread and the finalizer thread is
        /// not that thread.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Mouse.OverrideCursor = null;
                }
                // Set on both paths, so a second Dispose call or a later finalizer run does
                // nothing.
                disposed = true;
            }
        }
        #endregion

        #region IMaterialViewModel interface implementation

        public virtual MaterialType MaterialType { get; set; }
        public ICommand CopyMaterialCommand
        {
            get
            {
                // Created on first access and then reused; it can execute only while DataModel is
                // set.
                return copyMaterialCommand ?? (copyMaterialCommand = new RelayCommand(
                                                 param => CopyMaterialToClipboard(),
                                                 param => CanCopyMaterialToClipboard()));
            }
        }

        /// <To>Verify if the current Material can be copied to the Clipboard.</To>
        /// <returns>True - if the Material can be copied to the Clipboard.</returns>
        public bool CanCopyMaterialToClipboard()
        {
            return DataModel != null;
        }

        /// <To>Copy Material to Clipboard.</To>
        private void CopyMaterialToClipboard()
        {
            // If _clipboardManager is null, the null-conditional call skips evaluating its
            // argument, so the animation provider is not consulted. Otherwise the copied object is
            // the document-side mapping of DataModel.
            _clipboardManager?.CopyMaterialToClipboard(_animationDataProvider.GetMappedDataModelAnimationToDocument(DataModel));
        }

        #endregion

        #region INodeViewModel interface implementation
        public string GroupType
        {
            get { return NODE_TYPE_NAME; }
        }

        /// <summary>
        /// Material nodes never act as folders.
        /// </summary>
        public bool IsAFolder
        {
            get { return false; }
        }

        #endregion

        public IFeatureSettings FeatureSettings
        {
            get { return ProductSettings.FeatureSettings; }
        }

        public bool IsMultiLayerMaterialLayer { get; set; }

        public ICommand SaveToLibraryCommand
        {
            get
            {
                // It has no can-execute predicate, so it is always enabled; SaveToLibrary itself
                // returns quietly when no usable materials folder exists.
                return saveToLibraryCommand ??
                       (saveToLibraryCommand = new RelayCommand(param => SaveToLibrary()));
            }
        }

        /// <summary>
        /// Stored in userSettings rather than in a field, and change notification is raised after
        /// each write.
        /// </summary>
        public MaterialTabTabItem CurrentMaterialTabTabItem
        {
            get { return userSettings.SelectedMaterialTabTabItem; }
            set
            {
                userSettings.SelectedMaterialTabTabItem = value;
                RaiseThisPropertyChanged("CurrentMaterialTabTabItem");
            }
        }

        public ICommand SaveToFileCommand
        {
            // The command parameter is passed to ExecuteSaveToFile, which does not read it.
            get { return saveToFileCommand ?? (saveToFileCommand = new RelayCommand(ExecuteSaveToFile)); }
        }


        public ICommand HideAllPartsCommand
        {
            get
            {
                if (hideAllPartsCommand == null)
                    hideAllPartsCommand = new RelayCommand(param => HideAllParts());

                return hideAllPartsCommand;
            }
        }

        public ICommand HideSelectedPartsCommand
        {
            get
            {
                if (hideSelectedPartsCommand == null)
                    hideSelectedPartsCommand = new RelayCommand(param => HideSelectedParts());

                return hideSelectedPartsCommand;
            }
        }

        /// <summary>
        /// Both return null, so no command is bound through these properties at this level.
        /// </summary>
        public ICommand SaveTextureCommand { get { return null; } }
        public ICommand RemoveTextureCommand { get { return null; } }

        /// <summary>
        /// Builds the material file path from the name, replacing every invalid file-name character
        /// with '_'. For example, with name "a/b" and unique set, it returns "a_b.&lt;ext&gt;" in
        /// the folder. If that file exists it tries "a_b 1.&lt;ext&gt;", then "a_b 2.&lt;ext&gt;",
        /// and so on until a free name is found. When unique is false, the disk is not checked.
        /// </summary>
        public static string GetMaterialFilePath(string name, string folder, bool unique)
        {
            // the material name may have some characters which are not allowed in the filename
            //The hyphen character is reserved for unusual occasions, this option is not normally advisable. So we will be replacing with underscore only here
            var safeName = Path.GetInvalidFileNameChars().Aggregate(name, (current, illegalChar) => current.Replace(illegalChar, '_'));

            // build the proposed filename
            var fileName = $"{safeName}.{DaldarixFileOperations.MATERIAL_DEFAULT_FILE_EXTENSION}";
            var path = Path.Combine(folder, fileName);

            // if not unique, just return the proposed name
            if (!unique) return path;

            // if we do care about uniqueness, then look for duplicates in the target folder,
            // appending an index if the filename is already in use
            var i = 1;
            // The counter starts at 1 and is incremented after each use, so the first suffixed
            // candidate is " 1".
            while (File.Exists(path))
            {
                fileName = $"{safeName} {i++}.{DaldarixFileOperations.MATERIAL_DEFAULT_FILE_EXTENSION}";
                path = Path.Combine(folder, fileName);
            }
            return path;
        }

        /// <summary>
        /// Save this material as a material file in the user's
        /// materials folder, letting the user pick a sub folder if any exist.
        /// </summary>
        public void SaveToLibrary()
        {

            // Returns without any message when the materials folder is not configured or does not
            // exist on disk.
            if (_userFolders.MaterialsFolder == null || !Directory.Exists(_userFolders.MaterialsFolder)) return;

            var existingSubFolders = Directory.GetDirectories(_userFolders.MaterialsFolder);

            var targetFolder = _userFolders.MaterialsFolder;
            // The folder browser is shown only when subfolders exist, preselecting the first one
            // that GetDirectories returns. With no subfolders, the file goes directly into the
            // materials root.
            if (existingSubFolders.Length > 0)
            {
                var folderBrowser = new WpfFolderBrowserDialog { SelectedPath = existingSubFolders[0] };
                // The dialog's owner is the window that hosts the main window controller's window,
                // so the dialog stays in front of it.
                var owner = Window.GetWindow(_mainWindowController.Window);
                var dr = folderBrowser.ShowDialog(owner);
                // Anything other than an explicit OK (false or null) cancels the save.
                if (dr != true) return;
                targetFolder = folderBrowser.SelectedPath;
            }

            SaveToFolder(targetFolder);
        }


        /// <summary>
        /// Save the material to the given folder as a .mat file.
        /// </summary>
        /// <param name="folder"></param>
        public void SaveToFolder(string folder)
        {
            // get the filename
            var path = GetMaterialFilePath(Name, folder, true);

            // save the material as a long job
            var material = DataModel;
            // Runs synchronously on the calling thread before the long job is queued.
            GenerateThumbnailForFileSave();
            _longJobManager.RunLongJob(() =>
            {
                _materialFileOperator.SaveMaterialDocumentFile(path, material);
            });
        }

        /// <summary>
        /// Builds and stores a thumbnail only when the project's thumbnail store has no entry for
        /// this material. If the builder returns something that is not a BitmapSource, the cast
        /// gives null and nothing is stored. The view model's own Thumbnail is refreshed only when
        /// live thumbnail updates are enabled in user settings.
        /// </summary>
        private void GenerateThumbnailForFileSave()
        {

            //No need of updating the cache because success/failure was known but thumbnail wasn't yet created. So for screen will be generated.
            IInventoryMaterialDataModel material = DataModel;

            if (!projectPackageDataStoreProvider.ProjectDataStore.ThumbnailStore.ContainsKey(material))
            {
                var thumbnailBitmap = _thumbnailBuilder.BuildThumbnail(material, new DummyProgressState()) as System.Windows.Media.Imaging.BitmapSource;
                if (thumbnailBitmap != null)
                {
                    projectPackageDataStoreProvider.ProjectDataStore.ThumbnailStore.UpdateValue(material, thumbnailBitmap);
                    if (userSettings.EnableLiveThumbnailUpdate)
                        Thumbnail = projectPackageDataStoreProvider.ProjectDataStore.ThumbnailStore.GetValue(material);
                }
            }
        }

        /// <summary>
        /// Proposes "&lt;name&gt;.&lt;ext&gt;" in the save dialog, or "Material.&lt;ext&gt;" when
        /// the material's name is null or empty. The name is used as it stands, without the
        /// character replacement done by GetMaterialFilePath.
        /// </summary>
        private void ExecuteSaveToFile(object param)
        {
            var proposedName = string.IsNullOrEmpty(DataModel.Name)
              ? NODE_TYPE_NAME : DataModel.Name;

            // build the proposed filename
            var fileName = $"{proposedName}.{DaldarixFileOperations.MATERIAL_DEFAULT_FILE_EXTENSION}";

            _fileDialogManager.SaveMaterialFileDialog.FileName = fileName;
            // Any dialog result other than OK ends the save without writing anything.
            if (_fileDialogManager.SaveMaterialFileDialog.ShowDialog(_fileDialogManager.Win32Window) != System.Windows.Forms.DialogResult.OK)
                return;

            // update the initial dir to use in the next save
            _fileDialogManager.SaveMaterialFileDialog.InitialDirectory = Path.GetDirectoryName(_fileDialogManager.SaveMaterialFileDialog.FileName);

            // save the style to the selected file
            var material = DataModel;
            // As in SaveToFolder, the thumbnail is built before the write job is queued.
            GenerateThumbnailForFileSave();

            // The file name is read from the dialog inside the job rather than captured
            // beforehand.
            _longJobManager.RunLongJob(() =>
            {
                _materialFileOperator.SaveMaterialDocumentFile(_fileDialogManager.SaveMaterialFileDialog.FileName, material);
            });
        }

        /// <summary>
        /// Get all the scene instances in the scene which reference this material.
        /// </summary>
        /// <returns>An array of model instances</returns>
        public IEnumerable<IPartInstanceDataModel> GetAllAssignedParts()
        {
            // Searches the project held by the animation data provider and drops null entries from
            // the result.
            return DataModel.FindReferencingPartInstances(_animationDataProvider.Project).Where(part => part != null);
        }

        public IEnumerable<IPartInstanceDataModel> GetAllAssignedPartsForConfigs()
        {
            // Same filtering as GetAllAssignedParts, but it uses the cross-reference lookup on the
            // data model.
            return DataModel.FindCrossReferencedPartInstances(_animationDataProvider.Project).Where(part => part != null);
        }

        /// <summary>
        /// Yields the inventory part of each referencing instance, skipping null instances and
        /// instances without one. No Distinct is applied, so instances that share an inventory part
        /// repeat it.
        /// </summary>
        private IEnumerable<Common.DataModel.DataModels.IInventoryPartDataModel> GetAllAssociatedInventoryPartNodes()
        {
            return DataModel.FindReferencingPartInstances(_animationDataProvider.Project).Where(part => part?.InventoryPart != null).Select(part => part.InventoryPart);
        }

        /// <summary>
        /// Returns an empty list when the current viewport is not a ViewportViewModel or has no
        /// context. Otherwise it also rewires the SelectionChanged subscription to that viewport's
        /// selection before collecting the part instances.
        /// </summary>
        public IList<IPartInstanceDataModel> GetSelectedPartInstances()
        {
            IList<IPartInstanceDataModel> result = new List<IPartInstanceDataModel>();

            var currentViewportViewModel = _currentViewportProvider.CurrentViewport as ViewportViewModel;

            if (currentViewportViewModel == null || currentViewportViewModel.Context == null) return result;

            var selections = currentViewportViewModel.Context.Get<IAnimationSelections>();

            // This side effect is what keeps texture mapping in sync; PasteMaterialFile relies on
            // it to fill currentSelection.
            CurrentSelection = selections;

            foreach (var partInstance in selections.OfType<IPartInstanceDataModel>())
            {
                result.Add(partInstance);
            }

            return result;
        }

        /// <summary>
        /// The setter does not check for equality, so every assignment raises PropertyChanged,
        /// including null to null.
        /// </summary>
        public TextureMappingViewModel TextureMapping
        {
            get { return textureMapping;}
            set
            {
                textureMapping = value;
                RaiseThisPropertyChanged("TextureMapping");
            }
        }

        /// <summary>
        /// Keyed by the *MapItem constants; it is filled once during construction.
        /// </summary>
        protected IDictionary<string, MaterialTextureDescriptor> TextureDescriptors { get; set; }

        /// <summary>
        /// Each descriptor receives its key, a map property name, a localized label, an integer
        /// (the seven entries use 0 through 6, each once) and a suffix list copied from user
        /// settings. The anisotropic entry gets an empty suffix list.
        /// </summary>
        private void BuildTextureDescriptors()
        {
            TextureDescriptors = new Dictionary<string, MaterialTextureDescriptor>
            {
                {BumpMapItem, new MaterialTextureDescriptor(BumpMapItem, "BumpMap",
                    Daldarix.LocalizationResources.NodePropertiesResources.NodePropertiesResource.NP_Bump, 6,
                    userSettings.BumpSuffixList.Cast<string>().ToList())},
                {DiffuseMapItem, new MaterialTextureDescriptor(DiffuseMapItem, "DiffuseMap",
                    Daldarix.LocalizationResources.CommonResources.CommonResource.C_Color, 0,
                    userSettings.DiffuseSuffixList.Cast<string>().ToList())},
                {MetallicMapItem, new MaterialTextureDescriptor(MetallicMapItem, "MetallicMap",
                    Daldarix.LocalizationResources.NodePropertiesResources.NodePropertiesResource.NP_Metallic, 2,
                    userSettings.MetallicSuffixList.Cast<string>().ToList())},
                {RoughnessMapItem, new MaterialTextureDescriptor(RoughnessMapItem, "RoughnessMap",
                    Daldarix.LocalizationResources.NodePropertiesResources.NodePropertiesResource.NP_Roughness, 3,
                    userSettings.RoughnessSuffixList.Cast<string>().ToList())},
                {SpecularMapItem, new MaterialTextureDescriptor(SpecularMapItem, "SpecularMap",
                    Daldarix.LocalizationResources.NodePropertiesResources.NodePropertiesResource.NP_Specular, 1,
                    userSettings.SpecularSuffixList.Cast<string>().ToList())},
                {AlphaMapItem, new MaterialTextureDescriptor(AlphaMapItem, "TransparencyMap",
                    Daldarix.LocalizationResources.NodePropertiesResources.NodePropertiesResource.NP_Alpha, 4,
                    userSettings.AlphaSuffixList.Cast<string>().ToList())},
                {AnisotropicMapItem, new MaterialTextureDescriptor(AnisotropicMapItem, "AnisotropicMap",
                    Daldarix.LocalizationResources.NodePropertiesResources.NodePropertiesResource.NP_Anisotropic, 5,
                    new List<string>())}
            };
        }

        /// <summary>
        /// Write-only. Assigning the same instance again returns early, which prevents a double
        /// subscription. The handler is removed from the old selection before it is attached to the
        /// new one.
        /// </summary>
        private IAnimationSelections CurrentSelection
        {
            set
            {
                if (ReferenceEquals(currentSelection, value)) return;
                if (currentSelection != null)
                    currentSelection.SelectionChanged -= CurrentSelectionServiceSelectionChanged;
                currentSelection = value;
                if (currentSelection != null)
                    currentSelection.SelectionChanged += CurrentSelectionServiceSelectionChanged;
            }
        }

        /// <summary>
        /// Selection events may be raised off the UI thread; in that case the update is posted
        /// asynchronously to the dispatcher instead of running inline.
        /// </summary>
        private void CurrentSelectionServiceSelectionChanged(object sender, SelectionEventArgs<IBaseDataModel> e)
        {
            if (CheckAccess())
            {
                UpdateTextureMapping();
                return;
            }

            Dispatcher.BeginInvoke(new VoidDelegate(UpdateTextureMapping));
        }

        /// <summary>
        /// Must run on the dispatcher thread, and VerifyAccess throws otherwise. Only a single
        /// selected instance that has an inventory part produces a mapping. For example, selecting
        /// two parts, or none, sets TextureMapping to null. The TextureMappingViewModel is obtained
        /// from the context and pointed at the inventory part and its instance.
        /// </summary>
        protected void UpdateTextureMapping()
        {
            if (Dispatcher != null)
                Dispatcher.VerifyAccess();

            var selectedParts = GetSelectedPartInstances();
            if (selectedParts.Count == 1 && selectedParts[0].InventoryPart != null)
            {
                IPartInstanceDataModel partInstance = selectedParts[0];
                var textureMapping = _context.Get<TextureMappingViewModel>();

                textureMapping.DataModel = partInstance.InventoryPart;
                textureMapping.PartInstanceDataModel = partInstance;
                TextureMapping = textureMapping;
            }
            else
            {
                TextureMapping = null;
            }
        }

        /// <summary>
        /// Hide all parts which reference this material.
        /// </summary>
        public void HideAllParts()
        {
            // Guarded to the UI thread when a dispatcher exists.
            if (Dispatcher != null)
                Dispatcher.VerifyAccess();

            // All visibility changes go through the changer inside one composite command.
            using (changer.BeginCompositeCommand())
            {
                foreach (var partInstanceDataModel in GetAllAssignedParts())
                {
                    if (partInstanceDataModel != null)
                    {
                        changer.ChangeProperty(partInstanceDataModel, "Visible", false);
                    }
                }
            }
        }

        /// <summary>
        /// Hide the currently selected parts.
        /// </summary>
        public void HideSelectedParts()
        {
            if (Dispatcher != null)
                Dispatcher.VerifyAccess();

            // GetSelectedPartInstances also rebinds the selection subscription as a side effect.
            using (changer.BeginCompositeCommand())
            {
                foreach (var partInstanceDataModel in GetSelectedPartInstances())
                {
                    if (partInstanceDataModel != null)
                    {
                        changer.ChangeProperty(partInstanceDataModel, "Visible", false);
                    }
                }
            }
        }

        public void PasteMaterialFromClipboard()
        {
            // The clipboard material is passed on as returned, and ApplyMaterial reassigns every
            // part that currently uses this material.
            var material = _clipboardManager.GetMaterialFromClipboard();
            ApplyMaterial(material);
        }

        /// <summary>
        /// Apply a new material to all parts which reference this material.
        /// </summary>
        /// <param name="materialDataModel">The material to apply.</param>
        public void ApplyMaterial(IInventoryMaterialDataModel materialDataModel)
        {
            // The list is built first so that the set of parts is fixed before any part's material
            // is changed. With no parts, the method returns before opening a composite command.
            var partInstanceDataModels = GetAllAssignedParts().ToList();

            if (partInstanceDataModels.Count <= 0) return;
            using (changer.BeginCompositeCommand())
            {
                foreach (var partInstanceDataModel in partInstanceDataModels)
                {
                    // Sets the "Material" property of each instance through the changer.
                    changer.ChangeProperty(partInstanceDataModel, NODE_TYPE_NAME, materialDataModel);
                }
            }
        }

        /// <summary>
        /// Fills currentSelection through GetSelectedPartInstances if nothing is subscribed yet.
        /// The package file is then applied to each selected part instance or material, using its
        /// document-side mapping when one exists and the object itself otherwise. The animation set
        /// passed along is the first set of the project's first world, or null if that world has
        /// none.
        /// </summary>
        public void PasteMaterialFile(string file)
        {
            if (currentSelection == null) GetSelectedPartInstances();
            if (DataModel != null && currentSelection != null)
            {
                foreach (IBaseDataModel selectedModel in currentSelection)
                {
                    if (selectedModel is IPartInstanceDataModel || selectedModel is IInventoryMaterialDataModel)
                    {
                        var dataModel = _animationDataProvider.GetMappedDataModelAnimationToDocument(selectedModel) ?? selectedModel;
                        _materialFileOperator.ApplyMaterialPackage(file, dataModel, _animationDataProvider.Project.Worlds.First().AnimationSets.FirstOrDefault());
                    }
                }
            }
        }

        public ICommand PasteMaterialCommand
        {
            get
            {
                // CanExecutePasteMaterial also rewrites the command's Title each time it is
                // evaluated.
                return pasteMaterialCommand ?? (pasteMaterialCommand = new RelayCommand(
                              param => PasteMaterialFromClipboard(), CanExecutePasteMaterial));
            }
        }

        /// <summary>
        /// When the clipboard holds a material, the title names it and the method returns true. It
        /// also returns true, leaving the title unchanged, if the manager reports a pasteable
        /// material but returns null. Otherwise the generic title is set and the method returns
        /// false. It assigns the command through the field, so it is meant to run only as this
        /// command's predicate.
        /// </summary>
        private bool CanExecutePasteMaterial(object param)
        {
            if (_clipboardManager != null && _clipboardManager.CanPasteMaterialFromClipboard())
            {
                var clipboardMaterial = _clipboardManager.GetMaterialFromClipboard();
                if (clipboardMaterial != null)
                {
                    pasteMaterialCommand.Title =
                    string.Format(Daldarix.LocalizationResources.ApplicationLayerResources.ApplicationLayerResource.MVM_Assign_Appearance, clipboardMaterial.Name);
                }
                return true;
            }
            pasteMaterialCommand.Title = Daldarix.LocalizationResources.ApplicationLayerResources.ApplicationLayerResource.MMV_Assign_Copied_Appearance;
            return false;
        }

        #region Members

        private bool isAnimated;
        private bool isTextureSelectorPopupOpen;
        #endregion

        /// <summary>
        /// PropertyChanged is raised only on a real change; DetermineIsAnimated sets this value.
        /// </summary>
        public override bool IsAnimated
        {
            get
            {
                return isAnimated;
            }
            set
            {
                if (isAnimated == value) return;
                isAnimated = value;
                RaiseThisPropertyChanged("IsAnimated");
            }
        }

        public bool IsTextureSelectorPopupOpen
        {
            get
            {
                return isTextureSelectorPopupOpen;
            }
            set
            {
                if (isTextureSelectorPopupOpen == value) return;
                isTextureSelectorPopupOpen = value;
                RaiseThisPropertyChanged("IsTextureSelectorPopupOpen");
            }
        }


        /// <summary>
        /// Implemented by subclasses.
        /// </summary>
        public abstract bool IsTextured { get; }

        public abstract void DataModelMaterialNodePropertyChanged(object sender, PropertyChangedEventArgs e);

        public abstract void SyncTextureTiling(TextureViewModel sourceTexture);

        /// <summary>
        /// Reads straight from the data model. Writes go through the changer and are skipped when
        /// the value is unchanged, so no property-changed event is raised in that case.
        /// </summary>
        public bool LinkTiling
        {
            get
            {
                return DataModel.LinkTiling;
            }
            set
            {
                if (value == DataModel.LinkTiling)
                    return;
                
                changer.ChangeProperty(DataModel, "LinkTiling", value);
                RaiseThisPropertyChanged("LinkTiling");
            }
        }

        /// <summary>
        /// Always true at this level.
        /// </summary>
        public bool IsMaterialEnabled
        {
            get
            {
                return true;
            }
        }

        
        /// <summary>
        /// This is called when a new animation is removed or added.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DataModelAnimationsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DetermineIsAnimated();
        }

        /// <summary>
        /// Determines if this node has animations applied in the current
        /// animation set
        /// </summary>
        protected void DetermineIsAnimated()
        {
            // When called off the UI thread, the method re-posts itself to the dispatcher and
            // returns; the actual check then runs on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new VoidDelegate(DetermineIsAnimated));
                return;
            }

            // assert that this method is called from the Main Thread
            Dispatcher?.VerifyAccess();

            // Only the first entry is examined, so an empty collection gives false.
            IsAnimated = DataModel.Animations.FirstOrDefault() != null;
        }

        /// <summary>
        /// If I'm a Material with active parts, then go and find 
        /// those parts and check on unmapped faces
        /// </summary>
        public void EnsureRelevantPartsAreAtLeastBoxMapped()
        {
            foreach (var part in _documentViewModel.AllModels.SelectMany(m => m.AllParts)
                .Where(p => !p.IsGroup && p.DataModel.Material != null && p.DataModel.Material.Guid == DataModel.Guid))
            {
                part.ApplyOptionalDefaultAutoSizedBoxMapping();
            }
        }

        /// <summary>
        /// Asks the user for an image containing a pattern.
        /// </summary>
        protected string AskUserForImageFile()
        {
            var dlgOpen = _fileDialogManager.OpenTextureFileDialog;
            if (dlgOpen.ShowDialog(_fileDialogManager.Win32Window) == System.Windows.Forms.DialogResult.OK)
            {
                dlgOpen.InitialDirectory = Path.GetDirectoryName(dlgOpen.FileName);
                return dlgOpen.FileName;
            }
            return null;
        }

    }
}
