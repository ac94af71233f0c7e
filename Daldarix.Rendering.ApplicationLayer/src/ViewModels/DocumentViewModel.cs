/*
 * Holds the document-level state of the editing view. The constructor builds three palettes for
 * materials, scenes and cameras and a node tree for models, then links their sort settings and
 * search filters to the user settings. Selection changes from all four are copied into one
 * SelectedItems property. The collection properties swap whole collections: they unhook handlers
 * from the old collection and hook the new one, and they mirror environments and background plates
 * into the shared scenes list that the scene palette shows. A rebuilt ProjectViewModel follows
 * each change of the data provider's Project, and each completed long job triggers
 * ReloadQueuedFiles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Mime;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Graphics;
using Daldarix.Common.Import;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Animation;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Common.Project;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Materials;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.UI.ContextMenus;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    [Obfuscation(Exclude = true)]
    public partial class DocumentViewModel : BaseViewModel
    {

        /// <summary>
        /// Service lookup source, used again after construction by NewModelSetName and
        /// StoreSortSettings.
        /// </summary>
        private readonly IContext context;
        private readonly IDocumentBaseContext documentContext;
        private readonly ISelectingMode selectingMode;
        private readonly IComposerProductSettings productSettings;
        private readonly List<string> _changedFilesQueue = new List<string>();
        private readonly ILongJobManager longJobManager;
        private readonly IDataProvider dataProvider;
        private readonly IUiChanger uiChanger;
        private readonly IAnimationDataProvider animationDataProvider;
        private readonly ICurrentViewportContextProvider currentViewportContextProvider;
        private readonly IMainLibraryViewModel mainLibraryViewModel;
        /// <summary>
        /// The last project seen by HookProject. It is compared by reference so that an unchanged
        /// project does not rebuild the project view model.
        /// </summary>
        private IProjectDataModel currentProjectDataModel;
        /// <summary>
        /// While true, both selection handlers return at once. Palette selection changes are then
        /// not copied into SelectedItems, which stops selection feedback loops.
        /// </summary>
        private bool internalPaletteSelection;
        private ProjectViewModel projectViewModel;
        /// <summary>
        /// Starts as the localized untitled name and is replaced whenever ProjectFilePath is set.
        /// </summary>
        private string projectName = Daldarix.LocalizationResources.ApplicationLayerResources.ApplicationLayerResource.DVM_Untitled_Project_ProjectName;
        private string projectFilePath;
        /// <summary>
        /// Set to true by every tree selection change that is not internal. It is also writable
        /// through CanAddtoRecentlyHidden.
        /// </summary>
        private bool _canAddtoRecentlyHidden;

        public List<KeyValuePair<NodeStatus, List<IPartParentViewModel>>> RecentlNodeChangesCollection { get; set; } = new List<KeyValuePair<NodeStatus, List<IPartParentViewModel>>>();

        #region Palette ViewModels

        /// <summary>
        /// The materials and scene palettes are also exposed under the EasyMode property names as
        /// the same instances, so both views share selection, search and sorting.
        /// </summary>
        private readonly PaletteViewModel scenePaletteViewModel;
        private readonly NodeTreeViewModel modelsTreeViewModel;
        private readonly PaletteViewModel materialsPaletteViewModel;
        private readonly PaletteViewModel camerasPaletteViewModel;
        #endregion

        #region Filtering

        private ObservableCollection<PatternVm> _allPatterns;
        private ParameterizedDelegateCommand cameraFilterCommand;
        private Button _activeCameraFilterButton;
        private RelayCommand duplicateItemCommand;
        private RelayCommand selectionChangedCommand;
        private RelayCommand addToNewGroupCommand;

        #endregion

        /// <summary>
        /// Union of the items in Environments and BackgroundPlates, kept in step by their setters.
        /// It is readonly so the scene palette's bound source never changes instance.
        /// </summary>
        private readonly ObservableCollection<IBaseDataModelViewModel> scenes = new ObservableCollection<IBaseDataModelViewModel>();
        private ObservableCollection<BackgroundViewModel> environments = new ObservableCollection<BackgroundViewModel>();
        private ObservableCollection<BackgroundPlateViewModel> backgroundPlates = new ObservableCollection<BackgroundPlateViewModel>();
        private ObservableCollection<ModelViewModel> allModels = new ObservableCollection<ModelViewModel>();
        private ObservableCollection<ModelSetNodeViewModel> modelSets = new ObservableCollection<ModelSetNodeViewModel>();
        /// <summary>
        /// Source of the materials palette, grouped by each item's GroupType property.
        /// </summary>
        private readonly ObservableCollection<IBaseDataModelViewModel> decalsAndMaterials = new ObservableCollection<IBaseDataModelViewModel>();
        private ObservableCollection<BaseMaterialViewModel> materials = new ObservableCollection<BaseMaterialViewModel>();
        private ObservableCollection<DecalViewModel> decals = new ObservableCollection<DecalViewModel>();
        private ObservableCollection<CutPlaneViewModel> cutPlanes = new ObservableCollection<CutPlaneViewModel>();
        private ObservableCollection<ConfigurationViewModel> configurations = new ObservableCollection<ConfigurationViewModel>();
        private ObservableCollection<CameraViewModel> cameras = new ObservableCollection<CameraViewModel>();
        private ObservableCollection<LightViewModel> lights = new ObservableCollection<LightViewModel>();

        /// <summary>
        /// Width of the side palette for each tab. All five tabs start at the same width taken from
        /// user settings.
        /// </summary>
        private readonly Dictionary<DocumentViewTabs, GridLength> paletteSizes = new Dictionary<DocumentViewTabs, GridLength>();

        private DocumentViewTabs currentTab;
        private bool editingEnabled = true;
        private bool showSaveWarningDialog = true;
        private GridLength paletteSize;
        private ModelSetNodeViewModel currentModelSet;
        private CameraViewModel currentCamera;
        private BackgroundViewModel currentEnvironment;
        private BackgroundPlateViewModel currentBackplate;
        private ConfigurationViewModel currentConfiguration;
        private object selectionViewModel;

        /// <summary>
        /// Starts as an empty list so selection code never sees null before the first palette
        /// selection.
        /// </summary>
        private IList selectedItems = new ArrayList();

        private ModelViewModel easyModeSelectionModelViewModel;
        private BaseMaterialViewModel easyModeSelectionMaterialViewModel;
        private int polygonCount;
        private bool isLoaded;
        private bool _isInlineRendering;
        private bool documentEditingEnabled;
        private FileWatcher _fileWatcher;

        #region Constructor

        /// <summary>
        /// The order matters here. The palettes must exist before StoreSortSettings and
        /// InitializeSearchFilters, because both dereference them. Event hooks come last so no
        /// handler runs against a half-built object.
        /// </summary>
        public DocumentViewModel(IDocumentBaseContext documentContext, ISelectingMode selectingMode, IComposerProductSettings productSettings, IContext context,
            IDataProvider dataProvider, IUiChanger uiChanger, IAnimationDataProvider animationDataProvider, ICurrentViewportContextProvider currentViewportContextProvider)
        {
            this.documentContext = documentContext;
            this.selectingMode = selectingMode;
            this.productSettings = productSettings;
            this.context = context;
            this.dataProvider = dataProvider;
            this.uiChanger = uiChanger;
            this.animationDataProvider = animationDataProvider;
            this.currentViewportContextProvider = currentViewportContextProvider;
            mainLibraryViewModel = context.Get<IMainLibraryViewModel>();
            FeatureSettings = productSettings.FeatureSettings;
            longJobManager = context.GetService<ILongJobManager>();
            // Construction fails with ApplicationException when the context has no
            // ILongJobManager, because the job-complete hook below depends on it.
            if (longJobManager == null)
            {
                throw new ApplicationException("DocumentViewModel could not get LongJobManager from context.");
            }
            longJobManager.JobComplete += LongJobManagerOnJobComplete;

            var userSettings = context.Get<IUserSettings>();
            // Grab the last palette size from the settings. 
            double paletteWidth = 280;
            // Without user settings the width stays at the 280 pixel default.
            if (userSettings != null)
            {
                paletteWidth = userSettings.PaletteSize;
            }

            // Example: with no settings, every tab gets 280 pixels. Dictionary.Add throws on a
            // duplicate key, so these entries can only be added once per instance.
            paletteSizes.Add(DocumentViewTabs.ModelTab, new GridLength(paletteWidth, GridUnitType.Pixel));
            paletteSizes.Add(DocumentViewTabs.MaterialTab, new GridLength(paletteWidth, GridUnitType.Pixel));
            paletteSizes.Add(DocumentViewTabs.SceneTab, new GridLength(paletteWidth, GridUnitType.Pixel));
            paletteSizes.Add(DocumentViewTabs.CameraTab, new GridLength(paletteWidth, GridUnitType.Pixel));
            paletteSizes.Add(DocumentViewTabs.ImageTab, new GridLength(paletteWidth, GridUnitType.Pixel));

            PaletteSize = new GridLength(paletteWidth);

            // Material and decal items are ordered with MaterialViewModel.Comparer and get their
            // own background context menu.
            materialsPaletteViewModel = new PaletteViewModel(productSettings.FeatureSettings)
            {
                PaletteBackgroundContextMenu = new MaterialPaletteContextMenu(),
                Comparer = MaterialViewModel.Comparer
            };

            //this sets the palette items and adds grouping
            materialsPaletteViewModel.SetItems(decalsAndMaterials, new PropertyGroupDescription("GroupType"));

            scenePaletteViewModel = new PaletteViewModel(productSettings.FeatureSettings)
            {
                PaletteBackgroundContextMenu = new EnvironmentPaletteContextMenu(),
                WideThumbnails = true,
                Comparer = BackgroundViewModel.Comparer
            };

            // Scene items are grouped by GroupType, just as materials are, and are sorted with
            // BackgroundViewModel.Comparer.
            scenePaletteViewModel.SetItems(scenes, new PropertyGroupDescription("GroupType"));

            camerasPaletteViewModel = new PaletteViewModel(productSettings.FeatureSettings)
            {
                PaletteBackgroundContextMenu = new CameraPaletteContextMenu(),
                WideThumbnails = true,
                Comparer = CameraViewModel.Comparer
            };
            // Cameras are set without a group description, so the camera palette shows one flat
            // list.
            camerasPaletteViewModel.SetItems(cameras);

            // The tree gets two separate ModelPaletteContextMenu instances: one for items and one
            // for the empty background.
            modelsTreeViewModel = new NodeTreeViewModel(FeatureSettings)
            {
                ContextMenu = new ModelPaletteContextMenu(),
                PaletteBackgroundContextMenu = new ModelPaletteContextMenu()
            };

            // Must run after the three palettes are created, since it assigns delegates on each of
            // them.
            StoreSortSettings();

            InitializeSearchFilters();

            #region events

            // The three palettes share one handler. The tree needs its own because it also sets
            // _canAddtoRecentlyHidden.
            scenePaletteViewModel.PropertyChanged += PalettePaletteViewModelPropertyChanged;
            modelsTreeViewModel.PropertyChanged += NodeTreeViewModelPropertyChanged;
            materialsPaletteViewModel.PropertyChanged += PalettePaletteViewModelPropertyChanged;
            camerasPaletteViewModel.PropertyChanged += PalettePaletteViewModelPropertyChanged;

            // Hooks the initial collections. The AllModels setter moves this hook to any
            // replacement collection. No setter for cut planes appears here.
            allModels.CollectionChanged += HandleAllModelsCollectionChanged;
            cutPlanes.CollectionChanged += HandleCutPlanesCollectionChanged;

            // A null data provider leaves ProjectViewModel null, and Project changes are then
            // never observed. HookProject dereferences dataProvider, so this guard must stay.
            if (dataProvider != null)
            {
                dataProvider.PropertyChanged += DataProvider_PropertyChanged;
                HookProject();
            }

            #endregion
        }

        private void DataProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to Project matters. Every other provider property change is ignored.
            if (e.PropertyName == nameof(IDataProvider.Project))
            {
                HookProject();
            }
        }

        /// <summary>
        /// Rebuilds ProjectViewModel only when the provider's Project is a different reference. A
        /// new non-null project gets a fresh ProjectViewModel built with uiChanger, and a null
        /// project clears it. The old view model is simply dropped and then change notification is
        /// raised.
        /// </summary>
        private void HookProject()
        {
            if (currentProjectDataModel == dataProvider.Project)
            {
                return;
            }

            currentProjectDataModel = dataProvider.Project;

            if (dataProvider.Project != null)
            {
                projectViewModel = new ProjectViewModel(dataProvider.Project, uiChanger);
                
            }
            else
            {
                projectViewModel = null;
            }

            RaisePropertyChanged(nameof(ProjectViewModel));
        }

        /// <summary>
        /// Runs after each completed long job. It calls ReloadQueuedFiles, then asks WPF's
        /// CommandManager to re-evaluate CanExecute so that command buttons refresh their enabled
        /// state.
        /// </summary>
        private  void LongJobManagerOnJobComplete(object sender, EventArgs eventArgs)
        {
            ReloadQueuedFiles();
            CommandManager.InvalidateRequerySuggested();
        }

        public IFeatureSettings FeatureSettings { get; }

        /// <summary>
        /// Each read asks IObjectNameManager for a new name for ModelSetDataModel, based on the
        /// localized model set text. Two reads can therefore return different names.
        /// </summary>
        public string NewModelSetName
        {
            get
            {
                var nameManager = context.Get<IObjectNameManager>();
                return nameManager.CreateName(typeof(ModelSetDataModel), ApplicationLayerResource.PAL_Model_Set);
            }
        }
        public ProjectViewModel ProjectViewModel
        {
            get { return projectViewModel; }
        }

        public string ProjectFilePath
        {
            get { return projectFilePath; }
            // Setting the same path again does nothing. A new path also updates ProjectName. For
            // example, "scenes\car.prj" gives "car", while a null or empty path gives back the
            // untitled name.
            set
            {
                if (projectFilePath == value) return;
                projectFilePath = value;
                RaiseThisPropertyChanged(nameof(ProjectFilePath));
                ProjectName = string.IsNullOrEmpty(projectFilePath) ? ApplicationLayerResource.DVM_Untitled_Project_ProjectName : Path.GetFileNameWithoutExtension(projectFilePath);
            }
        }

        public string ProjectName
        {
            get { return projectName; }
            set
            {
                // The equality check skips redundant change notifications.
                if (projectName == value) return;
                projectName = value;

                RaiseThisPropertyChanged(nameof(ProjectName));
            }
        }

        /// <summary>
        /// Strips the " *" marker: "car *" gives "car". Replace removes every occurrence of " *",
        /// not just the trailing one, so "a * b *" gives "a b". A name without a trailing " *" is
        /// returned unchanged, including null.
        /// </summary>
        public string GetRealProjectName()
        {
            string realProjectName = projectName; 
            if (projectName != null && projectName.EndsWith(" *"))
            {
                realProjectName = projectName.Replace(" *", "") ;
            }
            return realProjectName;
        }

        public IComposerProductSettings ProductSettings
        {
            get { return productSettings; }
        }

        /// <summary>
        /// A plain flag with no change notification. The tree selection handler also sets it to
        /// true directly.
        /// </summary>
        public bool CanAddtoRecentlyHidden
        {
            get { return _canAddtoRecentlyHidden; }
            set { _canAddtoRecentlyHidden = value; }
        }

        #region Events

        /// <summary>
        /// Raised through helper methods such as RaiseAllModelsCollectionChanged. The setters below
        /// raise them with a Reset action when a whole collection is replaced.
        /// </summary>
        public event NotifyCollectionChangedEventHandler AllModelsCollectionChanged;
        public event NotifyCollectionChangedEventHandler AllPatternsCollectionChanged;
        public event NotifyCollectionChangedEventHandler CamerasCollectionChanged;
        public event NotifyCollectionChangedEventHandler LightsCollectionChanged;

        /// <summary>
        /// Reacts only to SelectedItems changes. The sending palette's selection is copied into
        /// this view model's SelectedItems, unless the change is internal or the sender is not a
        /// PaletteViewModel.
        /// </summary>
        private void PalettePaletteViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItems")
            {
                if (internalPaletteSelection)
                {
                    return;
                }
                var palVm = sender as PaletteViewModel;
                if (palVm != null)
                {
                    SelectedItems = palVm.SelectedItems;
                }
            }
        }

        /// <summary>
        /// Does the same as the palette handler, but first sets _canAddtoRecentlyHidden to true.
        /// That flag is set even if the sender turns out not to be a NodeTreeViewModel.
        /// </summary>
        private void NodeTreeViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (e.PropertyName == "SelectedItems")
            {
                if (internalPaletteSelection)
                {
                    return;
                }

                _canAddtoRecentlyHidden = true;

                var palVm = sender as NodeTreeViewModel;
                if (palVm != null)
                {
                    SelectedItems = palVm.SelectedItems;
                }
            }
        }

        #endregion

        #region Palette

        public PaletteViewModel ScenePaletteViewModel
        {
            get { return scenePaletteViewModel; }
        }

        public NodeTreeViewModel ModelsTreeViewModel
        {
            get => modelsTreeViewModel;
        }

        public PaletteViewModel MaterialsPaletteViewModel
        {
            get { return materialsPaletteViewModel; }
        }

        /// <summary>
        /// Returns the same instance as MaterialsPaletteViewModel.
        /// </summary>
        public PaletteViewModel EasyModeMaterialsPaletteViewModel
        {
            get { return materialsPaletteViewModel; }
        }

        public PaletteViewModel EasyModeScenesPaletteViewModel
        {
            get { return scenePaletteViewModel; }
        }

        public PaletteViewModel CamerasPaletteViewModel
        {
            get { return camerasPaletteViewModel; }
        }

        #region Sorting

        /// <summary>
        /// Captures the user settings object in lambdas so that each palette reads and writes its
        /// persisted sort property, sort order and view mode directly. Without IUserSettings none
        /// of these delegates are assigned. The model tree gets no sort delegates here.
        /// </summary>
        private void StoreSortSettings()
        {
            var settings = context.Get<IUserSettings>();
            if (settings != null)
            {
                materialsPaletteViewModel.SortPropertySetter = (value) => settings.MaterialTabSortProperty = value;
                materialsPaletteViewModel.SortOrderSetter = (value) => settings.MaterialTabSortOrder = value;
                materialsPaletteViewModel.ViewModeSetter = (value) => settings.MaterialViewMode = value;

                materialsPaletteViewModel.SortPropertyGetter = () => settings.MaterialTabSortProperty;
                materialsPaletteViewModel.SortOrderGetter = () => settings.MaterialTabSortOrder;
                materialsPaletteViewModel.ViewModeGetter = () => settings.MaterialViewMode;

                scenePaletteViewModel.SortPropertySetter = (value) => settings.SceneTabSortProperty = value;
                scenePaletteViewModel.SortOrderSetter = (value) => settings.SceneTabSortOrder = value;
                scenePaletteViewModel.ViewModeSetter = (value) => settings.SceneViewMode = value;

                scenePaletteViewModel.SortOrderGetter = () => settings.SceneTabSortOrder;
                scenePaletteViewModel.SortPropertyGetter = () => settings.SceneTabSortProperty;
                scenePaletteViewModel.ViewModeGetter = () => settings.SceneViewMode;

                camerasPaletteViewModel.SortPropertySetter = (value) => settings.CameraTabSortProperty = value;
                camerasPaletteViewModel.SortOrderSetter = (value) => settings.CameraTabSortOrder = value;
                camerasPaletteViewModel.ViewModeSetter = (value) => settings.CameraViewMode = value;

                camerasPaletteViewModel.SortPropertyGetter = () => settings.CameraTabSortProperty;
                camerasPaletteViewModel.SortOrderGetter = () => settings.CameraTabSortOrder;
                camerasPaletteViewModel.ViewModeGetter = () => settings.CameraViewMode;
            }
        }

        #endregion

        #region SearchFilter

        /// <summary>
        /// Each filter reads its palette's SearchString when it runs, not when it is assigned, so
        /// filtering always uses the current text.
        /// </summary>
        private void InitializeSearchFilters()
        {
            modelsTreeViewModel.SearchFilter = o => modelsTreeViewModel.ModelsTreeSearchFilter(o);

            materialsPaletteViewModel.SearchFilter = o => MaterialAndDecalSearchFilter(o, materialsPaletteViewModel.SearchString);

            scenePaletteViewModel.SearchFilter = o => NodeNameSearchFilter(o, scenePaletteViewModel.SearchString);

            camerasPaletteViewModel.SearchFilter = o => NodeNameSearchFilter(o, camerasPaletteViewModel.SearchString);
        }

        /// <summary>
        /// A case-insensitive match. Materials match on Name or on the material type's Name, and
        /// decals match on Name. Any other item, or a material whose Name or MaterialType is null,
        /// gives false. searchString must not be null. An empty string matches every material and
        /// decal that has a name, because Contains("") is true. Example: "gl" matches a material
        /// named "Glossy".
        /// </summary>
        private static bool MaterialAndDecalSearchFilter(object o, string searchString)
        {
            var material = o as BaseMaterialViewModel;
            var s = searchString.ToLowerInvariant();

            if (material != null && (material.Name != null && material.MaterialType != null))
            {
                if (material.Name.ToLowerInvariant().Contains(s) || material.MaterialType.Name.ToLowerInvariant().Contains(s))
                    return true;
            }

            var decalViewModel = o as DecalViewModel;
            if ((decalViewModel != null) && (decalViewModel.Name != null))
            {
                if (decalViewModel.Name.ToLowerInvariant().Contains(s))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Matches any IBaseDataModelViewModel whose Name contains the search text, ignoring case,
        /// and returns false for other items. Name and searchString must both be non-null. An empty
        /// search string matches every node.
        /// </summary>
        private static bool NodeNameSearchFilter(object o, string searchString)
        {
            var baseViewModel = o as IBaseDataModelViewModel;
            return baseViewModel != null && baseViewModel.Name.ToLowerInvariant().Contains(searchString.ToLowerInvariant());
        }

        /// <summary>
        /// A plain property with no notification. The palette filters use each palette's own
        /// SearchString instead.
        /// </summary>
        public string SearchString { get; set; }

        #endregion

        public bool HasItems
        {
            // Returns false in every case, whatever the palettes contain.
            get
            {
                return false;
            }
        }

        public bool HasSelectedItems
        {
            get
            {
                return false;
            }
        }
        #endregion
   
        public ObservableCollection<BackgroundViewModel> Environments
        {
            get { return environments; }
            // Before the swap, each old item is sent NodeDeleted and removed from scenes, and the
            // old collection is unhooked. New items are then appended to scenes. Change
            // notification fires before the new items join scenes. Null is accepted on either
            // side. Setting the same instance again still calls NodeDeleted on its items and then
            // re-adds them.
            set
            {
                if (environments != null)
                {
                    environments.CollectionChanged -= HandleEnvironmentsBackgroundPlatesLightsCollectionChanged;
                    foreach (BackgroundViewModel node in environments)
                    {
                        node.NodeDeleted();
                        scenes.Remove(node);
                    }
                }

                environments = value;
                RaiseThisPropertyChanged(nameof(Environments));

                if (environments != null)
                {
                    environments.CollectionChanged += HandleEnvironmentsBackgroundPlatesLightsCollectionChanged;
                    foreach (BackgroundViewModel node in environments)
                    {
                        scenes.Add(node);
                    }
                }
            }
        }

        public ObservableCollection<BackgroundPlateViewModel> BackgroundPlates
        {
            get { return backgroundPlates; }
            // Follows the same swap pattern as Environments. Background plates share scenes and
            // the same collection-changed handler.
            set
            {
                if (backgroundPlates != null)
                {
                    backgroundPlates.CollectionChanged -= HandleEnvironmentsBackgroundPlatesLightsCollectionChanged;
                    foreach (BackgroundPlateViewModel node in backgroundPlates)
                    {
                        node.NodeDeleted();
                        scenes.Remove(node);
                    }
                }

                backgroundPlates = value;
                RaiseThisPropertyChanged(nameof(BackgroundPlates));

                if (backgroundPlates != null)
                {
                    backgroundPlates.CollectionChanged += HandleEnvironmentsBackgroundPlatesLightsCollectionChanged;
                    foreach (BackgroundPlateViewModel node in backgroundPlates)
                    {
                        scenes.Add(node);
                    }
                }
            }
        }

        public ObservableCollection<ModelViewModel> AllModels
        {
            get { return allModels; }
            // Unhooks Model_PropertyChanged from each old model's data model and, for models with
            // children, unhooks part handlers down the tree. It then hooks the new models the same
            // way. The tree items are refreshed before the property notification and the Reset
            // event, so listeners already see the new tree.
            set
            {
                if (allModels != null)
                {
                    allModels.CollectionChanged -= HandleAllModelsCollectionChanged;
                    foreach (ModelViewModel node in allModels)
                    {
                        node.NodeDeleted();
                        node.DataModel.PropertyChanged -= Model_PropertyChanged;
                        if (node.Children.Count > 0)
                        {
                            PartmodelPropertychangeevent(node, false);
                        }
                    }
                }

                allModels = value;

                if (allModels != null)
                {
                    allModels.CollectionChanged += HandleAllModelsCollectionChanged;
                    foreach (ModelViewModel node in allModels)
                    {
                        node.DataModel.PropertyChanged += Model_PropertyChanged;
                        if (node.Children.Count > 0)
                        {
                            PartmodelPropertychangeevent(node, true);
                        }
                    }
                }

                // Must come after the new collection is assigned, because the tree items are built
                // from the current model and pattern collections.
                SetCurrentModelsTreeViewModelItems();

                RaiseThisPropertyChanged(nameof(AllModels));
                RaiseAllModelsCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public ObservableCollection<PatternVm> AllPatterns
        {
            get
            {
                return _allPatterns;
            }
            // _allPatterns starts as null, so the first assignment skips the unhook step. Only the
            // AllPatternsCollectionChanged Reset event is raised here; no property change
            // notification is raised for AllPatterns.
            set
            {
                if (_allPatterns != null)
                {
                    _allPatterns.CollectionChanged -= PatternsCollectionChanged;
                    foreach (var instance in _allPatterns)
                    {
                        instance.DataModel.PropertyChanged -= PatternDataModelPropertyChanged;
                    }
                }

                _allPatterns = value;

                if (_allPatterns != null)
                {
                    _allPatterns.CollectionChanged += PatternsCollectionChanged;
                    foreach (var instance in _allPatterns)
                    {
                        instance.DataModel.PropertyChanged += PatternDataModelPropertyChanged;
                    }
                }

                SetCurrentModelsTreeViewModelItems();

                RaiseAllPatternsCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Walks a parent's children recursively. It adds or removes PartDataModelPropertyChanged
        /// on each PartViewModel's data model, depending on add. Non-part children and everything
        /// below them are skipped. Calling it with false must mirror an earlier call with true over
        /// the same tree, or handlers remain attached.
        /// </summary>
        private void PartmodelPropertychangeevent(IPartParentViewModel parent, bool add)
        {
            foreach (IBaseDataModelViewModel child in parent.Children)
            {
                if (child is PartViewModel tmp)
                {
                    if (add)
                    {
                        tmp.DataModel.PropertyChanged += PartDataModelPropertyChanged;
                    }
                    else
                    {
                        tmp.DataModel.PropertyChanged -= PartDataModelPropertyChanged;
                    }
                    // Descends only into parts that have children, so the depth of recursion
                    // equals the nesting depth of parts.
                    if (child.Children.Count > 0)
                    {
                        PartmodelPropertychangeevent(child as IPartParentViewModel, add);
                    }
                }
            }
        }

        #endregion
    }
}
