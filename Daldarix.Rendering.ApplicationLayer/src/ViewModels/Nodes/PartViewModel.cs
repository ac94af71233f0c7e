namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
    using Daldarix.Cloud.Common;
    using Daldarix.Cloud.Common.Server;
    using Daldarix.Common.AppFramework;
    using Daldarix.Common.AppFramework.Modes;
    using Daldarix.Common.Asset;
    using Daldarix.Common.Asset.Asset;
    using Daldarix.Common.Asset.Direct3DWrapper;
    using Daldarix.Common.Base;
    using Daldarix.Common.Base.Diagnostics;
    using Daldarix.Common.Base.ExtensionMethods;
    using Daldarix.Common.Base.General;
    using Daldarix.Common.Base.GeometryMath;
    using Daldarix.Common.Base.Maths;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.Base.TypeConverters;
    using Daldarix.Common.DataModel.Asset;
    using Daldarix.Common.DataModel.Currents;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.DataModels.Interfaces;
    using Daldarix.Common.DataModel.DataProvider;
    using Daldarix.Common.DataModel.Interfaces;
    using Daldarix.Common.DataModel.Manage;
    using Daldarix.Common.DataModel.Manipulate;
    using Daldarix.Common.DataModel.TransformHierarchy;
    using Daldarix.Common.DataModel.ViewModels;
    using Daldarix.Common.Graphics.Direct3DWrapper;
    using Daldarix.Common.Graphics.Geometry;
    using Daldarix.Common.Graphics.Interfaces.Asset;
    using Daldarix.Common.Graphics.Physics;
    using Daldarix.Common.Import.Asset;
    using Daldarix.Common.Interfaces;
    using Daldarix.Common.Interfaces.Asset;
    using Daldarix.Common.Interfaces.DataStore;
    using Daldarix.Common.Interfaces.Draw;
    using Daldarix.Common.Interfaces.Import;
    using Daldarix.Common.Interfaces.Manipulate;
    using Daldarix.Common.Interfaces.Progress;
    using Daldarix.Common.Interfaces.System;
    using Daldarix.Common.Interfaces.Thumbnail;
    using Daldarix.Common.Interfaces.Threading;
    using Daldarix.Common.Interfaces.UI;
    using Daldarix.Common.Project.Base;
    using Daldarix.Exchange.Scene;
    using Daldarix.Exchange.Tessellation.Types;
    using Daldarix.LocalizationResources;
    using Daldarix.LocalizationResources.ApplicationLayerResources;
    using Daldarix.LocalizationResources.CommonResources;
    using Daldarix.LocalizationResources.EnumResources;
    using Daldarix.LocalizationResources.MainResources;
    using Daldarix.LocalizationResources.NodePropertiesResources;
    using Daldarix.Presentation.BasicControls;
    using Daldarix.Presentation.BasicControls.TreeView;
    using Daldarix.Rendering.ApplicationLayer.Controllers;
    using Daldarix.LorbeTra.Manipulate.Interfaces;
    using ObjectPanarchy.Panarchy;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Input;

    [Obfuscation(Exclude = true)]
    [DebuggerDisplay("PartViewModel: {DataModel.ToString()}")]
    public class PartViewModel : AnimatableViewModel<IPartInstanceDataModel>, IPartViewModel, IListUndoHistory
    {
        /// <summary>
        /// Determines the reference point for symmetry.
        /// When set to X / Y / Z, the plane will intersect the X / Y / Z-Axis at the world origin.
        /// </summary>
        [Obfuscation(Exclude = true)]
        [TypeConverter(typeof(EnumLocalizedConverter))]
        public enum SymmetryOption
        {
            /// <summary>
            /// The none
            /// </summary>
            [Description("CommonResources.CommonResource.C_None")]
            None, // = 0

            /// <summary>
            /// The x
            /// </summary>
            [Description("EnumResources.EnumResource.PartViewModel_SymmetryOption_X")]
            X,

            /// <summary>
            /// The y
            /// </summary>
            [Description("EnumResources.EnumResource.PartViewModel_SymmetryOption_Y")]
            Y,

            /// <summary>
            /// The z
            /// </summary>
            [Description("EnumResources.EnumResource.PartViewModel_SymmetryOption_Z")]
            Z,

            /// <summary>
            /// The custom
            /// </summary>
            [Description("EnumResources.EnumResource.PartViewModel_SymmetryOption_Custom")]
            Custom,
        }

        /// <summary>
        /// The log
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger();

        /// <summary>
        /// The context
        /// </summary>
        private readonly IContext context;

        /// <summary>
        /// The clipboard manager
        /// </summary>
        private readonly IClipboardManager clipboardManager;

        /// <summary>
        /// The notifications
        /// </summary>
        private readonly INotifications notifications;

        /// <summary>
        /// The asset wrapper builder
        /// </summary>
        private readonly IAssetWrapperBuilder assetWrapperBuilder;

        /// <summary>
        /// The camera focus manager
        /// </summary>
        private readonly ICameraFocusManager cameraFocusManager;

        /// <summary>
        /// The animation data provider
        /// </summary>
        private readonly IAnimationDataProvider animationDataProvider;

        /// <summary>
        /// The object name manager
        /// </summary>
        private readonly IObjectNameManager objectNameManager;
        private readonly IPartSplitter partSplitter;
        private readonly IProgressManager progressManager;
        private readonly IModelHelpers modelHelpers;
        private readonly Daldarix.LorbeTra.Drawing.Interfaces.IFrameQueueing frameQueueing;
        private readonly IDataProvider dataProvider;
        private readonly bool showDontAskAgain;
        private readonly IMainWindowController mainWindowController;

        /// <summary>
        /// The material file operator
        /// </summary>
        private IMaterialFileOperator materialFileOperator;
        private readonly IProjectCurrents projectCurrents;
        private readonly DocumentViewModel documentViewModel;
        /// <summary>
        /// The part visibility watcher
        /// </summary>
        private PartVisibilityWatcher partVisibilityWatcher;

        /// <summary>
        /// The symmetry options
        /// </summary>
        private List<SymmetryOption> symmetryOptions;


        /// <summary>
        /// The polygon count
        /// </summary>
        private int polygonCount;

        /// <summary>
        /// The normal facet angle
        /// </summary>
        private float normalFacetAngle;

        /// <summary>
        /// The texture mapping
        /// </summary>
        private TextureMappingViewModel textureMapping;

        /// <summary>
        /// The is faceted normals
        /// </summary>
        private bool isFacetedNormals;

        /// <summary>
        /// The is smooth normals
        /// </summary>
        private bool isSmoothNormals;

        /// <summary>
        /// The is expanded
        /// </summary>
        private bool isExpanded;

        /// <summary>
        /// The is selected
        /// </summary>
        private bool isSelected;

        /// <summary>
        /// <c>true</c> if [do generate thumbnail]; otherwise, <c>false</c>.
        /// </summary>
        public bool doGenerateThumbnail;
        private bool applyChildThumbnail;
        private bool ChangeNameAskUser = true;
        private bool ChangeName = true;

        /// <summary>
        /// The tessellation quality
        /// </summary>
        private double tessellationQuality = 0;

        /// <summary>
        /// Tessellation quality /100.0 in meter
        /// </summary>
        private double distTolerance = 0;

        /// <summary>
        /// Normal angle tolerance in radians.
        /// </summary>
        private double normalAngleTolerance = 0;

        /// <summary>
        /// Maximum edge length.
        /// </summary>
        private double maxEdgeLength = 0;

        /// <summary>
        /// The part physics view model
        /// </summary>
        private IPartPhysicsViewModel partPhysicsViewModel;

        /// <summary>
        /// The lost focus command
        /// </summary>
        private ICommand lostFocusCommand;

        /// <summary>
        /// The got focus command
        /// </summary>
        private ICommand gotFocusCommand;

        /// <summary>
        /// The related text box lost focus
        /// </summary>
        private bool _relatedTextBoxLostFocus;

        /// <summary>
        /// The name before lost focus
        /// </summary>
        private string _nameBeforeLostFocus;

        /// <summary>
        /// The has shadow catcher child
        /// </summary>
        private bool? hasShadowCatcherChild;

        /// <summary>
        /// The _ismatch
        /// </summary>
        private bool _ismatch;

        /// <summary>
        /// The visibility modes
        /// </summary>
        private Visibility[] visibilityModes;

        /// <summary>
        /// The is tessellation available
        /// </summary>
        private bool isTessellationAvailable;

        /// <summary>
        /// The is tessellation internal
        /// </summary>
        private bool isTessellationInternal;

        /// <summary>
        /// The is partially visible
        /// </summary>
        private bool? _isPartiallyVisible;

        private bool isFadedShadowCatcher;

        /// <summary>
        /// The hide command
        /// </summary>
        private RelayCommand hideCommand;

        /// <summary>
        /// The show command
        /// </summary>
        private RelayCommand showCommand;

        /// <summary>
        /// The show only command
        /// </summary>
        private RelayCommand showOnlyCommand;

        /// <summary>
        /// The copy material command
        /// </summary>
        private RelayCommand copyMaterialCommand;

        /// <summary>
        /// The paste material command
        /// </summary>
        private RelayCommand pasteMaterialCommand;

        /// <summary>
        /// The rebuild normals command
        /// </summary>
        private RelayCommand rebuildNormalsCommand;

        /// <summary>
        /// The repair normals command
        /// </summary>
        private RelayCommand repairNormalsCommand;

        /// <summary>
        /// The split part command
        /// </summary>
        private RelayCommand splitPartCommand;

        /// <summary>
        /// The create new group command
        /// </summary>
        private RelayCommand createNewGroupCommand;

        /// <summary>
        /// The move parts to group command
        /// </summary>
        private RelayCommand movePartsToGroupCommand;

        /// <summary>
        /// The reorder parts command
        /// </summary>
        private ICommand reorderPartsCommand;

        /// <summary>
        /// The ungroup command
        /// </summary>
        private RelayCommand ungroupCommand;

        /// <summary>
        /// The center pivot point command
        /// </summary>
        private RelayCommand centerPivotPointCommand;

        /// <summary>
        /// The center pivot point in environment command
        /// </summary>
        private RelayCommand centerPivotPointInEnvironmentCommand;

        /// <summary>
        /// Freezes the world transform of the part.
        /// </summary>
        private RelayCommand partNodeFreezeTransform;

        /// <summary>
        /// The reimport command
        /// </summary>
        private RelayCommand reimportCommand;

        /// <summary>
        /// The redo tessellation command
        /// </summary>
        private RelayCommand redoTessellationQuality;

        /// <summary>
        /// The snap to ground command
        /// </summary>
        private RelayCommand snapToGroundCommand;

        /// <summary>
        /// The center command
        /// </summary>
        private RelayCommand centerCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="PartViewModel"/> class.
        /// </summary>
        public PartViewModel(IUiChanger changer,
                             IProjectPackageDataStoreProvider projectDataStoreProvider,
                             ICurrentViewportContextProvider currentViewportContextProvider,
                             IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
                             IUserSettings userSettings,
                             IComposerProductSettings productSettings,
                             IUiPositionChanger positionChanger,
                             IAnimationAssetAccessor animationAssetAccessor,
                             IDeveloperSettings developerSettings,
                             FollowableViewModelProvider followableViewModelProvider,
                             IContext context,
                             IClipboardManager clipboardManager,
                             INotifications notifications,
                             IAssetWrapperBuilder assetWrapperBuilder,
                             ICameraFocusManager cameraFocusManager,
                             IAnimationDataProvider animationDataProvider,
                             IObjectNameManager objectNameManager,
                             IPartSplitter partSplitter,
                             IProgressManager progressManager,
                             IModelHelpers modelHelpers,
                             Daldarix.LorbeTra.Drawing.Interfaces.IFrameQueueing frameQueueing,
                             IDataProvider dataProvider,
                             IMainWindowController mainWindowController,
                             IProjectCurrents projectCurrents,
                             DocumentViewModel documentViewModel)
            : base(changer, projectDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue,
                   userSettings, positionChanger, animationAssetAccessor, developerSettings, followableViewModelProvider, productSettings)
        {
            this.context = context;
            this.clipboardManager = clipboardManager;
            this.notifications = notifications;
            this.assetWrapperBuilder = assetWrapperBuilder;
            this.cameraFocusManager = cameraFocusManager;
            this.animationDataProvider = animationDataProvider;
            this.objectNameManager = objectNameManager;
            this.partSplitter = partSplitter;
            this.progressManager = progressManager;
            this.modelHelpers = modelHelpers;
            this.frameQueueing = frameQueueing;
            this.dataProvider = dataProvider;
            this.mainWindowController = mainWindowController;
            this.projectCurrents = projectCurrents;
            this.documentViewModel = documentViewModel;

            // The rename prompt offers "don't ask again"; ChangeNameAskUser keeps the answer.
            showDontAskAgain = true;
            visibilityModes = (Visibility[])Enum.GetValues(typeof(Visibility));
            UndoPositionStack = new Stack<ListUndoHistoryData>();
        }

        /// <summary>
        /// Gets or sets the data model.
        /// </summary>
        /// <value>The data model.</value>
        public override IPartInstanceDataModel DataModel
        {
            // Assigning DataModel always goes through the bulk path with no cache, so the child
            // data models are queried directly.
            set { SetDataModelBulk(value, null); }
        }

        /// <summary>
        /// Gets the base data model instance.
        /// </summary>
        /// <returns></returns>
        public IBaseDataModel GetDataModelInstance()
        {
            return DataModel;
        }

        /// <summary>
        /// Sets the part instance data model bulk.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        /// <param name="dmChildrenCache">The dm children cache.</param>
        public void SetDataModelBulk(IPartInstanceDataModel newValue,
            Dictionary<IPositionableDataModel, List<IPartInstanceDataModel>> dmChildrenCache)
        {
            // Both handlers are detached from the previous data model before the swap. This stops
            // an old part from raising changes on this view model. The model's PropertyChanged
            // handler is attached below but not detached here.
            if (base.DataModel != null)
            {
                DataModel.PropertyChanged -= PartDataModelPropertyChanged;
                if (partVisibilityWatcher != null)
                {
                    partVisibilityWatcher.VisibilityResolvedChanged -= PartVisibilityWatcherOnVisibilityResolvedChanged;
                    partVisibilityWatcher = null;
                }
            }

            base.DataModel = newValue;

            // The baseline for detecting a real rename in LostTextBoxFocus.
            _nameBeforeLostFocus = DataModel.Name;

            // A fresh physics view model is resolved for every data model assignment and bound to
            // the new part.
            partPhysicsViewModel = context.Get<PartPhysicsViewModel>();
            partPhysicsViewModel.DataModel = DataModel;

            DataModel.PropertyChanged += PartDataModelPropertyChanged;
            newValue.Model.PropertyChanged += ModelDataModelPropertyChanged;

            // Groups have no inventory part, so texture mapping, polygon count, tessellation and
            // reimport data are only set up for real geometry parts.
            if (DataModel.InventoryPart != null)
            {
                UpdateTextureMapping();
                UpdatePolygonCount(true);
                InitTessellationValues();
                SetTessellationVisibility();
                UpdateReimportingData();
            }

            partVisibilityWatcher = new PartVisibilityWatcher(DataModel);
            partVisibilityWatcher.VisibilityResolvedChanged += PartVisibilityWatcherOnVisibilityResolvedChanged;
            List<IPartInstanceDataModel> dmChildren;
            // The caller may pass a parent-to-children map built once for the whole tree. This
            // avoids querying child joints per node during a large load. On a cache miss the
            // children are queried directly.
            if (dmChildrenCache == null || !dmChildrenCache.TryGetValue(DataModel, out dmChildren))
            {
                dmChildren = DataModel.GetChildJoints().ToList();
            }

            // Each child is handed this part's model before its view model is built, so the whole
            // subtree shares one model instance.
            foreach (IPartInstanceDataModel child in dmChildren)
            {
                ((PartInstanceDataModel)child).Model = DataModel.Model;

                PartViewModel viewModel = CreateAndAddPartViewModel(child, dmChildrenCache);
                // The group's count is the sum of its children's counts. For a group with children
                // holding 1200 and 800 primitives, polygonCount is 2000.
                polygonCount += viewModel.PolygonCount;
            }
        }


        /// <summary>
        /// Gets the physics view model.
        /// </summary>
        /// <value>The physics view model.</value>
        public IPartPhysicsViewModel PhysicsViewModel
        {
            get { return partPhysicsViewModel; }
        }

        #region NodeProperty
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        /// <exception cref="System.Exception">NameAlreadyExists</exception>
        public string Name
        {
            get { return BaseDataModel.Name; }
            set
            {
                // An unchanged name returns before the uniqueness check, so setting a part's own
                // name again never throws.
                if (DataModel.Name == value)
                {
                    return;
                }

                if (CheckName(value))
                {
                    changer.ChangeProperty(DataModel, nameof(DataModel.Name), value);
                }
                else
                {
                    // The binding layer sees a duplicate name as a thrown exception, which lets
                    // the text box show a validation error instead of committing the name.
                    throw new Exception(NodePropertiesResource.CN_Already_Exists);
                }
            }
        }

        /// <summary>
        /// Gets the lost focus command.
        /// </summary>
        /// <value>The lost focus command.</value>
        public ICommand LostFocusCommand
        {
            get
            {
                if (lostFocusCommand == null)
                {
                    lostFocusCommand = new RelayCommand(param => LostTextBoxFocus(Name));
                }
                return lostFocusCommand;
            }
        }

        /// <summary>
        /// Losts the text box focus.
        /// </summary>
        /// <param name="name">The name.</param>
        private void LostTextBoxFocus(string name)
        {
            // Both branches record the name through the changer. Only a differing name marks the
            // text box as having lost focus, which later enables the animation rename prompt.
            if (string.Equals(name, _nameBeforeLostFocus))
            {
                changer.ChangeProperty(DataModel, nameof(DataModel.Name), name);
            }
            else
            {
                _relatedTextBoxLostFocus = true;
                _nameBeforeLostFocus = name;
                changer.ChangeProperty(DataModel, nameof(DataModel.Name), name);
            }
        }

        /// <summary>
        /// Gets the got focus command.
        /// </summary>
        /// <value>The got focus command.</value>
        public ICommand GotFocusCommand
        {
            get
            {
                if (gotFocusCommand == null)
                {
                    gotFocusCommand = new RelayCommand(param => gotTextBoxFocus());
                }
                return gotFocusCommand;
            }
        }

        /// <summary>
        /// Gots the text box focus.
        /// </summary>
        private void gotTextBoxFocus()
        {
            _relatedTextBoxLostFocus = false;
        }

        /// <summary>
        /// Gets the user physics.
        /// </summary>
        /// <value>The user physics.</value>
        public UserPhysics UserPhysics
        {
            get { return DataModel.UserPhysics; }
        }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <value>The parent.</value>
        public IPartParentViewModel Parent { get; set; }

        /// <summary>
        /// Gets the part asset.
        /// </summary>
        /// <value>The part asset.</value>
        private IMeshWrapper PartAsset
        {
            get
            {
                if (DataModel.InventoryPart == null)
                {
                    return null;
                }
                return animationAssetAccessor.GetAsset(DataModel.InventoryPart) as IMeshWrapper;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is visible.
        /// </summary>
        /// <value><c>true</c> if this instance is visible; otherwise, <c>false</c>.</value>
        public override bool IsVisible
        {
            get
            {
                // VerifyAccess throws when called off the UI thread. The null-conditional lets the
                // view model run without a dispatcher.
                Dispatcher?.VerifyAccess();

                // The getter returns the resolved visibility, which includes hidden ancestors. The
                // setter changes only this part's own Visible flag.
                return DataModel.VisibleResolved;
            }
            set
            {
                Dispatcher?.VerifyAccess();

                // Visibility of a disabled part cannot be changed from the view.
                if (IsEnabled)
                {
                    SetIsVisible(value);
                }
            }
        }

        /// <summary>
        /// Updates the parents has shadow catcher child variable to include the current value.
        /// </summary>
        /// <param name="value">The value.</param>
        public void UpdateParentsForShadowCatcher(bool value)
        {
            // A node is flagged when the value is true and at least one descendant is not a shadow
            // catcher. Every ancestor is then given the same rule over its own subtree.
            IPartParentViewModel partParent = Parent;
            List<bool> childValue = DataModel.FindAllRecursiveChildParts().Select(x => x.IsShadowCatcher).ToList();
            if (value && childValue.Contains(false))
            {
                HasShadowCatcherChild = true;
            }
            else
            {
                HasShadowCatcherChild = false;
            }

            while (partParent != null)
            {
                // GetSelfAndDescendents includes the parent itself, so a parent that is not a
                // shadow catcher counts as a non-catcher.
                List<bool> viewValue = partParent.GetSelfAndDescendents().Select(x => x.IsShadowCatcher).ToList();
                if (value && viewValue.Contains(false))
                {
                    partParent.HasShadowCatcherChild = true;
                }
                else
                {
                    partParent.HasShadowCatcherChild = false;
                }
                partParent = partParent.Parent;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has shadow catcher child.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has shadow catcher child; otherwise, <c>false</c>.
        /// </value>
        public bool HasShadowCatcherChild
        {
            get
            {
                Dispatcher?.VerifyAccess();

                // The value is computed lazily on first read from the data model's descendants,
                // then cached until the setter overwrites it.
                if (hasShadowCatcherChild == null)
                {
                    List<bool> childValue = DataModel.FindAllRecursiveChildParts().Select(x => x.IsShadowCatcher).ToList();
                    if (childValue.Contains(true) && childValue != null)
                    {
                        hasShadowCatcherChild = true;
                    }
                    else
                    {
                        hasShadowCatcherChild = false;
                    }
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

        /// <summary>
        /// Gets or sets if the part is a shadow catcher part.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is the shadow catcher; otherwise, <c>false</c>.
        /// </value>
        public bool IsShadowCatcher
        {
            get
            {
                Dispatcher?.VerifyAccess();

                return DataModel.IsShadowCatcher;
            }
            set
            {
                Dispatcher?.VerifyAccess();

                // Disabled parts ignore the change, and an unchanged value records no undo step.
                if (!DataModel.Enabled || value == DataModel.IsShadowCatcher)
                {
                    return;
                }
                changer.ChangeProperty(DataModel, nameof(DataModel.IsShadowCatcher), value);

                // The roughness control depends on this flag as well as on reflection, so both
                // enable states are refreshed.
                RaiseThisPropertyChanged(nameof(IsShadowCatcher));
                RaisePropertyChanged(nameof(ShadowCatcherControlEnabled));
                RaisePropertyChanged(nameof(ShadowCatcherRoughnessEnabled));
            }
        }

        /// <summary>
        /// Gets or sets the shadow catcher intensity.
        /// </summary>
        /// <value>
        /// The shadow catcher intensity.
        /// </value>
        public float ShadowCatcherIntensity
        {
            get
            {
                Dispatcher?.VerifyAccess();

                return DataModel.ShadowCatcherIntensity;
            }
            set
            {
                Dispatcher?.VerifyAccess();

                changer.ChangePropertyIfNotEqual(DataModel, nameof(DataModel.ShadowCatcherIntensity),
                    DataModel.ShadowCatcherIntensity, value);
            }
        }

        /// <summary>
        /// Gets or sets the shadow catcher Reflectance.
        /// </summary>
        /// <value>
        /// The shadow catcher reflection.
        /// </value>
        public float ShadowCatcherReflection
        {
            get
            {
                Dispatcher?.VerifyAccess();

                return DataModel.ShadowCatcherReflection;
            }
            set
            {
                Dispatcher?.VerifyAccess();

                changer.ChangePropertyIfNotEqual(DataModel, nameof(DataModel.ShadowCatcherReflection),
                    DataModel.ShadowCatcherReflection, value);
                // A reflection of zero disables the roughness slider, so its enabled state must be
                // re-evaluated on every change.
                RaisePropertyChanged(nameof(ShadowCatcherRoughnessEnabled));
            }
        }

        /// <summary>
        /// Gets or sets the shadow catcher roughness.
        /// </summary>
        /// <value>
        /// The shadow catcher roughness.
        /// </value>
        public float ShadowCatcherRoughness
        {
            get
            {
                Dispatcher?.VerifyAccess();

                return DataModel.ShadowCatcherRoughness;
            }
            set
            {
                Dispatcher?.VerifyAccess();

                changer.ChangePropertyIfNotEqual(DataModel, nameof(DataModel.ShadowCatcherRoughness),
                    DataModel.ShadowCatcherRoughness, value);
            }
        }

        /// <summary>
        /// Gets the device spec view model
        /// </summary>
        /// <value>The devices spec view model</value>
        public ProjectViewModel ProjectsViewModel
        {
            get { return documentViewModel.ProjectViewModel; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether  [enable caustic sampling].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [enable caustic sampling]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableCausticSampling
        {
            get { return ProjectsViewModel.EnableCausticSampling; }
            set
            {
                if (ProjectsViewModel.EnableCausticSampling == value)
                {
                    return;
                }

                // The view model flag and the background's undoable property are both written. The
                // string name must match the property on the current background data model.
                ProjectsViewModel.EnableCausticSampling = value;
                changer.ChangeProperty(projectCurrents.CurrentBackground, "CausticSamplingEnabled",
                    value);
                RaiseThisPropertyChanged(nameof(EnableCausticSampling));
            }
        }

        /// <summary>
        /// Gets the is shadow catcher enabled.
        /// </summary>
        /// <value>
        /// The is shadow catcher enabled.
        /// </value>
        public bool IsShadowCatcherEnabled
        {
            get { return IsVisible && IsEnabled; }
        }

        /// <summary>
        /// Gets the shadow catcher control enabled.
        /// </summary>
        /// <value>
        /// The shadow catcher control enabled.
        /// </value>
        public bool ShadowCatcherControlEnabled
        {
            get { return IsShadowCatcher && IsShadowCatcherEnabled; }
        }

        /// <summary>
        /// Gets the shadow catcher Roughnessenabled.
        /// </summary>
        /// <value>
        /// The shadow catcher control ReflectanceEnabled.
        /// </value>
        public bool ShadowCatcherRoughnessEnabled
        {
            get
            {
                // Roughness has no effect without reflection. A reflection of 0, within float
                // tolerance, keeps the control disabled.
                return IsShadowCatcher && IsShadowCatcherEnabled && !MathHelpers.FloatingEqual(0.0f, ShadowCatcherReflection);
            }
        }

        /// <summary>
        /// Gets or sets the opacity.
        /// </summary>
        /// <value>
        /// The opacity.
        /// </value>
        public float Opacity
        {
            get { return DataModel.Opacity; }
            set { changer.ChangePropertyIfNotEqual(DataModel, nameof(DataModel.Opacity), DataModel.Opacity, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is visible Enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is visible enabled; otherwise, <c>false</c>.</value>
        public bool IsVisibleEnabled
        {
            get
            {
                Dispatcher?.VerifyAccess();
                if (!IsEnabled)
                {
                    return false;
                }
                // A top-level part takes its enablement from whether the model is active, which
                // counts as true when there is no model. A nested part follows the parent's
                // resolved visibility, so children of a hidden group cannot be toggled.
                var parent = DataModel.Parent as IPartInstanceDataModel;
                return parent == null ? DataModel.Model?.Active ?? true : parent.VisibleResolved;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is a match.
        /// </summary>
        /// <value><c>true</c> if this instance is visible; otherwise, <c>false</c>.</value>
        public bool IsMatch
        {
            get => _ismatch;
            set
            {
                if (_ismatch == value)
                {
                    return;
                }
                _ismatch = value;
                RaiseThisPropertyChanged(nameof(IsMatch));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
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
                if (DataModel.Enabled == value)
                {
                    return;
                }

                // Enabling cascades to children and also enables the parent chain. Disabling
                // cascades only downward.
                if (value)
                {
                    SetIsEnabled(true, true);
                }
                else
                {
                    SetIsEnabled(false, true);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is expanded.
        /// </summary>
        /// <value><c>true</c> if this instance is expanded; otherwise, <c>false</c>.</value>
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

                // tag it for my children to take when they are created.
                if (DataModel != null)
                {
                    DataModel.UiState_Expanded_Hack = value;
                }

                RaiseThisPropertyChanged(nameof(IsExpanded));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value><c>true</c> if this instance is selected; otherwise, <c>false</c>.</value>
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

        /// <summary>
        /// Gets or sets the current model tab tab item.
        /// </summary>
        /// <value>The current ModelTabTabItem.</value>
        public ModelTabTabItem CurrentModelTabTabItem
        {
            get { return userSettings.SelectedModelTabTabItem; }
            set { userSettings.SelectedModelTabTabItem = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [do generate thumbnail].
        /// </summary>
        /// <value><c>true</c> if [do generate thumbnail]; otherwise, <c>false</c>.</value>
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

        /// <summary>
        /// Gets or sets the apply child thumbnail.
        /// </summary>
        /// <value>The apply child thumbnail.</value>
        public bool ApplyChildChangesToThumbnail
        {
            get { return applyChildThumbnail; }
            set
            {
                if (applyChildThumbnail == value)
                {
                    return;
                }
                applyChildThumbnail = value;
                RaiseThisPropertyChanged(nameof(ApplyChildChangesToThumbnail));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is group.
        /// </summary>
        /// <value><c>true</c> if this instance is group; otherwise, <c>false</c>.</value>
        public bool IsGroup
        {
            // A part without an inventory part has no geometry of its own and acts purely as a
            // group.
            get { return DataModel.InventoryPart == null; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show in environment only].
        /// </summary>
        /// <value><c>true</c> if [show in environment only]; otherwise, <c>false</c>.</value>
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

        /// <summary>
        /// Gets a value indicating whether this instance has baked lighting.
        /// </summary>
        /// <value><c>true</c> if this instance has baked lighting; otherwise, <c>false</c>.</value>
        public bool HasBakedLighting
        {
            get
            {
                // Baked lighting is reported if this part or any direct child has baked maps or
                // the flag. After that, the mesh is checked for precomputed lighting coefficients.
                // Grandchildren are not checked.
                if (DataModel.BakedMapAO != null || DataModel.BakedMapSH1 != null || DataModel.BakedMapSH2 != null || DataModel.BakedMapSH3 != null || DataModel.BakedMapSH4 != null || DataModel.HasBakedLighting)
                {
                    return true;
                }

                foreach (IPartInstanceDataModel childJoints in DataModel.GetChildJoints())
                {
                    if (childJoints.BakedMapAO != null || childJoints.BakedMapSH1 != null || childJoints.BakedMapSH2 != null || childJoints.BakedMapSH3 != null || childJoints.BakedMapSH4 != null || childJoints.HasBakedLighting)
                    {
                        return true;
                    }
                }

                if (PartAsset != null && PartAsset.Mesh != null)
                {
                    return PartAsset.Mesh.HasTwoSidedAOCoeffs || PartAsset.Mesh.HasTwoSidedPrtCoeffs || PartAsset.Mesh.HasPrtCoeffs;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the symmetry options.
        /// </summary>
        /// <value>The symmetry options.</value>
        public List<SymmetryOption> SymmetryOptions
        {
            get
            {
                if (symmetryOptions == null)
                {
                    symmetryOptions = new List<SymmetryOption> { SymmetryOption.None, SymmetryOption.X, SymmetryOption.Y, SymmetryOption.Z, SymmetryOption.Custom };
                }

                return symmetryOptions;
            }
        }

        /// <summary>
        /// Gets or sets the symmetry.
        /// </summary>
        /// <value>The symmetry.</value>
        public SymmetryOption Symmetry
        {
            get
            {
                if (DataModel.InventoryPart == null)
                {
                    return SymmetryOption.None;
                }

                if (!DataModel.InventoryPart.MeshSettings.ForceSymmetry)
                {
                    return SymmetryOption.None;
                }

                // Any plane offset from the origin counts as Custom, because the X, Y and Z
                // options always use distance 0.
                if (DataModel.InventoryPart.MeshSettings.ForcedSymmetricPlane.Distance > 0)
                {
                    return SymmetryOption.Custom;
                }

                if (DataModel.InventoryPart.MeshSettings.ForcedSymmetricPlane.Normal.Equals(Float3.XAxis))
                {
                    return SymmetryOption.X;
                }

                if (DataModel.InventoryPart.MeshSettings.ForcedSymmetricPlane.Normal.Equals(Float3.YAxis))
                {
                    return SymmetryOption.Y;
                }

                if (DataModel.InventoryPart.MeshSettings.ForcedSymmetricPlane.Normal.Equals(Float3.ZAxis))
                {
                    return SymmetryOption.Z;
                }

                // A plane through the origin whose normal is not an exact axis also shows as
                // Custom.
                return SymmetryOption.Custom;
            }

            set
            {
                if (DataModel.InventoryPart == null)
                {
                    return;
                }

                // Custom cannot be chosen from the view. The user is informed and nothing changes.
                if (value == SymmetryOption.Custom)
                {
                    notifications.Show(ApplicationLayerResource.PVM_Setting_the_symmetry_value_to_Custom_Notification, NotificationButtons.Ok, NotificationTypes.GenericInformation);
                    return;
                }

                // Mesh settings are cloned and replaced as a whole, so the change goes through the
                // changer as one undoable value.
                MeshSettings meshSettings = (MeshSettings)DataModel.InventoryPart.MeshSettings.Clone();

                if (value == SymmetryOption.None)
                {
                    meshSettings.ForceSymmetry = false;
                }
                else
                {
                    meshSettings.ForceSymmetry = true;
                    var forcedPlane = new Plane {Distance = 0.0f};
                    if (value == SymmetryOption.X)
                    {
                        forcedPlane.Normal = Float3.XAxis;
                    }
                    if (value == SymmetryOption.Y)
                    {
                        forcedPlane.Normal = Float3.YAxis;
                    }
                    if (value == SymmetryOption.Z)
                    {
                        forcedPlane.Normal = Float3.ZAxis;
                    }
                    meshSettings.ForcedSymmetricPlane = forcedPlane;
                }

                changer.ChangeProperty(DataModel.InventoryPart, nameof(DataModel.InventoryPart.MeshSettings), meshSettings);
                RaiseThisPropertyChanged(nameof(Symmetry));
            }
        }


        /// <summary>
        /// Gets a value indicating whether [current camera is free].
        /// </summary>
        /// <value><c>true</c> if [current camera is free]; otherwise, <c>false</c>.</value>
        public bool CurrentCameraIsFree
        {
            get
            {
                Dispatcher?.VerifyAccess();
                return cameraFocusManager.CanFocusAndZoomCamera;
            }
        }

        /// <summary>
        /// Gets the polygon count.
        /// </summary>
        /// <value>The polygon count.</value>
        public int PolygonCount
        {
            get
            {
                Dispatcher?.VerifyAccess();
                return polygonCount;
            }
        }

        /// <summary>
        /// Gets or sets the texture mapping.
        /// </summary>
        /// <value>The texture mapping.</value>
        public TextureMappingViewModel TextureMapping
        {
            get
            {
                Dispatcher?.VerifyAccess();
                return textureMapping;
            }
            set
            {
                Dispatcher?.VerifyAccess();
                textureMapping = value;
                RaiseThisPropertyChanged(nameof(TextureMapping));
            }
        }

        /// <summary>
        /// Gets or sets the corner rounding.
        /// </summary>
        /// <value>The corner rounding.</value>
        public float CornerRounding
        {
            get
            {
                // Stored in metres, shown in millimetres. A stored 0.002 reads as 2.
                return DataModel.CornerRounding * 1000;
            }
            set
            {
                // The incoming value is in millimetres. A group writes its own value and passes
                // the unconverted millimetre value to each child, which converts it again, all in
                // one undo step.
                float finalValue = value / 1000f;

                if (!IsGroup)
                {
                    changer.ChangeProperty(DataModel, nameof(DataModel.CornerRounding), finalValue);
                    return;
                }

                using (changer.BeginCompositeCommand())
                {
                    changer.ChangeProperty(DataModel, nameof(DataModel.CornerRounding), finalValue);
                    // The cast assumes every child of a group is a PartViewModel.
                    foreach (IBaseDataModelViewModel viewModel in Children)
                    {
                        ((PartViewModel)viewModel).CornerRounding = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the baked map intensity.
        /// </summary>
        /// <value>The baked map intensity.</value>
        public float BakedMapIntensity
        {
            get
            {
                if (!IsGroup)
                {
                    return DataModel.BakedMapIntensity;
                }

                // For a group with mixed child values the view shows 1.0. When all children match,
                // that shared value is shown. A group with no children throws on First.
                var intensities = Children.OfType<PartViewModel>().Select(v => v.BakedMapIntensity).Distinct().ToList();

                if (intensities.Count() > 1)
                {
                    return 1.0f;
                }

                return intensities.First();
            }
            set
            {
                if (!IsGroup)
                {
                    changer.ChangePropertyIfNotEqual(DataModel, nameof(DataModel.BakedMapIntensity), DataModel.BakedMapIntensity, value);
                    return;
                }
                using (changer.BeginCompositeCommand())
                {
                    changer.ChangePropertyIfNotEqual(DataModel, nameof(DataModel.BakedMapIntensity), DataModel.BakedMapIntensity, value);
                    foreach (IBaseDataModelViewModel viewModel in Children)
                    {
                        ((PartViewModel)viewModel).BakedMapIntensity = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the normal facet angle.
        /// </summary>
        /// <value>The normal facet angle.</value>
        public float NormalFacetAngle
        {
            get { return normalFacetAngle; }
            set
            {
                normalFacetAngle = value;
                RaiseThisPropertyChanged(nameof(NormalFacetAngle));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is faceted normals.
        /// </summary>
        /// <value><c>true</c> if this instance is faceted normals; otherwise, <c>false</c>.</value>
        public bool IsFacetedNormals
        {
            get { return isFacetedNormals; }
            set
            {
                if (isFacetedNormals == value)
                {
                    return;
                }
                isFacetedNormals = value;
                RaiseThisPropertyChanged(nameof(IsFacetedNormals));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is smooth normals.
        /// </summary>
        /// <value><c>true</c> if this instance is smooth normals; otherwise, <c>false</c>.</value>
        public bool IsSmoothNormals
        {
            get { return isSmoothNormals; }
            set
            {
                if (isSmoothNormals == value)
                {
                    return;
                }
                isSmoothNormals = value;
                RaiseThisPropertyChanged(nameof(IsSmoothNormals));
            }
        }


        /// <summary>
        /// Gets the available groups.
        /// </summary>
        /// <value>The available groups.</value>
        public IEnumerable<PartViewModel> AvailableGroups
        {
            get
            {
                var list = new List<PartViewModel>();
                if (IsGroup)
                {
                    return list;
                }

                foreach (PartViewModel parent in this.GetRootModel().Children)
                {
                    list.AddRange(GetAllPartGroups(parent));
                }

                var viewModel = Parent as PartViewModel;

                if (viewModel != null && list.Contains(viewModel))
                {
                    list.Remove(viewModel);
                }
                return list;
            }
        }

        /// <summary>
        /// Gets the bounding box.
        /// </summary>
        /// <value>The bounding box.</value>
        public AxisAlignedBoundingBox BoundingBox
        {
            get
            {
                Dispatcher?.VerifyAccess();

                var orientedBox = modelHelpers.GetPartInstanceWorldSpaceBoundingBox(DataModel, null);

                return orientedBox.GetBoundingBox();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance shows the wireframe or not.
        /// </summary>
        /// <value><c>true</c> if this instance shows the wireframe; otherwise, <c>false</c>.</value>
        public bool ShowWireframe
        {
            get
            {
                Dispatcher?.VerifyAccess();

                if (DataModel.InventoryPart == null)
                {
                    return false;
                }

                return DataModel.InventoryPart.ModelDrawState != null &&
                       DataModel.InventoryPart.ModelDrawState.ForceWireframe;
            }
            set
            {
                Dispatcher?.VerifyAccess();

                if (DataModel.InventoryPart == null)
                {
                    return;
                }
                ModelDrawState newDrawState = DataModel.InventoryPart.ModelDrawState == null ? new ModelDrawState() :(ModelDrawState)DataModel.InventoryPart.ModelDrawState.Clone();
                newDrawState.ForceWireframe = value;
                changer.ChangeProperty(DataModel.InventoryPart, nameof(DataModel.InventoryPart.ModelDrawState),
                    newDrawState);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has lightmaps.
        /// </summary>
        /// <value><c>true</c> if this instance has lightmaps; otherwise, <c>false</c>.</value>
        public bool? EnableBakedMaps
        {
            get
            {
                if (!IsGroup)
                {
                    return DataModel.EnableBakedMaps;
                }

                // Children that disagree produce null, which shows as an indeterminate checkbox. A
                // group with no children throws on First.
                var intensities = Children.OfType<PartViewModel>().Select(v => v.EnableBakedMaps).Distinct().ToList();

                if (intensities.Count() > 1)
                {
                    return null;
                }

                return intensities.First();
            }
            set
            {
                if (!IsGroup)
                {
                    // Casting null throws, so the indeterminate state cannot be written back.
                    changer.ChangePropertyIfNotEqual(DataModel, nameof(DataModel.EnableBakedMaps),
                        DataModel.EnableBakedMaps, (bool) value);
                    return;
                }
                using (changer.BeginCompositeCommand())
                {
                    changer.ChangePropertyIfNotEqual(DataModel, nameof(DataModel.EnableBakedMaps),
                        DataModel.EnableBakedMaps, (bool) value);
                    foreach (IBaseDataModelViewModel viewModel in Children)
                    {
                        ((PartViewModel)viewModel).EnableBakedMaps = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can follow.
        /// </summary>
        /// <value><c>true</c> if this instance can follow; otherwise, <c>false</c>.</value>
        public override bool CanFollow
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the visibility modes.
        /// </summary>
        /// <value>The visibility modes.</value>
        public IEnumerable<Visibility> VisibilityModes
        {
            get { return visibilityModes; }
        }

        /// <summary>
        /// Gets or sets the visibility mode.
        /// </summary>
        /// <value>The visibility mode.</value>
        public Visibility VisibilityMode
        {
            get
            {
                Dispatcher?.VerifyAccess();
                // A part without an inventory part or a draw state always reports ShowAlways.
                return DataModel.InventoryPart?.ModelDrawState?.ForceVisibilityMode ?? Visibility.All;
            }
            set
            {
                Dispatcher?.VerifyAccess();
                if (DataModel.InventoryPart == null)
                {
                    return;
                }
                ModelDrawState newDrawState = DataModel.InventoryPart.ModelDrawState == null ? new ModelDrawState() : (ModelDrawState)DataModel.InventoryPart.ModelDrawState.Clone();
                newDrawState.ForceVisibilityMode = value;
                // Any mode other than ShowAlways also forces culling, keeping the two draw state
                // flags consistent.
                newDrawState.ForceCull = newDrawState.ForceVisibilityMode != Visibility.All;

                changer.ChangeProperty(DataModel.InventoryPart, nameof(DataModel.InventoryPart.ModelDrawState),
                    newDrawState);
            }
        }

        /// <summary>
        /// Gets or sets the tessellation quality.
        /// </summary>
        /// <value>The tessellation quality.</value>
        public double TessellationQuality
        {
            get { return tessellationQuality; }
            set
            {
                if (tessellationQuality == value)
                {
                    return;
                }
                tessellationQuality = value;

                // Setting the quality recalculates all three advanced values. DistTolerance in
                // turn recalculates the quality. The equality guard at the top ends that loop once
                // the values agree.
                var advancedSettings = new MeshRefinementData();
                advancedSettings.CalcAdvancedFromTq(value);

                DistTolerance = advancedSettings.DistTolerance;
                MaxEdgeLength = advancedSettings.MaxEdgeLength;
                NormalAngleTolerance = advancedSettings.NormalAngleTolerance;

                RaiseThisPropertyChanged(nameof(TessellationQuality));
            }
        }

        /// <summary>
        /// Gets or sets the tessellation quality.
        /// </summary>
        /// <value>The Tessellation quality.</value>
        public double DistTolerance
        {
            get { return distTolerance; }
            set
            {
                if (MathHelpers.DoubleEqual(distTolerance, value))
                {
                    return;
                }
                // The distance tolerance never drops below 0.002. A request of 0.0005 is stored as
                // 0.002.
                distTolerance = Math.Max(0.002f, value);

                var advancedSettings = new MeshRefinementData
                    { DistTolerance = distTolerance, MaxEdgeLength = maxEdgeLength, NormalAngleTolerance = normalAngleTolerance };

                // This writes through the property, so a quality derived from the new tolerance
                // refreshes the other advanced values as well.
                TessellationQuality = advancedSettings.CalcTqFromAdvanced();

                RaiseThisPropertyChanged(nameof(DistTolerance));
            }
        }

        /// <summary>
        /// Gets or sets the normal angle tolerance.
        /// </summary>
        /// <value>The Tessellation quality.</value>
        public double NormalAngleTolerance
        {
            get { return normalAngleTolerance; }
            set
            {
                if (MathHelpers.DoubleEqual(normalAngleTolerance, value))
                {
                    return;
                }
                // Negative angles and edge lengths are clamped to zero. Neither of these setters
                // updates the quality value.
                normalAngleTolerance = Math.Max(0, value);
                RaiseThisPropertyChanged(nameof(NormalAngleTolerance));
            }
        }

        /// <summary>
        /// Gets or sets the maximum edge length.
        /// </summary>
        /// <value>The Tessellation quality.</value>
        public double MaxEdgeLength
        {
            get { return maxEdgeLength; }
            set
            {
                if (MathHelpers.DoubleEqual(maxEdgeLength, value))
                {
                    return;
                }
                maxEdgeLength = Math.Max(0, value);
                RaiseThisPropertyChanged(nameof(MaxEdgeLength));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is tessellation available.
        /// </summary>
        /// <value><c>true</c> if this instance is tessellation available; otherwise, <c>false</c>.</value>
        public bool IsTessellationAvailable
        {
            get
            {
                return isTessellationAvailable;
            }
            set
            {
                if (isTessellationAvailable == value)
                {
                    return;
                }
                isTessellationAvailable = value;
                RaiseThisPropertyChanged(nameof(IsTessellationAvailable));
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether this instance is tese internal or user defined.
        /// </summary>
        /// <value><c>true</c> if this instance is tessellation available; otherwise, <c>false</c>.</value>
        public bool IsTessellationInternal
        {
            get
            {
                return isTessellationInternal;
            }
            set
            {
                if (isTessellationInternal == value)
                {
                    return;
                }
                isTessellationInternal = value;
                RaiseThisPropertyChanged(nameof(IsTessellationInternal));
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether [model tab part control expanded].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [model tab part control expanded]; otherwise, <c>false</c>.
        /// </value>
        public bool ModelTabPartControlExpanded
        {
            get { return userSettings.ModelTabPartControlExpanded; }
            set { userSettings.ModelTabPartControlExpanded = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [model tab transform expanded].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [model tab transform expanded]; otherwise, <c>false</c>.
        /// </value>
        public bool ModelTabTransformExpanded
        {
            get { return userSettings.ModelTabTransformExpanded; }
            set { userSettings.ModelTabTransformExpanded = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [model tab vehicle expanded].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [model tab vehicle expanded]; otherwise, <c>false</c>.
        /// </value>
        public bool ModelTabVehicleExpanded
        {
            get { return userSettings.ModelTabVehicleExpanded; }
            set { userSettings.ModelTabVehicleExpanded = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [model tab preview options expanded].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [model tab preview options expanded]; otherwise, <c>false</c>.
        /// </value>
        public bool ModelTabPreviewOptionsExpanded
        {
            get { return userSettings.ModelTabPreviewOptionsExpanded; }
            set { userSettings.ModelTabPreviewOptionsExpanded = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [model tab baked lighting expanded].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [model tab baked lighting expanded]; otherwise, <c>false</c>.
        /// </value>
        public bool ModelTabBakedLightingExpanded
        {
            get { return userSettings.ModelTabBakedLightingExpanded; }
            set { userSettings.ModelTabBakedLightingExpanded = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [model tab texture mapping expanded].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [model tab texture mapping expanded]; otherwise, <c>false</c>.
        /// </value>
        public bool ModelTabTextureMappingExpanded
        {
            get { return userSettings.ModelTabTextureMappingExpanded; }
            set { userSettings.ModelTabTextureMappingExpanded = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [model tab tessellation settings expanded].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [model tab tessellation settings expanded]; otherwise, <c>false</c>.
        /// </value>
        public bool ModelTabTessellationSettingsExpanded
        {
            get { return userSettings.ModelTabTessellationSettingsExpanded; }
            set { userSettings.ModelTabTessellationSettingsExpanded = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [model tab original source expanded].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [model tab original source expanded]; otherwise, <c>false</c>.
        /// </value>
        public bool ModelTabOriginalSourceExpanded
        {
            get { return userSettings.ModelTabOriginalSourceExpanded; }
            set { userSettings.ModelTabOriginalSourceExpanded = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is single selection.
        /// </summary>
        /// <value><c>true</c> if this instance is single selection; otherwise, <c>false</c>.</value>
        public bool IsSingleSelection { get { return true; } }

        /// <summary>
        /// Gets a value indicating whether [show physics items].
        /// </summary>
        /// <value><c>true</c> if [show physics items]; otherwise, <c>false</c>.</value>
        public bool ShowPhysicsItems
        {
            get { return composerProductSettings.FeatureSettings.SupportsPhysics; }
        }

        /// <summary>
        /// Gets the automatic size command.
        /// </summary>
        /// <value>The automatic size command.</value>
        public ICommand AutoSizeCommand { get { return null; } }

        /// <summary>
        /// Creates the and add part view model.
        /// </summary>
        /// <param name="partInstance">The part instance.</param>
        /// <param name="dmChildrenCache">The DM children cache.</param>
        /// <param name="index">The index of the child.</param>
        /// <returns>PartViewModel.</returns>
        public PartViewModel CreateAndAddPartViewModel(IPartInstanceDataModel partInstance, 
            Dictionary<IPositionableDataModel, List<IPartInstanceDataModel>> dmChildrenCache, int index = -1)
        {
            // An existing child view model for the same data model is reused. Adding a duplicate
            // instance is therefore a no-op, and it throws if duplicates already exist.
            var existing = children.SingleOrDefault(p => p.BaseDataModel == partInstance) as PartViewModel;

            if (existing == null)
            {
                existing = context.Get<PartViewModel>();
                existing.SetDataModelBulk(partInstance, dmChildrenCache);

                existing.Parent = this;

                // Restores the expanded state kept on the data model by IsExpanded.
                existing.IsExpanded = partInstance.UiState_Expanded_Hack;

                // Only an index from 0 to Count inserts at a position. The default of -1, or any
                // out-of-range index, appends.
                if (index >= 0  && index <= children.Count)
                {
                    existing.SetModelTreeType();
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
        /// Updates the polygon count.
        /// </summary>
        /// <param name="refreshChildren">if set to <c>true</c> [refresh children].</param>
        public void UpdatePolygonCount(bool refreshChildren)
        {
            // A part whose asset has no mesh yet keeps its previous own count before children are
            // added.
            if (DataModel.InventoryPart == null)
            {
                polygonCount = 0;
            }
            else if (PartAsset != null && PartAsset.HasMesh())
            {
                polygonCount = PartAsset.Mesh.PrimitiveCount;
            }

            // With refreshChildren false, the children's cached counts are summed as they stand.
            foreach (var partViewModel in children.OfType<PartViewModel>())
            {
                if (refreshChildren)
                {
                    partViewModel.UpdatePolygonCount(true);
                }

                polygonCount += partViewModel.PolygonCount;
            }

            RaisePropertyChanged(nameof(PolygonCount));
        }

        /// <summary>
        /// Applies the material.
        /// </summary>
        /// <param name="materialDataModel">The material data model.</param>
        public void ApplyMaterial(IInventoryMaterialDataModel materialDataModel)
        {
            if (materialDataModel is IInventoryMaterialDataModel transferedMaterial)
            {
                materialDataModel = transferedMaterial;
            }

            changer.ChangeProperty(DataModel, nameof(DataModel.Material), materialDataModel);
        }

        /// <summary>
        /// Applies the material to self and children.
        /// </summary>
        /// <param name="materialDataModel">The material data model.</param>
        public void ApplyMaterialToSelfAndChildren(IInventoryMaterialDataModel materialDataModel)
        {
            if (materialDataModel == null)
            {
                return;
            }

            // The whole subtree's material assignment forms one undo step.
            using (changer.BeginCompositeCommand())
            {
                ApplyMaterial(materialDataModel);

                if (children == null)
                {
                    return;
                }

                foreach (var partViewModel in children.OfType<PartViewModel>())
                {
                    partViewModel.ApplyMaterialToSelfAndChildren(materialDataModel);
                }
            }
        }

        /// <summary>
        /// Sets a value indicating whether this instance is visible.
        /// </summary>
        /// <param name="value">if set to <c>true</c> [value].</param>
        public void SetIsVisible(bool value)
        {
            Dispatcher?.VerifyAccess();

            // Disabled parts and unchanged values return before anything is recorded.
            if (!DataModel.Enabled || value == DataModel.Visible)
            {
                return;
            }
            using (changer.BeginCompositeCommand())
            {
                changer.ChangeProperty(DataModel, nameof(DataModel.Visible), value);
            }
        }

        /// <summary>
        /// Set IsPartiallyVisible in the treeview
        /// </summary>
        public void SetIsPartiallyVisible(bool value)
        {
            IPartParentViewModel p = Parent;
            List<bool> value1 = DataModel.FindAllRecursiveChildParts().Select(x => x.Visible).ToList();
            // A node is partially visible when it is visible itself and some descendant is hidden.
            if (value && value1.Contains(false))
            {
                PartiallyVisible = true;
            }
            else
            {
                PartiallyVisible = false;
            }

            while (p != null)
            {
                List<bool> viewValue = p.GetSelfAndDescendents().Select(x => x.IsVisible).ToList();
                // For ancestors the rule is reversed. An ancestor is marked partial unless the
                // value is true and every node in its subtree is visible.
                if (value && !viewValue.Contains(false))
                {
                    p.PartiallyVisible = false;
                }
                else
                {
                    p.PartiallyVisible = true;
                }

                p = p.Parent;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [Iisplaypartially visible].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [Iisplaypartially visible]; otherwise, <c>false</c>.
        /// </value>
        public bool PartiallyVisible
        {
            get
            {
                Dispatcher?.VerifyAccess();

                if (_isPartiallyVisible == null)
                {
                    List<bool> value1 = DataModel.FindAllRecursiveChildParts().Select(x => x.Visible).ToList();
                    // The cached value is computed lazily from the data model: visible itself with
                    // at least one hidden descendant.
                    if (value1.Contains(false) && DataModel.Visible && value1 != null)
                    {
                        _isPartiallyVisible = true; 
                    }
                    else
                    {
                        _isPartiallyVisible = false;
                    }
                }

                return (bool)_isPartiallyVisible;
            }

            set
            {
                if (_isPartiallyVisible == value)
                {
                    return;
                }

                _isPartiallyVisible = value;
                RaiseThisPropertyChanged(nameof(PartiallyVisible));
            }
        }

        /// <summary>
        /// Sets if the part should be shown through the tone mapped view.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="updateChildren">if set to <c>true</c> [update children].</param>
        public void SetShowInEnvironmentOnly(bool value, bool updateChildren)
        {
            Dispatcher?.VerifyAccess();

            if (!DataModel.Enabled || value == DataModel.ShowInEnvironmentPassesOnly)
            {
                return;
            }

            using (changer.BeginCompositeCommand())
            {
                changer.ChangeProperty(DataModel, nameof(DataModel.ShowInEnvironmentPassesOnly), value);

                if (updateChildren)
                {
                    // The change is applied to every descendant as one undo step.
                    foreach (var child in Children.OfType<IPartParentViewModel>())
                    {
                        child.SetShowInEnvironmentOnly(value, true);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the opacity.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetOpacityEnabled(float value)
        {
            Dispatcher?.VerifyAccess();

            using (changer.BeginCompositeCommand())
            {
                changer.ChangeProperty(DataModel, nameof(DataModel.Opacity), value);
            }
        }

        /// <summary>
        /// Sets if part is enabled or not.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="updateChildren">if set to <c>true</c> [update children].</param>
        public void SetIsEnabled(bool value, bool updateChildren)
        {
            Dispatcher?.VerifyAccess();

            if (value == DataModel.Enabled)
            {
                return;
            }

            using (changer.BeginCompositeCommand())
            {
                changer.ChangeProperty(DataModel, nameof(DataModel.Enabled), value);

                if (updateChildren)
                {
                    foreach (var child in Children.OfType<IPartParentViewModel>())
                    {
                        child.SetIsEnabled(value, true);
                    }
                }

                if (value)
                {
                    // Enabling a child also enables its parent without cascading, so an enabled
                    // part never sits under a disabled parent. The call walks upward through the
                    // parent's own SetIsEnabled. It assumes Parent is set.
                    Parent.SetIsEnabled(true, false);
                }
            }
        }

        /// <summary>
        /// Gets the root model.
        /// </summary>
        /// <returns>The Root Model.</returns>
        public ModelViewModel GetRootModel()
        {
            return GetRootModel(this);
        }

        /// <summary>
        /// Gets the root model.
        /// </summary>
        /// <param name="part">The part.</param>
        /// <returns>The root model.</returns>
        private static ModelViewModel GetRootModel(IPartParentViewModel part)
        {
            var model = part as ModelViewModel;
            if (model != null)
            {
                return model;
            }

            // Walks up until a ModelViewModel is found. A part with no model ancestor reaches a
            // null parent and throws.
            return GetRootModel(part.Parent);
        }

        /// <summary>
        /// Shows only the given part view model.
        /// </summary>
        /// <param name="part">The part.</param>
        public void ShowOnly(IBaseDataModelViewModel part)
        {
            Dispatcher?.VerifyAccess();

            // Parts are matched by Guid. Every other sibling is hidden, and disabled siblings are
            // skipped by the IsVisible setter.
            foreach (PartViewModel child in Children)
            {
                child.IsVisible = part.BaseDataModel.Guid == child.DataModel.Guid;
            }
        }

        /// <summary>
        /// Gets the self and children.
        /// </summary>
        /// <returns>IEnumerable&lt;PartViewModel&gt;.</returns>
        public IEnumerable<IPartParentViewModel> GetSelfAndDescendents()
        {
            // Depth-first and lazy. The node itself comes first, then each child's subtree in
            // order.
            yield return this;
            foreach (IBaseDataModelViewModel child in Children)
            {
                if (child is IPartParentViewModel)
                {
                    foreach (IPartParentViewModel grandChild in (child as IPartParentViewModel).GetSelfAndDescendents())
                    {
                        yield return grandChild;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the model.
        /// </summary>
        /// <returns>ModelViewModel.</returns>
        public IBaseDataModel GetModel()
        {
            var parentParent = Parent;

            while (parentParent != null)
            {
                var model = parentParent as ModelViewModel;
                if (model != null)
                {
                    return model.BaseDataModel;
                }

                parentParent = parentParent.Parent;
            }
            return null;
        }

        /// <summary>
        /// Gets the children.
        /// </summary>
        /// <returns>IEnumerable&lt;PartViewModel&gt;.</returns>
        public IEnumerable<IPartParentViewModel> GetDescendents()
        {
            foreach (IBaseDataModelViewModel child in Children)
            {
                if (child is IPartParentViewModel)
                {
                    foreach (IPartParentViewModel grandChild in (child as IPartParentViewModel).GetSelfAndDescendents())
                    {
                        yield return grandChild;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Gets the hide command.
        /// </summary>
        /// <value>The hide command.</value>
        public ICommand HideCommand
        {
            get
            {
                Dispatcher?.VerifyAccess();

                // Each command is enabled only in the state it changes, so Hide is available only
                // when the part is visible.
                return hideCommand ?? (hideCommand = new RelayCommand(param => IsVisible = false, param => IsVisible));
            }
        }

        /// <summary>
        /// Gets the show command.
        /// </summary>
        /// <value>The show command.</value>
        public ICommand ShowCommand
        {
            get
            {
                Dispatcher?.VerifyAccess();

                return showCommand ?? (showCommand = new RelayCommand(param => IsVisible = true, param => !IsVisible));
            }
        }

        /// <summary>
        /// Gets the show only command.
        /// </summary>
        /// <value>The show only command.</value>
        public ICommand ShowOnlyCommand
        {
            get
            {
                // The command is created only once a parent exists. Before that the binding
                // receives null.
                if (showOnlyCommand == null && Parent != null)
                {
                    showOnlyCommand = new RelayCommand(param => Parent.ShowOnly(this));
                }
                return showOnlyCommand;
            }
        }

        /// <summary>
        /// Gets the show all parts command.
        /// </summary>
        /// <value>The show all parts command.</value>
        public ICommand ShowAllPartsCommand
        {
            get
            {
                if (Parent == null)
                {
                    return null;
                }

                return Parent.ShowAllPartsCommand;
            }
        }

        /// <summary>
        /// Gets the copy material command.
        /// </summary>
        /// <value>The copy material command.</value>
        public ICommand CopyMaterialCommand
        {
            get
            {
                return copyMaterialCommand ?? (copyMaterialCommand = new RelayCommand(param => CopyMaterialToClipboard(),
                param => CanCopyMaterialToClipboard()));
            }
        }

        /// <summary>
        /// Determines whether this instance [can copy material to clipboard].
        /// </summary>
        /// <returns><c>true</c> if this instance [can copy material to clipboard]; otherwise, <c>false</c>.</returns>
        public bool CanCopyMaterialToClipboard()
        {
            return DataModel != null && DataModel.Material != null;
        }

        /// <summary>
        /// Copies the material to clipboard.
        /// </summary>
        private void CopyMaterialToClipboard()
        {
            if (DataModel?.Material != null)
            {
                // The clipboard receives the document-mapped material, not the animation copy.
                clipboardManager.CopyMaterialToClipboard(animationDataProvider.GetMappedDataModelAnimationToDocument(DataModel.Material));
            }
        }

        /// <summary>
        /// Gets the paste material command.
        /// </summary>
        /// <value>The paste material command.</value>
        public ICommand PasteMaterialCommand
        {
            get
            {
                return pasteMaterialCommand ?? (pasteMaterialCommand = new RelayCommand(param => PasteMaterialFromClipboard(),
                    CanExecutePasteMaterial));
            }
        }

        /// <summary>
        /// Determines whether this instance [can execute paste material] the specified parameter.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns><c>true</c> if this instance [can execute paste material] the specified parameter; otherwise, <c>false</c>.</returns>
        private bool CanExecutePasteMaterial(object param)
        {
            if (clipboardManager != null && clipboardManager.CanPasteMaterialFromClipboard())
            {
                IInventoryMaterialDataModel materialDataModel = clipboardManager.GetMaterialFromClipboard();
                if (materialDataModel != null)
                {
                    // The paste menu title names the material being pasted. This query runs every
                    // time WPF re-evaluates CanExecute.
                    pasteMaterialCommand.Title = string.Format(ApplicationLayerResource.MVM_Assign_Appearance, materialDataModel.Name);
                }
                return true;
            }

            // Casting null throws, so the indeterminate state cannot be written back.
            pasteMaterialCommand.Title = ApplicationLayerResource.MMV_Assign_Copied_Appearance;
            return false;
        }

        /// <summary>
        /// Pastes the material from clipboard.
        /// </summary>
        public void PasteMaterialFromClipboard()
        {
            IInventoryMaterialDataModel materialDataModel = clipboardManager?.GetMaterialFromClipboard();
            ApplyMaterialToSelfAndChildren(materialDataModel);
        }

        /// <summary>
        /// Gets the rebuild normals command.
        /// </summary>
        /// <value>The rebuild normals command.</value>
        public ICommand RebuildNormalsCommand
        {
            get
            {
                if (rebuildNormalsCommand == null)
                {
                    rebuildNormalsCommand = new RelayCommand(param => RebuildNormals(true));
                }
                return rebuildNormalsCommand;
            }
        }

        /// <summary>
        /// Sets if the normals should be smoothed over the surface or faceted.
        /// </summary>
        /// <param name="redrawWhenFinished">if set to <c>true</c> [redraw when finished].</param>
        public void RebuildNormals(bool redrawWhenFinished = true)
        {
            // Mesh assets are updated under the document-mapped inventory part, so the change
            // applies to every instance of that geometry.
            var mappedPartInstance = animationDataProvider.GetMappedDataModelAnimationToDocument(DataModel.InventoryPart);

            // Safety check in case the user is double quick.
            if (PartAsset == null)
            {
                return;
            }

            // The mesh is cloned so that the cached mesh is never modified in place.
            var mesh = ((IMesh)PartAsset.Mesh).Clone() as IMesh;

            if (isFacetedNormals)
            {
                mesh = MeshOperator.CollapseFacetedVertices(mesh);
                // The facet angle is entered in degrees and converted to radians. For example, 30
                // becomes about 0.5236.
                MeshOperator.BuildFacetedNormals(mesh, (normalFacetAngle * (float)Math.PI) / 180.0f, false);
            }
            else
            {
                mesh = MeshOperator.CollapseFacetedVertices(mesh);
                MeshOperator.BuildNormals(mesh);
            }

            var meshInstanceInfo = new MeshInstanceInfo(mesh);

            // Both the raw asset and its wrapper are replaced, so the renderer picks up the new
            // normals. This bypasses the changer and is not undoable.
            projectPackageDataStoreProvider.ProjectDataStore.AssetStore.UpdateValue(mappedPartInstance.AssetHandle, meshInstanceInfo);

            IAssetWrapper newAssetWrapper = assetWrapperBuilder.BuildAssetWrapper(mappedPartInstance, meshInstanceInfo, false);

            projectPackageDataStoreProvider.ProjectDataStore.AssetWrapperStore.UpdateValue(mappedPartInstance, newAssetWrapper);

            if (redrawWhenFinished)
            {
                frameQueueing.QueueFrame();
            }
        }

        /// <summary>
        /// Gets the repair normals command.
        /// </summary>
        /// <value>The repair normals command.</value>
        public ICommand RepairNormalsCommand
        {
            get
            {
                if (repairNormalsCommand == null)
                {
                    repairNormalsCommand = new RelayCommand(param => RepairNormals(true));
                }
                return repairNormalsCommand;
            }
        }

        /// <summary>
        /// Sets if the normals should be smoothed over the surface or faceted.
        /// </summary>
        /// <param name="redrawWhenFinished">if set to <c>true</c> [redraw when finished].</param>
        public void RepairNormals(bool redrawWhenFinished = true)
        {
            if (PartAsset != null && PartAsset.HasMesh())
            {
                var mesh = ((IMesh) PartAsset.Mesh).Clone() as IMesh;

                // Winding is fixed first because the rebuilt normals follow the face winding.
                MeshOperator.FixFaceWindingNormals(mesh);
                MeshOperator.BuildNormals(mesh);

                //Regenerate tangents if they exist
                if (mesh.HasTangents && mesh.HasAnyTextureCoordinates)
                {
                    MeshOperator.BuildTangentsFromUVs(mesh);
                }

                var mappedPartInstance = animationDataProvider.GetMappedDataModelAnimationToDocument(DataModel.InventoryPart);

                var meshInstanceInfo = new MeshInstanceInfo(mesh);

                projectPackageDataStoreProvider.ProjectDataStore.AssetStore.UpdateValue(mappedPartInstance.AssetHandle, meshInstanceInfo);
                
                IAssetWrapper newAssetWrapper = assetWrapperBuilder.BuildAssetWrapper(mappedPartInstance, meshInstanceInfo, false);

                projectPackageDataStoreProvider.ProjectDataStore.AssetWrapperStore.UpdateValue(mappedPartInstance, newAssetWrapper);
                
                if (redrawWhenFinished)
                {
                    frameQueueing.QueueFrame();
                }
            }
        }

        /// <summary>
        /// Gets the split part command.
        /// </summary>
        /// <value>The split part command.</value>
        public ICommand SplitPartCommand
        {
            get
            {
                if (splitPartCommand == null)
                {
                    splitPartCommand = new RelayCommand(param => DoSplitPart());
                }
                return splitPartCommand;
            }
        }

        /// <summary>
        /// Gets the create new group command.
        /// </summary>
        /// <value>The create new group command.</value>
        public ICommand CreateNewGroupCommand
        {
            get
            {
                if (createNewGroupCommand == null)
                {
                    createNewGroupCommand = new RelayCommand(param => CreateAndMovePartToGroup(), param => CanCreateNewPartGroup());
                }
                return createNewGroupCommand;
            }
        }

        /// <summary>
        /// Do not use this!
        /// </summary>
        public ICommand MovePartsToNewGroupCommand
        {
            get
            {
                // This shares the same field as MovePartsToGroupCommand, so both properties return
                // one command instance.
                if (movePartsToGroupCommand == null)
                {
                    movePartsToGroupCommand = new RelayCommand(MovePartsToGroup, CanMovePartsToGroup);
                }

                return movePartsToGroupCommand;
            }
        }

        /// <summary>
        /// Gets the move parts to group command.
        /// </summary>
        /// <value>The move parts to group command.</value>
        public ICommand MovePartsToGroupCommand
        {
            get
            {
                if (movePartsToGroupCommand == null)
                {
                    movePartsToGroupCommand = new RelayCommand(MovePartsToGroup, CanMovePartsToGroup);
                }

                return movePartsToGroupCommand;
            }
        }


        /// <summary>
        /// Gets the reorder parts command.
        /// </summary>
        /// <value>The reorder parts command.</value>
        public ICommand ReorderPartsCommand
        {
            get
            {
                if (reorderPartsCommand == null)
                {
                    reorderPartsCommand = new RelayCommand<ReorderItemsEventArgs>(ReorderParts, CanReorderParts);
                }

                return reorderPartsCommand;
            }
        }

        /// <summary>
        /// Gets the ungroup command.
        /// </summary>
        /// <value>The ungroup command.</value>
        public ICommand UngroupCommand
        {
            get
            {
                if (ungroupCommand == null)
                {
                    ungroupCommand = new RelayCommand(x => DoUngroup(), x => CanDoUngroup());
                }

                return ungroupCommand;
            }
        }

        /// <summary>
        /// Gets the center pivot point command.
        /// </summary>
        /// <value>The center pivot point command.</value>
        public ICommand CenterPivotPointCommand
        {
            get
            {
                if (centerPivotPointCommand == null)
                {
                    centerPivotPointCommand = new RelayCommand(param => CenterPivotPoint());
                }
                return centerPivotPointCommand;
            }
        }

        /// <summary>
        /// Gets the center pivot point in environment command.
        /// </summary>
        /// <value>The center pivot point in environment command.</value>
        public ICommand CenterPivotPointInEnvironmentCommand
        {
            get
            {
                if (centerPivotPointInEnvironmentCommand == null)
                {
                    centerPivotPointInEnvironmentCommand = new RelayCommand(param => CenterPivotPointInEnvironment());
                }
                return centerPivotPointInEnvironmentCommand;
            }
        }

        /// <summary>
        /// Gets the freeze transform command.
        /// </summary>
        /// <value>The freeze transform command.</value>
        public ICommand FreezeTransformCommand
        {
            get
            {
                if (partNodeFreezeTransform == null)
                {
                    partNodeFreezeTransform = new RelayCommand(param => DoPartNodeFreezeTransform(Matrix34.Identity));
                }
                return partNodeFreezeTransform;
            }
        }

        /// <summary>
        /// Does freeze transform by baking the world matrix from the parent.
        /// </summary>
        /// <param name="parentTrans">The parent trans.</param>
        public void DoPartNodeFreezeTransform(Matrix34 parentTrans)
        {
            using (changer.BeginCompositeCommand())
            {
                // worldMatrix carries this part's accumulated transform down to its children.
                // offsetMatrix also includes the mesh offset and is baked into the vertices.
                var worldMatrix = DataModel.Position * parentTrans;
                var offsetMatrix = DataModel.MeshOffset * DataModel.Position * parentTrans;

                // Update the mesh
                if (PartAsset != null && PartAsset.HasMesh())
                {
                    // Animations on the part are removed before the transform is baked, because
                    // they would otherwise act on the old local frame.
                    DeleteAnimationsForPart();
                    // Clone it
                    var mesh = ((IMesh) PartAsset.Mesh).Clone() as IMesh;

                    // Transform the mesh by the offsetMatrix
                    if (DataModel.InventoryPart.MeshSettings.ForceSymmetry)
                    {
                        var mesh2 = ((IMesh) mesh).Clone() as IMesh;
                        mesh2.Transform(DataModel.InventoryPart.MeshSettings.ForcedSymmetricPlane.BuildFlipMatrix());
                        MeshCombiner.Assimilate(mesh, mesh2);
                    }
                    // A negative determinant means the transform mirrors, so the translator is
                    // told to flip the winding.
                    MeshTranslator.TranslateMesh(mesh, offsetMatrix, offsetMatrix.CalculateDeterminant() < 0);

                    // Get mapped DataModels
                    var mappedPartInstance = animationDataProvider.GetMappedDataModelAnimationToDocument(DataModel);
                    var mappedInventoryPart =
                        animationDataProvider.GetMappedDataModelAnimationToDocument(DataModel.InventoryPart);

                    // DataModels going to be used
                    var modelInstance = mappedPartInstance.Model;
                    var newInventoryPart = new InventoryPartDataModel
                    {
                        Name = mappedInventoryPart.Name,
                        AssetHandle = new PackagedMeshHandle(),
                        MeshSettings = mappedInventoryPart.MeshSettings.Clone() as MeshSettings
                    };
                    newInventoryPart.MeshSettings.ForceSymmetry = false;
                    if (newInventoryPart.MeshSettings.TextureCoordinateMappingSet != null)
                    {
                        // Procedural texture projections are moved by the same matrix, so textures
                        // stay where they were on the surface.
                        newInventoryPart.MeshSettings.TextureCoordinateMappingSet.TransformAllProcedurals(offsetMatrix);
                    }

                    // Add the new inventory part
                    changer.AddReference(dataProvider.Project.Inventory, "Parts", newInventoryPart);

                    // Build the wrapper
                    var meshWrapper = new MeshWrapper();
                    meshWrapper.InitializeDirectMesh(mesh);
                    meshWrapper.ApplyMeshSettings(newInventoryPart.MeshSettings);

                    // build the asset
                    var meshInstanceInfo = new MeshInstanceInfo(mesh);

                    projectPackageDataStoreProvider.ProjectDataStore.AssetStore.UpdateValue(newInventoryPart.AssetHandle,
                        meshInstanceInfo);
                    // The new asset is registered under a fresh packaged handle. The original
                    // geometry is left untouched for any other instances that use it.
                    projectPackageDataStoreProvider.ProjectDataStore.AssetWrapperStore.UpdateValue(newInventoryPart, meshWrapper);

                    // Create the new part instance
                    var newPartInstance = new PartInstanceDataModel
                    {
                        Name = mappedPartInstance.Name,
                        InventoryPart = newInventoryPart,
                        Visible = mappedPartInstance.Visible,
                        Model = modelInstance,
                        Material = mappedPartInstance.Material,
                        Parent = mappedPartInstance.Parent,
                        Position = Matrix34.Identity,
                        MeshOffset = Matrix34.Identity
                    };

                    // Add the new part model.
                    changer.AddReference(modelInstance, "Parts", newPartInstance);

                    // Remove the old part instance
                    changer.RemoveReference(modelInstance, "Parts", mappedPartInstance);
                }
                else
                {
                    // A group has no mesh, so only its transforms are reset. Its children then
                    // receive the full world matrix.
                    changer.ChangeProperty(DataModel, nameof(DataModel.Position), Matrix34.Identity);
                    changer.ChangeProperty(DataModel, nameof(DataModel.MeshOffset), Matrix34.Identity);
                }

                // A snapshot of the children is taken because the freeze replaces part instances
                // and can change the collection while it is iterated.
                foreach (var viewModel in Children.ToList())
                {
                    var partViewModel = viewModel as PartViewModel;
                    if (partViewModel != null)
                    {
                        partViewModel.DoPartNodeFreezeTransform(worldMatrix);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes any animations that are connected to the part.
        /// </summary>
        private void DeleteAnimationsForPart()
        {
            using (changer.BeginCompositeCommand())
            {
                var mappedPartInstance = animationDataProvider.GetMappedDataModelAnimationToDocument(DataModel);

                // The list is copied because references are removed while iterating.
                foreach (var animationDataModel in mappedPartInstance.Animations.ToList())
                {
                    var animationParent = animationDataModel.Parent;

                    // An animation is unlinked from its owner: its parent if it has one, otherwise
                    // the first world animation set that contains it. It is then detached from the
                    // part.
                    if (animationParent != null)
                    {
                        changer.RemoveReference(animationParent, "Animations", animationDataModel);
                    }
                    else
                    {
                        // Locate the parent AnimationSetDataModel for the AnimationDataModel, if there is one
                        // (Animations parented to WorldDataModel have this type of parent)
                        foreach (var animationSet in animationDataProvider.Project.Worlds.SelectMany(x => x.AnimationSets).ToList())
                        {
                            var mappedAnimationSet =
                                animationDataProvider.GetMappedDataModelAnimationToDocument(animationSet);
                            if (mappedAnimationSet.Animations.Contains(animationDataModel))
                            {
                                changer.RemoveReference(mappedAnimationSet, "Animations", animationDataModel);
                                break;
                            }
                        }
                    }

                    changer.RemoveReference(mappedPartInstance, "Animations", animationDataModel);
                }
            }
        }

        /// <summary>
        /// Gets the reimport command.
        /// </summary>
        /// <value>The reimport command.</value>
        public ICommand ReimportCommand
        {
            get
            {
                return reimportCommand ?? (reimportCommand = new RelayCommand(param => Reimport()));
            }
        }

        /// <summary>
        /// Re-imports the Geometry of the part.
        /// </summary>
        public void Reimport()
        {
            var assetUriResolver = context.GetService<IAssetUriResolver>();
            var mappedPartInstance = animationDataProvider.GetMappedDataModelAnimationToDocument(DataModel);
            var inventoryPartDataModel = mappedPartInstance.InventoryPart;
            var assetHandle = inventoryPartDataModel.AssetHandle as ImportedMeshHandle;

            if (assetHandle == null)
            {
                return;
            }

            foreach (SceneNodeId sceneNodeId in assetHandle.SceneNodeIds)
            {
                if (sceneNodeId.Uri == null)
                {
                    continue;
                }

                // Missing source files are resolved with manual search forced on, so the user can
                // locate them. The previous setting is restored afterwards.
                if (!(File.Exists(sceneNodeId.Uri.LocalPath)))
                {
                    bool manualSearchEnabled = assetUriResolver.ManualSearchEnabled;
                    assetUriResolver.ManualSearchEnabled = true;
                    assetUriResolver.Resolve(new AssetUriException(assetHandle, sceneNodeId.Uri));

                    assetUriResolver.ManualSearchEnabled = manualSearchEnabled;
                }
            }

            // The cached asset and wrapper are flushed so that the acquisition below reloads from
            // the source instead of the cache.
            if (projectPackageDataStoreProvider.ProjectDataStore.AssetStore.ContainsKey(assetHandle))
            {
                projectPackageDataStoreProvider.ProjectDataStore.AssetStore.Flush(assetHandle);
            }

            if (projectPackageDataStoreProvider.ProjectDataStore.AssetWrapperStore.ContainsKey(inventoryPartDataModel))
            {
                projectPackageDataStoreProvider.ProjectDataStore.AssetWrapperStore.Flush(inventoryPartDataModel);
            }

            var longJobManager = context.GetService<ILongJobManager>();

            // Reimport runs as a long job off the UI thread, so data model events from it are
            // marshalled by the handlers below.
            longJobManager.RunLongJob(() =>
            {
                ReimportDelegate(inventoryPartDataModel);
            });
        }

        /// <summary>
        /// The delegate that re-imports the Geometry of the part.
        /// </summary>
        /// <param name="inventoryPart">The inventoryPart.</param>
        private void ReimportDelegate(IInventoryPartDataModel inventoryPart)
        {
            using (IProgressState job = progressManager.CreateJob("Re-importing geometry", ProgressCategories.Import))
            {
                var assetAquisitionManager = context.GetService<IProjectAssetAcquisitionManager>();

                assetAquisitionManager.AcquireRelevantAssets(inventoryPart, true, null, job);
            }
        }

        /// <summary>
        /// Gets the local file info.
        /// </summary>
        /// <value>The local file info.</value>
        public FileInfo LocalFileInfo
        {
            get
            {
                // An empty path returns null, but a null path reaches the FileInfo constructor.
                if (DataModel.Model.ImportFilePath == "")
                {
                    return null;
                }

                return new FileInfo(DataModel.Model.ImportFilePath);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can reimport.
        /// </summary>
        /// <value><c>true</c> if this instance can reimport; otherwise, <c>false</c>.</value>
        public bool CanReimport
        {
            get
            {
                return !string.IsNullOrEmpty(DataModel.Model.ImportFilePath) && File.Exists(DataModel.Model.ImportFilePath);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a platform import.
        /// </summary>
        /// <value><c>true</c> if this instance is platform import; otherwise, <c>false</c>.</value>
        public bool IsPlatformImport
        {
            get { return DataModel.Model.ImportSettings != null && DataModel.Model.ImportSettings.IsPlatformImport; }
        }


        /// <summary>
        /// Updates the reimporting data.
        /// </summary>
        private void UpdateReimportingData()
        {
            var mappedPartInstance = animationDataProvider.GetMappedDataModelAnimationToDocument(DataModel);

            IModelInstanceDataModel model = mappedPartInstance.Model;

            if (model.ImportSettings == null)
            {
                return;
            }

            IInventoryPartDataModel inventoryPart = mappedPartInstance.InventoryPart;

            if (inventoryPart == null)
            {
                return;
            }
        }

        /// <summary>
        /// Gets the redo ResetTessellationQuality command.
        /// </summary>
        /// <value>The redo ResetTessellationQuality command.</value>
        public ICommand RedoTessellationQuality
        {
            get
            {
                if (redoTessellationQuality == null)
                {
                    redoTessellationQuality = new RelayCommand(param => DoRetessellationCommand());
                }
                return redoTessellationQuality;
            }
        }

        /// <summary>
        /// This method reTessellates a given geometry.
        /// </summary>
        private void DoRetessellationCommand()
        {
            var longJobManager = context.GetService<ILongJobManager>();

            // Get the mapped DataModels
            var originalPartInstance = animationDataProvider.GetMappedDataModelAnimationToDocument(DataModel);
            // Create a new PartInstance
            IPartInstanceDataModel newPartInstance = null;

            // The whole retessellation runs off the UI thread inside one composite command. Only
            // the tree swap is dispatched back to the UI thread.
            LongJobDelegate retessellationDelegate = () =>
            {
                using (changer.BeginCompositeCommand())
                {
                    newPartInstance = GetPartInstanceWithUpdatedTessellationProperties();
                    ImportedMeshHandle originalAssetHandle = originalPartInstance.InventoryPart.AssetHandle as ImportedMeshHandle;

                    DoRetessellation(newPartInstance.InventoryPart,originalAssetHandle);

                    Dispatcher.Invoke((Action)(() =>
                    {
                        AddRetessellatedParts(originalPartInstance, newPartInstance);
                    }));
                }
            };

            longJobManager.RunLongJob(retessellationDelegate,
                () => { GetRootModel().SetTessellationValuesForModel(); },
                (exception) =>
                {
                    Log.Error("ReTessellation for single part aborted" + exception.Message);
                }, () => { });
        }

        /// <summary>
        /// This method reads the Part DataModel online and creates a second
        /// </summary>
        public IPartInstanceDataModel GetPartInstanceWithUpdatedTessellationProperties()
        {
            IPartInstanceDataModel originalPartInstance = null;
            // The mapped data model is fetched on the UI thread because this method is called from
            // the background job.
            Dispatcher.Invoke((Action)(() =>
            {
                // Get the mapped DataModels
                originalPartInstance = animationDataProvider.GetMappedDataModelAnimationToDocument(DataModel);
            }));

            var assetUriResolver = context.GetService<IAssetUriResolver>();
            var originalAssetHandle = originalPartInstance.InventoryPart.AssetHandle as ImportedMeshHandle;

            if (originalAssetHandle == null)
            {
                return null;
            }

            foreach (var sceneNodeId in originalAssetHandle.SceneNodeIds)
            {
                // Unlike Reimport, this accesses Uri without a null check.
                if (File.Exists(sceneNodeId.Uri.LocalPath))
                {
                    continue;
                }

                bool manualSearchEnabled = assetUriResolver.ManualSearchEnabled;
                assetUriResolver.ManualSearchEnabled = true;
                assetUriResolver.Resolve(new AssetUriException(originalAssetHandle, sceneNodeId.Uri));
                assetUriResolver.ManualSearchEnabled = manualSearchEnabled;
            }

            // Without tessellation settings the source cannot be retessellated, and null is
            // returned.
            if (originalAssetHandle.ImportDataProcessorSettings.MeshRefinementSettings != null)
            {
                // Deep clones are made so the original part and handle stay intact until the swap,
                // and cancelling leaves them in use.
                InventoryPartDataModel inventoryPart = (InventoryPartDataModel)originalPartInstance.InventoryPart.Clone(true);
                PartInstanceDataModel newPartInstance = (PartInstanceDataModel)originalPartInstance.Clone(true);
                newPartInstance.InventoryPart = inventoryPart;


                var newImportedMeshHandle = originalAssetHandle.Clone(true) as ImportedMeshHandle;

                if (newImportedMeshHandle != null)
                {
                    // The quality and the advanced values currently shown in the view are written
                    // to the cloned handle's settings.
                    newImportedMeshHandle.ImportDataProcessorSettings.MeshRefinementSettings.TessellationQuality =
                        (float)tessellationQuality;

                    var advancedTessellationSettings = new MeshRefinementData
                    {
                        DistTolerance = distTolerance,
                        NormalAngleTolerance = normalAngleTolerance,
                        MaxEdgeLength = maxEdgeLength,
                        UseMaxEdgeLength = maxEdgeLength > 0,
                        TessellationQuality = tessellationQuality,
                        MeshRefinement = MeshRefinementMode.Advanced
                    };

                    newImportedMeshHandle.ImportDataProcessorSettings.MeshRefinementSettings.CopyFrom(advancedTessellationSettings);

                    inventoryPart.AssetHandle = newImportedMeshHandle;

                    return newPartInstance;
                }
            }

            return null;

        }

        /// <summary>
        /// This method reTessellates a given geometry.
        /// </summary>
        /// <param name="inventoryPart">The inventory part needed for the re.-tessellation</param>
        /// <param name="originalAssetHandle">The handle to the original data of the geometry</param>
        private void DoRetessellation(IInventoryPartDataModel inventoryPart, ImportedMeshHandle originalAssetHandle)
        {
            Log.Debug("Retessellating Part " + inventoryPart.Name + "...");

            var progressJob = new ProgressJob
            {
                Description = $"Re-Tessellate part",
                Category = ProgressCategories.Geometry,
                AbortionDelegate = () => PartReTessellationCanceledHandle(originalAssetHandle)
            };
            
            using (progressManager.CreateJob(progressJob))
            {
                var assetAcquisitionManager = context.GetService<IProjectAssetAcquisitionManager>();
                
                // Cached NURBS data lets the part be retessellated without importing the whole
                // file again.
                var acquisitionStrategy = new ProcessedMeshAcquisitionStrategy()
                {
                    UseCachedNURBS = true,
                    RunInParallel = false,
                };
                assetAcquisitionManager.AcquireRelevantAssets(inventoryPart, true, acquisitionStrategy, new DummyProgressState());
            }
        }

        /// <summary>
        /// This method takes the newly created part and adds it to the model and removes the old part afterwards.
        /// </summary>
        /// 
        /// <param name="originalPartInstance">The original part instance which will be overwritten by the new one</param>
        /// <param name="newPartInstance">The new part instance which will replace the original one</param>
        public void AddRetessellatedParts(IPartInstanceDataModel originalPartInstance, IPartInstanceDataModel newPartInstance)
        {
            //add new part as a child to the instance part
            changer.AddReference(originalPartInstance.Model, "Parts", newPartInstance);

            //remove old part from the model
            changer.RemoveReference(originalPartInstance.Model, "Parts", originalPartInstance);

            //restore the global inventory part reference for the geometry
            changer.AddReference(dataProvider.Project.Inventory, "Parts", newPartInstance.InventoryPart);

            //remove old part if the part instance was the last one in the tree
            if (!(originalPartInstance.InventoryPart.FindReferencingPartInstances(originalPartInstance.DataProvider.Project).Any()))
            {
                changer.RemoveReference(dataProvider.Project.Inventory, "Parts", originalPartInstance.InventoryPart);
            }
        }

        /// <summary>
        /// Resets the tessellation quality if the re-tesselation process was canceled.
        /// </summary>
        /// <param name="tmpImportMeshHandle"></param>
        private void PartReTessellationCanceledHandle(ImportedMeshHandle tmpImportMeshHandle)
        {
            if (tmpImportMeshHandle != null)
            {
                // After a cancel, the view's tessellation fields are reset from the original
                // handle, so they match the geometry that is still in use.
                TessellationQuality =
                    tmpImportMeshHandle.ImportDataProcessorSettings.MeshRefinementSettings.TessellationQuality;
                DistTolerance =
                    tmpImportMeshHandle.ImportDataProcessorSettings.MeshRefinementSettings
                        .DistTolerance;
                MaxEdgeLength =
                    tmpImportMeshHandle.ImportDataProcessorSettings.MeshRefinementSettings
                        .MaxEdgeLength;
                NormalAngleTolerance =
                    tmpImportMeshHandle.ImportDataProcessorSettings.MeshRefinementSettings
                        .NormalAngleTolerance;
            }
        }

        /// <summary>
        /// Determines whether this instance [can create new part group].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this instance [can create new part group]; otherwise, <c>false</c>.
        /// </returns>
        private bool CanCreateNewPartGroup()
        {
            return !IsGroup;
        }

        /// <summary>
        /// Determines whether this instance [can move parts to group] the specified obj.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>
        /// 	<c>true</c> if this instance [can move parts to group] the specified obj; otherwise, <c>false</c>.
        /// </returns>
        private bool CanMovePartsToGroup(object obj)
        {
            // A part that has children cannot be dropped onto itself. Otherwise the target must be
            // a part in the same model.
            if (obj == this)
            {
                PartViewModel partViewModel = obj as PartViewModel;
                if (partViewModel?.Children.Count > 0)
                {
                    return false;
                }
            }
            IModelInstanceDataModel dmModel = DataModel.Model;
            IBaseDataModel dmObjModel = (obj as PartViewModel)?.DataModel.Model ?? (obj as ModelViewModel)?.DataModel;
            return dmModel == dmObjModel && obj is PartViewModel;
        }

        /// <summary>
        /// Creates the group and moves the part within the group.
        /// </summary>
        private void CreateAndMovePartToGroup()
        {
            IPartInstanceDataModel dmPart = DataModel;
            IPositionableDataModel partParentTarget = animationDataProvider.GetMappedDataModelAnimationToDocument(dmPart.Parent);
            IModelInstanceDataModel dmModel = animationDataProvider.GetMappedDataModelAnimationToDocument(dmPart.Model);

            // The group is created under the part's current parent and then moved above the part
            // in the flat Parts list, so it takes the part's position in the tree.
            IPartInstanceDataModel dmNewPart = new PartInstanceDataModel
            {
                Name = $"{dmPart.Name} - {CommonResource.C_Group}",
                Model = dmModel,
                Parent = partParentTarget
            };

            changer.AddReference(dmModel, "Parts", dmNewPart);

            IBaseDataModel partTarget = animationDataProvider.GetMappedDataModelAnimationToDocument(dmPart);
            changer.MoveReference(dmModel, "Parts", dmNewPart, partTarget, ReorderType.Above);

            // Changing the parent last re-parents the part into the new group.
            changer.ChangeProperty(dmPart, nameof(DataModel.Parent), dmNewPart);
        }

        /// <summary>
        /// Moves the part to group.
        /// </summary>
        /// <param name="param">The parameter.</param>
        private void MovePartsToGroup(object param)
        {
            ReorderItemsEventArgs listViewItemsEventArgs;
            // A PartViewModel parameter means "move this part into that group". A drag-and-drop
            // passes ReorderItemsEventArgs directly.
            if (param is PartViewModel)
            {
                listViewItemsEventArgs = new ReorderItemsEventArgs(ExtendedTreeView.ReorderItemsEvent,
                    new PartViewModel[] { this }, ReorderType.Above, param as PartViewModel);
            }
            else
            {
                listViewItemsEventArgs = (ReorderItemsEventArgs)param;
            }

            IBaseDataModelViewModel group = listViewItemsEventArgs.DropTarget;

            if (group == null)
            {
                return;
            }

            // Get Groups
            var partViewModels =
                listViewItemsEventArgs.Items.OfType<PartViewModel>().Iterate(true).ToList();

            // If you're droping a part onto its parent, cancel the drop by returning.
            if (partViewModels.All(i => i.Parent.BaseDataModel == @group.BaseDataModel))
            {
                return;
            }

            MovePartsToGroup(group, partViewModels.ToList());
        }

        /// <summary>
        /// Moves the part to group.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="parts">The parts.</param>
        private void MovePartsToGroup(IBaseDataModelViewModel group, IList<PartViewModel> parts)
        {
            using (changer.BeginCompositeCommand())
            {
                var target = (IPartParentViewModel)@group;

                // Dropping a part onto itself first wraps it in a new group and then targets that
                // group, which is now this part's parent.
                if (@group == this && !IsGroup )
                {
                    Log.Debug("MPTG: Creating group out of " + Name);
                    CreateNewGroupCommand.Execute(null);
                    target = Parent;
                }

                IModelInstanceDataModel dmModel;
                IPositionableDataModel dmPart;

                if (target.BaseDataModel is IPartInstanceDataModel)
                {
                    IPartInstanceDataModel pi = ((IPartInstanceDataModel)target.BaseDataModel);
                    dmModel = pi.Model;
                    dmPart = pi;
                }
                else if (target.BaseDataModel is IModelInstanceDataModel model)
                {
                    dmModel = model;
                    dmPart = null;
                }
                else
                {
                    throw new ArgumentException("Type of BaseDataModel for group conversion is not handled.");
                }

                Log.Debug("MPTG: Model is " + dmModel.Name + " and Group is " + dmPart?.Name);

                foreach (var part in parts.Iterate(true))
                {
                    // The target itself and parts that are already direct children are skipped.
                    if (target != part)
                    {

                        if (target.Children.Any(d => d == part))
                        {
                            continue;
                        }

                        IPartInstanceDataModel dmPart2 = (IPartInstanceDataModel) part.BaseDataModel;

                        // The part is placed after the deepest last descendant of the target. The
                        // flat Parts order then keeps a group's subtree contiguous.
                        var targetpart = GetLastChildExcludingElement(target, part);

                        IBaseDataModel dmPart3 = targetpart.BaseDataModel;

                        IBaseDataModel dmPartMapped = animationDataProvider.GetMappedDataModelAnimationToDocument(dmPart3);

                        Log.Debug($"MPTG: Moving reference for {dmPart2.Name} to BELOW {dmPartMapped.Name}");
                        changer.MoveReference(dmModel, "Parts", dmPart2, dmPartMapped, ReorderType.Below);
                        Log.Debug($"MPTG: Changing parent of {dmPart2.Name} to {dmPart?.Name}");
                        
                        // The world matrix is captured before re-parenting and re-applied
                        // afterwards, so the part does not move on screen.
                        var world = dmPart2.GetWorldMatrix();
                        changer.ChangeProperty(dmPart2, nameof(DataModel.Parent), dmPart);
                        positionChanger.ChangeWorldPosition(dmPart2, world);

                        //fix that the references behind children is still in the correct order
                        MoveChildReferences(dmModel, part, ReorderType.Below);
                    }

                }
            }
        }

        /// <summary>
        /// Repairs the references of the children.
        /// </summary>
        /// <param name="dmModel">The Model we're in.</param>
        /// <param name="part">The IPartParentViewModel that contains the children</param>
        /// <param name="reorderType">The target that they are to be moved to.</param>
        private void MoveChildReferences(IModelInstanceDataModel dmModel, PartViewModel part, ReorderType reorderType)
        {
            if (part == null)
            {
                return;
            }

            var dmPart = (IPartInstanceDataModel)part.BaseDataModel;

            foreach (IBaseDataModelViewModel child1 in part.Children)
            {
                var child = (IPartInstanceDataModel) child1.BaseDataModel;

                Log.Debug($"MPTG: Moving References of {dmPart.Name} child {child.Name} to {reorderType} {dmPart.Name}");

                changer.MoveReference(dmModel, "Parts", child, dmPart, reorderType);

                MoveChildReferences(dmModel, child1 as PartViewModel, reorderType);
            }
        }

        /// <summary>
        /// Gets the last child element.
        /// </summary>
        /// <param name="destination">What we're looking into.</param>
        /// <param name="part">What we're avoiding.</param>
        /// <returns>The last valid element, but we recurse to the bottom.</returns>
        IBaseDataModelViewModel GetLastChildExcludingElement(IBaseDataModelViewModel destination, IBaseDataModelViewModel part)
        {
            if (destination.Children.Any())
            {
                // Recurses into the last child. If that leads back to the excluded part, it falls
                // back to the second item returned by Iterate(true).
                var maybeVm = GetLastChildExcludingElement(destination.Children.LastOrDefault(), part);
                if (maybeVm == part)
                {
                    using (var enumerator = destination.Children.Iterate(true).GetEnumerator())
                    {
                        enumerator.MoveNext();
                        enumerator.MoveNext();
                        maybeVm = enumerator.Current;
                    }
                }

                if (maybeVm != null && maybeVm != part)
                {
                    destination = maybeVm;
                }
            }

            return destination;
        }

        /// <summary>
        /// Reorders the parts.
        /// </summary>
        /// <param name="e">The <see cref="Daldarix.Presentation.BasicControls.TreeView.ReorderItemsEventArgs"/> instance containing the event data.</param>
        private void ReorderParts(ReorderItemsEventArgs e)
        {
            Log.Debug(">>>>>>>>>> REORDER START <<<<<<<<<<<<<<");

            List<PartViewModel> list = e.Items.OfType<PartViewModel>().ToList();

            using (changer.BeginCompositeCommand())
            {
                var targetPvm = (PartViewModel)e.DropTarget;
                var dmTarget = targetPvm.DataModel;
                var dmTargetMapped = animationDataProvider.GetMappedDataModelAnimationToDocument(dmTarget);

                Log.Debug($"Target: PVM {targetPvm.Name}, Model {dmTarget.Name}, Part {dmTargetMapped.Name}");

                // Parts coming from different parents are first moved into the target's parent,
                // and only then reordered next to the target.
                if (!list.All(p => p.Parent == targetPvm.Parent))
                {
                    Log.Debug($"Changing drop target from {e.DropTarget.Name} to {targetPvm.Parent.Name}");
                    e.DropTarget = targetPvm.Parent;

                    Log.Debug($"Target Updated: PVM {targetPvm.Name}, Model {dmTarget.Name}, Part {dmTargetMapped.Name}");

                    targetPvm.Parent.MovePartsToGroupCommand.Execute(e);

                    for (int i = 0; i < list.Count; i++)
                    {
                        list[i].Parent = targetPvm.Parent;
                        Log.Debug($"  Parent for {list[i].Name} set to {list[i].Parent.Name}");
                    }
                }

                // When dropping below, the parts are processed in the order given by
                // Iterate(true). This lets repeated "below target" moves keep the dragged order.
                foreach (var part in list.Iterate(e.ReorderType == ReorderType.Below))
                {
                    MovePartReference(dmTarget.Model, part, dmTargetMapped, e.ReorderType);
                }
            }

            Log.Debug(">>>>>>>>>> REORDER END <<<<<<<<<<<<<<");
        }

        /// <summary>
        /// Moves the part reference.
        /// </summary>
        /// <param name="targetModel">The target model.</param>
        /// <param name="part">The part.</param>
        /// <param name="partTarget">The part target.</param>
        /// <param name="reorderType">The target that they are to be moved to.</param>
        private void MovePartReference(IModelInstanceDataModel targetModel, PartViewModel part, IPositionableDataModel partTarget, ReorderType reorderType)
        {
            IPartInstanceDataModel dmPart = part.DataModel;
            Log.Debug($"Moving reference {dmPart.Name} to {reorderType} {partTarget.Name}");
            changer.MoveReference(targetModel, "Parts", dmPart, partTarget, reorderType);

            foreach (var child in part.Children.Iterate(true))
            {
                var childPart = (child as PartViewModel);
                // Each child is placed below its parent, recursively, so a moved subtree stays
                // contiguous.
                MovePartReference(targetModel, childPart, part.DataModel, ReorderType.Below);
            }
        }

        /// <summary>
        /// Determines whether this instance [can reorder parts] the specified e.
        /// </summary>
        /// <param name="e">The <see cref="Daldarix.Presentation.BasicControls.TreeView.ReorderItemsEventArgs"/> instance containing the event data.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can reorder parts] the specified e; otherwise, <c>false</c>.
        /// </returns>
        private bool CanReorderParts(ReorderItemsEventArgs e)
        {
            // A drop is refused when the target is one of the dragged items.
            return e.Items.OfType<IPartParentViewModel>()
                .All(i => !object.Equals(i, e.DropTarget));
        }

        /// <summary>
        /// Determines whether this instance [can do ungroup].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this instance [can do ungroup]; otherwise, <c>false</c>.
        /// </returns>
        private bool CanDoUngroup()
        {
            if (Parent == null)
            {
                return false;
            }

            if (IsGroup)
            {
                // A group can be dissolved only when it sits under another part. A plain part can
                // move out only when its parent has a part grandparent.
                return !(Parent is ModelViewModel);
            }

            return Parent.Parent is PartViewModel;
        }

        /// <summary>
        /// Does the ungroup.
        /// </summary>
        private void DoUngroup()
        {
            PartViewModel partViewModel;
            PartViewModel partViewModel2;
            List<PartViewModel> list;

            if (IsGroup)
            {
                partViewModel = Parent as PartViewModel;
                partViewModel2 = this;
                list = Children.Cast<PartViewModel>().ToList();
            }
            else
            {
                if (Parent == null)
                {
                    return;
                }

                partViewModel = Parent.Parent as PartViewModel;
                partViewModel2 = Parent as PartViewModel;
                list = new List<PartViewModel> { this };
            }

            if (partViewModel == null || !partViewModel.IsGroup)
            {
                return;
            }

            using (changer.BeginCompositeCommand())
            {
                foreach (PartViewModel current in list)
                {
                    IPartInstanceDataModel dmPart = (IPartInstanceDataModel)current.BaseDataModel;
                    // The world matrices are captured before re-parenting so the parts keep their
                    // on-screen placement.
                    Matrix34 world = dmPart.GetWorldMatrix();

                    changer.ChangeProperty(dmPart, nameof(dmPart.Parent), (IPartInstanceDataModel)partViewModel.BaseDataModel);
                    positionChanger.ChangeWorldPosition((IWorldPositionableDataModel)current.BaseDataModel, world);
                }

                // The model's part data is rebuilt before checking whether the old group has
                // emptied.
                partViewModel.GetRootModel().RebuildAllPartData();

                // The old group is removed only when every one of its children was moved out.
                if (partViewModel2 != null && partViewModel2.IsGroup && partViewModel2.Children.Count - list.Count == 0)
                {
                    changer.RemoveReference(partViewModel.DataModel.Model, "Parts", partViewModel2.DataModel);
                }
            }
        }

        /// <summary>
        /// Does the split part.
        /// </summary>
        private void DoSplitPart()
        {
            using (IProgressState job = progressManager.CreateJob(MainResource.NPC_Part_Splitting))
            {
                IPartInstanceDataModel dmSplit = animationDataProvider.GetMappedDataModelAnimationToDocument(DataModel);

                if (dmSplit != null)
                {
                    // Both the mapped and the unmapped instance are passed, and -1 is passed for
                    // the index.
                    partSplitter.SplitParts(dmSplit, DataModel, -1, job);
                }
            }
        }

        /// <summary>
        /// Centers the pivot point.
        /// </summary>
        public void CenterPivotPoint()
        {
            Dispatcher?.VerifyAccess();
            Matrix34 pivotPoint = DataModel.GetPivotPointMatrix();
            // Only the pivot translation moves, to the world bounding box centre. The pivot
            // rotation is kept.
            pivotPoint.D = BoundingBox.GetCenter();

            positionChanger.ChangePivotPoint(DataModel, pivotPoint);
        }

        /// <summary>
        /// Centers the pivot point in environment.
        /// </summary>
        public void CenterPivotPointInEnvironment()
        {
            Dispatcher?.VerifyAccess();

            Matrix34 pivotPoint = DataModel.GetPivotPointMatrix();
            pivotPoint.D = Float3.Origin;

            positionChanger.ChangePivotPoint(DataModel, pivotPoint);
        }

        /// <summary>
        /// Gets the snap to ground command.
        /// </summary>
        /// <value>The snap to ground command.</value>
        public ICommand SnapToGroundCommand
        {
            get
            {
                Dispatcher?.VerifyAccess();

                if (snapToGroundCommand == null)
                {
                    snapToGroundCommand = new RelayCommand(param => SnapToGround());
                }
                return snapToGroundCommand;
            }
        }

        /// <summary>
        /// Snaps to ground.
        /// </summary>
        public void SnapToGround()
        {
            Dispatcher?.VerifyAccess();

            Float3 currentPosition = Position;
            OrientedBox orientedBox = modelHelpers.GetPartInstanceWorldSpaceBoundingBox(DataModel, null);
            AxisAlignedBoundingBox box = orientedBox.GetBoundingBox();
            // Lowers or raises the part by the bottom of its world bounding box. A part whose
            // bottom is at Y 0.3 moves down by 0.3, so it rests at Y 0.
            currentPosition.Y -= box.GetBottomCenter().Y;
            Position = currentPosition;
        }

        /// <summary>
        /// Gets the center command.
        /// </summary>
        /// <value>The center command.</value>
        public ICommand CenterCommand
        {
            get
            {
                Dispatcher?.VerifyAccess();

                if (centerCommand == null)
                {
                    centerCommand = new RelayCommand(param => Center());
                }
                return centerCommand;
            }
        }

        /// <summary>
        /// Centers this instance.
        /// </summary>
        public void Center()
        {
            Dispatcher?.VerifyAccess();

            Float3 currentPosition = Position;
            Float3 center = BoundingBox.GetCenter();
            // The part is centred only in X and Z. Y is kept so the part stays at its current
            // height.
            Position = new Float3(currentPosition.x - center.x, currentPosition.Y, currentPosition.z - center.z);
        }

        /// <summary>
        /// Checks the name.
        /// </summary>
        /// <param name="proposedName">Name of the proposed.</param>
        /// <returns>
        /// 	<c>true</c> if [has name change conflict] [the specified proposed name]; otherwise, <c>false</c>.
        /// </returns>
        private bool CheckName(string proposedName)
        {
            // Uniqueness is checked across the whole project, with this part excluded so it does
            // not clash with its own name.
            return context.Get<IObjectNameManager>().IsNamedObjectProjectUnique(proposedName, DataModel);
        }

        /// <summary>
        /// Inits the tessellation values.
        /// </summary>
        private void InitTessellationValues()
        {
            var mappedPartInstance = animationDataProvider.GetMappedDataModelAnimationToDocument(DataModel);
            var importedMeshHandle = mappedPartInstance.InventoryPart.AssetHandle as ImportedMeshHandle;

            // Parts that are not imported from a source file show quality 0, and their advanced
            // values are left unchanged.
            if (importedMeshHandle != null && importedMeshHandle.ImportDataProcessorSettings != null)
            {
                // The backing fields are written directly, so the setters' recalculation and
                // notifications do not run during setup.
                tessellationQuality = importedMeshHandle.ImportDataProcessorSettings.MeshRefinementSettings.TessellationQuality;
                distTolerance = importedMeshHandle.ImportDataProcessorSettings.MeshRefinementSettings.DistTolerance;
                maxEdgeLength = importedMeshHandle.ImportDataProcessorSettings.MeshRefinementSettings.MaxEdgeLength;
                normalAngleTolerance =
                    importedMeshHandle.ImportDataProcessorSettings.MeshRefinementSettings.NormalAngleTolerance;
            }
            else
            {
                tessellationQuality = 0;
            }
        }

        /// <summary>
        /// Resets the tessellation values.
        /// </summary>
        private void SetTessellationVisibility()
        {
            var mappedPartInstance = animationDataProvider.GetMappedDataModelAnimationToDocument(DataModel);
            var importedMeshHandle = mappedPartInstance.InventoryPart.AssetHandle as ImportedMeshHandle;

            if (importedMeshHandle != null && importedMeshHandle.ImportDataProcessorSettings != null)
            {
                IsTessellationAvailable = importedMeshHandle.ImportDataProcessorSettings.MeshRefinementSettings != null;
                IsTessellationInternal = importedMeshHandle.ImportDataProcessorSettings.ImporterHint == ImporterHint.DisplayList;
            }
            else
            {
                IsTessellationAvailable = false;
                IsTessellationInternal = false;
            }
        }

        /// <summary>
        /// Updates the texture mapping.
        /// </summary>
        private void UpdateTextureMapping()
        {
            if (DataModel.InventoryPart == null)
            {
                return;
            }

            var viewModel = context.Get<TextureMappingViewModel>();

            viewModel.DataModel = DataModel.InventoryPart;
            viewModel.PartInstanceDataModel = DataModel;
            TextureMapping = viewModel;
            // This recounts polygons because the inventory part may have changed.
            UpdatePolygonCount(true);
        }

        /// <summary>
        /// Handles the VisibilityResolvedChanged event of the PartVisibilityWatcher control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="eventArgs">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void PartVisibilityWatcherOnVisibilityResolvedChanged(object sender, EventArgs eventArgs)
        {
            RaisePropertyChanged(nameof(IsVisible));
            RaisePropertyChanged(nameof(IsVisibleEnabled));
        }

        /// <summary>
        /// Handles the PropertyChanged event of the ModelDataModel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void ModelDataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Model changes can be raised on worker threads, for example during a long job. The
            // handler re-posts itself to the UI thread with the same sender and arguments, so it
            // runs only on the dispatcher thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new PropertyChangedDelegate(ModelDataModelPropertyChanged), sender, e);
                return;
            }

            Dispatcher?.VerifyAccess();

            if (e.PropertyName == "Active")
            {
                RaisePropertyChanged(nameof(IsVisibleEnabled));
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the PartDataModel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void PartDataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Data model changes may arrive from background jobs such as re-tessellation or
            // re-import. Re-posting keeps every RaisePropertyChanged below on the UI thread, where
            // the bindings live.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new PropertyChangedDelegate(PartDataModelPropertyChanged), sender, e);
                return;
            }
            Dispatcher?.VerifyAccess();

            // One data model property can affect several derived view properties. Each branch
            // raises every computed property that reads it, so the shadow catcher controls enable
            // and disable in step.
            if (e.PropertyName == "Enabled")
            {
                RaisePropertyChanged(nameof(IsEnabled));
                RaisePropertyChanged(nameof(IsShadowCatcherEnabled));
                RaisePropertyChanged(nameof(ShadowCatcherControlEnabled));
                RaisePropertyChanged(nameof(ShadowCatcherRoughnessEnabled));
            }
            else if (e.PropertyName == "InventoryPart")
            {
                UpdateTextureMapping();
            }
            else if (e.PropertyName == nameof(DataModel.HasBakedLighting))
            {
                RaisePropertyChanged(nameof(HasBakedLighting));
            }
            else if (e.PropertyName == nameof(DataModel.ShowInEnvironmentPassesOnly))
            {
                RaisePropertyChanged(nameof(ShowInEnvironmentOnly));
            }
            else if (e.PropertyName == nameof(DataModel.IsShadowCatcher))
            {
                RaisePropertyChanged(nameof(IsShadowCatcher));
                RaisePropertyChanged(nameof(IsShadowCatcherEnabled));
                RaisePropertyChanged(nameof(ShadowCatcherControlEnabled));
                RaisePropertyChanged(nameof(ShadowCatcherRoughnessEnabled));
                // Changing the shadow catcher flag walks up the parent chain, so group rows can
                // update their mixed-state indicator.
                UpdateParentsForShadowCatcher(IsShadowCatcher);
            }
            else if (e.PropertyName == nameof(DataModel.ShadowCatcherIntensity))
            {
                RaisePropertyChanged(nameof(ShadowCatcherIntensity));
                RaisePropertyChanged(nameof(ShadowCatcherControlEnabled));
            }
            else if (e.PropertyName == nameof(DataModel.ShadowCatcherReflection))
            {
                RaisePropertyChanged(nameof(ShadowCatcherReflection));
                RaisePropertyChanged(nameof(ShadowCatcherControlEnabled));
                RaisePropertyChanged(nameof(ShadowCatcherRoughnessEnabled));
            }
            else if (e.PropertyName == nameof(DataModel.ShadowCatcherRoughness))
            {
                RaisePropertyChanged(nameof(ShadowCatcherRoughness));
            }

            if (e.PropertyName == nameof(DataModel.UserPhysics))
            {
                RaisePropertyChanged(nameof(UserPhysics));
            }

            // This is kept outside the else-if chain so a Visible change still recalculates
            // partial visibility up the tree. The shadow catcher enablement reads IsVisible, so it
            // is raised here too.
            if (e.PropertyName == nameof(DataModel.Visible))
            {
                SetIsPartiallyVisible(IsVisible);
                RaisePropertyChanged(nameof(IsShadowCatcherEnabled));
                RaisePropertyChanged(nameof(ShadowCatcherControlEnabled));
                RaisePropertyChanged(nameof(ShadowCatcherRoughnessEnabled));
            }

            // Name changes are handled only after the name text box has lost focus. Changes made
            // through undo or by code leave _relatedTextBoxLostFocus false and skip the animation
            // rename prompt.
            if (e.PropertyName == nameof(Name) && _relatedTextBoxLostFocus)
            {
                if (DataModel.Animations.Count > 0)
                {
                    // Once the user ticks "don't ask again", the last answer in ChangeName is
                    // reused for every later rename on this view model.
                    if (ChangeNameAskUser)
                    {
                        INotificationResults result = notifications.Show(ApplicationLayerResource.MPVM_Animation_NameChange,
                            NotificationButtons.OkCancel, NotificationTypes.GenericQuestion,
                            new NotificationOptions(showDontAskAgain));

                        ChangeNameAskUser = !result.DontShowAgain;
                        ChangeName = result.NotificationResult == NotificationResult.OK;
                    }
                    
                    ChangeAnimationNameInTimeline(ChangeName);                
                }
            }
        }

        /// <summary>
        /// Change the animation Name in the AnimationManagerPanel
        /// </summary>
        /// <param name="changeName">Should the User change the explicit animation name or the user has disabled the popup message</param>
        private void ChangeAnimationNameInTimeline(bool changeName)
        {
            if (changeName)
            {
                foreach (var animation in animationDataProvider.GetMappedDataModelAnimationToDocument(DataModel).GetCurrentAnimations(null))
                {
                    if (animation is IRotationAnimationDataModel)
                    {
                        changer.ChangeProperty(animation, "Name", DataModel.Name + " Rotation Animation");
                    }
                    else if (animation is IKeyframedAnimationDataModel)
                    {
                        changer.ChangeProperty(animation, "Name", DataModel.Name + " Animation");
                    }
                    else if (animation is IVideoTextureAnimationDataModel)
                    {
                        changer.ChangeProperty(animation, "Name", DataModel.Name + " Video Texture Animation");
                    }
                    else if (animation is IBakedAnimationDataModel)
                    {
                        changer.ChangeProperty(animation, "Name", DataModel.Name + " Baked Animation");
                    }
                    else if (animation is ICameraSequenceAnimationDataModel)
                    {
                        changer.ChangeProperty(animation, "Name", DataModel.Name + " Camera Sequence Animation");
                    }
                }
            }
        }

        /// <summary>
        /// Gets all groups of models.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        /// <returns>An enumeration of PartViewModels</returns>
        private static IEnumerable<PartViewModel> GetAllPartGroups(PartViewModel viewModel)
        {
            var list = new List<PartViewModel>();
            if (viewModel.IsGroup)
            {
                list.Add(viewModel);
            }

            foreach (PartViewModel child in viewModel.Children)
            {
                list.AddRange(GetAllPartGroups(child));
            }

            return list;
        }

        /// <summary>
        /// Handles the child changed event
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        protected override void ChildrenChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.ChildrenChanged(sender, e);
            // Changing the children can change both the partial visibility and whether the node
            // displays as a parent or a leaf.
            SetIsPartiallyVisible(IsVisible);
            SetModelTreeType();
        }

        public void SetModelTreeType()
        {
            ModelTreeType = children.Any() ? ModelTreeType.Group : ModelTreeType.Part;
        }

        /// <summary>
        /// Applies the default auto sized box mapping.
        /// </summary>
        public void ApplyOptionalDefaultAutoSizedBoxMapping()
        {
            var meshyFile = PartAsset?.Mesh;
            if (meshyFile == null)
            {
                return;
            }

            // A default box mapping is applied only when the part is still on Displace mapping and
            // the mesh has no texture coordinates.
            if (TextureMapping.CurTextMapMode.Mode != MappingModes.UV || meshyFile.HasAnyTextureCoordinates)
            {
                return;
            }

            TextureMapping.CurTextMapMode.Mode = MappingModes.Box;

            TextureMapping.FitToPart();
        }

        /// <summary>
        /// Every node of the tree except the given one and what lies below it.
        /// </summary>
        public IEnumerable<IPartParentViewModel> GetSelfAndDescendentsExcept(IPartParentViewModel thiss)
        {
            return this.SelfAndDescendentsExcept(thiss);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the shadow catcher fades out.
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
        /// Parts are refined through their tessellation settings; there is no refinement view model.
        /// </summary>
        public IPartMeshRefinementViewModel MeshRefinementViewModel => null;

        /// <summary>
        /// Stops listening to the part and its model.
        /// </summary>
        public void Dispose()
        {
            if (DataModel == null)
            {
                return;
            }
            DataModel.PropertyChanged -= PartDataModelPropertyChanged;
            if (DataModel.Model != null)
            {
                DataModel.Model.PropertyChanged -= ModelDataModelPropertyChanged;
            }
            if (partVisibilityWatcher != null)
            {
                partVisibilityWatcher.VisibilityResolvedChanged -= PartVisibilityWatcherOnVisibilityResolvedChanged;
                partVisibilityWatcher = null;
            }
        }

        /// <summary>
        /// Gets or sets the undo/ redo stack for the part's position.
        /// </summary>        
        /// <returns>The undo/ redo information for the part.</returns>
        public Stack<ListUndoHistoryData> UndoPositionStack { get; }
        #endregion
    }
}
