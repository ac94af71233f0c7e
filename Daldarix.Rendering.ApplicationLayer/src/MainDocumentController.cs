/*
 * Keeps a document view model's collections of node view models (models, patterns, model sets,
 * cameras, materials, decals, cut planes, backgrounds, background plates, lights, configurations)
 * in step with the project data model, on the dispatcher thread. After a load,
 * PostProjectInitialized gathers data models from the project's worlds, scenes, model sets and
 * inventory and hands them to the Set methods. Those methods build view models through the context
 * and register thumbnail binders in a dictionary keyed by data model. From then on,
 * reference-added, reference-removed and parent-change events create, delete or move single view
 * models, and asset-store mesh events coalesce into one queued polygon-count rebuild.
 * ProjectUnloading detaches those events, empties every collection and disposes the binders;
 * OnBuiltUp and OnTearingDown hook and unhook the project document's Initialized and Saved events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Daldarix.Common.Base;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.DataStore;
using Daldarix.Common.Interfaces.Forms;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.Thumbnails;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Materials;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LorbeTra.Manipulate.Manage;
using Microsoft.Practices.ObjectBuilder;
using BaseMaterialViewModel = Daldarix.Rendering.ApplicationLayer.ViewModels.Materials.BaseMaterialViewModel;

namespace Daldarix.Rendering.ApplicationLayer {

    /// <summary>
    /// Controls the document structure, content and operations.
    /// </summary>
    internal class MainDocumentController : DispatcherObject, IMainDocumentController, IBuilderAware {

        #region Dependencies

        /// <summary>
        /// Resolves every view model, thumbnail binder, provider and queue this controller uses,
        /// through Get&lt;T&gt;().
        /// </summary>
        private readonly IDocumentBaseContext context;
        private readonly DocumentViewModel documentViewModel;
        private readonly MainWindowViewModel mainWindowViewModel;
        private readonly IProjectDocument projectDocument;
        private readonly IAnimationDataProvider dataProvider;
        private readonly IDataProvider projectDataProvider;
        /// <summary>
        /// Raises ReferenceAdded, ReferenceRemoved and PropertyChanged for the project. The
        /// handlers are attached in PostProjectInitialized and detached in ProjectUnloading.
        /// </summary>
        private readonly IAnimationChanges changes;
        /// <summary>
        /// Its IsModifiedChanged event drives the " *" suffix on the project name. ProjectUnloading
        /// resets it.
        /// </summary>
        private readonly IUndoRedoManager undoRedoManager;
        /// <summary>
        /// Gives access to the asset wrapper store, whose ItemUpdated and ItemFlushed events feed
        /// the polygon-count rebuild and frame requests.
        /// </summary>
        private readonly IProjectPackageDataStoreProvider projectDataStoreProvider;
        private readonly IClipboardManager clipboardManager;
        private readonly IMaterialFileOperator _materialFileOperator;
        /// <summary>
        /// QueueFrame is called after every asset-store update or flush, whatever the handle type.
        /// </summary>
        private readonly IFrameQueueing frameQueueing;
        /// <summary>
        /// Used once the project document is initialized, to acquire the assets referenced by the
        /// project inventory.
        /// </summary>
        private readonly IProjectAssetAcquisitionManager projectAssetAcquisitionManager;
        private readonly IUiChanger uiChanger;

        #endregion Dependencies

        #region Fields

        /// <summary>
        /// One binder per data model; view models are not used as keys. AddThumbnailBinder disposes
        /// any earlier binder for the same key, removal disposes before deleting the entry, and
        /// ProjectUnloading disposes all of them and clears the map.
        /// </summary>
        private Dictionary<IBaseDataModel, DefaultBaseDataModelViewModelThumbnailBinder> _allThumbnailBinders =
            new Dictionary<IBaseDataModel, DefaultBaseDataModelViewModelThumbnailBinder>();

        /// <summary>
        /// True from the moment a RebuildDocumentPolygonCount call is queued by an asset-store
        /// event until that call starts running. While it is true, further mesh events queue
        /// nothing.
        /// </summary>
        private bool polyCountUpdateQueued;
        /// <summary>
        /// Holds the warnings object passed to PostProjectInitialized.
        /// </summary>
        private IUserWarnings _warnings;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Constructor: wire dependencies
        /// </summary>
        public MainDocumentController(
            IDocumentBaseContext context,
            IProjectDocument projectDocument,
            IAnimationDataProvider dataProvider,
            IAnimationChanges changes,
            IUndoRedoManager undoRedoManager,
            IProjectPackageDataStoreProvider projectDataStoreProvider,
            IClipboardManager clipboardManager,
            IFrameQueueing frameQueueing,
            IProjectAssetAcquisitionManager projectAssetAcquisitionManager,
            IDataProvider projectDataProvider,
            IMaterialFileOperator materialFileOperator,
            DocumentViewModel documentViewModel,
            MainWindowViewModel mainWindowViewModel,
            UiChanger uiChanger) {
            // Only stores dependencies and attaches the undo/redo handler. Project document events
            // are attached later, in OnBuiltUp.
            this.context = context;
            this.frameQueueing = frameQueueing;
            this.undoRedoManager = undoRedoManager;
            this.projectDataStoreProvider = projectDataStoreProvider;
            this.clipboardManager = clipboardManager;
            this.projectDocument = projectDocument;
            this.dataProvider = dataProvider;
            this.changes = changes;
            this.mainWindowViewModel = mainWindowViewModel;
            this.documentViewModel = documentViewModel;
            // Attached once for the controller's lifetime rather than per project. The handler
            // itself does nothing while the document has no project name.
            this.undoRedoManager.IsModifiedChanged += OnUndoRedoManagerIsModifiedChanged;
            this.projectAssetAcquisitionManager = projectAssetAcquisitionManager;
            this.projectDataProvider = projectDataProvider;
            this.uiChanger = uiChanger;
            this._materialFileOperator = materialFileOperator;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Return current document view model
        /// </summary>
        public DocumentViewModel DocumentViewModel {
            get {
                // The same instance injected at construction. The Set methods replace its
                // collections, never the view model itself.
                return documentViewModel;
            }
        }

        /// <summary>
        /// Gets the undo redo manager.
        /// </summary>
        /// <value>The undo redo manager.</value>
        public IUndoRedoManager UndoRedoManager {
            get {
                // Exposes the injected manager, whose IsModifiedChanged event is already hooked by
                // the constructor.
                return undoRedoManager;
            }
        }

        /// <summary>
        /// Gates ProjectUnloading: while false, that method returns at once. It sets this back to
        /// false after tearing the document down.
        /// </summary>
        public bool ProjectIsLoaded { get; set; }

        #endregion Properties

        #region Methods

        private void ProjectDocumentSaved(object sender, EventArgs e) {
            // Saved may be raised off the UI thread. The handler re-posts itself with the same
            // sender and arguments, and only the dispatcher-thread run does the work.
            if (!Dispatcher.CheckAccess()) {
                Dispatcher.BeginInvoke(new EventHandler<EventArgs>(ProjectDocumentSaved), sender,
                            e);
                return;
            }
            // The file name is read again after every save, so a save under a new name updates the
            // displayed path.
            documentViewModel.ProjectFilePath = projectDocument.Filename;
            string currentDisplayName = documentViewModel.ProjectName;
            // A save leaves nothing unsaved, so the modified marker added by
            // OnUndoRedoManagerIsModifiedChanged is stripped here. For example, "Car *" becomes
            // "Car". A null name is left alone.
            if (currentDisplayName != null && currentDisplayName.EndsWith(" *"))
            {
                documentViewModel.ProjectName = currentDisplayName.Replace(" *", "");
            }
        }

        private void RemoveThumbnailBinder(IBaseDataModel dataModel) {
            // Does nothing for a data model that has no binder, so callers may remove
            // unconditionally.
            if (_allThumbnailBinders.ContainsKey(dataModel)) {
                _allThumbnailBinders[dataModel].Dispose();
                _allThumbnailBinders.Remove(dataModel);
            }
        }
        private void AddThumbnailBinder(IBaseDataModel dataModel, DefaultBaseDataModelViewModelThumbnailBinder binder) {
            // Dictionary.Add throws on a duplicate key. Removing first also disposes the old
            // binder, so it stops updating a view model that is being replaced.
            if (_allThumbnailBinders.ContainsKey(dataModel)) {
                RemoveThumbnailBinder(dataModel);
            }
            _allThumbnailBinders.Add(dataModel, binder);
        }

        private BackgroundViewModel CreateBackgroundViewModel(IBackgroundDataModel dataModel) {
            // VerifyAccess throws when called off the dispatcher thread. The null-conditional
            // skips the check when the object has no dispatcher. The same guard opens each Create
            // and Set method.
            Dispatcher?.VerifyAccess();
            var vm = context.Get<BackgroundViewModel>();
            vm.DataModel = dataModel;
            var thumbnailBinder = context.Get<DefaultBaseDataModelViewModelThumbnailBinder>();
            // The view model's Texture property is watched, with the background's texture data
            // model as the thumbnail source. DataModel must already be assigned, because
            // vm.DataModel.Texture is read here.
            thumbnailBinder.Bind(vm, new string[] { "Texture" }, new IBaseDataModel[] { vm.DataModel.Texture },
                    ModelTreeType.Background);
            AddThumbnailBinder(dataModel, thumbnailBinder);
            return vm;
        }

        /// <summary>
        /// Same shape as CreateBackgroundViewModel, but the binder is tagged with the Backplate
        /// tree type.
        /// </summary>
        private BackgroundPlateViewModel CreateBackgroundPlateViewModel(IBackgroundPlateDataModel dataModel) {
            Dispatcher?.VerifyAccess();
            var vm = context.Get<BackgroundPlateViewModel>();
            vm.DataModel = dataModel;
            var thumbnailBinder = context.Get<DefaultBaseDataModelViewModelThumbnailBinder>();
            string[] backplatePropertyName = { "Texture" };
            IBaseDataModel[] backplateMemberValue = { vm.DataModel.Texture };
            thumbnailBinder.Bind(vm, backplatePropertyName, backplateMemberValue, ModelTreeType.Backplate);
            AddThumbnailBinder(dataModel, thumbnailBinder);
            return vm;
        }

        /// <summary>
        /// Generic MDL materials get a GenericMaterialViewModel, and every other material gets a
        /// MaterialViewModel. Both are then bound to one binder listening on the material's map
        /// properties and registered under the inventory data model.
        /// </summary>
        private BaseMaterialViewModel CreateMaterialViewModel(IInventoryMaterialDataModel dataModel) {
            Dispatcher?.VerifyAccess();
            BaseMaterialViewModel vm;
            if (dataModel.Material is GenericMdlMaterial) {
                var genericMaterialViewModel = context.Get<GenericMaterialViewModel>();
                genericMaterialViewModel.DataModel = dataModel;
                // The user-material sub view model is read before BuildUi. Its events are hooked
                // only after the UI has been built, and the code keeps this order: data model,
                // then UI, then event hookup.
                GenericUserMaterialViewModel genericUserMaterialViewModel = genericMaterialViewModel.GenericUserMaterialViewModel;
                genericMaterialViewModel.BuildUi();
                genericUserMaterialViewModel.HookUpEvents();
                vm = genericMaterialViewModel;
            }
            else {
                var materialViewModel = context.Get<MaterialViewModel>();
                materialViewModel.DataModel = dataModel;
                vm = materialViewModel;
            }
            var thumbnailBinder = context.Get<DefaultBaseDataModelViewModelThumbnailBinder>();

            // Sixteen property names are watched, including the texture-operation lists and
            // BumpAsDisplacement, not only the maps.
            string[] propertyNames = {  "Material",
                                        "AnisotropicMap",
                                        "BumpMap",
                                        "DiffuseMap",
                                        "SpecularMap",
                                        "MetallicMap",
                                        "RoughnessMap",
                                        "TransparencyMap",
                                        "Textures",
                                        "DiffuseTextureOperations",
                                        "SpecularTextureOperations",
                                        "TransparencyTextureOperations",
                                        "AnisotropicTextureOperations",
                                        "BumpTextureOperations",
                                        "TextureOperationsList",
                                        "BumpAsDisplacement"};

            // Seven map data models. They are neither the same count as the names above nor in the
            // same order (transparency comes before metallic here), so the two arrays are not
            // index-aligned.
            IBaseDataModel[] dataModels = { dataModel.AnisotropicMap,
                                            dataModel.BumpMap,
                                            dataModel.DiffuseMap,
                                            dataModel.SpecularMap,
                                            dataModel.TransparencyMap,
                                            dataModel.MetallicMap,
                                            dataModel.RoughnessMap};

            thumbnailBinder.Bind(vm, propertyNames, dataModels, ModelTreeType.Material);
            AddThumbnailBinder(dataModel, thumbnailBinder);
            return vm;
        }

        /// <summary>
        /// A decal's thumbnail follows its material. The decal data model's Material is the only
        /// source, and the binder uses the Material tree type.
        /// </summary>
        private DecalViewModel CreateDecalViewModel(IDecalDataModel dataModel) {
            Dispatcher?.VerifyAccess();
            var vm = context.Get<DecalViewModel>();
            vm.DataModel = dataModel;
            var thumbnailBinder = context.Get<DefaultBaseDataModelViewModelThumbnailBinder>();

            string[] propertyNames = { "Material" };
            IBaseDataModel[] dataModels = { dataModel.Material };

            thumbnailBinder.Bind(vm, propertyNames, dataModels, ModelTreeType.Material);
            AddThumbnailBinder(dataModel, thumbnailBinder);
            return vm;
        }

        /// <summary>
        /// Unlike most of the Create methods, no binder is made here. SetCutPlanes and
        /// HandleReferenceAdded attach a CutPlane binder after calling this.
        /// </summary>
        private CutPlaneViewModel CreateCutPlaneViewModel(ICutPlaneDataModel dataModel) {
            Dispatcher?.VerifyAccess();
            var vm = context.Get<CutPlaneViewModel>();
            vm.DataModel = dataModel;
            return vm;
        }

        /// <summary>
        /// No thumbnail binder is registered for model sets.
        /// </summary>
        private ModelSetNodeViewModel CreateModelSetNodeViewModel(IModelSetDataModel dataModel) {
            Dispatcher?.VerifyAccess();

            var vm = context.Get<ModelSetNodeViewModel>();
            vm.DataModel = dataModel;
            return vm;
        }

        /// <summary>
        /// Patterned model instances get PatternedInstanceVm and all others get ModelViewModel.
        /// Both are returned as ModelViewModel, and both receive part-child binders plus a Model
        /// binder with no watched properties.
        /// </summary>
        private ModelViewModel CreateModelViewModel(IModelInstanceDataModel dataModel) {
            Dispatcher?.VerifyAccess();
            // switch model type here
            var vm = dataModel is IPatternedModelInstanceDm ? context.Get<PatternedInstanceVm>() : context.Get<ModelViewModel>();
            vm.DataModel = dataModel;

            // Runs after DataModel is assigned, because it walks vm.Children. Part binders are
            // registered before the model's own binder.
            BindPartChildrenThumbnails(vm);

            var thumbnailBinder = context.Get<DefaultBaseDataModelViewModelThumbnailBinder>();
            thumbnailBinder.Bind(vm, null, null, ModelTreeType.Model);
            AddThumbnailBinder(dataModel, thumbnailBinder);
            return vm;
        }

        /// <summary>
        /// The pattern view model receives this controller's CreateModelViewModel before its data
        /// model is set. Any instance view model it creates through that delegate is therefore
        /// bound to thumbnails like a plain model.
        /// </summary>
        private PatternVm CreatePatternViewModel(IPatternInstanceDm pattern) {
            Dispatcher?.VerifyAccess();

            var viewModel = context.Get<PatternVm>();
            viewModel.CreateViewModel = CreateModelViewModel;
            viewModel.DataModel = pattern;

            return viewModel;
        }

        /// <summary>
        /// Post-order walk: a part's descendants are bound before the part itself. Only
        /// PartViewModel children are bound or descended into; other children and their subtrees
        /// are skipped. A part with children is tagged Group, and a leaf is tagged Part. For
        /// example, part A holding leaf B binds B as Part first, then A as Group.
        /// </summary>
        private void BindPartChildrenThumbnails(IBaseDataModelViewModel viewModel) {
            foreach (var childData in viewModel.Children) {
                if (childData is PartViewModel) {
                    BindPartChildrenThumbnails(childData);
                    var thumbnailBinder = context.Get<DefaultBaseDataModelViewModelThumbnailBinder>();

                    thumbnailBinder.Bind(childData, null, null,
                                                childData.Children.Any() ? ModelTreeType.Group : ModelTreeType.Part);
                    // Keyed by the part's data model, so CheckReferenceRemoved can later find and
                    // dispose it by walking the same view model tree.
                    AddThumbnailBinder(((PartViewModel)childData).DataModel, thumbnailBinder);
                }
            }
        }

        /// <summary>
        /// Cameras get a thumbnail binder with no watched properties, tagged with the Camera tree
        /// type.
        /// </summary>
        private CameraViewModel CreateCameraViewModel(ICameraDataModel dataModel) {
            Dispatcher?.VerifyAccess();
            var vm = context.Get<CameraViewModel>();
            vm.DataModel = dataModel;
            var thumbnailBinder = context.Get<DefaultBaseDataModelViewModelThumbnailBinder>();
            thumbnailBinder.Bind(vm, null, null, ModelTreeType.Camera);
            AddThumbnailBinder(dataModel, thumbnailBinder);
            return vm;
        }

        /// <summary>
        /// No thumbnail binder for configurations; the view model only wraps the data model.
        /// </summary>
        private ConfigurationViewModel CreateConfigurationViewModel(IConfigurationDataModel dataModel) {
            Dispatcher?.VerifyAccess();
            var vm = context.Get<ConfigurationViewModel>();
            vm.DataModel = dataModel;
            return vm;
        }

        /// <summary>
        /// No thumbnail binder for lights; the view model only wraps the data model.
        /// </summary>
        private LightViewModel CreateLightViewModel(ILightDataModel dataModel) {
            Dispatcher?.VerifyAccess();
            var vm = context.Get<LightViewModel>();
            vm.DataModel = dataModel;
            return vm;
        }

        /// <summary>
        /// Builds a fresh collection and replaces the old one wholesale instead of editing it. The
        /// current item is matched by reference. For backgrounds [b1, b2] with current b2,
        /// Environments holds two view models and CurrentEnvironment is b2's. If current is null or
        /// not in the list, CurrentEnvironment becomes null.
        /// </summary>
        public void SetBackgrounds(IEnumerable<IBackgroundDataModel> backgrounds, IBackgroundDataModel current) {
            Dispatcher?.VerifyAccess();
            BackgroundViewModel newCurrent = null;
            var backgroundViewModels = new System.Collections.ObjectModel.ObservableCollection<BackgroundViewModel>();
            foreach (IBackgroundDataModel data in backgrounds) {
                var vm = CreateBackgroundViewModel(data);
                backgroundViewModels.Add(vm);
                if (data == current) {
                    newCurrent = vm;
                }
            }
            documentViewModel.Environments = backgroundViewModels;
            documentViewModel.CurrentEnvironment = newCurrent;
        }

        /// <summary>
        /// Same pattern as SetBackgrounds. CurrentBackplate becomes null when current is null or
        /// absent.
        /// </summary>
        public void SetBackgroundPlates(IEnumerable<IBackgroundPlateDataModel> backgroundPlates, IBackgroundPlateDataModel current) {
            Dispatcher?.VerifyAccess();
            BackgroundPlateViewModel newCurrent = null;
            var backgroundPlateViewModels = new System.Collections.ObjectModel.ObservableCollection<BackgroundPlateViewModel>();
            foreach (IBackgroundPlateDataModel data in backgroundPlates) {
                var vm = CreateBackgroundPlateViewModel(data);
                backgroundPlateViewModels.Add(vm);
                if (data == current) {
                    newCurrent = vm;
                }
            }
            documentViewModel.BackgroundPlates = backgroundPlateViewModels;
            documentViewModel.CurrentBackplate = newCurrent;
        }

        public void SetModels(IEnumerable<IModelInstanceDataModel> modelNodes) {
            Dispatcher?.VerifyAccess();
            var vms = new System.Collections.ObjectModel.ObservableCollection<ModelViewModel>();
            // Patterned instances are skipped, so AllModels holds only plain models. Patterned
            // instances are reached through their PatternVm in AllPatterns.
            foreach (var modelDm in modelNodes.Where(model => !(model is IPatternedModelInstanceDm))) {
                var vm = CreateModelViewModel(modelDm);
                vms.Add(vm);
            }
            documentViewModel.AllModels = vms;
        }

        /// <summary>
        /// Replaces AllPatterns with one PatternVm per pattern instance. An empty input yields an
        /// empty collection.
        /// </summary>
        public void SetPatterns(IEnumerable<IPatternInstanceDm> patternInstanceDms) {
            Dispatcher?.VerifyAccess();

            var vms = new System.Collections.ObjectModel.ObservableCollection<PatternVm>();

            foreach (var pattern in patternInstanceDms) {
                var vm = CreatePatternViewModel(pattern);
                vms.Add(vm);
            }
            documentViewModel.AllPatterns = vms;
        }

        /// <summary>
        /// Unlike SetBackgrounds, a missing current falls back to the first model set. It is null
        /// only when there are none. CurrentModelSet is assigned before the ModelSets collection
        /// is.
        /// </summary>
        private void SetModelSets(IEnumerable<IModelSetDataModel> modelSetNodes, IModelSetDataModel current) {
            Dispatcher?.VerifyAccess();
            ModelSetNodeViewModel newCurrent = null;
            var vms = new System.Collections.ObjectModel.ObservableCollection<ModelSetNodeViewModel>();
            foreach (IModelSetDataModel dataIter in modelSetNodes) {
                var vm = CreateModelSetNodeViewModel(dataIter);
                if (dataIter == current) {
                    newCurrent = vm;
                }
                vms.Add(vm);
            }

            if (newCurrent != null) {
                documentViewModel.CurrentModelSet = newCurrent;
            }
            else {
                documentViewModel.CurrentModelSet = vms.FirstOrDefault();
            }
            // The collection assigned is a copy of vms built by the ObservableCollection
            // constructor, not vms itself.
            documentViewModel.ModelSets = new System.Collections.ObjectModel.ObservableCollection<ModelSetNodeViewModel>(vms);
        }

        /// <summary>
        /// Null input installs an empty collection. Otherwise two passes put multi-layer runtime
        /// materials after all others. For example, [A(multi), B, C(multi), D] yields B, D, A, C.
        /// </summary>
        public void SetMaterials(IEnumerable<IInventoryMaterialDataModel> materials, IUserWarnings warnings = null) {
            Dispatcher?.VerifyAccess();
            var vms = new System.Collections.ObjectModel.ObservableCollection<BaseMaterialViewModel>();

            if (materials != null) {
                foreach (IInventoryMaterialDataModel dataIter in materials) {
                    if (!(dataIter.Material is MultiLayerRuntimeMaterial)) {
                        var vm = CreateMaterialViewModel(dataIter);
                        vms.Add(vm);
                    }
                }
                // The collection is published after the first pass. The second pass adds to the
                // same instance, so anything bound to Materials sees the multi-layer entries
                // arrive as Add notifications.
                documentViewModel.Materials = vms;

                // Enumerates materials a second time, so the input must be re-enumerable, such as
                // a list or collection.
                foreach (IInventoryMaterialDataModel dataIter in materials) {
                    if (dataIter.Material is MultiLayerRuntimeMaterial) {
                        var vm = CreateMaterialViewModel(dataIter);
                        vms.Add(vm);
                    }
                }
            }
            documentViewModel.Materials = vms;
        }

        public void SetDecals(IEnumerable<IDecalDataModel> decals) {
            Dispatcher?.VerifyAccess();
            var vms = new System.Collections.ObjectModel.ObservableCollection<DecalViewModel>();

            // Null input installs an empty Decals collection instead of leaving the previous one.
            if (decals != null) {
                foreach (IDecalDataModel dataIter in decals) {
                    var vm = CreateDecalViewModel(dataIter);
                    vms.Add(vm);
                }
            }
            documentViewModel.Decals = vms;
        }

        public void SetCutPlanes(IEnumerable<ICutPlaneDataModel> cutPlanes) {
            Dispatcher?.VerifyAccess();
            var vms = new System.Collections.ObjectModel.ObservableCollection<CutPlaneViewModel>();

            if (cutPlanes != null) {
                // The binder is created here rather than in CreateCutPlaneViewModel and is keyed
                // by the view model's DataModel, which is the cut plane data model just assigned.
                foreach (ICutPlaneDataModel dataIter in cutPlanes) {
                    var vm = CreateCutPlaneViewModel(dataIter);
                    var thumbnailBinder = context.Get<DefaultBaseDataModelViewModelThumbnailBinder>();
                    thumbnailBinder.Bind(vm, null, null, ModelTreeType.CutPlane);
                    AddThumbnailBinder(vm.DataModel, thumbnailBinder);
                    vms.Add(vm);
                }
            }
            documentViewModel.CutPlanes = vms;
        }

        /// <summary>
        /// If the current camera is absent, the first camera becomes current. With no cameras at
        /// all, CurrentCamera is left untouched rather than set to null.
        /// </summary>
        public void SetCameras(IEnumerable<ICameraDataModel> cameraDataModels, ICameraDataModel current) {
            Dispatcher?.VerifyAccess();
            var vms = new System.Collections.ObjectModel.ObservableCollection<CameraViewModel>();
            CameraViewModel newCurrent = null;
            foreach (ICameraDataModel sceneIter in cameraDataModels) {
                var vm = CreateCameraViewModel(sceneIter);
                if (sceneIter == current) {
                    newCurrent = vm;
                }
                vms.Add(vm);
            }

            if (newCurrent != null) {
                documentViewModel.CurrentCamera = newCurrent;
            }
            else if (vms.Count > 0) {
                documentViewModel.CurrentCamera = vms[0];
            }
            documentViewModel.Cameras = vms;
        }

        public void SetConfigurations(IEnumerable<IConfigurationDataModel> configurationDataModels, IConfigurationDataModel current) {
            Dispatcher?.VerifyAccess();

            var baseName = LocalizationResources.ToolbarResources.ToolbarResource.PT_Base_Configuration_TextBlock;
            var configPlaceHolder = new ConfigurationDataModel() {
                Name = baseName, ConfigureBackground = false, ConfigureBackgroundPlate = false, ConfigureCamera = false,
                ConfigureForegroundPlate = false, ConfigureModelSet = false, ConfigureScene = false
            };

            var vms = new System.Collections.ObjectModel.ObservableCollection<ConfigurationViewModel>();
            ConfigurationViewModel newCurrent = null;

            // Only a current that matches by reference is applied. A null or absent current,
            // including the null passed by ProjectUnloading, leaves CurrentConfiguration as it
            // was.
            foreach (IConfigurationDataModel scenIter in configurationDataModels) {
                var vm = CreateConfigurationViewModel(scenIter);
                if (scenIter == current) {
                    newCurrent = vm;
                }
                vms.Add(vm);
            }
            if (newCurrent != null) {
                documentViewModel.CurrentConfiguration = newCurrent;
            }
           documentViewModel.Configurations = vms;
        }

        /// <summary>
        /// Replaces Lights with one view model per light data model. No current item is tracked for
        /// lights.
        /// </summary>
        public void SetLights(IEnumerable<ILightDataModel> lightDataModels) {
            Dispatcher?.VerifyAccess();
            var vms = new System.Collections.ObjectModel.ObservableCollection<LightViewModel>();

            foreach (ILightDataModel sceneIter in lightDataModels) {
                var vm = CreateLightViewModel(sceneIter);
                vms.Add(vm);
            }
            documentViewModel.Lights = vms;
        }


        /// <summary>
        /// Removes the view model for a data model from whichever document collection holds it. The
        /// first matching type test wins, and each branch updates polygon counts where geometry is
        /// involved. Deleting a material that is on the material clipboard also empties that
        /// clipboard.
        /// </summary>
        public void DeleteViewModelFor(IBaseDataModel dataModel) {
            Dispatcher?.VerifyAccess();
            IBaseDataModelViewModel vmToDelete = documentViewModel.FindViewModelFor(dataModel);
            if (vmToDelete == null) {
                // if there was no VM, then this is a pooled thing being returned, might not have been hooked up to a VM to begin with
                if (dataModel is IPartInstanceDataModel) {
                    // Only part instances affect the polygon count when no view model exists.
                    // Every other view-less data model returns without any change.
                    documentViewModel.UpdatePolygonCount(false);
                }
                return;
            }
            // Notified before it is taken out of its collection.
            vmToDelete.NodeDeleted();

            if (vmToDelete is ModelViewModel) {
                var modelVm = (ModelViewModel)vmToDelete;
                // Patterned instances are never placed in AllModels (see SetModels and
                // HandleReferenceAdded), so only plain models are removed from it. The document
                // polygon count is updated in both cases.
                if (!(modelVm.DataModel is IPatternedModelInstanceDm))
                {
                    documentViewModel.AllModels.Remove((ModelViewModel)vmToDelete);
                }
                documentViewModel.UpdatePolygonCount(false);
            }
            else if (vmToDelete is PatternVm) {
                documentViewModel.AllPatterns.Remove((PatternVm)vmToDelete);
            }
            else if (vmToDelete is PartViewModel) {
                var partChildToDelete = (PartViewModel)vmToDelete;
                IPartParentViewModel parent = partChildToDelete.Parent;
                // A part lives in its parent's Children, not in a document-level collection. It is
                // removed there, and then each ancestor's count is refreshed up to the root, whose
                // Parent is null.
                parent.Children.Remove(partChildToDelete);

                // now update the polygon count, this is slow we have to update the parent/grand parents all the way down
                while (parent != null) {
                    parent.UpdatePolygonCount(false);
                    parent = parent.Parent;
                }
                documentViewModel.UpdatePolygonCount(false);
            }
            else if (vmToDelete is ModelSetNodeViewModel) {
                var modelSetToDelete = (ModelSetNodeViewModel)vmToDelete;
                documentViewModel.ModelSets.Remove(modelSetToDelete);
                documentViewModel.UpdatePolygonCount(false);
            }
            else if (vmToDelete is BaseMaterialViewModel) {
                documentViewModel.Materials.Remove((BaseMaterialViewModel)vmToDelete);
            }
            else if (vmToDelete is DecalViewModel) {
                documentViewModel.Decals.Remove((DecalViewModel)vmToDelete);
            }
            else if (vmToDelete is CutPlaneViewModel) {
                documentViewModel.CutPlanes.Remove((CutPlaneViewModel)vmToDelete);
            }
            else if (vmToDelete is CameraViewModel) {
                documentViewModel.Cameras.Remove((CameraViewModel)vmToDelete);
            }
            else if (vmToDelete is ConfigurationViewModel) {
                documentViewModel.Configurations.Remove((ConfigurationViewModel)vmToDelete);
            }
            else if (vmToDelete is LightViewModel) {
                documentViewModel.Lights.Remove((LightViewModel)vmToDelete);
            }
            else if (vmToDelete is BackgroundViewModel) {
                documentViewModel.Environments.Remove((BackgroundViewModel)vmToDelete);
            }
            else if (vmToDelete is BackgroundPlateViewModel) {
                documentViewModel.BackgroundPlates.Remove((BackgroundPlateViewModel)vmToDelete);
            }

            // reset material clipboard so we don't try and paste a deleted material
            if (dataModel is IInventoryMaterialDataModel && context.Get<IAnimationDataProvider>().GetMappedDataModelDocumentToAnimation<IInventoryMaterialDataModel>(clipboardManager.GetMaterialFromClipboard()) == dataModel) {
                clipboardManager.CopyMaterialToClipboard(null);
            }
        }

        /// <summary>
        /// Hooks the asset store events and starts asset acquisition for the project inventory,
        /// with a dummy progress state so that no progress UI is involved.
        /// </summary>
        private void ProjectDocumentInitialized(object sender, EventArgs e) {
            // this is so asset wrapper store propagate events in receiving config changes
            projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.ItemUpdated +=
                AssetWrapperStoreItemUpdated;
            projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.ItemFlushed +=
                AssetWrapperStoreItemFlushed;

            projectAssetAcquisitionManager.AcquireRelevantAssets(projectDataProvider.Project.Inventory,
                false, null, new DummyProgressState());
        }

        /// <summary>
        /// Builds the data-model portions of the tree view, after the project has finished loading
        /// </summary>
        /// <param name="currents"></param>
        /// <param name="warnings"></param>
        public void PostProjectInitialized(IAnimationCurrents currents, IUserWarnings warnings) {
            // Called on the dispatcher thread once the project has loaded. Change handlers are
            // attached first, then every Set method builds its collection, then the document is
            // made current, references are resolved, re-importable models are watched, and finally
            // the polygon count is rebuilt.
            Dispatcher?.VerifyAccess();
            _warnings = warnings;
            documentViewModel.ProjectFilePath = projectDocument.Filename;
            
            changes.ReferenceAdded += ChangesReferenceAdded;
            changes.ReferenceRemoved += ChangesReferenceRemoved;
            changes.PropertyChanged += ChangesPropertyChanged;

            // The LINQ queries are deferred. Each one is enumerated only when its Set method loops
            // over it.
            var allModelDms = dataProvider.Project.Worlds.SelectMany(world => world.ModelSets, (world, modelSet) => new { world, modelSet })
                .SelectMany(a => a.modelSet.Models, (a, model) => model);

            // Scene props are model instances too. They are concatenated with the model-set models
            // below into a single AllModels collection.
            var allPropDms = dataProvider.Project.Worlds.SelectMany(world => world.Scenes, (world, scene) => new { world, scene })
                .SelectMany(a => a.scene.Props, (a, prop) => prop);

            // Model sets from every world are flattened together, so the current-model-set
            // fallback picks the first set of the first world that has any.
            var allModelSetDms = dataProvider.Project.Worlds.SelectMany(world => world.ModelSets, (world, modelSet) => modelSet);

            var allPatternDms = dataProvider.Project.Worlds.SelectMany(world => world.ModelSets, (world, modelSet) => new { world, modelSet })
                .SelectMany(a => a.modelSet.Patterns, (a, pattern) => pattern);

            SetModels(allModelDms.Concat(allPropDms));
            SetPatterns(allPatternDms);
            SetModelSets(allModelSetDms, currents.CurrentModelSet);
            var allCameraDms = dataProvider.Project.Worlds.SelectMany(world => world.Cameras, (world, camera) => camera);
            SetCameras(allCameraDms, currents.CurrentCamera);
            // When the condition is false, SetMaterials receives null and installs an empty
            // Materials collection.
            SetMaterials(dataProvider.Project.Worlds != null ? dataProvider.Project.Inventory.Materials : null, warnings);

            var allDecalDms = dataProvider.Project.Worlds.SelectMany(world => world.ModelSets, (world, modelSet) => new { world, modelSet })
                .SelectMany(a => a.modelSet.Decals, (a, decal) => decal);

            SetDecals(allDecalDms);

            var allCutPlaneDms = dataProvider.Project.Worlds.SelectMany(world => world.ModelSets, (world, modelSet) => new { world, modelSet })
                .SelectMany(a => a.modelSet.CutPlanes, (a, cutPlane) => cutPlane);

            SetCutPlanes(allCutPlaneDms);

            var allBackgroundDms = dataProvider.Project.Worlds.SelectMany(world => world.Scenes, (world, scene) => new { world, scene })
                    .SelectMany(a => a.scene.Backgrounds, (a, background) => background);

            SetBackgrounds(allBackgroundDms, currents.CurrentBackground);
            var allBackplateDms = dataProvider.Project.Worlds.SelectMany(world => world.Scenes, (world, scene) => new { world, scene })
                    .SelectMany(a => a.scene.BackgroundPlates, (a, backgroundPlate) => backgroundPlate);
            SetBackgroundPlates(allBackplateDms, currents.CurrentBackgroundPlate);
            // Lights are nested two levels below scenes, in light sets, so the query flattens
            // scenes, then light sets, then lights.
            var allLightDms = dataProvider.Project.Worlds.SelectMany(world => world.Scenes, (world, scene) => new { world, scene })
                    .SelectMany(a => a.scene.LightSets, (a, lightSet) => new { a, lightSet })
                    .SelectMany(a => a.lightSet.Lights, (a, light) => light);

            SetLights(allLightDms);
            
            // Configurations come from the project itself, not from its worlds.
            var allConfigDms = dataProvider.Project.Configurations;
            SetConfigurations(allConfigDms, currents.CurrentConfiguration);

            // Set only after every collection is filled, so the main window picks up a fully built
            // document.
            mainWindowViewModel.CurrentDocument = documentViewModel;

            // for items where we have to split custom data and dm into different dms, we resolve references here
            documentViewModel.ResolveAllReferences();

            // watch any re-importable model Dms that are part of the project.
            foreach (ModelViewModel meshFileVM in documentViewModel.AllModels) {
                // Only AllModels is walked, so patterned instances loaded here are not watched;
                // those added later through HandleReferenceAdded are.
                documentViewModel.StartWatchingReImportableModel(meshFileVM.DataModel);
            }
            // Each load opens on the Library tab with the search cleared.
            documentViewModel.CurrentTab = DocumentViewTabs.LibraryTab;
            documentViewModel.ClearSearch();
            // this is so asset wrapper store propagate events in receiving config changes
            projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.ItemUpdated +=
                AssetWrapperStoreItemUpdated;
            projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.ItemFlushed +=
                AssetWrapperStoreItemFlushed;
            // A direct call on the dispatcher thread that runs immediately. It also clears
            // polyCountUpdateQueued, in case an asset event queued a rebuild during loading.
            RebuildDocumentPolygonCount(); 
        }

        /// <summary>
        /// Reacts only to a part instance's Parent changing. It moves the part's view model to the
        /// view model of its new data parent, or back onto the owning model when the parent becomes
        /// null. On Apply it records where the part sat; on Undo it reinserts the part at that
        /// recorded position.
        /// </summary>
        private void ChangesPropertyChanged(object sender, Common.DataModel.Project.DataModelPropertyChangedEventArgs e) {
            if (e.DataModel is IPartInstanceDataModel && e.PropertyName == "Parent") {
                //removal of a part from a parent
                var child = e.DataModel as IPartInstanceDataModel;
                // A part with no view model is ignored. The cast throws if the found view model is
                // not a PartViewModel.
                var oddPartVm = (PartViewModel) documentViewModel.FindViewModelFor(child);
                if (oddPartVm == null) {
                    return;
                }
                var referenceModel = (ModelViewModel) documentViewModel.FindViewModelFor(child.Model);
                // Without a view model for the owning model nothing changes, so parts of models
                // not shown in the tree are not moved.
                if (referenceModel != null) {
                    //we never want to drag a child from one model vm to another, post undo refactor. Reparenting is the only thing that should be done
                    if (child.Parent != ((IBaseDataModelWrapper)oddPartVm.Parent).BaseDataModel)
                    {
                        // if we are going to move the model, stuff the sibling it was before if it was not the end
                        if (e.ChangeType == ChangeType.Apply)
                        {
                            IPartParentViewModel sibling = null;
                            // Enumerates a snapshot list of the old parent's children, starting
                            // from this part. The element the enumerator returns first becomes the
                            // insert target; it stays null when the enumerator yields nothing.
                            using (var siblingEnumerator = ((IBaseDataModelViewModel)oddPartVm.Parent).Children.ToList().GetEnumeratorFrom(oddPartVm))
                            {
                                if (siblingEnumerator.MoveNext())
                                {
                                    sibling = (IPartParentViewModel)siblingEnumerator.Current;
                                }
                            }
                            // Stores the part and its insert target's data model, pushed so that a
                            // later Undo of this move can pop it.
                            var data = new ListUndoHistoryData(oddPartVm.BaseDataModel, sibling != null ? ((IBaseDataModelWrapper) sibling).BaseDataModel : null);
                            oddPartVm.UndoPositionStack.Push(data);
                        }
                        IBaseDataModelViewModel newParent = null;
                        //parent is null, when being removed from a jointed model only. In this case, we want to put the part back
                        //on the model, in the same formation it was before it was added to the joint
                        if (child.Parent == null) {
                            newParent = referenceModel;
                        }
                        else {
                            newParent = documentViewModel.FindViewModelFor(child.Parent);
                        }

                        if (newParent != null) {
                            //if this part being added has an item in its insert target stack, use that
                            //adding the part back to the joints list, at the same location it was before
                            if (e.ChangeType == ChangeType.Undo && oddPartVm.UndoPositionStack.Any())
                            {
                                var undoData = oddPartVm.UndoPositionStack.Pop();
                                if (undoData.InsertTarget == null)
                                {
                                    newParent.Children.Add(oddPartVm);
                                }
                                else
                                {
                                    // The target is matched by Name and Guid, not by reference.
                                    // SingleOrDefault throws if more than one child matches both.
                                    var targetOfInsert = newParent.Children.SingleOrDefault(pvm => pvm.Name == undoData.InsertTarget.Name && ((IBaseDataModelWrapper) pvm).BaseDataModel.Guid == undoData.InsertTarget.Guid);
                                    if (targetOfInsert != null)
                                    {
                                        // Insert at the target's index puts the part directly
                                        // before it. For children [P1, P2, P3] with target P3, the
                                        // index is 2 and the result is [P1, P2, part, P3]. The
                                        // cast requires Children to be a Collection of view models
                                        // at runtime.
                                        var index = newParent.Children.ToList().IndexOf(targetOfInsert);
                                        ((System.Collections.ObjectModel.Collection<IBaseDataModelViewModel>)newParent.Children).Insert(index, oddPartVm);
                                    }
                                    else
                                    {
                                        newParent.Children.Add(oddPartVm);                                        
                                    }

                                }
                            }
                            else
                            {
                                newParent.Children.Add(oddPartVm);
                            }
                        }

                        // The part is removed from its old parent only after being added to the
                        // new one. If no new parent was found, it is still removed and its Parent
                        // ends up null.
                        var currentParent = oddPartVm.Parent;
                        if (currentParent != null && currentParent.Children.Contains(oddPartVm)) {
                            currentParent.Children.Remove(oddPartVm);
                        }

                        // Becomes null when the new parent view model does not implement
                        // IPartParentViewModel.
                        oddPartVm.Parent = newParent as IPartParentViewModel;                        
                    }
                    else
                    {
                        // The data and view parents already agree, so the part is only re-added if
                        // it had dropped out of that parent's Children.
                        if (!oddPartVm.Parent.Children.Contains(oddPartVm)) {
                            oddPartVm.Parent.Children.Add(oddPartVm);
                        }
                    }
                }
            }
        }

        private int FindIndexOfChildInParent(IPartInstanceDataModel parent, IPartInstanceDataModel child) {
            // Returns the zero-based position of child among the parent's child joints, compared
            // by reference, or -1 when it is not found.
            return parent.GetChildJoints().ToList().FindIndex(x => x == child);
        }

        /// <summary>
        /// Clears the document back to an empty state on the dispatcher thread. Handlers are
        /// detached first so no change or asset event edits the collections while they are reset,
        /// and binders are disposed only after the view models holding them are gone.
        /// </summary>
        public void ProjectUnloading() {
            Dispatcher?.VerifyAccess();

            if (ProjectIsLoaded == false) {
                return;
            }

            changes.ReferenceAdded -= ChangesReferenceAdded;
            changes.ReferenceRemoved -= ChangesReferenceRemoved;
            changes.PropertyChanged -= ChangesPropertyChanged;
            projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.ItemUpdated -=
                AssetWrapperStoreItemUpdated;
            projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.ItemFlushed -=
                AssetWrapperStoreItemFlushed;

            // Either lookup result may be null; the null-conditional skips the reset then.
            var provider = context.Get<FollowableViewModelProvider>();
            provider?.ResetEvents();

            documentViewModel.ModelsTreeViewModel.Items = null;

            // Each Set call with an empty list installs an empty collection. The current items
            // then differ by method: the model set, background and background plate become null,
            // while the current camera and configuration keep their previous values.
            SetModels(new List<IModelInstanceDataModel>());
            SetPatterns(new List<IPatternInstanceDm>());
            SetModelSets(new List<IModelSetDataModel>(), null);
            SetCameras(new List<ICameraDataModel>(), null);
            SetConfigurations(new List<IConfigurationDataModel>(), null);
            SetMaterials(new List<IInventoryMaterialDataModel>(), null);
            SetDecals(new List<IDecalDataModel>());
            SetCutPlanes(new List<ICutPlaneDataModel>());
            SetBackgrounds(new List<IBackgroundDataModel>(), null);
            SetBackgroundPlates(new List<IBackgroundPlateDataModel>(), null);
            SetLights(new List<ILightDataModel>());
            documentViewModel.SetSelectedItems(new System.Collections.ArrayList());
            documentViewModel.ClearSearch();
            undoRedoManager.Reset();
            // This clears the system clipboard through WPF, separately from the material clipboard
            // kept by clipboardManager.
            Clipboard.Clear();
            // The empty Set calls above registered no new binders, so every binder still in the
            // map belongs to the unloaded project and is disposed here.
            foreach (var binder in _allThumbnailBinders.Values) {
                binder.Dispose();
            }
            _allThumbnailBinders.Clear();
            var thumbnailQueue = context.Get<IThumbnailQueue<IBaseDataModel>>();
            // Flushes any pending thumbnail work for data models of the unloaded project.
            thumbnailQueue?.Flush();
            ProjectIsLoaded = false;
            documentViewModel.IsLoaded = false;
        }

        private void ChangesReferenceAdded(object sender, Common.DataModel.Project.ReferenceAddedEventArgs e) {
            // Only data references produce view models; other reference kinds are ignored before
            // any thread check.
            if (!e.IsDataReference) {
                return;
            }
            if (!Dispatcher.CheckAccess()) {
                // Re-posted to the dispatcher when raised on another thread. The view model
                // collections are touched only on the dispatcher thread.
                Dispatcher.BeginInvoke(new EventHandler<Common.DataModel.Project.ReferenceAddedEventArgs>(ChangesReferenceAdded), sender, e);
                return;
            }
            Dispatcher?.VerifyAccess();
            HandleReferenceAdded(e.Referent);
        }

        /// <summary>
        /// Tests the added data model's type in a fixed order. The first match creates or binds its
        /// view model, adds it to the matching document collection and returns, so a data model
        /// implementing several interfaces is handled only as the earliest one.
        /// </summary>
        private void HandleReferenceAdded(IBaseDataModel insertedDataModel) {
            {
                if (insertedDataModel is ICameraDataModel) {
                    var toAdd = CreateCameraViewModel((ICameraDataModel)insertedDataModel);
                    documentViewModel.Cameras.Add(toAdd);
                    return;
                }
            }
            {
                if (insertedDataModel is ILightDataModel) {
                    var toAdd = CreateLightViewModel((ILightDataModel)insertedDataModel);
                    documentViewModel.Lights.Add(toAdd);
                    return;
                }
            }
            {
                var modelInstance = insertedDataModel as IModelInstanceDataModel;
                if (modelInstance != null) {
                    var vm = CreateModelViewModel(modelInstance);
                    if (!(modelInstance is IPatternedModelInstanceDm))
                    {
                        // Patterned instances get a view model and binders but, as in SetModels,
                        // stay out of AllModels.
                        documentViewModel.AllModels.Add(vm);
                    }
                    // The new model's own count is computed with true, and the document total is
                    // then refreshed with false.
                    vm.UpdatePolygonCount(true);
                    documentViewModel.UpdatePolygonCount(false);
                    documentViewModel.StartWatchingReImportableModel((IModelInstanceDataModel)insertedDataModel);
                    return;
                }
            }

            {
                var dm = insertedDataModel as IPatternInstanceDm;
                if (dm != null) {
                    documentViewModel.AllPatterns.Add(CreatePatternViewModel(dm));
                    return;
                }
            }

            {
                if (insertedDataModel is IModelSetDataModel) {
                    var vm = CreateModelSetNodeViewModel((IModelSetDataModel)insertedDataModel);
                    documentViewModel.ModelSets.Add(vm);
                    // A newly added model set becomes the current one at once.
                    documentViewModel.CurrentModelSet = vm;
                    return;
                }
            }

            {
                // The part's view model is expected to exist already, found through the model's
                // view model tree. This branch only attaches thumbnails and updates counts. When
                // the owning model has no view model, the branch does not return and the remaining
                // type checks run.
                if (insertedDataModel is IPartInstanceDataModel) {
                    var newPart = (IPartInstanceDataModel)insertedDataModel;
                    var isChildOfModel = documentViewModel.FindViewModelFor(newPart.Model) as ModelViewModel;
                    if (isChildOfModel != null) {
                        var partVm = documentViewModel.FindViewModelFor(newPart) as PartViewModel;
                        if (partVm == null) {
                            // The owning model's view model exists, but the part's view model does
                            // not, so this throws rather than leaving a part unbound.
                            throw new Exception(string.Format("Could not find ViewModel for Part: {0}", newPart.Name));
                        }
                        // The descendants are bound first. The part itself is then always tagged
                        // Part, even if it has children, whereas BindPartChildrenThumbnails tags
                        // such a part Group.
                        BindPartChildrenThumbnails(partVm);

                        var thumbnailBinder = context.Get<DefaultBaseDataModelViewModelThumbnailBinder>();
                        thumbnailBinder.Bind(partVm, null, null,
                                                    ModelTreeType.Part);
                        AddThumbnailBinder(newPart, thumbnailBinder);

                        partVm.UpdatePolygonCount(true);
                        IPartParentViewModel parentPart  = partVm.Parent;
                        // Walks up from the part's parent to the root, refreshing each ancestor's
                        // count, as DeleteViewModelFor does on removal.
                        while(parentPart != null) {
                            parentPart.UpdatePolygonCount(false);
                            parentPart = parentPart.Parent;
                        }
                        documentViewModel.UpdatePolygonCount(false);
                        return;
                    }
                }
            }

            {
                if (insertedDataModel is IBackgroundDataModel) {
                    var toAdd = CreateBackgroundViewModel((IBackgroundDataModel)insertedDataModel);
                    documentViewModel.Environments.Add(toAdd);
                    return;
                }
            }

            {
                if (insertedDataModel is IBackgroundPlateDataModel) {
                    var toAdd = CreateBackgroundPlateViewModel((IBackgroundPlateDataModel)insertedDataModel);
                    documentViewModel.BackgroundPlates.Add(toAdd);
                    return;
                }
            }

            {
                if (insertedDataModel is IInventoryMaterialDataModel) {
                    var toAdd = CreateMaterialViewModel((IInventoryMaterialDataModel)insertedDataModel);
                    documentViewModel.Materials.Add(toAdd);
                    return;
                }
            }

            {
                if (insertedDataModel is IDecalDataModel) {
                    var toAdd = CreateDecalViewModel((IDecalDataModel)insertedDataModel);
                    documentViewModel.Decals.Add(toAdd);
                    return;
                }
            }

            {
                if (insertedDataModel is ICutPlaneDataModel) {
                    var toAdd = CreateCutPlaneViewModel((ICutPlaneDataModel)insertedDataModel);
                    // As in SetCutPlanes, the cut plane's binder is attached here because
                    // CreateCutPlaneViewModel makes none.
                    var thumbnailBinder = context.Get<DefaultBaseDataModelViewModelThumbnailBinder>();
                    thumbnailBinder.Bind(toAdd, null, null, ModelTreeType.CutPlane);
                    AddThumbnailBinder(toAdd.DataModel, thumbnailBinder);
                    documentViewModel.CutPlanes.Add(toAdd);
                    return;
                }
            }

            {
                // The last check, so it has no return after it. A data model matching none of the
                // types above gets no view model.
                if (insertedDataModel is IConfigurationDataModel) {
                    var toAdd = CreateConfigurationViewModel((IConfigurationDataModel)insertedDataModel);
                    documentViewModel.Configurations.Add(toAdd);
                }
            }
        }

        private void ChangesReferenceRemoved(object sender, Common.DataModel.Project.ReferenceRemovedEventArgs e) {
            if (!e.IsDataReference) {
                return;
            }
            // Same dispatcher marshalling as ChangesReferenceAdded.
            if (!Dispatcher.CheckAccess()) {
                Dispatcher.BeginInvoke(new EventHandler<Common.DataModel.Project.ReferenceRemovedEventArgs>(ChangesReferenceRemoved), sender, e);
                return;
            }
            Dispatcher?.VerifyAccess();
            CheckReferenceRemoved(e.Referent);
        }

        /// <summary>
        /// Disposes the removed data model's thumbnail binders, then deletes its view model.
        /// Binders are removed first, while FindViewModelFor still returns the view model whose
        /// subtree must be walked.
        /// </summary>
        private void CheckReferenceRemoved(IBaseDataModel dataModel) {
            Dispatcher?.VerifyAccess();

            // A model or part may own nested parts, each with its own binder, so the whole view
            // model subtree is walked. Other kinds hold a single binder under their own key.
            if (dataModel is IPartInstanceDataModel || dataModel is IModelInstanceDataModel) {
                var viewModel = documentViewModel.FindViewModelFor(dataModel);
                if (viewModel != null) {
                    RemoveThumbnailBinderForPart(viewModel);
                }
                else {
                    // With no view model to walk, only a binder registered directly under this
                    // data model is removed.
                    RemoveThumbnailBinder(dataModel);
                }
            }
            else {
                RemoveThumbnailBinder(dataModel);
            }

            DeleteViewModelFor(dataModel);
        }

        /// <summary>
        /// Post-order: children are handled before the node itself. Only Part and Model view models
        /// have binder keys removed, but the children of any other node are still visited.
        /// </summary>
        private void RemoveThumbnailBinderForPart(IBaseDataModelViewModel dataModelViewModel) {
            foreach (IBaseDataModelViewModel child in dataModelViewModel.Children) {
                RemoveThumbnailBinderForPart(child);
            }
            if (dataModelViewModel is PartViewModel) {
                RemoveThumbnailBinder(((PartViewModel)dataModelViewModel).DataModel);
            }
            else if (dataModelViewModel is ModelViewModel) {
                RemoveThumbnailBinder(((ModelViewModel)dataModelViewModel).DataModel);
            }
        }

        private void AssetWrapperStoreItemUpdated(object sender, DataStoreEventArgs<IAssetHandleDataModel> e) {
            if (e.Key != null && e.Key.AssetHandle is Common.Asset.Asset.MeshHandle) {
                // The flag collapses a burst of mesh-handle updates into one queued rebuild. The
                // first event sets it and queues the rebuild, later events skip, and
                // RebuildDocumentPolygonCount clears the flag when it runs.
                if (!polyCountUpdateQueued) {
                    // The flag is set before BeginInvoke, so a rebuild that runs at once on an idle
                    // dispatcher clears it after it is set and the next mesh event queues a new one.
                    polyCountUpdateQueued = true;
                    //Throttle polygon count update to UI thread speed
                    //This executes just after all queued things are done. Multiple calls to this are queued up
                    //together and a single instance runs after the prior queued items run.
                    Dispatcher.BeginInvoke((VoidDelegate)RebuildDocumentPolygonCount);
                }
            }
            // A frame is requested for every asset-store update, whether or not it involves a
            // mesh.
            frameQueueing.QueueFrame();
        }

        /// <summary>
        /// Same coalescing as AssetWrapperStoreItemUpdated, for flushed asset handles.
        /// </summary>
        private void AssetWrapperStoreItemFlushed(object sender, DataStoreEventArgs<IAssetHandleDataModel> e) {
            if (e.Key != null && e.Key.AssetHandle is Common.Asset.Asset.MeshHandle) {
                if (!polyCountUpdateQueued) {
                    polyCountUpdateQueued = true;
                    //Throttle polygon count update to UI thread speed
                    //This executes just after all queued things are done. Multiple calls to this are queued up
                    //together and a single instance runs after the prior queued items run.
                    Dispatcher.BeginInvoke((VoidDelegate)RebuildDocumentPolygonCount);
                }
            }
            // As with updates, every flush requests a frame.
            frameQueueing.QueueFrame();
        }

        private void RebuildDocumentPolygonCount() {
            // Called directly from the load path and queued from the asset handlers. Any call that
            // arrives off the dispatcher thread is re-posted rather than run in place.
            if (!Dispatcher.CheckAccess()) {
                Dispatcher.BeginInvoke((VoidDelegate)RebuildDocumentPolygonCount);
                return;
            }

            // Cleared before the count is recomputed, so a mesh event raised during the update can
            // queue a new rebuild rather than being dropped.
            polyCountUpdateQueued = false;

            if (documentViewModel != null) {
                documentViewModel.UpdatePolygonCount(true);
            }
        }

        /// <summary>
        /// Keeps the " *" modified marker in step with the undo/redo state. For example, "Car"
        /// becomes "Car *" when the state turns modified and returns to "Car" when it turns
        /// unmodified. The suffix is never doubled, and a null project name is left alone.
        /// </summary>
        private void OnUndoRedoManagerIsModifiedChanged(object sender, UndoRedoModifiedEventArgs e) {
            if (!Dispatcher.CheckAccess()) {
                Dispatcher.BeginInvoke(new EventHandler<UndoRedoModifiedEventArgs>(OnUndoRedoManagerIsModifiedChanged), sender, e);
                return;
            }

            // Before a project is named there is nothing to mark, so the event is ignored.
            if (DocumentViewModel == null || DocumentViewModel.ProjectName == null) {
                return;
            }

            var newProjectName = DocumentViewModel.ProjectName;
            if (e.NewValue) {
                if (!newProjectName.EndsWith(" *")) {
                    newProjectName += " *";
                }
            }
            else {
                if (newProjectName.EndsWith(" *")) {
                    newProjectName = newProjectName.Replace(" *", "");
                }
            }
            DocumentViewModel.ProjectName = newProjectName;
        }

        /// <summary>
        /// Called once the object builder has finished building this controller. Project document
        /// events are attached here rather than in the constructor, and OnTearingDown detaches the
        /// same two.
        /// </summary>
        public void OnBuiltUp(string id) {
            projectDocument.Initialized += ProjectDocumentInitialized;
            projectDocument.Saved += ProjectDocumentSaved;
        }

        /// <summary>
        /// Switches every registered binder between the original thumbnail and the default one.
        /// Binders created later are not switched by this call.
        /// </summary>
        public void OnEnableLiveThumbnailUpdateChanged(bool enabled) {
            foreach (var binder in _allThumbnailBinders.Values) {
                if (enabled) {
                    binder.ShowOriginalThumbnail();
                }
                else {
                    binder.ShowDefaultThumbnail();
                }
            }
        }

        /// <summary>
        /// Reverses OnBuiltUp. The undo/redo subscription made in the constructor is not affected.
        /// </summary>
        public void OnTearingDown() {
            projectDocument.Initialized -= ProjectDocumentInitialized;
            projectDocument.Saved -= ProjectDocumentSaved;
        }

        #endregion Methods
    }
}
