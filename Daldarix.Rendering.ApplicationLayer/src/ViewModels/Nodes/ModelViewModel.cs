/*
 * Wraps one model instance data model as the root node of a scene tree and builds a tree of part
 * view models under it. Assigning DataModel is the entry point: it binds the physics view model,
 * subscribes to the model's property and part-collection events, builds the root part view models
 * and derives the tessellation values from them. Later part additions arrive through
 * PartsCollectionChanged and are placed under their parent at their sibling index. Edits go
 * through the changer, and edits that touch several parts are grouped in composite commands.
 * Cached flags and the polygon count are reset or recomputed when events arrive, and Dispose
 * removes the two event handlers.
 */
namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Input;
    using Daldarix.Common.Base.General;
    using Daldarix.Common.Base.GeometryMath;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.DataModels.Interfaces;
    using Daldarix.Common.DataModel.DataProvider;
    using Daldarix.Common.DataModel.Interfaces;
    using Daldarix.Common.DataModel.Manage;
    using Daldarix.Common.DataModel.Manipulate;
    using Daldarix.Common.DataModel.TransformHierarchy;
    using Daldarix.Common.DataModel.ViewModels;
    using Daldarix.Common.Graphics.Direct3DWrapper;
    using Daldarix.Common.Interfaces;
    using Daldarix.Common.Interfaces.Progress;
    using Daldarix.Common.Interfaces.System;
    using Daldarix.Common.Interfaces.Thumbnail;
    using Daldarix.Common.Interfaces.Threading;
    using Daldarix.Common.Interfaces.UI;
    using Daldarix.ObjectPanarchy.Panarchy;
    using Daldarix.Presentation.BasicControls;
    using Daldarix.Presentation.BasicControls.TreeView;
    using Daldarix.Rendering.ApplicationLayer.Controllers;
    using Daldarix.LorbeTra.Manipulate.Interfaces;

    /// <summary>
    /// Scene-tree node for a model instance: the root of its part tree. Edits go through the
    /// changer, so they land in the undo history.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DebuggerDisplay("ModelViewModel: {DataModel.ToString()}")]
    public class ModelViewModel : AnimatableViewModel<IModelInstanceDataModel>, IModelViewModel, IListUndoHistory
    {
        /// <summary>
        /// Supplies the physics and part view models, which this class then binds to their data
        /// models.
        /// </summary>
        private readonly IContext context;
        private readonly IModelHelpers modelHelpers;
        /// <summary>
        /// Used only by AutoSize.
        /// </summary>
        private readonly IModelScaleOperator modelScaleOperator;
        /// <summary>
        /// Maps this model to its document counterpart before scaling, grouping or moving parts.
        /// </summary>
        private readonly IAnimationDataProvider animationDataProvider;
        private readonly ICameraFocusManager cameraFocusManager;
        private readonly IClipboardManager clipboardManager;

        /// <summary>
        /// Stays null until DataModel is first assigned.
        /// </summary>
        private IModelPhysicsViewModel modelPhysicsViewModel;
        /// <summary>
        /// Holds the sum of the direct part children's PolygonCount. It is set by
        /// BuildPartViewModels and UpdatePolygonCount and is not recomputed when
        /// PartsCollectionChanged adds a part.
        /// </summary>
        private int polygonCount;
        private bool isExpanded;
        private bool isSelected;
        private bool doGenerateThumbnail;
        private bool applyChildChangesToThumbnail;
        private bool isMatch;
        /// <summary>
        /// Null means the value has not been computed. ChildrenChanged and an Active change reset
        /// it to null so the next read recomputes it.
        /// </summary>
        private bool? isPartiallyVisible;
        /// <summary>
        /// Null means the value has not been computed yet. After the first read it changes only
        /// through the setter.
        /// </summary>
        private bool? hasShadowCatcherChild;
        private bool isFadedShadowCatcher;
        /// <summary>
        /// Both tessellation values are derived from the parts in SetTessellationValuesForModel and
        /// have no independent source.
        /// </summary>
        private double tessellationQuality;
        private bool isTessellationAvailable;

        /// <summary>
        /// Each command is created on the first read of its property and reused after that.
        /// </summary>
        private RelayCommand hideCommand;
        private RelayCommand showCommand;
        private RelayCommand showAllPartsCommand;
        private RelayCommand createNewGroupCommand;
        private RelayCommand movePartsToGroupCommand;
        private ICommand reorderPartsCommand;
        private RelayCommand resetCommand;
        private RelayCommand snapToGroundCommand;
        private RelayCommand centerCommand;
        private RelayCommand autoSizeCommand;
        private RelayCommand centerPivotPointCommand;
        private RelayCommand centerPivotPointInEnvironmentCommand;
        private RelayCommand freezeTransformCommand;
        private RelayCommand pasteMaterialCommand;

        public ModelViewModel(IUiChanger changer,
                              IProgressManager progressManager,
                              IModelHelpers modelHelpers,
                              IContext context,
                              IProjectPackageDataStoreProvider projectDataStoreProvider,
                              ICurrentViewportContextProvider currentViewportContextProvider,
                              IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
                              IUserSettings userSettings,
                              IComposerProductSettings productSettings,
                              IUiPositionChanger positionChanger,
                              IAnimationAssetAccessor animationAssetAccessor,
                              IModelScaleOperator modelScaleOperator,
                              IAnimationDataProvider animationDataProvider,
                              ICameraFocusManager cameraFocusManager,
                              IDeveloperSettings developerSettings,
                              FollowableViewModelProvider followableViewModelProvider,
                              IVehicleBuilder vehicleBuilder,
                              IFileDialogManager fileDialogManager,
                              ILongJobManager longJobManager,
                              IClipboardManager clipboardManager,
                              IMainWindowController mainWindowController,
                              INotifications notifications)
            : base(changer, projectDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue,
                   userSettings, positionChanger, animationAssetAccessor, developerSettings, followableViewModelProvider, productSettings)
        {
            this.context = context;
            this.modelHelpers = modelHelpers;
            this.modelScaleOperator = modelScaleOperator;
            this.animationDataProvider = animationDataProvider;
            this.cameraFocusManager = cameraFocusManager;
            this.clipboardManager = clipboardManager;

            // The tree type is set at construction, before any data model is bound.
            SetModelTreeType();
        }

        #region IBaseDataModelWrapper

        /// <summary>
        /// Binds the view model to the model and builds the part tree under it: one part view
        /// model per root part, each of which builds its own children.
        /// </summary>
        public override IModelInstanceDataModel DataModel
        {
            get { return base.DataModel; }
            set
            {
                // The base property is assigned first because every later DataModel read in this
                // setter returns base.DataModel.
                base.DataModel = value;

                // The physics view model wraps the same model instance as this node.
                modelPhysicsViewModel = context.Get<ModelPhysicsViewModel>();
                ((ModelPhysicsViewModel)modelPhysicsViewModel).DataModel = value;

                // These are the two handlers that Dispose removes again.
                DataModel.PropertyChanged += ModelDataModelPropertyChanged;
                DataModel.Parts.CollectionChanged += PartsCollectionChanged;

                // The tree must be built before the tessellation values are derived, because
                // SetTessellationValuesForModel reads AllParts. With no part view models it would
                // report tessellation unavailable and a quality of 0.
                BuildPartViewModels();
                SetTessellationValuesForModel();
            }
        }

        /// <summary>
        /// This method and GetModel both return the bound model instance.
        /// </summary>
        public IBaseDataModel GetDataModelInstance()
        {
            return DataModel;
        }

        public IBaseDataModel GetModel()
        {
            return DataModel;
        }

        #endregion

        #region Part tree

        /// <summary>
        /// Every part view model below this model, depth first.
        /// </summary>
        public IEnumerable<PartViewModel> AllParts
        {
            // GetSelfAndDescendents yields this model first, and OfType drops it, leaving only the
            // parts in pre-order.
            get { return GetSelfAndDescendents().OfType<PartViewModel>(); }
        }

        /// <summary>
        /// A null parent marks this node as the top of the part tree.
        /// </summary>
        public IPartParentViewModel Parent => null;

        /// <summary>
        /// Looks through this model's tree for the view model that wraps the given part instance.
        /// Returns null when the part is not below this model.
        /// </summary>
        public IPartParentViewModel SearchViewModelForPartViewModel(IPartInstanceDataModel partInstanceDataModel)
        {
            // Matches by reference in a linear walk over the whole tree, so each call costs time
            // proportional to the number of parts. The walk includes this model node itself.
            return GetSelfAndDescendents().FirstOrDefault(vm => vm.BaseDataModel == partInstanceDataModel);
        }

        /// <summary>
        /// Creates the view model of a root part (or returns the one that already wraps it) and
        /// adds it under this model, at the given index or at the end.
        /// </summary>
        public PartViewModel CreateAndAddPartViewModel(IPartInstanceDataModel partInstance,
            Dictionary<IPositionableDataModel, List<IPartInstanceDataModel>> dmChildrenCache, int index = -1)
        {
            // SingleOrDefault throws when two children wrap the same part instance, so at most one
            // view model per part is allowed. An existing view model is returned where it is and
            // is not moved to the index.
            var existing = children.SingleOrDefault(p => p.BaseDataModel == partInstance) as PartViewModel;

            if (existing == null)
            {
                existing = context.Get<PartViewModel>();
                // BuildPartViewModels passes the shared parent-to-children map here, and
                // PartsCollectionChanged passes null.
                existing.SetDataModelBulk(partInstance, dmChildrenCache);
                // The parent link and the expanded state are set before the view model enters the
                // children collection. The expanded state comes from the part's
                // UiState_Expanded_Hack flag.
                existing.Parent = this;
                existing.IsExpanded = partInstance.UiState_Expanded_Hack;

                // An index of -1, a negative index or one past the end appends the view model. For
                // example, with 3 children, index 3 inserts at the end, index 5 appends, and an
                // IndexOf result of -1 also appends.
                if (index >= 0 && index <= children.Count)
                {
                    children.Insert(index, existing);
                }
                else
                {
                    children.Add(existing);
                }
            }

            return existing;
        }

        /// <summary>
        /// Throws the part view models away and builds them again from the data model, after parts
        /// were moved between groups.
        /// </summary>
        public void RebuildAllPartData()
        {
            // Throws when called off the dispatcher thread. The check is skipped when there is no
            // dispatcher.
            Dispatcher?.VerifyAccess();

            // Iterates over a snapshot of the children, and the collection is then cleared in a
            // separate step.
            foreach (var child in children.ToList())
            {
                child.NodeDeleted();
            }
            children.Clear();

            BuildPartViewModels();
            // BuildPartViewModels has already set the count but raises no notification. This call
            // recomputes the count and raises PolygonCount.
            UpdatePolygonCount(false);
        }

        /// <summary>
        /// Creates a view model for each root joint. Parts whose Parent is null are left out of the
        /// parent-to-children map, and their view models in turn build their own descendants from
        /// that map. The polygon count is summed over the direct children only.
        /// </summary>
        private void BuildPartViewModels()
        {
            // The parent-to-children map is built once for the whole tree, so a large model does
            // not query the child joints of every part.
            var dmChildrenCache = DataModel.Parts
                .Where(p => p.Parent != null)
                .GroupBy(p => p.Parent)
                .ToDictionary(g => g.Key, g => g.ToList());

            // Works on a snapshot of the root joints. Each root is cast to PartInstanceDataModel
            // so that its Model can be set to this instance, which means a root of another type
            // throws InvalidCastException.
            foreach (IPartInstanceDataModel rootPart in DataModel.GetRootJoints().ToList())
            {
                ((PartInstanceDataModel)rootPart).Model = DataModel;
                CreateAndAddPartViewModel(rootPart, dmChildrenCache);
            }

            // The count is set without a change notification here.
            polygonCount = children.OfType<PartViewModel>().Sum(p => p.PolygonCount);
        }

        /// <summary>
        /// A part added to the model gets its view model under its parent, at its place among its
        /// siblings. Removed parts are taken out of the tree by the document controller.
        /// </summary>
        private void PartsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The collection event can fire on another thread. In that case the handler reposts
            // itself to the dispatcher with the same arguments and returns, so the body below runs
            // only on the dispatcher thread. Unlike the other checks in this class, this one does
            // not test for a null dispatcher.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new NotifyCollectionChangedEventHandler(PartsCollectionChanged), sender, e);
                return;
            }

            // Only additions are handled. Remove and Reset events carry no NewItems and end here.
            if (e.NewItems == null)
            {
                return;
            }

            foreach (IPartInstanceDataModel part in e.NewItems.OfType<IPartInstanceDataModel>())
            {
                // Skips parts that already have a view model, which avoids creating a duplicate
                // that would make CreateAndAddPartViewModel's SingleOrDefault throw.
                if (SearchViewModelForPartViewModel(part) != null)
                {
                    continue;
                }

                // A root part is placed by its index among the model's root joints. For example,
                // with roots [A, B, C] and B new, index 1 places B's view model between A and C,
                // provided the existing children follow the same order.
                if (part.Parent == null)
                {
                    int index = DataModel.GetRootJoints().ToList().IndexOf(part);
                    CreateAndAddPartViewModel(part, null, index);
                }
                else if (SearchViewModelForPartViewModel(part.Parent as IPartInstanceDataModel) is PartViewModel parentViewModel)
                {
                    // A child part is placed by its index among its parent's child joints. When
                    // the parent has no part view model in this tree, the new part gets no view
                    // model here.
                    int index = ((IPartInstanceDataModel)part.Parent).GetChildJoints().ToList().IndexOf(part);
                    parentViewModel.CreateAndAddPartViewModel(part, null, index);
                }
            }
        }

        /// <summary>
        /// A recursive iterator that yields this node first and then each child subtree in
        /// pre-order. Every level adds a nested enumerator, so the cost per item grows with the
        /// depth of the tree.
        /// </summary>
        public IEnumerable<IPartParentViewModel> GetSelfAndDescendents()
        {
            yield return this;
            foreach (IPartParentViewModel child in Children.OfType<IPartParentViewModel>())
            {
                foreach (IPartParentViewModel descendent in child.GetSelfAndDescendents())
                {
                    yield return descendent;
                }
            }
        }

        public IEnumerable<IPartParentViewModel> GetSelfAndDescendentsExcept(IPartParentViewModel thiss)
        {
            return this.SelfAndDescendentsExcept(thiss);
        }

        /// <summary>
        /// Any change to the children invalidates the cached PartiallyVisible value and notifies
        /// the UI.
        /// </summary>
        protected override void ChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            base.ChildrenChanged(sender, e);
            isPartiallyVisible = null;
            RaisePropertyChanged(nameof(PartiallyVisible));
        }

        public void SetModelTreeType()
        {
            ModelTreeType = ModelTreeType.Model;
        }

        #endregion

        #region Properties

        public bool IsTurntable => DataModel.IsTurntable;

        /// <summary>
        /// The import file of the model is still where it was imported from, so the model can be
        /// imported again.
        /// </summary>
        public bool ImportFileLocatable
        {
            // The empty-path check runs first, so File.Exists is never called with a null or empty
            // path. Every read touches the file system.
            get { return !string.IsNullOrEmpty(DataModel.ImportFilePath) && File.Exists(DataModel.ImportFilePath); }
        }

        /// <summary>
        /// Computed fresh from modelHelpers in world space on every read, and only on the
        /// dispatcher thread. SnapToGround and Center each read it once.
        /// </summary>
        public AxisAlignedBoundingBox BoundingBox
        {
            get
            {
                Dispatcher?.VerifyAccess();
                return modelHelpers.GetModelInstanceWorldSpaceBoundingBox(DataModel).GetBoundingBox();
            }
        }

        public bool CurrentCameraIsFree
        {
            get
            {
                Dispatcher?.VerifyAccess();
                return cameraFocusManager.CanFocusAndZoomCamera;
            }
        }

        /// <summary>
        /// Returns the cached sum and does not recount it.
        /// </summary>
        public int PolygonCount
        {
            get
            {
                Dispatcher?.VerifyAccess();
                return polygonCount;
            }
        }

        public IModelPhysicsViewModel PhysicsViewModel => modelPhysicsViewModel;

        /// <summary>
        /// This version refines meshes through the parts' tessellation settings; a model has no
        /// refinement view model of its own.
        /// </summary>
        public IModelMeshRefinementViewModel MeshRefinementViewModel => null;

        /// <summary>
        /// Comes from the product feature settings, not from the model.
        /// </summary>
        public bool ShowPhysicsItems => composerProductSettings.FeatureSettings.SupportsPhysics;

        public bool IsSingleSelection => true;

        /// <summary>
        /// These panel states are read from and written to userSettings, not stored on the model,
        /// and their setters raise no change notification here.
        /// </summary>
        public ModelTabTabItem CurrentModelTabTabItem
        {
            get { return userSettings.SelectedModelTabTabItem; }
            set { userSettings.SelectedModelTabTabItem = value; }
        }

        public bool ModelTabTransformExpanded
        {
            get { return userSettings.ModelTabTransformExpanded; }
            set { userSettings.ModelTabTransformExpanded = value; }
        }

        public bool ModelTabPreviewOptionsExpanded
        {
            get { return userSettings.ModelTabPreviewOptionsExpanded; }
            set { userSettings.ModelTabPreviewOptionsExpanded = value; }
        }

        public bool ModelTabFormationToolExpanded
        {
            get { return userSettings.ModelTabFormationToolExpanded; }
            set { userSettings.ModelTabFormationToolExpanded = value; }
        }

        /// <summary>
        /// A model is visible while it is active in the scene.
        /// </summary>
        public override bool IsVisible
        {
            // The getter reads Active. The setter does nothing while the model is disabled, and
            // SetIsVisible checks Enabled again.
            get
            {
                Dispatcher?.VerifyAccess();
                return DataModel.Active;
            }
            set
            {
                Dispatcher?.VerifyAccess();
                if (IsEnabled)
                {
                    SetIsVisible(value);
                }
            }
        }

        /// <summary>
        /// Mirrors IsEnabled. ModelDataModelPropertyChanged raises both properties together when
        /// Enabled changes.
        /// </summary>
        public bool IsVisibleEnabled => IsEnabled;

        public override bool IsEnabled
        {
            get
            {
                Dispatcher?.VerifyAccess();
                return DataModel.Enabled;
            }
            set
            {
                Dispatcher?.VerifyAccess();
                // Always cascades the change to the part children.
                SetIsEnabled(value, true);
            }
        }

        /// <summary>
        /// Visible itself, with at least one part hidden somewhere below.
        /// </summary>
        public bool PartiallyVisible
        {
            // Computed lazily and cached. For example, if Active is true and one part has Visible
            // false, the result is true; if Active is false, the result is false whatever the
            // parts are. The setter lets outside code push a value directly.
            get
            {
                Dispatcher?.VerifyAccess();
                if (isPartiallyVisible == null)
                {
                    isPartiallyVisible = DataModel.Active && DataModel.Parts.Any(p => !p.Visible);
                }
                return (bool)isPartiallyVisible;
            }
            set
            {
                if (isPartiallyVisible == value)
                {
                    return;
                }
                isPartiallyVisible = value;
                RaiseThisPropertyChanged(nameof(PartiallyVisible));
            }
        }

        /// <summary>
        /// Both this property and ShowInEnvironmentPassesOnly edit the same data property. This one
        /// is ignored while the model is disabled and cascades to the parts, while
        /// ShowInEnvironmentPassesOnly makes a single change on the model only. A data change
        /// raises only ShowInEnvironmentOnly.
        /// </summary>
        public bool ShowInEnvironmentOnly
        {
            get
            {
                Dispatcher?.VerifyAccess();
                return DataModel.ShowInEnvironmentPassesOnly;
            }
            set
            {
                Dispatcher?.VerifyAccess();
                if (IsEnabled)
                {
                    SetShowInEnvironmentOnly(value, true);
                }
            }
        }

        public bool ShowInEnvironmentPassesOnly
        {
            get { return DataModel.ShowInEnvironmentPassesOnly; }
            set { changer.ChangePropertyIfNotEqual(DataModel, nameof(DataModel.ShowInEnvironmentPassesOnly), DataModel.ShowInEnvironmentPassesOnly, value); }
        }

        /// <summary>
        /// This setter and the ones below send the current and requested values to the changer's
        /// ChangePropertyIfNotEqual.
        /// </summary>
        public bool LocalLightingAndReflection
        {
            get { return DataModel.LocalLightingAndReflection; }
            set { changer.ChangePropertyIfNotEqual(DataModel, nameof(DataModel.LocalLightingAndReflection), DataModel.LocalLightingAndReflection, value); }
        }

        public bool ReflectInOtherModels
        {
            get { return DataModel.ReflectInOtherModels; }
            set { changer.ChangePropertyIfNotEqual(DataModel, nameof(DataModel.ReflectInOtherModels), DataModel.ReflectInOtherModels, value); }
        }

        public float Opacity
        {
            get { return DataModel.Opacity; }
            set { changer.ChangePropertyIfNotEqual(DataModel, nameof(DataModel.Opacity), DataModel.Opacity, value); }
        }

        public Float2 GroundShadowScale
        {
            get { return DataModel.GroundShadowScale; }
            set { changer.ChangePropertyIfNotEqual(DataModel, nameof(DataModel.GroundShadowScale), DataModel.GroundShadowScale, value); }
        }

        public float GroundShadowIntensity
        {
            get { return DataModel.GroundShadowIntensity; }
            set { changer.ChangePropertyIfNotEqual(DataModel, nameof(DataModel.GroundShadowIntensity), DataModel.GroundShadowIntensity, value); }
        }

        /// <summary>
        /// A ground shadow quality of -1 turns the model's ground shadow off; switching it on
        /// starts at quality 0, the textured ground shadow.
        /// </summary>
        public bool EnableGroundShadow
        {
            // For example, a quality of 2 reads as enabled. Setting true while already enabled
            // returns early, so the 2 is kept; enabling from -1 writes 0, and disabling always
            // writes -1.
            get { return DataModel.GroundShadowQuality > -1; }
            set
            {
                if (EnableGroundShadow == value)
                {
                    return;
                }
                changer.ChangeProperty(DataModel, nameof(DataModel.GroundShadowQuality), value ? 0 : -1);
            }
        }

        public bool ShowWireframe
        {
            // With no draw state, the wireframe flag reads false and both shadow flags read true.
            get { return DataModel.ModelDrawState != null && DataModel.ModelDrawState.ForceWireframe; }
            set { ChangeDrawState(drawState => drawState.ForceWireframe = value); }
        }

        public bool CastsShadows
        {
            get { return DataModel.ModelDrawState == null || DataModel.ModelDrawState.CastShadows; }
            set { ChangeDrawState(drawState => drawState.CastShadows = value); }
        }

        public bool ReceivesShadows
        {
            get { return DataModel.ModelDrawState == null || DataModel.ModelDrawState.ReceiveShadows; }
            set { ChangeDrawState(drawState => drawState.ReceiveShadows = value); }
        }

        /// <summary>
        /// The draw state is cloned and replaced as a whole, so the change is one undoable value.
        /// </summary>
        private void ChangeDrawState(Action<ModelDrawState> change)
        {
            Dispatcher?.VerifyAccess();
            // Only the clone is modified, so the previous draw state object stays untouched for
            // the changer. With no draw state, the change starts from a new ModelDrawState with
            // its defaults.
            var drawState = DataModel.ModelDrawState == null ? new ModelDrawState() : (ModelDrawState)DataModel.ModelDrawState.Clone();
            change(drawState);
            changer.ChangeProperty(DataModel, nameof(DataModel.ModelDrawState), drawState);
        }

        /// <summary>
        /// This flag and the ones below are UI-only state. They bypass the changer, so they never
        /// enter the undo history, and each setter notifies only on a real change.
        /// </summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded == value)
                {
                    return;
                }
                isExpanded = value;
                RaiseThisPropertyChanged(nameof(IsExpanded));
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value)
                {
                    return;
                }
                isSelected = value;
                RaiseThisPropertyChanged(nameof(IsSelected));
            }
        }

        public bool DoGenerateThumbnail
        {
            get { return doGenerateThumbnail; }
            set
            {
                if (doGenerateThumbnail == value)
                {
                    return;
                }
                doGenerateThumbnail = value;
                RaiseThisPropertyChanged(nameof(DoGenerateThumbnail));
            }
        }

        public bool ApplyChildChangesToThumbnail
        {
            get { return applyChildChangesToThumbnail; }
            set
            {
                if (applyChildChangesToThumbnail == value)
                {
                    return;
                }
                applyChildChangesToThumbnail = value;
                RaiseThisPropertyChanged(nameof(ApplyChildChangesToThumbnail));
            }
        }

        public bool IsMatch
        {
            get { return isMatch; }
            set
            {
                if (isMatch == value)
                {
                    return;
                }
                isMatch = value;
                RaiseThisPropertyChanged(nameof(IsMatch));
            }
        }

        /// <summary>
        /// Exposed for IListUndoHistory and not read or written by this class.
        /// </summary>
        public Stack<ListUndoHistoryData> UndoPositionStack { get; } = new Stack<ListUndoHistoryData>();

        #endregion

        #region Shadow catcher

        /// <summary>
        /// A model counts as a shadow catcher when every one of its parts is one; setting it sets
        /// every part in one undo step.
        /// </summary>
        public bool IsShadowCatcher
        {
            // The Any check makes a model with no parts read false, because All on an empty
            // sequence would return true. The setter changes every part inside one composite
            // command, over a snapshot, and notifies even when no value changed.
            get { return AllParts.Any() && AllParts.All(p => p.IsShadowCatcher); }
            set
            {
                using (changer.BeginCompositeCommand())
                {
                    foreach (var part in AllParts.ToList())
                    {
                        part.IsShadowCatcher = value;
                    }
                }
                RaiseThisPropertyChanged(nameof(IsShadowCatcher));
            }
        }

        /// <summary>
        /// This is UI-only state, kept apart from the part data.
        /// </summary>
        public bool IsFadedShadowCatcher
        {
            get { return isFadedShadowCatcher; }
            set
            {
                if (isFadedShadowCatcher == value)
                {
                    return;
                }
                isFadedShadowCatcher = value;
                RaiseThisPropertyChanged(nameof(IsFadedShadowCatcher));
            }
        }

        /// <summary>
        /// Computed from the data parts rather than the view models, and cached after the first
        /// read.
        /// </summary>
        public bool HasShadowCatcherChild
        {
            get
            {
                if (hasShadowCatcherChild == null)
                {
                    hasShadowCatcherChild = DataModel.Parts.Any(p => p.IsShadowCatcher);
                }
                return (bool)hasShadowCatcherChild;
            }
            set
            {
                if (hasShadowCatcherChild == value)
                {
                    return;
                }
                hasShadowCatcherChild = value;
                RaiseThisPropertyChanged(nameof(HasShadowCatcherChild));
            }
        }

        #endregion

        #region Tessellation

        public double TessellationQuality
        {
            get { return tessellationQuality; }
            // Both private setters notify unconditionally, even when the value is unchanged.
            private set
            {
                tessellationQuality = value;
                RaiseThisPropertyChanged(nameof(TessellationQuality));
            }
        }

        public bool IsTessellationAvailable
        {
            get { return isTessellationAvailable; }
            private set
            {
                isTessellationAvailable = value;
                RaiseThisPropertyChanged(nameof(IsTessellationAvailable));
            }
        }

        /// <summary>
        /// Takes the model's tessellation values from its parts after they were tessellated again:
        /// the model can be tessellated when any part can, and shows the finest part quality.
        /// </summary>
        public void SetTessellationValuesForModel()
        {
            // For example, parts A (available, 0.4), B (not available) and C (available, 0.7) give
            // available true and a quality of 0.7. With no tessellatable parts the result is false
            // and 0.
            var tessellatableParts = AllParts.Where(p => p.IsTessellationAvailable).ToList();
            IsTessellationAvailable = tessellatableParts.Any();
            TessellationQuality = tessellatableParts.Any() ? tessellatableParts.Max(p => p.TessellationQuality) : 0;
        }

        #endregion

        #region Visibility and enablement

        /// <summary>
        /// Does nothing when the model is disabled or Active already has this value. Only the
        /// model's Active flag changes; the parts are not touched.
        /// </summary>
        public void SetIsVisible(bool value)
        {
            Dispatcher?.VerifyAccess();

            if (!DataModel.Enabled || value == DataModel.Active)
            {
                return;
            }
            changer.ChangeProperty(DataModel, nameof(DataModel.Active), value);
        }

        public void SetIsEnabled(bool value, bool updateChildren)
        {
            Dispatcher?.VerifyAccess();

            // An unchanged value returns before anything else runs, so the children are not
            // visited either. Otherwise the model change and every cascaded part change form one
            // undo step.
            if (value == DataModel.Enabled)
            {
                return;
            }

            using (changer.BeginCompositeCommand())
            {
                changer.ChangeProperty(DataModel, nameof(DataModel.Enabled), value);

                if (updateChildren)
                {
                    // Only direct children are called, each with updateChildren set to true, so
                    // the change reaches the whole tree through them.
                    foreach (var child in Children.OfType<IPartParentViewModel>())
                    {
                        child.SetIsEnabled(value, true);
                    }
                }
            }
        }

        public void SetShowInEnvironmentOnly(bool value, bool updateChildren)
        {
            Dispatcher?.VerifyAccess();

            // A disabled model refuses the change, and so do its parts, because nothing is
            // cascaded.
            if (!DataModel.Enabled || value == DataModel.ShowInEnvironmentPassesOnly)
            {
                return;
            }

            using (changer.BeginCompositeCommand())
            {
                changer.ChangeProperty(DataModel, nameof(DataModel.ShowInEnvironmentPassesOnly), value);

                if (updateChildren)
                {
                    foreach (var child in Children.OfType<IPartParentViewModel>())
                    {
                        child.SetShowInEnvironmentOnly(value, true);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the given root part and hides the other root parts.
        /// </summary>
        public void ShowOnly(IBaseDataModelViewModel part)
        {
            Dispatcher?.VerifyAccess();

            using (changer.BeginCompositeCommand())
            {
                // Only the direct part children are compared, by Guid. If the given part is not a
                // root, no child matches and every root part is hidden.
                foreach (PartViewModel child in Children.OfType<PartViewModel>())
                {
                    child.IsVisible = part.BaseDataModel.Guid == child.DataModel.Guid;
                }
            }
        }

        /// <summary>
        /// True when a part of the model is hidden.
        /// </summary>
        public bool CanShowAllParts(object param)
        {
            // Hidden parts that are disabled do not count, and ShowAllParts skips them too.
            return DataModel.Parts.Any(p => p.Enabled && !p.Visible);
        }

        public void ShowAllParts()
        {
            using (changer.BeginCompositeCommand())
            {
                // Sets Visible on the data parts directly, over a snapshot, as one undo step.
                foreach (var part in DataModel.Parts.Where(p => p.Enabled && !p.Visible).ToList())
                {
                    changer.ChangeProperty(part, nameof(part.Visible), true);
                }
            }
        }

        #endregion

        #region Polygon count

        /// <summary>
        /// Sums the direct part children only. With recurseChildren set, each child refreshes its
        /// own count first. The notification is raised even when the total is unchanged.
        /// </summary>
        public void UpdatePolygonCount(bool recurseChildren)
        {
            polygonCount = 0;
            foreach (var partViewModel in children.OfType<PartViewModel>())
            {
                if (recurseChildren)
                {
                    partViewModel.UpdatePolygonCount(true);
                }

                polygonCount += partViewModel.PolygonCount;
            }

            RaisePropertyChanged(nameof(PolygonCount));
        }

        #endregion

        #region Materials

        /// <summary>
        /// Assigns the material to every part of the model that has geometry, as one undo step.
        /// </summary>
        public void ApplyMaterial(IInventoryMaterialDataModel materialDataModel)
        {
            // A null material is ignored. This covers PasteMaterialCommand when clipboardManager
            // is null or returns no material.
            if (materialDataModel == null)
            {
                return;
            }

            using (changer.BeginCompositeCommand())
            {
                // Parts whose InventoryPart is null are skipped.
                foreach (var part in DataModel.Parts.Where(p => p.InventoryPart != null).ToList())
                {
                    changer.ChangeProperty(part, nameof(part.Material), materialDataModel);
                }
            }
        }

        public ICommand PasteMaterialCommand
        {
            get
            {
                // CanExecute is false while clipboardManager is null.
                return pasteMaterialCommand ?? (pasteMaterialCommand = new RelayCommand(
                    param => ApplyMaterial(clipboardManager?.GetMaterialFromClipboard()),
                    param => clipboardManager != null && clipboardManager.CanPasteMaterialFromClipboard()));
            }
        }

        #endregion

        #region Transform

        /// <summary>
        /// Puts the model back at the origin.
        /// </summary>
        public void Reset()
        {
            // Replaces the whole position matrix with identity, which also resets rotation and
            // scale.
            changer.ChangeProperty(DataModel, nameof(DataModel.Position), Matrix34.Identity);
        }

        public void SnapToGround()
        {
            Dispatcher?.VerifyAccess();

            // Lowers the model by the height of its world bounding box bottom. For example, a
            // position Y of 5 with a box bottom center at Y 3 gives a new Y of 2, which moves the
            // bottom onto Y 0.
            Float3 currentPosition = Position;
            currentPosition.Y -= BoundingBox.GetBottomCenter().Y;
            Position = currentPosition;
        }

        public void Center()
        {
            Dispatcher?.VerifyAccess();

            // Moves the box center onto the X and Z axes and keeps Y. For example, a position of
            // (4, 1, 6) with a box center of (1, 2, 3) becomes (3, 1, 3).
            Float3 currentPosition = Position;
            Float3 center = BoundingBox.GetCenter();
            Position = new Float3(currentPosition.x - center.x, currentPosition.Y, currentPosition.z - center.z);
        }

        /// <summary>
        /// Scales the model so its longest edge falls in the range the user settings give.
        /// </summary>
        public void AutoSize()
        {
            // The document-mapped model is the one passed to the scale operator.
            modelScaleOperator.AutoScale(animationDataProvider.GetMappedDataModelAnimationToDocument(DataModel));
        }

        public void CenterPivotPoint()
        {
            Dispatcher?.VerifyAccess();
            // Keeps the pivot's rotation and replaces only its translation D, here with the world
            // bounding box center. The new pivot goes through positionChanger.
            Matrix34 pivotPoint = DataModel.GetPivotPointMatrix();
            pivotPoint.D = BoundingBox.GetCenter();
            positionChanger.ChangePivotPoint(DataModel, pivotPoint);
        }

        public void CenterPivotPointInEnvironment()
        {
            Dispatcher?.VerifyAccess();
            Matrix34 pivotPoint = DataModel.GetPivotPointMatrix();
            // The same as CenterPivotPoint, but the translation is moved to the world origin.
            pivotPoint.D = Float3.Origin;
            positionChanger.ChangePivotPoint(DataModel, pivotPoint);
        }

        /// <summary>
        /// Bakes the model's transform into its parts and resets the model's own transform, in one
        /// undo step.
        /// </summary>
        public void DoModelFreezeTransform()
        {
            using (changer.BeginCompositeCommand())
            {
                // The combined matrix must be taken before both transforms are reset below. Each
                // root part receives the same product, and the loop runs over a snapshot of the
                // children.
                var modelMatrix = DataModel.MeshOffset * DataModel.Position;

                foreach (var partViewModel in Children.OfType<PartViewModel>().ToList())
                {
                    partViewModel.DoPartNodeFreezeTransform(modelMatrix);
                }

                changer.ChangeProperty(DataModel, nameof(DataModel.Position), Matrix34.Identity);
                changer.ChangeProperty(DataModel, nameof(DataModel.MeshOffset), Matrix34.Identity);
            }
        }

        #endregion

        #region Commands

        public ICommand HideCommand
        {
            // CanExecute follows the current visibility. While the model is disabled, the
            // IsVisible setter ignores the command.
            get { return hideCommand ?? (hideCommand = new RelayCommand(param => IsVisible = false, param => IsVisible)); }
        }

        public ICommand ShowCommand
        {
            get { return showCommand ?? (showCommand = new RelayCommand(param => IsVisible = true, param => !IsVisible)); }
        }

        public ICommand ShowAllPartsCommand
        {
            get { return showAllPartsCommand ?? (showAllPartsCommand = new RelayCommand(param => ShowAllParts(), CanShowAllParts)); }
        }

        public ICommand ResetCommand
        {
            get { return resetCommand ?? (resetCommand = new RelayCommand(param => Reset())); }
        }

        public ICommand SnapToGroundCommand
        {
            get { return snapToGroundCommand ?? (snapToGroundCommand = new RelayCommand(param => SnapToGround())); }
        }

        public ICommand CenterCommand
        {
            get { return centerCommand ?? (centerCommand = new RelayCommand(param => Center())); }
        }

        public ICommand AutoSizeCommand
        {
            get { return autoSizeCommand ?? (autoSizeCommand = new RelayCommand(param => AutoSize())); }
        }

        public ICommand CenterPivotPointCommand
        {
            get { return centerPivotPointCommand ?? (centerPivotPointCommand = new RelayCommand(param => CenterPivotPoint())); }
        }

        public ICommand CenterPivotPointInEnvironmentCommand
        {
            get { return centerPivotPointInEnvironmentCommand ?? (centerPivotPointInEnvironmentCommand = new RelayCommand(param => CenterPivotPointInEnvironment())); }
        }

        public ICommand FreezeTransformCommand
        {
            get { return freezeTransformCommand ?? (freezeTransformCommand = new RelayCommand(param => DoModelFreezeTransform())); }
        }

        /// <summary>
        /// Puts a new, empty group at the top of the model's part tree.
        /// </summary>
        public ICommand CreateNewGroupCommand
        {
            get
            {
                return createNewGroupCommand ?? (createNewGroupCommand = new RelayCommand(param =>
                {
                    // The new part refers to the document-mapped model, and its Parent is left
                    // unset so it becomes a root. It is added through the changer's AddReference
                    // on "Parts", and its name joins the model name with the localized group word.
                    var dmModel = animationDataProvider.GetMappedDataModelAnimationToDocument(DataModel);
                    var dmNewPart = new PartInstanceDataModel
                    {
                        Name = $"{dmModel.Name} - {Daldarix.LocalizationResources.CommonResources.CommonResource.C_Group}",
                        Model = dmModel
                    };
                    changer.AddReference(dmModel, "Parts", dmNewPart);
                }));
            }
        }

        /// <summary>
        /// Moves the dragged parts out of their groups to the top of the model's part tree,
        /// keeping their place in the world.
        /// </summary>
        public ICommand MovePartsToGroupCommand
        {
            // CanExecute requires at least one dragged part, and every dragged part must belong to
            // this model.
            get { return movePartsToGroupCommand ?? (movePartsToGroupCommand = new RelayCommand(MovePartsToModel, CanMovePartsToModel)); }
        }

        /// <summary>
        /// Root parts are reordered by the part view model they are dropped on.
        /// </summary>
        public ICommand ReorderPartsCommand
        {
            get
            {
                // The work is passed to the drop target's own command. A drop target that is not a
                // part makes the command unavailable.
                return reorderPartsCommand ?? (reorderPartsCommand = new RelayCommand<ReorderItemsEventArgs>(
                    e => (e.DropTarget as PartViewModel)?.ReorderPartsCommand.Execute(e),
                    e => e.DropTarget is PartViewModel target && target.ReorderPartsCommand.CanExecute(e)));
            }
        }

        /// <summary>
        /// Accepts either a single PartViewModel or a ReorderItemsEventArgs. Any other parameter
        /// yields an empty list, which makes CanMovePartsToModel false.
        /// </summary>
        private IList<PartViewModel> DraggedParts(object param)
        {
            if (param is PartViewModel partViewModel)
            {
                return new List<PartViewModel> { partViewModel };
            }
            return (param as ReorderItemsEventArgs)?.Items.OfType<PartViewModel>().ToList() ?? new List<PartViewModel>();
        }

        private bool CanMovePartsToModel(object param)
        {
            var parts = DraggedParts(param);
            return parts.Any() && parts.All(p => p.DataModel.Model == DataModel);
        }

        private void MovePartsToModel(object param)
        {
            // Parts whose parent view model is already a model are skipped, since they are already
            // at the top of the tree.
            var parts = DraggedParts(param).Where(p => !(p.Parent is ModelViewModel)).ToList();
            if (!parts.Any())
            {
                return;
            }

            using (changer.BeginCompositeCommand())
            {
                var dmModel = animationDataProvider.GetMappedDataModelAnimationToDocument(DataModel);
                foreach (var part in parts)
                {
                    IPartInstanceDataModel dmPart = part.DataModel;
                    // The world matrix is read before the parent link is cleared and is then
                    // written back, so the part keeps its world placement. The part is then moved
                    // below the model's current last part.
                    var world = dmPart.GetWorldMatrix();
                    changer.ChangeProperty(dmPart, nameof(dmPart.Parent), (IPositionableDataModel)null);
                    positionChanger.ChangeWorldPosition(dmPart, world);
                    changer.MoveReference(dmModel, "Parts", dmPart, dmModel.Parts.LastOrDefault(), ReorderType.Below);
                }
            }
        }

        #endregion

        #region Events

        private void ModelDataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reposts itself to the dispatcher thread in the same way as PartsCollectionChanged.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new PropertyChangedDelegate(ModelDataModelPropertyChanged), sender, e);
                return;
            }

            switch (e.PropertyName)
            {
                case "Active":
                    // Clears the cached value so the next read of PartiallyVisible recomputes it
                    // with the new Active state.
                    isPartiallyVisible = null;
                    RaisePropertyChanged(nameof(IsVisible));
                    RaisePropertyChanged(nameof(PartiallyVisible));
                    break;
                case "Enabled":
                    RaisePropertyChanged(nameof(IsEnabled));
                    RaisePropertyChanged(nameof(IsVisibleEnabled));
                    break;
                case nameof(IModelInstanceDataModel.ShowInEnvironmentPassesOnly):
                    RaisePropertyChanged(nameof(ShowInEnvironmentOnly));
                    break;
                case nameof(IModelInstanceDataModel.GroundShadowQuality):
                    RaisePropertyChanged(nameof(EnableGroundShadow));
                    break;
                // One draw state change can affect all three flags, so all three are raised.
                case nameof(IModelInstanceDataModel.ModelDrawState):
                    RaisePropertyChanged(nameof(ShowWireframe));
                    RaisePropertyChanged(nameof(CastsShadows));
                    RaisePropertyChanged(nameof(ReceivesShadows));
                    break;
            }
        }

        public void Dispose()
        {
            // Returns early when no model was ever bound.
            if (DataModel == null)
            {
                return;
            }
            DataModel.PropertyChanged -= ModelDataModelPropertyChanged;
            DataModel.Parts.CollectionChanged -= PartsCollectionChanged;
        }

        public override string ToString()
        {
            // Uses the node's Name for display.
            return Name;
        }

        #endregion
    }
}
