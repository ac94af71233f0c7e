using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.UI.Commands;

using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.DecalResources;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Materials;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.Raytrace.Neuray.Viewer.Extensions;
using Daldarix.Presentation.BasicControls;
using Daldarix.Rendering.ApplicationLayer.Contexts;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    [Obfuscation(Exclude = true)]
    public class DecalViewModel : BaseDataModelViewModel<IDecalDataModel>, IDecalViewModel, IDisposable
    {
        #region constants
        const float METERS_PER_INCH = 0.0254F;
        const string NODE_TYPE_NAME = "Decal";
        #endregion

        #region fields
        private readonly IMainWindowController mainWindowController;

        /// <summary>
        /// Provides access to project part assets.
        /// </summary>
        private readonly IProjectAssetAcquisitionManager projectAssetAcquisitionManager;

        /// <summary>
        /// Runs long jobs on the background thread
        /// </summary>
        private readonly ILongJobManager longJobManager;

        /// <summary>
        /// Displays blocking notification dialogs.
        /// </summary>
        private readonly INotifications notifications;

        /// <summary>
        /// Loads and saves textures and images
        /// </summary>
        private readonly IImageManager imageManager;

        /// <summary>
        /// Builds textures from file query strings
        /// </summary>
        private readonly IProjectDocumentHelpers projectDocumentHelpers;

        /// <summary>
        /// Shows file load and save dialogs
        /// </summary>
        private readonly IFileDialogManager fileDialogManager;

        /// <summary>
        /// Used to watch for Decal movements.
        /// </summary>
        private PositionWatcher positionWatcher;

        //Watch for decal file changes
        private bool watchFileForChanges;
        private FileSystemWatcher fileSystemWatcher;
        private Timer fileWatcherTimer;
        private const int FILE_WATCHER_DELAY = 1000;
        private readonly object fileWatcherLock = new object();
        
        private float planarRotation = 0;
        private float cylindricalRotation = 0;
        public bool initCylindricalRotation = false;

        private float planarUOffset = 0;
        private float planarVOffset = 0;

        //let's see if we're a video texture right away, though we'll double-check later
        bool isVideoTexture = false;

        /// <summary>
        /// If we have decal image path info, use this flag.  Previously, based on feedback, we were showing importer info even if we couldn't find
        /// the decal image
        /// </summary>
        bool showDecalImagePath = false;

        /// <summary>
        /// The path to the mask image.
        /// </summary>
        string decalMaskImagePath;
        #endregion


        public ObservableCollection<DecalMappingMode> DecalCoordinateMappings { get; } = new ObservableCollection<DecalMappingMode>(new DecalMappingMode[]
        {
            new DecalMappingMode {Name = CommonResource.C_Planar,  Mode=TextureCoordinateGenerationEnum.Ortho},
            new DecalMappingMode {Name = CommonResource.C_Spherical, Mode=TextureCoordinateGenerationEnum.Spherical},
            new DecalMappingMode {Name = CommonResource.C_Cylindrical, Mode=TextureCoordinateGenerationEnum.Cylindrical},
            new DecalMappingMode {Name = CommonResource.C_Label,  Mode=TextureCoordinateGenerationEnum.MeshLookupTC_0}
        });
        private float _decalAspectBeforeMappingChange = -1;

        public DecalViewModel(
            IUiChanger changer,
            IProjectPackageDataStoreProvider projectDataStoreProvider,
            ICurrentViewportContextProvider currentViewportContextProvider,
            IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
            IUserSettings userSettings,
            IAnimationAssetAccessor animationAssetAccessor,
            IUiPositionChanger positionChanger,
            IMainWindowController mainWindowController,
            IDeveloperSettings developerSettings,
            IProjectAssetAcquisitionManager projectAssetAcquisitionManager,
            ILongJobManager longJobManager,
            INotifications notifications,
            IImageManager imageManager,
            IProjectDocumentHelpers projectDocumentHelpers,
            IFileDialogManager fileDialogManager,
            IComposerProductSettings productSettings)
            : base(changer, projectDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings,
                   positionChanger, animationAssetAccessor, developerSettings, productSettings)
        {
            ViewMode = ViewModes.Large;
            this.mainWindowController = mainWindowController;
            this.projectAssetAcquisitionManager = projectAssetAcquisitionManager;
            this.longJobManager = longJobManager;
            this.notifications = notifications;
            this.imageManager = imageManager;
            this.projectDocumentHelpers = projectDocumentHelpers;
            this.fileDialogManager = fileDialogManager;
        }

        public override IDecalDataModel DataModel
        {
            set
            {
                if (DataModel != null)
                {
                    ((INotifyPropertyChanged)DataModel).PropertyChanged -= DataModelPropertyChanged;
                }
                base.DataModel = value;


                // Video Texture?
                IVideoTextureDataModel v = value as IVideoTextureDataModel;
                if (v != null)
                {
                    IsVideoTexture = true;
                }
                
                //since our reference to the data model might be taken away
                if (DataModel != null)
                {
                    ((INotifyPropertyChanged)DataModel).PropertyChanged += DataModelPropertyChanged;
                    ((INotifyCollectionChanged)DataModel.Animations).CollectionChanged += DataModelAnimationCollectionChanged;
                }

                if (positionWatcher != null)
                {
                    positionWatcher.PositionChanged -= PositionWatcherPositionChanged;
                }

                if (DataModel != null)
                {
                    positionWatcher = new PositionWatcher(DataModel);
                    positionWatcher.PositionChanged += PositionWatcherPositionChanged;

                    if(DecalDepth > MaxDecalDepth)
                    {
                        MaxDecalDepth = DecalDepth;
                    }

                    if (DecalWidth > MaxDecalWidth)
                    {
                        MaxDecalWidth = DecalWidth;
                    }

                    if (DecalHeight > MaxDecalHeight)
                    {
                        MaxDecalHeight = DecalHeight;
                    }
                }
            }
        }

        public IFeatureSettings FeatureSettings
        {
            get
            {
                return composerProductSettings.FeatureSettings;
            }
        }

        // Video Texture?  We need to disallow feathering if a decal is a video texture.
        public bool IsVideoTexture
        {
            get
            {
                return isVideoTexture;
            }

            set
            {
                isVideoTexture = value;
                RaiseThisPropertyChanged("IsVideoTexture");
            }
        }

        public override bool IsAnimated
        {
            get
            {
                return
                    // The decal counts as animated unless every animation on it is a video texture animation.
                    (DataModel?.Animations.OfType<IVideoTextureAnimationDataModel>().Count() !=
                     DataModel?.Animations.Count());
            }
        }

        public bool IsAttachedToPart
        {
            get { return DataModel.Part != null; }
        }

        public bool IsDebugBuild
        {
            get
            {

#if DEBUG
                return true;
#else
                return false;
#endif
            }
        }

        public bool DecalViewMaskingExpanded
        {
            get { 
                return userSettings.DecalViewMaskingExpanded;
            }
            set {
                userSettings.DecalViewMaskingExpanded = value;
            }
        }

        public bool DecalViewBasicMappingExpanded
        {
            get
            {
                return userSettings.DecalViewBasicMappingExpanded;
            }
            set
            {
                userSettings.DecalViewBasicMappingExpanded = value;
            }
        }

        public bool DecalViewAdvancedMappingExpanded
        {
            get
            {
                return userSettings.DecalViewAdvancedMappingExpanded;
            }
            set
            {
                userSettings.DecalViewAdvancedMappingExpanded = value;
            }
        }

        /// <summary>
        /// Return if the path is somewhere we can read
        /// </summary>
        public bool ShowDecalImagePath
        {
            get
            {
                return showDecalImagePath;
            }
        }
        /// <summary>
        /// Return decalimage path even if missing or otherwise not accessible, and text should be shown
        /// </summary>
        public string DecalImagePath
        {
            get
            {
                if (!Dispatcher.CheckAccess())
                {
                    return Dispatcher.Invoke(() => DecalImagePath);
                }
                else
                {
                    // UI thread
                    if (DataModel == null || DataModel.Texture == null)
                    {
                        showDecalImagePath = false;
                        RaisePropertyChanged("ShowDecalImagePath");
                        return string.Empty;
                    }

                    string ret = DataModel.Texture.GetImagePath();

                    if (string.IsNullOrEmpty(ret) || !File.Exists(ret))
                    {
                        showDecalImagePath = false;
                        RaisePropertyChanged("ShowDecalImagePath");
                        return string.Empty;
                    }

                    showDecalImagePath = true;
                    RaisePropertyChanged("ShowDecalImagePath");
                    return ret;
                }
            }
        }
        /// <summary>
        /// Gets the mask image path.
        /// </summary>
        /// <value>
        /// The mask image path.
        /// </value>
        public string DecalMaskImagePath
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                if (
                    string.IsNullOrEmpty(decalMaskImagePath) &&
                    DataModel.TransparencyTexture != null
                    )
                    return DataModel.TransparencyTexture.GetImageUri().LocalPath;
                return decalMaskImagePath;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                decalMaskImagePath = value;
            }
        }


        public string AppearanceName
        {
            get
            {
                return DataModel.Material != null ? DataModel.Material.Name : DecalResource.DV_No_Appearance_Assigned;
            }
        }

        /// <summary>
        /// Gets all of the decal facing types there are.
        /// </summary>
        public IEnumerable<DecalFaceType> AllDecalFacingTypes
        {
            get { return Enum.GetValues(typeof(DecalFaceType)).Cast<DecalFaceType>(); }
        }

        /// <summary>
        /// Gets or sets type of the decal facing.
        /// </summary>
        /// <value>
        /// The type of the decal facing.
        /// </value>
        public DecalFaceType DecalFacingType
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.DecalFacingType;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                if (DataModel.DecalFacingType == value)
                    return;

                changer.ChangeProperty(DataModel, "DecalFacingType", value);
            }
        }

        /// <summary>
        /// Gets a value to show the Decal facing UI.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show decal facing UI]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowDecalFacingUi
        {
            get { return userSettings.ShowDecalFacingUI; }
        }

        private bool oldIsVisible = true;

        public override bool IsVisible
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.Active;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                if (DataModel.Active == value)
                    return;

                oldIsVisible = value;

                changer.ChangeProperty(DataModel, "Active", value);
            }
        }

        public IInventoryMaterialDataModel Material
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.Material;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                if (DataModel.Material == value)
                    return;

                changer.ChangeProperty(DataModel, "Material", value);
            }
        }

        public override bool IsEnabled
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.Enabled;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                if (DataModel.Enabled == value)
                    return;

                if (value == true)
                {
                    changer.ChangeProperty(DataModel, "Enabled", true);
                    IsVisible = oldIsVisible;
                }
                else
                {
                    // IsVisible records the value it sets, so the visibility from before is
                    // remembered only after hiding.
                    var wasVisible = IsVisible;
                    IsVisible = false;
                    oldIsVisible = wasVisible;
                    changer.ChangeProperty(DataModel, "Enabled", false);
                }
            }
        }

        public bool HasMaterial
        {
            get { return DataModel.Material != null; }
        }


        public bool EnableMultiplePartProjection
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.EnableMultiplePartProjection;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                if (EnableMultiplePartProjection == value)
                    return;

                using (changer.BeginCompositeCommand())
                {
                    changer.ChangeProperty(DataModel, "EnableMultiplePartProjection", value);

                    if (value == true && DataModel.EnableAutomaticReprojection == true)
                    {
                        var helper = GetDecalHelper();
                        if (helper == null)
                            return;

                        helper.DoMultiplePartDecalProjection(DataModel, new DummyProgressState());
                    }
                }
            }
        }

        public bool EnableAutomaticReprojection
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.EnableAutomaticReprojection;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                if (EnableAutomaticReprojection == value)
                    return;

                using (changer.BeginCompositeCommand())
                {
                    changer.ChangeProperty(DataModel, "EnableAutomaticReprojection", value);

                    if (value == true && DataModel.EnableMultiplePartProjection == true)
                    {
                        var helper = GetDecalHelper();
                        if (helper == null)
                            return;

                        helper.DoMultiplePartDecalProjection(DataModel, new DummyProgressState());
                    }
                }
            }
        }

        /// <summary>
        ///     Gets or sets DecalWidth.
        /// </summary>
        public double DecalWidth
        {
            get
            {
                var viewContext = mainWindowController.FindVisibleViewportViewContext();
                if (viewContext == null)
                    return 0;

                var modelHelpers = viewContext.GetService<IModelHelpers>();

                //if we're doing a cylindrical mapping, then we'll display the arc length that represents one repeat of the decal.
                var mapping = DataModel.DecalCoordinateMapping;
                switch (mapping)
                {
                    case TextureCoordinateGenerationEnum.Spherical:
                        Matrix34 xformMtx = DataModel.GetWorldMatrix();
                        Float3 w_scale = xformMtx.A;
                        var radius = w_scale.Magnitude();

                        var decalHelper = GetDecalHelper();
                        if (decalHelper != null)
                        {
                            float maxAngleDegrees = MathHelpers.M_TWO_PI_F / (TileS * DataModel.TextureOperations.PreScaleS);
                            var ret = decalHelper.GetArcLength(radius, maxAngleDegrees);
                            return ret;
                        }

                        return Math.PI / TileS;
                    case TextureCoordinateGenerationEnum.MeshLookupTC_0:
                        var preScaleS = DataModel.TextureOperations.PreScaleS;
                        if (DataModel.TextureOperations.UvTransform == TextureOperations.UvTransformType.ScaleRotateOffset)
                        {
                            return 1 / TileS / preScaleS * METERS_PER_INCH;
                        }
                        return 1 / TileS / preScaleS;
                    case TextureCoordinateGenerationEnum.Cylindrical:
                        var cylRadius = GetCylindricalMappingProjectionRadius();
                        var decalHelper2 = GetDecalHelper();
                        if (decalHelper2 != null)
                        {
                            float maxAngleDegrees = MathHelpers.M_TWO_PI_F / (TileS * DataModel.TextureOperations.PreScaleS);
                            var ret = decalHelper2.GetArcLength(cylRadius, maxAngleDegrees);
                            return ret;
                        }
                        return Math.PI / TileS;
                    default:
                        Matrix34 tempXform = Matrix34.Identity;

                        if (DataModel.Part != null)
                        {
                            Matrix34 m_world = DataModel.Part.GetMeshWorldMatrix();
                            Matrix34 pi_world = DataModel.Part.GetWorldMatrix();
                            OrientedBox partBoundingBox = modelHelpers.GetPartInstanceWorldSpaceBoundingBox(DataModel.Part, null);
                            Matrix34 m_model = partBoundingBox.matrix.Invert();
                            tempXform = m_world * m_model;
                        }
                        Matrix34 xform = DataModel.GetWorldMatrix() * tempXform;
                        return xform.a.Magnitude() * 2;
                }
            }
            set
            {
                var mapping = DataModel.DecalCoordinateMapping;

                switch (mapping)
                {
                    case TextureCoordinateGenerationEnum.Spherical:
                        //get decal unit circumference in meters
                        Matrix34 xformMtx = DataModel.GetWorldMatrix();
                        Float3 w_scale = xformMtx.A;
                        var radius = w_scale.Magnitude();

                        //get new tile value from circumference constraint
                        float newTileScale = (float)(Math.PI / value);
                        var decalHelper = GetDecalHelper();
                        if (decalHelper != null)
                        {
                            float maxAngle = decalHelper.GetAngleForDesiredArcLength(radius, (float)value);
                            newTileScale = MathHelpers.M_TWO_PI_F / maxAngle / DataModel.TextureOperations.PreScaleS;
                        }

                        //lock aspect ratio
                        if (LockDecalAspectRatio)
                        {
                            var origTileRatio = TileS / TileT;
                            TileT = newTileScale / origTileRatio;
                        }

                        //set value
                        TileS = newTileScale;
                        break;
                    case TextureCoordinateGenerationEnum.MeshLookupTC_0:

                        var preScaleS = DataModel.TextureOperations.PreScaleS;

                        var decalWidth = TileS;
                        var newDecalWidth = 1 / (preScaleS * (float)value);
                        if (DataModel.TextureOperations.UvTransform == TextureOperations.UvTransformType.ScaleRotateOffset)
                        {
                            newDecalWidth = 1 / (preScaleS * ((float)value / METERS_PER_INCH));
                        }


                        var tileSRatioChange = newDecalWidth / decalWidth;

                        if (MathHelpers.FloatingEqual(tileSRatioChange, 1))
                            return;

                        TileS = newDecalWidth;

                        //lock aspect ratio
                        if (LockDecalAspectRatio)
                        {
                            TileT *= tileSRatioChange;
                        }
                        break;

                    case TextureCoordinateGenerationEnum.Cylindrical:
                        var radius2 = GetCylindricalMappingProjectionRadius();

                        //get new tile value from circumference constraint
                        var newTileS = (float)(Math.PI / value);
                        var decalHelper2 = GetDecalHelper();
                        if (decalHelper2 != null)
                        {
                            float maxAngle = decalHelper2.GetAngleForDesiredArcLength(radius2, (float)value);
                            newTileS = MathHelpers.M_TWO_PI_F / maxAngle / DataModel.TextureOperations.PreScaleS;
                        }

                        //lock aspect ratio
                        if (LockDecalAspectRatio)
                        {
                            var appAspect = DecalAspectBeforeMappingChange;
                            if (MathHelpers.FloatingEqual(appAspect, -1))
                                appAspect = (float)(DecalWidth / DecalHeight);

                            DecalHeight = (float)value / appAspect;
                        }

                        TileS = newTileS;
                        break;
                    default:
                        var projMtx = DataModel.LocalSpaceProjection;

                        //ok, so decal width is related to projection matrix length
                        float currentDecalWidth = (float)DecalWidth;
                        float newValue = (float)value;
                        if (MathHelpers.FloatingEqual(currentDecalWidth, 0) || MathHelpers.FloatingEqual(newValue, 0))
                            return;

                        var aspectChange = newValue / currentDecalWidth;
                        if (MathHelpers.FloatingEqual(aspectChange, 1))
                            return;

                        projMtx.a *= aspectChange;

                        //lock aspect ratio
                        if (LockDecalAspectRatio)
                        {
                            //scale up decal height accordingly
                            projMtx.c *= aspectChange;
                        }

                        //apply the change
                        changer.ChangeProperty(DataModel, "LocalSpaceProjection", projMtx);

                        if (value > MaxDecalWidth)
                        {
                            MaxDecalWidth = value;
                        }

                        if (LockDecalAspectRatio && DecalHeight > MaxDecalHeight)
                        {
                            MaxDecalHeight = DecalHeight;
                        }
                        break;
                }

                if (DataModel.EnableMultiplePartProjection == true && DataModel.EnableAutomaticReprojection == true)
                {
                    var helper = GetDecalHelper();
                    if (helper == null)
                        return;

                    helper.DoMultiplePartDecalProjection(DataModel, new DummyProgressState());
                }
            }
        }

        /// <summary>
        ///     Gets or sets DecalHeight.
        /// </summary>
        public double DecalHeight
        {
            get
            {
                var viewContext = mainWindowController.FindVisibleViewportViewContext();
                if (viewContext == null)
                    return 0;

                var modelHelpers = viewContext.GetService<IModelHelpers>();

                var mapping = DataModel.DecalCoordinateMapping;
                switch (mapping)
                {
                    case TextureCoordinateGenerationEnum.Spherical:
                        //if we're doing a spherical mapping, then we'll display the arc length that represents one repeat of the decal.
                        //so in this case we'll display the arc length or pole to pole
                        Matrix34 xformMtx = DataModel.GetWorldMatrix();
                        Float3 w_scale = xformMtx.A;
                        var radius = w_scale.Magnitude();

                        var decalHelper = GetDecalHelper();
                        if (decalHelper != null)
                        {
                            float maxAngle = MathHelpers.M_PI_F / (TileT * DataModel.TextureOperations.PreScaleT);
                            var helperSpher = decalHelper.GetArcLength(radius, maxAngle);
                            return helperSpher;
                        }

                        return Math.PI / TileT;
                    case TextureCoordinateGenerationEnum.MeshLookupTC_0:
                        var preScaleT = DataModel.TextureOperations.PreScaleT;

                        if (DataModel.TextureOperations.UvTransform == TextureOperations.UvTransformType.ScaleRotateOffset)
                        {
                            return 1 / TileT / preScaleT * METERS_PER_INCH;
                        }
                        return 1 / TileT / preScaleT;
                    case TextureCoordinateGenerationEnum.Cylindrical:
                        var textureOpsCylindrical = DataModel.TextureOperations;
                        var vFlip = textureOpsCylindrical.FlipT ? -1 : 1;
                        var vPreScale = textureOpsCylindrical.PreScaleT * vFlip;
                        var projHeight = GetCylindricalMappingProjectionHeight();
                        float denomCylindrical = 2.0f / (TileT * vPreScale);

                        var ret = projHeight * denomCylindrical * ProjectionMappingHeight;
                        return ret;
                    default:
                        Matrix34 tempXform = Matrix34.Identity;

                        if (DataModel.Part != null)
                        {
                            Matrix34 m_world = DataModel.Part.GetMeshWorldMatrix();
                            OrientedBox partBoundingBox = modelHelpers.GetPartInstanceWorldSpaceBoundingBox(DataModel.Part, null);
                            Matrix34 m_model = partBoundingBox.matrix.Invert();
                            tempXform = m_world * m_model;
                        }
                        Matrix34 xform = DataModel.GetWorldMatrix() * tempXform;
                        return xform.c.Magnitude() * 2;
                }
            }
            set
            {
                float currentDecalHeight = (float)DecalHeight;
                float newValue = (float)value;
                if (MathHelpers.FloatingEqual(currentDecalHeight, 0) || MathHelpers.FloatingEqual(newValue, 0))
                    return;
                var aspectChange = newValue / currentDecalHeight;
                if (MathHelpers.FloatingEqual(aspectChange, 1))
                    return;

                var projMtx = DataModel.LocalSpaceProjection;

                var xform = DataModel.GetWorldMatrix();
                var mapping = DataModel.DecalCoordinateMapping;
                switch (mapping)
                {
                    case TextureCoordinateGenerationEnum.Spherical:
                        var m_world = DataModel.GetWorldMatrix();
                        Float3 w_scale = m_world.A;
                        var radius = w_scale.Magnitude();
                        float newTileScale = (float)(Math.PI / value);
                        var decalHelper = GetDecalHelper();
                        if (decalHelper != null)
                        {
                            float maxAngle = decalHelper.GetAngleForDesiredArcLength(radius, (float)value);
                            newTileScale = MathHelpers.M_PI_F / maxAngle / DataModel.TextureOperations.PreScaleT;
                        }
                        if (LockDecalAspectRatio)
                        {
                            var origTileRatio = TileS / TileT;
                            TileS = newTileScale * origTileRatio;
                        }
                        TileT = newTileScale;
                        break;
                    case TextureCoordinateGenerationEnum.MeshLookupTC_0:
                        var preScaleS = DataModel.TextureOperations.PreScaleT;
                        var decalWidth = TileS / TileT;
                        TileT = 1 / (preScaleS * (float)value);  //the y value which controls the height
                        if (DataModel.TextureOperations.UvTransform == TextureOperations.UvTransformType.ScaleRotateOffset)
                        {
                            TileT = 1 / (preScaleS * ((float)value / METERS_PER_INCH));  //the y value which controls the height

                        }
                        if (LockDecalAspectRatio)
                        {
                            TileS = TileT * decalWidth;
                        }
                        break;
                    case TextureCoordinateGenerationEnum.Cylindrical:

                        var origRatio = TileS / TileT;
                        var cylinderHeight = GetCylindricalMappingProjectionHeight();
                        var textureOpsCylindrical = DataModel.TextureOperations;
                        var vFlip = textureOpsCylindrical.FlipT ? -1 : 1;
                        var vPreScale = textureOpsCylindrical.PreScaleT * vFlip;
                        TileT = 2.0f / ((float)value / (cylinderHeight * ProjectionMappingHeight)) / vPreScale;
                        if (LockDecalAspectRatio)
                            TileS = TileT * origRatio;
                        break;
                    default:

                        projMtx.c *= aspectChange;

                        //lock aspect ratio
                        if (LockDecalAspectRatio)
                        {
                            projMtx.a *= aspectChange;
                        }

                        //apply the change
                        changer.ChangeProperty(DataModel, "LocalSpaceProjection", projMtx);

                        if (value > MaxDecalHeight)
                        {
                            MaxDecalHeight = value;
                        }

                        if (LockDecalAspectRatio && DecalWidth > MaxDecalWidth)
                        {
                            MaxDecalWidth = DecalWidth;
                        }
                        break;
                }

                if (DataModel.EnableMultiplePartProjection == true && DataModel.EnableAutomaticReprojection == true)
                {
                    var helper = GetDecalHelper();
                    if (helper == null)
                        return;

                    helper.DoMultiplePartDecalProjection(DataModel, new DummyProgressState());
                }
            }
        }

        private double maxDecalWidth = 10.0;

        public double MaxDecalWidth
        {
            get
            {
                return maxDecalWidth;
            }
            set
            {
                maxDecalWidth = value;
                RaiseThisPropertyChanged("MaxDecalWidth");
            }
        }

        private double maxDecalHeight = 10.0;

        public double MaxDecalHeight
        {
            get { return maxDecalHeight; }
            set
            {
                maxDecalHeight = value;
                RaiseThisPropertyChanged("MaxDecalHeight");
            }
        }

        private float decalAspectRatio = 1.0f;

        public bool LockDecalAspectRatio
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.LockDecalAspectRatio;
            }
            set
            {
                if (DataModel.LockDecalAspectRatio == value) { return; }
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                if (DataModel.LockDecalAspectRatio)
                {
                    decalAspectRatio = (float)DecalWidth / (float)DecalHeight;
                }
                changer.ChangeProperty(DataModel, "LockDecalAspectRatio", value);
            }
        }

        public bool BumpMapDecal
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.BumpMapDecal;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                changer.ChangeProperty(DataModel, "BumpMapDecal", value);
            }
        }


        public bool DetachedDecal
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.DetachedDecal;
            }
            set
            {
                if (DetachedDecal == value)
                    return;

                if (this.Dispatcher != null)
                    this.VerifyAccess();

                using (changer.BeginCompositeCommand())
                {
                    var currentXForm = DataModel.GetWorldMatrix();

                    changer.ChangeProperty(DataModel, "DetachedDecal", value);

                    positionChanger.ChangeWorldPosition(DataModel, currentXForm);
                }
            }
        }

        public float DecalDepth
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.MaximumProjectionDepth;
            }
            set
            {
                if (MathHelpers.IsWithinEpsilon(DecalDepth, value, 0.00001f))
                    return;

                if (this.Dispatcher != null)
                    this.VerifyAccess();

                changer.ChangeProperty(DataModel, "MaximumProjectionDepth", value);

                if (DataModel.EnableMultiplePartProjection == true && DataModel.EnableAutomaticReprojection == true)
                {
                    var helper = GetDecalHelper();
                    if (helper == null)
                        return;

                    helper.DoMultiplePartDecalProjection(DataModel, new DummyProgressState());
                }

                if (value > MaxDecalDepth)
                {
                    MaxDecalDepth = value;
                }

            }
        }

        private float maxDecalDepth = 100;

        public float MaxDecalDepth
        {
            get
            {
                return maxDecalDepth;
            }
            set
            {
                if (MathHelpers.FloatingEqual(value, maxDecalDepth))
                    return;

                maxDecalDepth = value;
                RaiseThisPropertyChanged("MaxDecalDepth");
            }
        }

        public bool ShowDecalTexture
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.ShowDecalTexture;
            }
            set
            {
                if (ShowDecalTexture == value)
                    return;

                if (this.Dispatcher != null)
                    this.VerifyAccess();

                changer.ChangeProperty(DataModel, "ShowDecalTexture", value);
            }
        }

        public bool HasTransparencyTexture
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                if (DataModel.TransparencyTexture != null)
                {
                    return true;
                }

                return DataModel.Texture.HasTransparency(DecalImagePath);
            }
        }

        public bool EditDecalAppearance
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.EditDecalAppearance;
            }
            set
            {
                if (EditDecalAppearance == value)
                    return;

                if (this.Dispatcher != null)
                    this.VerifyAccess();

                changer.ChangeProperty(DataModel, "EditDecalAppearance", value);
            }
        }

        public Winding Winding
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.Winding;
            }
            set
            {
                if (Winding == value)
                    return;

                if (this.Dispatcher != null)
                    this.VerifyAccess();

                changer.ChangeProperty(DataModel, "Winding", value);
            }
        }

        public DecalMappingMode CurDecalCoordMapping
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                return DecalCoordinateMappings.FirstOrDefault(x => x.Mode == DataModel.DecalCoordinateMapping);
            }

            set
            {
                if (CurDecalCoordMapping.Mode == value.Mode)
                    return;

                if (this.Dispatcher != null)
                    this.VerifyAccess();

                _decalAspectBeforeMappingChange = (float)(DecalWidth / DecalHeight);

                using (changer.BeginCompositeCommand())
                {
                    SetupForNewProjection(DataModel.DecalCoordinateMapping, value.Mode);

                    changer.ChangeProperty(DataModel, "DecalCoordinateMapping", value.Mode);

                    if (DataModel.DecalCoordinateMapping == TextureCoordinateGenerationEnum.Ortho && DataModel.PlanarMappingInfo.projMtx.IsZero() == false)
                        return;

                    if (DataModel.DecalCoordinateMapping == TextureCoordinateGenerationEnum.Spherical && DataModel.SphericalMappingInfo.projMtx.IsZero() == false)
                        return;

                    if (DataModel.DecalCoordinateMapping == TextureCoordinateGenerationEnum.Cylindrical && DataModel.CylindricalMappingInfo.projMtx.IsZero() == false)
                        return;

                    if (DataModel.DecalCoordinateMapping == TextureCoordinateGenerationEnum.MeshLookupTC_0 && DataModel.UVMappingInfo.projMtx.IsZero() == false)
                        return;

                    FitWorldProjectionToPart(DataModel.DecalCoordinateMapping);

                    //if transitioning to a planar then default to "FitToWidth" to prevent the Diff from getting changed after the fitToPart op
                    ExecuteFitToPartCommand("Width");

                    //Daldarix 4.0 decals ( and the HDR Transform ) were mapped with a side of 1 meter as unity size 1.0
                    //Bullseye's cylindrical mapping expects the circumferande ( CO1 ) to be unity size 1.0, so the diameter must be 1/H_PI
                    //Moving from a planar to cylindrical use case, I'm reducing the scale by 1/2 to be more paractial maintaining visual parity
                    //between the two
                    if (DataModel.DecalCoordinateMapping == TextureCoordinateGenerationEnum.Spherical || DataModel.DecalCoordinateMapping == TextureCoordinateGenerationEnum.Cylindrical)
                    {
                        DecalWidth *= 0.5;
                        DecalHeight *= 0.5;
                    }
                }
                _decalAspectBeforeMappingChange = -1;
            }
        }

        public float ProjectionMappingHeight
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.ProjectionMappingHeight;
            }
            set
            {
                if (MathHelpers.IsWithinEpsilon(ProjectionMappingHeight, value, 0.00001f))
                    return;

                if (this.Dispatcher != null)
                    this.VerifyAccess();

                changer.ChangeProperty(DataModel, "ProjectionMappingHeight", value);
            }
        }

        public int ImageWidth
        {
            get
            {
                var assetImage = GetAssetImage(DataModel.Texture);
                return assetImage != null ? assetImage.Width : 0;
            }
        }

        public int ImageHeight
        {
            get
            {
                var assetImage = GetAssetImage(DataModel.Texture);
                return assetImage != null ? assetImage.Height : 0;
            }
        }

        public float ImageAspect
        {
            get
            {
                return (float)ImageWidth / (float)ImageHeight;
            }
        }

        public float DecalAspectBeforeMappingChange
        {
            get
            {
                return _decalAspectBeforeMappingChange;
            }
            set
            {
                _decalAspectBeforeMappingChange = (float)value;
            }
        }

        public string ResolutionInfo
        {
            get
            {
                return ImageWidth.ToString() + " x " + ImageHeight.ToString();
            }
        }

        public float ShiftS
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.TextureOperations.ShiftS;
            }
            set
            {
                if (ShiftS == value)
                    return;

                if (this.Dispatcher != null)
                    this.VerifyAccess();

                var op = DataModel.TextureOperations?.Clone() as TextureOperations ?? new TextureOperations();

                op.ShiftS = value;
                changer.ChangeProperty(DataModel, "TextureOperations", op);
            }
        }

        public float ShiftT
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.TextureOperations.ShiftT;
            }
            set
            {
                if (ShiftT == value)
                    return;

                if (this.Dispatcher != null)
                    this.VerifyAccess();

                var op = DataModel.TextureOperations?.Clone() as TextureOperations ?? new TextureOperations();

                op.ShiftT = value;
                changer.ChangeProperty(DataModel, "TextureOperations", op);
            }
        }

        public float TileS
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.TextureOperations.TileS;
            }
            set
            {
                if (TileS == value)
                    return;

                if (this.Dispatcher != null)
                    this.VerifyAccess();

                var op = DataModel.TextureOperations?.Clone() as TextureOperations ?? new TextureOperations();

                var shiftS = 0.0f;
                var prevTile = TileS;
                var prevShiftS = ShiftS;

                // reposition to center, so the decal stays in the same place on the surface instead of
                // growing from one edge.
                var decal = GetDecalHelper();
                decal?.SetTileAboutCenter(op, value, prevTile, prevShiftS, out shiftS);

                op.ShiftS = shiftS;
                op.TileS = value;
                changer.ChangeProperty(DataModel, "TextureOperations", op);
            }
        }

        public float TileT
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.TextureOperations.TileT;
            }
            set
            {
                if (TileT == value)
                    return;

                if (this.Dispatcher != null)
                    this.VerifyAccess();

                var op = DataModel.TextureOperations?.Clone() as TextureOperations ?? new TextureOperations();

                var shiftT = 0.0f;
                var prevTile = TileT;
                var prevShiftT = ShiftT;

                // reposition to center, so the decal stays in the same place on the surface instead of
                // growing from one edge.
                var decal = GetDecalHelper();
                decal?.SetTileAboutCenter(op, value, prevTile, prevShiftT, out shiftT);

                op.ShiftT = shiftT;
                op.TileT = value;
                changer.ChangeProperty(DataModel, "TextureOperations", op);
            }
        }

        public float Rotation
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                float rad = DataModel.TextureOperations.Rotation;
                return MathHelpers.RadiansToDegrees(rad);
            }
            set
            {
                if (Rotation == value)
                    return;

                if (this.Dispatcher != null)
                    this.VerifyAccess();

                var op = DataModel.TextureOperations?.Clone() as TextureOperations ?? new TextureOperations();

                float angle = MathHelpers.DegreesToRadians(value);
                op.Rotation = angle;
                changer.ChangeProperty(DataModel, "TextureOperations", op);
            }
        }

        public float Opacity
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.Opacity;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                // Range 0f to 1f
                changer.ChangePropertyIfNotEqual(DataModel, "Opacity", DataModel.Opacity, value);
            }
        }

        public string GroupType
        {
            get { return NODE_TYPE_NAME; }
        }

        public IEnumerable<DecalMaskType> AllDecalMaskTypes
        {
            get
            {
                return Enum.GetValues(typeof(DecalMaskType)).Cast<DecalMaskType>();
            }
        }

        public DecalMaskType CurrentDecalMaskType
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.DecalImageMaskType;
            }
            set
            {
                if (DataModel.DecalImageMaskType == value)
                    return;

                if (this.Dispatcher != null)
                    this.VerifyAccess();

                changer.ChangeProperty(DataModel, "DecalImageMaskType", value);
                RaiseThisPropertyChanged("CurrentDecalMaskType");
            }
        }

        public bool EnableDecalAppearance
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.EnableDecalAppearance;
            }
            set
            {
                if (DataModel.EnableDecalAppearance == value)
                    return;

                if (this.Dispatcher != null)
                    this.VerifyAccess();

                changer.ChangeProperty(DataModel, "EnableDecalAppearance", value);
                RaiseThisPropertyChanged("EnableDecalAppearance");
            }
        }

        /// <summary>
        /// Gets or sets wether to apply the material to the mask or everywhere else.
        /// </summary>
        /// <value>
        ///   <c>true</c> if apply to mask; otherwise, <c>false</c>.
        /// </value>
        public bool IsMaskInverted
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.InvertTransparencyTexture;
            }
            set
            {
                if (DataModel.InvertTransparencyTexture == value)
                    return;

                if (this.Dispatcher != null)
                    this.VerifyAccess();

                changer.ChangeProperty(DataModel, "InvertTransparencyTexture", value);
            }
        }



        #region Material Palette

        /// <summary>
        /// Gets the view source.  This probably should not live in the View Model, but we are cheating for time.
        /// MVVM patterns frown on merging View (XAML) with ViewModel.
        ///
        /// @see http://msdn.microsoft.com/en-us/library/system.windows.data.collectionviewsource(VS.95).aspx
        /// </summary>
        /// <value>
        /// The view source.
        /// </value>
        public CollectionViewSource ViewSource { get; private set; }

        /// <summary>
        /// Gets the items source.  Returns a filtered list of the Items Source Per MSDN:
        /// @see http://msdn.microsoft.com/en-us/library/system.windows.data.collectionviewsource(VS.95).aspx
        /// </summary>
        /// <value>
        /// The items source.
        /// </value>
        public ListCollectionView ItemsSource
        {
            get
            {

                var documentViewModel = (mainWindowController.FindVisibleViewportViewContext() as IMainViewContext).Get<DocumentViewModel>();
                //MaterialsPaletteViewModel should have the definitive list of materials.
                ViewSource =
                    new CollectionViewSource { Source = documentViewModel.MaterialsPaletteViewModel.Items };
                ViewSource.Filter += ViewSourceOnFilter;
                return (ListCollectionView)ViewSource.View;
            }
        }

        #endregion


        /// <summary>
        ///     Filters the material palette down to the material assigned to this decal.
        /// </summary>
        /// <param name="sender">  The sender
        ///     .</param>
        /// <param name="filterEventArgs"> The filter event arguments
        ///     .</param>
        private void ViewSourceOnFilter(object sender, FilterEventArgs filterEventArgs)
        {
            // accept the item only if it is the same material that is on this decal
            var mat = filterEventArgs.Item as BaseMaterialViewModel;
            if (mat != null &&
                DataModel.Material != null &&
                string.Compare(mat.DataModel.Name, DataModel.Material.Name) == 0)
            {
                filterEventArgs.Accepted = true;
                return;
            }

            filterEventArgs.Accepted = false;

        }


        public bool WatchFileForChanges
        {
            get
            {
                return watchFileForChanges;
            }
        }

        #region Transformations

        public float MatrixAX
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.LocalSpaceProjection.A.X;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                if (DataModel.LocalSpaceProjection.A.X.Equals(value))
                    return;
                var projmatrix = new Matrix34(new Float3(value,
                    DataModel.LocalSpaceProjection.A.Y,
                    DataModel.LocalSpaceProjection.A.Z),
                    DataModel.LocalSpaceProjection.B,
                    DataModel.LocalSpaceProjection.C,
                    DataModel.LocalSpaceProjection.D);

                changer.ChangeProperty(DataModel, "LocalSpaceProjection", projmatrix);
            }
        }

        public float MatrixAY
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.LocalSpaceProjection.A.Y;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                if (DataModel.LocalSpaceProjection.A.Y.Equals(value))
                    return;
                var projmatrix = new Matrix34(new Float3(DataModel.LocalSpaceProjection.A.X,
                    value,
                    DataModel.LocalSpaceProjection.A.Z),
                    DataModel.LocalSpaceProjection.B,
                    DataModel.LocalSpaceProjection.C,
                    DataModel.LocalSpaceProjection.D);

                changer.ChangeProperty(DataModel, "LocalSpaceProjection", projmatrix);
            }
        }

        public float MatrixAZ
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                return DataModel.LocalSpaceProjection.A.Z;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                if (DataModel.LocalSpaceProjection.A.Z.Equals(value))
                    return;
                var projmatrix = new Matrix34(new Float3(DataModel.LocalSpaceProjection.A.X,
                    DataModel.LocalSpaceProjection.A.Y,
                    value),
                    DataModel.LocalSpaceProjection.B,
                    DataModel.LocalSpaceProjection.C,
                    DataModel.LocalSpaceProjection.D);

                changer.ChangeProperty(DataModel, "LocalSpaceProjection", projmatrix);
            }
        }

        public float MatrixBX
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                return DataModel.LocalSpaceProjection.B.X;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                if (DataModel.LocalSpaceProjection.B.X.Equals(value))
                    return;
                var projmatrix = new Matrix34(DataModel.LocalSpaceProjection.A,
                    new Float3(value,
                    DataModel.LocalSpaceProjection.B.Y,
                    DataModel.LocalSpaceProjection.B.Z),
                    DataModel.LocalSpaceProjection.C,
                    DataModel.LocalSpaceProjection.D);

                changer.ChangeProperty(DataModel, "LocalSpaceProjection", projmatrix);
            }
        }

        public float MatrixBY
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                return DataModel.LocalSpaceProjection.B.Y;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                if (DataModel.LocalSpaceProjection.B.Y.Equals(value))
                    return;
                var projmatrix = new Matrix34(DataModel.LocalSpaceProjection.A,
                    new Float3(DataModel.LocalSpaceProjection.B.X,
                    value,
                    DataModel.LocalSpaceProjection.B.Z),
                    DataModel.LocalSpaceProjection.C,
                    DataModel.LocalSpaceProjection.D);

                changer.ChangeProperty(DataModel, "LocalSpaceProjection", projmatrix);
            }
        }

        public float MatrixBZ
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                return DataModel.LocalSpaceProjection.B.Z;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                if (DataModel.LocalSpaceProjection.B.Z.Equals(value))
                    return;
                var projmatrix = new Matrix34(DataModel.LocalSpaceProjection.A,
                    new Float3(DataModel.LocalSpaceProjection.B.X,
                    DataModel.LocalSpaceProjection.B.Y,
                    value),
                    DataModel.LocalSpaceProjection.C,
                    DataModel.LocalSpaceProjection.D);

                changer.ChangeProperty(DataModel, "LocalSpaceProjection", projmatrix);
            }
        }

        public float MatrixCX
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.LocalSpaceProjection.C.X;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                if (DataModel.LocalSpaceProjection.C.X.Equals(value))
                    return;
                var projmatrix = new Matrix34(DataModel.LocalSpaceProjection.A,
                    DataModel.LocalSpaceProjection.B,
                    new Float3(value,
                    DataModel.LocalSpaceProjection.C.Y,
                    DataModel.LocalSpaceProjection.C.Z),
                    DataModel.LocalSpaceProjection.D);

                changer.ChangeProperty(DataModel, "LocalSpaceProjection", projmatrix);
            }
        }

        public float MatrixCY
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.LocalSpaceProjection.C.Y;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                if (DataModel.LocalSpaceProjection.C.Y.Equals(value))
                    return;
                var projmatrix = new Matrix34(DataModel.LocalSpaceProjection.A,
                    DataModel.LocalSpaceProjection.B,
                    new Float3(DataModel.LocalSpaceProjection.C.X,
                    value,
                    DataModel.LocalSpaceProjection.C.Z),
                    DataModel.LocalSpaceProjection.D);

                changer.ChangeProperty(DataModel, "LocalSpaceProjection", projmatrix);
            }
        }

        public float MatrixCZ
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.LocalSpaceProjection.C.Z;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                if (DataModel.LocalSpaceProjection.C.Z.Equals(value))
                    return;
                var projmatrix = new Matrix34(DataModel.LocalSpaceProjection.A,
                    DataModel.LocalSpaceProjection.B,
                    new Float3(DataModel.LocalSpaceProjection.C.X,
                    DataModel.LocalSpaceProjection.C.Y,
                    value),
                    DataModel.LocalSpaceProjection.D);

                changer.ChangeProperty(DataModel, "LocalSpaceProjection", projmatrix);
            }
        }

        public float MatrixDX
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.LocalSpaceProjection.D.X;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                if (DataModel.LocalSpaceProjection.D.X.Equals(value))
                    return;
                var projmatrix = new Matrix34(DataModel.LocalSpaceProjection.A,
                    DataModel.LocalSpaceProjection.B,
                    DataModel.LocalSpaceProjection.C,
                    new Float3(value,
                    DataModel.LocalSpaceProjection.D.Y,
                    DataModel.LocalSpaceProjection.D.Z));

                changer.ChangeProperty(DataModel, "LocalSpaceProjection", projmatrix);
            }
        }

        public float MatrixDY
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                return DataModel.LocalSpaceProjection.D.Y;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                if (DataModel.LocalSpaceProjection.D.Y.Equals(value))
                    return;
                var projmatrix = new Matrix34(DataModel.LocalSpaceProjection.A,
                    DataModel.LocalSpaceProjection.B,
                    DataModel.LocalSpaceProjection.C,
                    new Float3(DataModel.LocalSpaceProjection.D.X,
                    value,
                    DataModel.LocalSpaceProjection.D.Z));

                changer.ChangeProperty(DataModel, "LocalSpaceProjection", projmatrix);
            }
        }

        public float MatrixDZ
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                return DataModel.LocalSpaceProjection.D.Z;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                if (DataModel.LocalSpaceProjection.D.Z.Equals(value))
                    return;
                var projmatrix = new Matrix34(DataModel.LocalSpaceProjection.A,
                    DataModel.LocalSpaceProjection.B,
                    DataModel.LocalSpaceProjection.C,
                    new Float3(DataModel.LocalSpaceProjection.D.X,
                    DataModel.LocalSpaceProjection.D.Y,
                    value));

                changer.ChangeProperty(DataModel, "LocalSpaceProjection", projmatrix);
            }
        }

        public float SphericalOffsetLatitude
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();


                var dh = GetDecalHelper();
                return dh?.GetSphericalOffsetLatitude(DataModel.TextureOperations) ?? 0;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                var dh = GetDecalHelper();
                ShiftS = dh?.SetShiftFromSphericalLatitudeAngle(DataModel.TextureOperations, value) ?? 0;

            }
        }

        public float SphericalOffsetLongitude
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();


                var dh = GetDecalHelper();
                return dh?.GetSphericalOffsetLongitude(DataModel.TextureOperations) ?? 0;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                var dh = GetDecalHelper();
                ShiftT = dh?.SetShiftFromSphericalLongitudeAngle(DataModel.TextureOperations, value) ?? 0;

            }
        }

        public float UVRotation
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                var rad = DataModel.TextureOperations.Rotation;
                return MathHelpers.RadiansToDegrees(rad);
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                var op = DataModel.TextureOperations?.Clone() as TextureOperations ?? new TextureOperations();

                float angle = MathHelpers.DegreesToRadians(value);
                op.Rotation = angle;
                changer.ChangeProperty(DataModel, "TextureOperations", op);
            }
        }

        public float PlanarRotation
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                if (DataModel.DecalCoordinateMapping == TextureCoordinateGenerationEnum.Ortho)
                {
                    var tempPlanarRot = planarRotation;
                    planarRotation = GetPlanarRotationFromLocalMatrix();
                    if (MathHelpers.FloatingEqual(tempPlanarRot, 0) && MathHelpers.FloatingEqual(planarRotation, 360))
                        return tempPlanarRot;
                }
                return planarRotation;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                var tempPlanarRotation = planarRotation;
                if (MathHelpers.FloatingEqual(tempPlanarRotation, value))
                    return;
                var deltaRotation = value - tempPlanarRotation;

                var projMtx = rotateDecalMatrix(deltaRotation, DataModel.LocalSpaceProjection.B);

                //assign new value last
                planarRotation = value;

                changer.ChangeProperty(DataModel, "LocalSpaceProjection", projMtx);
            }
        }

        public float CylindricalRotation
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                var rot = cylindricalRotation;
                cylindricalRotation = GetCylindricalRotationFromLocalMatrix();
                if (MathHelpers.FloatingEqual(rot, 0) && MathHelpers.FloatingEqual(cylindricalRotation, 360))
                    return rot;

                return cylindricalRotation;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                var tempMatrix = cylindricalRotation;
                if (MathHelpers.FloatingEqual(tempMatrix, value))
                    return;
                var deltaRotation = value - tempMatrix;

                var projMtx = rotateDecalMatrix(deltaRotation, DataModel.LocalSpaceProjection.C);
                initCylindricalRotation = false;

                //assign new value last
                cylindricalRotation = value;

                changer.ChangeProperty(DataModel, "LocalSpaceProjection", projMtx);
            }
        }

        public float PlanarUOffset
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                planarUOffset = Float3.Dot(DataModel.LocalSpaceProjection.d, DataModel.LocalSpaceProjection.A.Normalize());
                return planarUOffset;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                if (planarUOffset == value)
                    return;

                var partMatrix = DataModel.Part.GetMeshWorldMatrix(); //we don't care about translation component for UOffset adjustments
                partMatrix.d = Float3.Origin;
                var projMtx = DataModel.LocalSpaceProjection;

                //ok, so UVOffset is related to the translation component of the projection matrix
                float currentPlanarOffset = planarUOffset;
                var changeInOffset = value - currentPlanarOffset;
                var tempMatrix = new Matrix34();
                var lssProjmatrix = DataModel.LocalSpaceProjection;
                tempMatrix = Matrix34.Translation(lssProjmatrix.A.Normalize().Scale(changeInOffset));


                projMtx.d += partMatrix.Invert().Transform3x3(tempMatrix.d);

                planarUOffset = value;

                //apply the change
                changer.ChangeProperty(DataModel, "LocalSpaceProjection", projMtx);

                if (DataModel.EnableMultiplePartProjection == true && DataModel.EnableAutomaticReprojection == true)
                {
                    var helper = GetDecalHelper();
                    if (helper == null)
                        return;

                    helper.DoMultiplePartDecalProjection(DataModel, new DummyProgressState());
                }
            }
        }

        public float PlanarVOffset
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                planarVOffset = Float3.Dot(DataModel.LocalSpaceProjection.d, DataModel.LocalSpaceProjection.C.Normalize());

                return planarVOffset;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                if (MathHelpers.FloatingEqual(planarVOffset, value))
                    return;

                var partMatrix = DataModel.Part.GetMeshWorldMatrix(); //we don't care about translation component for UOffset adjustments
                var projMtx = DataModel.LocalSpaceProjection;

                //ok, so UVOffset is related to the translation component of the projection matrix
                float currentPlanarOffset = planarVOffset;
                var changeInOffset = value - currentPlanarOffset;
                partMatrix.d = Float3.Origin;
                var tempMatrix = new Matrix34();
                var lssProjmatrix = DataModel.LocalSpaceProjection;
                tempMatrix = Matrix34.Translation(lssProjmatrix.C.Normalize().Scale(changeInOffset));

                projMtx.d += partMatrix.Invert().Transform3x3(tempMatrix.d);

                planarVOffset = value;

                //apply the change
                changer.ChangeProperty(DataModel, "LocalSpaceProjection", projMtx);

                if (DataModel.EnableMultiplePartProjection == true && DataModel.EnableAutomaticReprojection == true)
                {
                    var helper = GetDecalHelper();
                    if (helper == null)
                        return;

                    helper.DoMultiplePartDecalProjection(DataModel, new DummyProgressState());
                }
            }
        }

        /// <summary>
        /// The S (U) or T (V)
        /// We're off either on the left ( S = -( 1 / TileT) /  2.0 / PrescaleT ) or right ( S = 1 / TileT ) / 2.0f / PreScaleT)
        /// So make these symetric
        /// </summary>
        public float CylindricalOffsetAlongAxis
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                float denom = TileT * DataModel.TextureOperations.PreScaleT;
                float shift = 1f / denom / 2f;

                return DataModel.TextureOperations.RotationSinCos.Y * (ShiftT / DataModel.TextureOperations.PreScaleT) - shift;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                float denom = TileT * DataModel.TextureOperations.PreScaleT;
                float shift = 1f / denom / 2f;

                ShiftT = (value + shift) / DataModel.TextureOperations.RotationSinCos.Y * DataModel.TextureOperations.PreScaleT;
            }
        }

        public float UVOffsetS
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                if (DataModel.TextureOperations.UvTransform == TextureOperations.UvTransformType.ScaleRotateOffset)
                {
                    float preScale = DataModel.TextureOperations.PreScaleS;
                    float shift = (1 / TileS / preScale * METERS_PER_INCH) / 2f;
                    return (ShiftS / preScale * METERS_PER_INCH) - shift;
                }
                return ShiftS;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                if (DataModel.TextureOperations.UvTransform == TextureOperations.UvTransformType.ScaleRotateOffset)
                {
                    float preScale = DataModel.TextureOperations.PreScaleS;
                    float shift = (1 / TileS / preScale * METERS_PER_INCH) / 2f;
                    ShiftS = ((value + shift) / METERS_PER_INCH) * preScale;
                    return;
                }
                ShiftS = value;
            }
        }

        public float UVOffsetT
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                if (DataModel.TextureOperations.UvTransform == TextureOperations.UvTransformType.ScaleRotateOffset)
                {
                    float preScale = DataModel.TextureOperations.PreScaleT;
                    float shift = (1 / TileT / preScale * METERS_PER_INCH) / 2f;
                    return (ShiftT / preScale * METERS_PER_INCH) - shift;
                }

                return ShiftT;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                if (DataModel.TextureOperations.UvTransform == TextureOperations.UvTransformType.ScaleRotateOffset)
                {
                    float preScale = DataModel.TextureOperations.PreScaleT;
                    float shift = (1 / TileT / preScale * METERS_PER_INCH) / 2f;
                    ShiftT = ((value + shift) / METERS_PER_INCH) * preScale;
                    return;
                }

                ShiftT = value;
            }
        }



        public DecalTabTabItem CurrentDecalTabTabItem
        {
            get
            {
                return userSettings.SelectedDecalTabTabItem;
            }

            set
            {
                userSettings.SelectedDecalTabTabItem = value;
            }
        }

        public Float3 WorldPosition
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                var xForm = DataModel.GetWorldMatrix();
                return xForm.D;
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                var xForm = DataModel.GetWorldMatrix();
                xForm.D = value;
                positionChanger.ChangeWorldPosition(DataModel, xForm);
            }
        }

        public Float3 WorldRotation
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                var xForm = DataModel.GetWorldMatrix();

                return Matrix34.FactorYXZ(xForm) * new Float3(MathHelpers.RADIANS_TO_DEGREES, MathHelpers.RADIANS_TO_DEGREES, MathHelpers.RADIANS_TO_DEGREES);
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                var xForm = DataModel.GetWorldMatrix();

                var currentRotation = WorldRotation;
                var newRotation = (value - currentRotation) * new Float3(MathHelpers.DEGREES_TO_RADIANS, MathHelpers.DEGREES_TO_RADIANS, MathHelpers.DEGREES_TO_RADIANS);
                var rotationMatrix = Matrix34.RotationYawPitchRoll(newRotation.Y, newRotation.X, newRotation.Z);
                var toOriginMatrix = Matrix34.Translation(xForm.D);
                var translateBackMtx = Matrix34.Translation(-xForm.D);
                var m0 = xForm * translateBackMtx * rotationMatrix * toOriginMatrix;

                positionChanger.ChangeWorldPosition(DataModel, m0);
            }
        }

        public Float3 WorldScale
        {
            get
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();
                var xForm = DataModel.GetWorldMatrix();
                return new Float3(xForm.A.Magnitude(), xForm.B.Magnitude(), xForm.C.Magnitude());
            }
            set
            {
                if (this.Dispatcher != null)
                    this.VerifyAccess();

                value = new Float3(Math.Sign(value.X) >= 0 ? Math.Max(Math.Abs(value.X), 0.001) : -Math.Max(Math.Abs(value.X), 0.001),
                                    Math.Sign(value.Y) >= 0 ? Math.Max(Math.Abs(value.Y), 0.001) : -Math.Max(Math.Abs(value.Y), 0.001),
                                    Math.Sign(value.Z) >= 0 ? Math.Max(Math.Abs(value.Z), 0.001) : -Math.Max(Math.Abs(value.Z), 0.001));

                var m0 = Matrix34.Scale(value / WorldScale) * DataModel.GetWorldMatrix();
                positionChanger.ChangeWorldPosition(DataModel, m0);
            }
        }
        #endregion

        private double overallScaleMax = 10.0;

        public double OverallScaleMax
        {
            get
            {
                return overallScaleMax;
            }
            set
            {
                if (MathHelpers.DoubleEqual(value, overallScaleMax))
                    return;

                overallScaleMax = value;
                RaiseThisPropertyChanged("OverallScaleMax");
            }
        }

        public void Dispose()
        {
            DestroyFileSystemWatcher();
        }


        #region SizeandViewCommands
        private RelayCommand _viewModeCommand;
        public ICommand ViewModeCommand
        {
            get
            {
                return _viewModeCommand ?? (_viewModeCommand = new RelayCommand(ExecuteSelectViewMode));
            }
        }

        /// <summary>
        /// Toggle the size of the thumbnails, based on available flavors.
        /// Uses the command param and a switch statement to determine which size thumbnail to show in Material, Appearance and Decal Browsers
        /// </summary>
        /// <param name="obj"></param>
        private void ExecuteSelectViewMode(object obj)
        {
            var viewMode = (ViewModes) obj;

            ViewMode = viewMode;
        }

        private ViewModes _viewMode;
        public ViewModes ViewMode
        {
            get
            {
                return _viewMode;
            }
            set
            {
                _viewMode = value;
                RaiseThisPropertyChanged("ViewMode");
            }
        }
        public bool WideThumbnails
        {
            get { return wideThumbnails; }
            set
            {
                wideThumbnails = value;
                RaiseThisPropertyChanged("WideThumbnails");
            }
        }

        private bool wideThumbnails = false;


        /// <summary>
        /// The items size.
        /// </summary>
        private Size itemSize = new Size(85, 80);

        /// <summary>
        /// Gets or sets the size of the item.
        /// </summary>
        /// <value>
        /// The size of the item.
        /// </value>
        public Size ItemSize
        {
            get
            {
                return itemSize;
            }
            set
            {
                itemSize = value;
                RaiseThisPropertyChanged("ItemSize");
                RaisePropertyChanged("ItemWidth");
                RaisePropertyChanged("ItemHeight");
            }
        }

        public double ItemWidth
        {
            get
            {
                return itemSize.Width;
            }
            set
            {
                var width = value;
                var height = itemSize.Height;

                ItemSize = new Size(width, height);
            }
        }

        public double ItemHeight
        {
            get
            {
                return itemSize.Height;
            }
            set
            {
                var height = value;
                var width = itemSize.Width;

                ItemSize = new Size(width, height);
            }
        }

        private DelegateCommand watchFileForChangesCommand;

        /// <summary>
        /// Toggles watching the decal texture file for changes on disk.
        /// </summary>
        public ICommand WatchFileForChangesCommand
        {
            get
            {
                if (watchFileForChangesCommand == null)
                {
                    watchFileForChangesCommand = new DelegateCommand(WatchFileForChangesHandler,
                                                                     CanWatchFileForChangesHandler);
                }

                return watchFileForChangesCommand;
            }
        }

        /// <summary>
        /// Determines whether we can watch file for changes handler.
        /// </summary>
        /// <returns>True if we can, false if we cannot.</returns>
        private bool CanWatchFileForChangesHandler()
        {
            // get the decal texture filename
            if (DataModel == null || DataModel.Texture == null)
                return false;
            var assetHandle = DataModel.Texture.AssetHandle as UriImageHandle;

            // is it on the disk?
            if (assetHandle == null)
                return false;

            if (assetHandle.Uri == null || string.IsNullOrEmpty(assetHandle.Uri.LocalPath))
            {
                return false;
            }
            return File.Exists(assetHandle.Uri.LocalPath);
        }

        /// <summary>
        /// Handles watching for files for changes; this just starts a filesystem watcher.
        /// </summary>
        private void WatchFileForChangesHandler()
        {
            watchFileForChanges = !watchFileForChanges;

            if (watchFileForChanges == false)
            {
                DestroyFileSystemWatcher();
            }
            else
            {
                // get the decal texture filename
                if (DataModel == null || DataModel.Texture == null)
                    return;
                var assetHandle = DataModel.Texture.AssetHandle as UriImageHandle;

                // is it on the disk?
                if (assetHandle == null)
                    return;

                if (assetHandle.Uri == null || string.IsNullOrEmpty(assetHandle.Uri.LocalPath) ||
                    !File.Exists(assetHandle.Uri.LocalPath))
                    return;

                // drop any existing watcher
                if (fileSystemWatcher != null)
                    DestroyFileSystemWatcher();

                // watch the decal image path
                var fileName = Path.GetDirectoryName(DecalImagePath);
                if (fileName == null)
                    return;

                // watch the decal file name
                var filterFileName = Path.GetFileName(assetHandle.Uri.LocalPath);

                fileSystemWatcher = new FileSystemWatcher(fileName)
                {
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.Attributes | NotifyFilters.Size |
                                   NotifyFilters.LastWrite,
                    Filter = filterFileName
                };
                fileSystemWatcher.Created += OnFileSystemWatcherFileChanged;
                fileSystemWatcher.Changed += OnFileSystemWatcherFileChanged;
                fileSystemWatcher.Renamed += OnFileSystemWatcherFileChanged;
                fileSystemWatcher.EnableRaisingEvents = true;
            }

            RaisePropertyChanged("WatchFileForChanges"); // update the UI button
        }


        /// <summary>
        /// Destroys the file system watcher if it does exist.
        /// </summary>
        private void DestroyFileSystemWatcher()
        {
            if (fileSystemWatcher != null)
            {
                fileSystemWatcher.Created -= OnFileSystemWatcherFileChanged;
                fileSystemWatcher.Changed -= OnFileSystemWatcherFileChanged;
                fileSystemWatcher.Renamed -= OnFileSystemWatcherFileChanged;
                fileSystemWatcher.Dispose();
                fileSystemWatcher = null;
            }
        }

        private DelegateCommand refreshTextureCommand;
        /// <summary>
        /// Refresh the texture that is on the decal, based on the texture filename.
        /// </summary>
        public DelegateCommand RefreshTextureCommand
        {
            get
            {
                if (refreshTextureCommand == null)
                {
                    refreshTextureCommand = new DelegateCommand(ExecuteRefreshTexture);
                }

                return refreshTextureCommand;
            }
        }

        /// <summary>
        /// Execute this command.
        /// </summary>
        private void ExecuteRefreshTexture()
        {

            // let the reload texture code reload the texture
            DecalCommands.RefreshDecalTextureFromDisk.Execute(this, Application.Current.MainWindow);

            // the texture asset is different, important to update it before the change happens, or the
            // parts and decals in the 3d view won't know about the change.
            changer.ChangeProperty(DataModel, "Texture", DataModel.Texture);
            changer.ChangeProperty(DataModel, "TransparencyTexture", DataModel.TransparencyTexture);
        }

        private DelegateCommand projectFromOrthoCameraCommand;
        public DelegateCommand ProjectFromOrthoCameraCommand
        {
            get
            {
                if (projectFromOrthoCameraCommand == null)
                {
                    projectFromOrthoCameraCommand = new DelegateCommand(ExecuteProjectFromOrthoCam,
                        CanExecuteProjectFromOrthoCam);
                }
                return projectFromOrthoCameraCommand;
            }
        }
        private void ExecuteProjectFromOrthoCam()
        {
            var viewContext = mainWindowController.FindVisibleViewportViewContext();

            if (viewContext == null)
                return;

            var eyepoint = viewContext.GetService<IAnimationCurrents>().CurrentCamera;
            if (eyepoint == null)
                return;

            var projectionMatrix = eyepoint.GetWorldMatrix();
            projectionMatrix.a *= eyepoint.OrthoHeight * eyepoint.AspectRatio.x / eyepoint.AspectRatio.y; // create our projection matrix
            Float3 savedB = projectionMatrix.b;
            projectionMatrix.b = projectionMatrix.c;
            projectionMatrix.c = -savedB * eyepoint.OrthoHeight;

            var target = eyepoint.GetAimTargetMatrix();

            DetachedDecal = true;

            DecalDepth = Float3.Distance(projectionMatrix.d, target.d) * 2.0f;

            //modify the current decal's projection matrix / multi-select support
            positionChanger.ChangeWorldPosition(DataModel, projectionMatrix);
        }
        private bool CanExecuteProjectFromOrthoCam()
        {
            var viewContext = mainWindowController.FindVisibleViewportViewContext();

            if (viewContext == null)
                return false;
            var animationCurrents = viewContext.GetService<IAnimationCurrents>();
            return animationCurrents.CurrentCamera != null && animationCurrents.CurrentCamera.CameraType == CameraTypes.Ortho;
        }

        private DelegateCommand projectFromCameraCommand;
        public DelegateCommand ProjectFromCameraCommand
        {
            get
            {
                if (projectFromCameraCommand == null)
                {
                    projectFromCameraCommand = new DelegateCommand(ExecuteProjectFromCamera,
                                                                              CanExecuteProjectFromCamera);
                }
                return projectFromCameraCommand;
            }
        }
        private void ExecuteProjectFromCamera()
        {
            var viewContext = mainWindowController.FindVisibleViewportViewContext();

            if (viewContext == null)
                return;

            var eyepoint = viewContext.GetService<IAnimationCurrents>().CurrentCamera;
            if (eyepoint == null)
                return;

            Matrix34 projectionMatrix = eyepoint.GetWorldMatrix();
            projectionMatrix.a *= DataModel.GetWorldMatrix().A.Magnitude();
            var oldProj = projectionMatrix.b;
            projectionMatrix.b = projectionMatrix.c;
            projectionMatrix.c = -oldProj * (DataModel.GetWorldMatrix().C.Magnitude());

            var target = eyepoint.GetAimTargetMatrix();

            DetachedDecal = true;

            DecalDepth = Float3.Distance(projectionMatrix.d, target.d) * 2.0f;

            positionChanger.ChangeWorldPosition(DataModel, projectionMatrix);
        }

        private DelegateCommand resetScaleCommand;
        /// <summary>
        /// Gets the reset scale command.
        /// </summary>
        /// <value>
        /// The reset scale command.
        /// </value>
        public DelegateCommand ResetScaleCommand
        {
            get
            {
                if (resetScaleCommand == null)
                    resetScaleCommand = new DelegateCommand(ExecuteResetScaleCommand,
                                                            CanExecuteResetScaleCommand);
                return resetScaleCommand;
            }
        }
        private void ExecuteResetScaleCommand()
        {
            var viewContext = mainWindowController.FindVisibleViewportViewContext();

            var modelHelpers = viewContext.GetService<IModelHelpers>();

            LockDecalAspectRatio = false;

            var partAABB = GetPartAabb(DataModel.Part.InventoryPart, 0);
            DecalWidth = partAABB.GetBoundingSphere().Radius;
            DecalHeight = (float)DecalWidth / this.ImageAspect;
            LockDecalAspectRatio = true;
        }
        bool CanExecuteProjectFromCamera()
        {
            var viewContext = mainWindowController.FindVisibleViewportViewContext();

            if (viewContext == null)
                return false;
            var animationCurrents = viewContext.GetService<IAnimationCurrents>();
            return animationCurrents.CurrentCamera != null;
        }
        bool CanExecuteResetScaleCommand()
        {
            return true;
        }
        bool CanExecuteRemoveFromPartCommand()
        {
            return IsAttachedToPart;
        }
        #endregion

        #region SizeandViewCommands
        private ICommand _projectFromAxisCommand;
        public ICommand ProjectFromAxisCommand
        {
            get
            {
                return _projectFromAxisCommand ?? (_projectFromAxisCommand = new RelayCommand<string>(ExecuteProjectFromAxis));
            }
        }
        private void ExecuteProjectFromAxis(string param)
        {

            var viewContext = mainWindowController.FindVisibleViewportViewContext();

            if (viewContext == null)
                return;

            var newOrientation = Matrix34.Identity;
            switch (param)
            {
                case "X":
                    newOrientation.a = Float3.ZAxis;
                    newOrientation.b = Float3.XAxis;
                    newOrientation.c = Float3.YAxis;
                    break;
                case "Y":
                    newOrientation.a = Float3.XAxis;
                    newOrientation.b = Float3.YAxis;
                    newOrientation.c = Float3.ZAxis;
                    break;
                case "Z":
                    newOrientation.a = Float3.XAxis;
                    newOrientation.b = Float3.ZAxis;
                    newOrientation.c = Float3.YAxis;
                    break;
                default:
                    return;
            }

            newOrientation.a *= DataModel.LocalSpaceProjection.a.Magnitude();
            newOrientation.c *= DataModel.LocalSpaceProjection.c.Magnitude();
            newOrientation.d = DataModel.LocalSpaceProjection.D;

            changer.ChangeProperty(DataModel, "LocalSpaceProjection", newOrientation);
        }

        private ICommand _mirrorCommand;
        public ICommand MirrorCommand
        {
            get
            {
                return _mirrorCommand ?? (_mirrorCommand = new RelayCommand<string>(ExecuteMirrorCommand));
            }
        }
        private void ExecuteMirrorCommand(string param)
        {

            var viewContext = mainWindowController.FindVisibleViewportViewContext();

            if (viewContext == null)
                return;

            TextureOperations op = (TextureOperations)DataModel.TextureOperations.Clone();

            if (param == "Horizontal")
                op.FlipS = !op.FlipS;
            else if (param == "Vertical")
                op.FlipT = !op.FlipT;
            else
                return;

            changer.ChangeProperty(DataModel, "TextureOperations", op);
        }
        private ICommand _fitToPartCommand;
        public ICommand FitToPartCommand
        {
            get
            {
                return _fitToPartCommand ?? (_fitToPartCommand = new RelayCommand<string>(ExecuteFitToPartCommand, CanExecuteFitToPartCommand));
            }
        }
        private void ExecuteFitToPartCommand(string param)
        {
            if (DataModel.Part == null)
                return;

            var partAABB = GetPartAabb(DataModel.Part.InventoryPart, 0);
            var newXForm = DataModel.LocalSpaceProjection;
            var xlation = Matrix34.Translation(newXForm.D);
            using (changer.BeginCompositeCommand())
            {
                if (DataModel.DecalCoordinateMapping == TextureCoordinateGenerationEnum.Ortho)
                {
                    PlanarFitToPart(param, partAABB, newXForm, xlation);
                }
                else if (DataModel.DecalCoordinateMapping == TextureCoordinateGenerationEnum.Cylindrical)
                {
                    CylindricalFitToPart(param, partAABB, newXForm, xlation);
                }
                else if (DataModel.DecalCoordinateMapping == TextureCoordinateGenerationEnum.Spherical)
                {
                    SphericalFitToPart(param, partAABB, newXForm, xlation);
                }
                else if (DataModel.DecalCoordinateMapping == TextureCoordinateGenerationEnum.MeshLookupTC_0)
                {
                    LabelUVFitToPart(param, partAABB, newXForm, xlation);
                }
            }
        }


        private void LabelUVFitToPart(string param, AxisAlignedBoundingBox partAaBox, Matrix34 oldXForm, Matrix34 newXForm)
        {
            var aspectRatio = TileS / TileT;

            var modelHelpers = mainWindowController.FindVisibleViewportViewContext().GetService<IModelHelpers>();

            var worldSpacePartAABB = modelHelpers.GetPartInstanceWorldSpaceBoundingBox(DataModel.Part, null);

            if (param == "Width")
            {
                if (DataModel.TextureOperations.UvTransform == TextureOperations.UvTransformType.ScaleRotateOffset)
                {
                    DecalWidth = worldSpacePartAABB.aabb.GetUnitBoxTransformNonuniform().A.X * 2;
                }
                else
                {
                    TileS = 1.0F;
                }

                if (LockDecalAspectRatio)
                {
                    TileT = TileS / aspectRatio;
                }
            }
            else if (param == "Height")
            {
                if (DataModel.TextureOperations.UvTransform == TextureOperations.UvTransformType.ScaleRotateOffset)
                {
                    DecalHeight = worldSpacePartAABB.aabb.GetUnitBoxTransformNonuniform().C.Z * 2;
                }
                else
                {
                    TileT = 1.0f * DataModel.TextureOperations.PreScaleT;
                }

                if (LockDecalAspectRatio)
                {
                    TileS = TileT * aspectRatio;
                }
            }
        }

        private void PlanarFitToPart(string param, AxisAlignedBoundingBox partAaBox, Matrix34 oldXForm, Matrix34 newXForm)
        {
            float originalRatio = (oldXForm.A.Magnitude() / oldXForm.C.Magnitude());

            newXForm.B = oldXForm.B;

            if (param == "Width")
            {
                float radius = partAaBox.CalculateAxialRadius(oldXForm.A.Normalize());

                newXForm.A = (oldXForm.A.Normalize()) * radius;
                if (LockDecalAspectRatio)
                {
                    newXForm.C = oldXForm.C.Normalize() * (newXForm.A.Magnitude() / originalRatio);
                }
                else
                {
                    newXForm.C = oldXForm.C;
                }
            }
            else if (param == "Height")
            {
                float radius = partAaBox.CalculateAxialRadius(oldXForm.C.Normalize());
                newXForm.C = oldXForm.C.Normalize() * radius;
                if (LockDecalAspectRatio)
                {
                    newXForm.A = oldXForm.A.Normalize() * (radius * originalRatio);
                }
                else
                {
                    newXForm.A = oldXForm.A;
                }
            }
            else
            {
                return;
            }

            changer.ChangeProperty(DataModel, "LocalSpaceProjection", newXForm);
        }
        private void CylindricalFitToPart(string param, AxisAlignedBoundingBox partAaBox, Matrix34 oldXForm, Matrix34 newXForm)
        {
            if (param == "Width")
            {
                float msRadius = GetCylindricalMappingProjectionRadius();

                //figure out how to fit on the part without making it bigger or smaller
                var decalHelper = GetDecalHelper();
                if (decalHelper != null)
                {
                    float maxAngle = decalHelper.GetAngleForDesiredArcLength(msRadius, msRadius * 2.0f * MathHelpers.M_PI_F);
                    DecalWidth = decalHelper.GetArcLength(msRadius, maxAngle);
                }
            }
            else if (param == "Height")
            {
                float msHeight = GetCylindricalMappingProjectionHeight();
                DecalHeight = msHeight;
            }
        }
        private void SphericalFitToPart(string param, AxisAlignedBoundingBox partAaBox, Matrix34 oldXForm, Matrix34 newXForm)
        {
            Matrix34 partMeshXForm = DataModel.Part.GetMeshWorldMatrix();
            float maxPartRadius = partAaBox.GetMaxEdgeSize();
            Matrix34 xForm = partMeshXForm * Matrix34.Scale(maxPartRadius);

            //if we have an untransformed part, then an untransformed decal should fit the entire part
            if (partMeshXForm.ToMatrix33().IsIdentity())
            {
                xForm = partMeshXForm * partAaBox.GetTransformFromUnitBox();
            }

            //scales can be zero because we're calculating hidden geometry as well
            if (MathHelpers.FloatingEqual(xForm.A.Magnitude(), 0))
                xForm.A = Float3.XAxis;

            float radius = xForm.A.Magnitude() * 0.5f;
            newXForm.A = (DataModel.LocalSpaceProjection.A.Normalize()) * radius;
            newXForm.B = (DataModel.LocalSpaceProjection.B.Normalize()) * radius;
            newXForm.C = (DataModel.LocalSpaceProjection.C.Normalize()) * radius;

            changer.ChangeProperty(DataModel, "LocalSpaceProjection", newXForm);

            float origRatio = TileS / TileT;
            if (param == "Width")
            {
                TileS = 1.0F / DataModel.TextureOperations.PreScaleS;
                SphericalOffsetLatitude = 180;
                if (LockDecalAspectRatio)
                {
                    TileT = TileS / origRatio;
                }
            }
            else if (param == "Height")
            {
                TileT = 1.0F / DataModel.TextureOperations.PreScaleT;
                SphericalOffsetLongitude = 90;
                if (LockDecalAspectRatio)
                {
                    TileS = TileT * origRatio;
                }
            }

            //need to apply a world size to get appropriate snapping
            WorldScale = new Float3(radius, radius, radius);

        }


        AxisAlignedBoundingBox GetPartAabb(IInventoryPartDataModel part, float boost)
        {
            if (mainWindowController != null && mainWindowController.FindVisibleViewportViewContext() != null)
            {
                var assetPartAABB = mainWindowController.FindVisibleViewportViewContext().GetService<IModelHelpers>().GetMeshAssetOfPart(part) as MeshWrapper;

                var partAabb = assetPartAABB?.BoundingBox ?? AxisAlignedBoundingBox.Empty;
                partAabb.ExpandBy(boost);
                return partAabb;
            }
            return default(AxisAlignedBoundingBox);
        }
        void GetPartOobb(out float uDirFit, out float vDirFit, out Float3 center)
        {
            uDirFit = 1;
            vDirFit = 1;
            center = Float3.Origin;


            var wManip = DataModel.TextureOperations.GetUvMatrix();
            if (mainWindowController != null && mainWindowController.FindVisibleViewportViewContext() != null)
            {
                var oobb = mainWindowController.FindVisibleViewportViewContext().GetService<IModelHelpers>().GetPartInstanceWorldSpaceBoundingBox(DataModel.Part, null);
                var mtx = Matrix34.Identity;
                mtx.a.X = oobb.aabb.max.x - oobb.aabb.min.x;
                mtx.b.Y = oobb.aabb.max.y - oobb.aabb.min.y;
                mtx.c.Z = oobb.aabb.max.z - oobb.aabb.min.z;

                mtx.d = oobb.aabb.GetCenter();
                var preMtcmpV = Matrix34.BuildRotationMatrix(DataModel.TextureOperations.Rotation, mtx.b);
                var mtcmpV = mtx * preMtcmpV;

                var v0X = (oobb.aabb.max.x - oobb.aabb.min.x) * mtcmpV.a.Magnitude();
                var v0Y = (oobb.aabb.max.y - oobb.aabb.min.y) * mtcmpV.b.Magnitude();
                var v1Z = (oobb.aabb.max.z - oobb.aabb.min.z) * mtcmpV.c.Magnitude();

                uDirFit = v0X;
                vDirFit = v1Z;
                center = mtcmpV.d;
            }
        }
        private Matrix34 CalcFitWidthTrafo(AxisAlignedBoundingBox aabb, Matrix34 oldTrafo)
        {
            var ret = Matrix34.Translation(aabb.GetCenter());
            ret.A = (oldTrafo.A.Normalize());
            ret.A = ret.A * aabb.CalculateAxialRadius(oldTrafo.A.Normalize());
            ret.B = (oldTrafo.B.Normalize());
            ret.B = ret.B * aabb.CalculateAxialRadius(oldTrafo.B.Normalize());
            if (LockDecalAspectRatio)
            {
                double aspectRatio = (double)DecalWidth / (double)DecalHeight;
                float length = ret.A.Magnitude();
                ret.C = oldTrafo.C.Normalize();
                ret.C *= length * (float)aspectRatio;
            }
            else
            {
                ret.C = oldTrafo.C;
            }
            ret.D = oldTrafo.D;
            return ret;
        }
        private Matrix34 CalcFitHeightTrafo(AxisAlignedBoundingBox aabb, Matrix34 oldTrafo)
        {
            var ret = Matrix34.Translation(aabb.GetCenter());
            ret.C = oldTrafo.C.Normalize();
            ret.C = ret.C * aabb.CalculateAxialRadius(oldTrafo.C.Normalize());
            ret.B = (oldTrafo.B.Normalize());
            ret.B = ret.B * aabb.CalculateAxialRadius(oldTrafo.B.Normalize());
            if (LockDecalAspectRatio)
            {
                double aspectRatio = (double)DecalWidth / (double)DecalHeight;
                float length = ret.A.Magnitude();
                ret.A = oldTrafo.A.Normalize();
                ret.A *= length / (float)aspectRatio;
            }
            else
            {
                ret.A = oldTrafo.A;
            }
            ret.D = oldTrafo.D;
            return ret;
        }

        /// <summary>
        /// Determines whether this instance [can execute fit to part command] the specified param.
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns></returns>
        bool CanExecuteFitToPartCommand(string param)
        {
            return true;
        }

        private DelegateCommand _saveToFileCommand;
        /// <summary>
        /// Save the current decal out to a file.
        /// </summary>
        public DelegateCommand SaveToFileCommand
        {
            get
            {
                return _saveToFileCommand ?? (_saveToFileCommand = new DelegateCommand(SaveDecal));
            }
        }
        /// <summary>
        /// Asks for a file name and saves the decal texture to it.
        /// </summary>
        private void SaveDecal()
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog = fileDialogManager.SaveTextureFileDialog;
            saveFileDialog.FileName = string.Empty;

            if (saveFileDialog.ShowDialog(fileDialogManager.Win32Window) != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            string fileName = saveFileDialog.FileName;
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            //remember this directory for next time
            saveFileDialog.InitialDirectory = Path.GetDirectoryName(fileName);

            SaveDecal(fileName);
        }
        /// <summary>
        /// Saves the decal.
        /// </summary>
        /// <param name="file">File.</param>
        private void SaveDecal(string file)
        {
            var texture = DataModel.Texture;

            // Acquire image for texture
            var image = GetAssetImage(texture);

            if (image == null)
            {
                notifications.Show(
                    CommonResource.C_Error,
                    ApplicationLayerResource.MVM_Failed_to_save_texture_Notification,
                    NotificationButtons.Ok, NotificationTypes.GenericError);
                return;
            }

            // save this variale, may die before the thread does
            var dml = DataModel;
            longJobManager.RunLongJob(delegate()
            {
                SaveDecalTextureToFile(file, dml, texture, image, imageManager, projectDocumentHelpers, changer);
            });
        }
        /// <summary>
        /// Saves the decal to a new file.
        /// </summary>
        /// <returns></returns>
        public static bool SaveDecalTextureToFile(
            string filename, IDecalDataModel dm, IInventoryTextureDataModel texture, Image image,
            IImageManager imgManager, IProjectDocumentHelpers docHelpers, IUiChanger uiChanger)
        {
            try
            {
                imgManager.SaveImage(image, filename, 1f, new DummyProgressState());

                //change the feed to the newly saved image
                uiChanger.ChangeProperty(dm, "Texture", docHelpers.FindOrBuildTexture(filename, true, Daldarix.Common.Project.Nodes.TextureUsage.Color));
                uiChanger.ChangeProperty(dm, "Name", Path.GetFileNameWithoutExtension(filename));
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Failed to save Decal image to {0}.", filename), ex);
                return false;
            }
        }
        Image GetAssetImage(IInventoryTextureDataModel texture)
        {
            // Resolve texture to an ITextureWrapper
            var textureWrapper = animationAssetAccessor.GetAsset(texture) as ITextureWrapper;
            if (textureWrapper != null)
            {
                return textureWrapper.AssetImage;
            }
            // OK...have to change the texture model, so the wrapper will update!!!
            // if the asset isn't accessible, try to reload it.
            // this will, via the change plumbing, reload the Inventory wrapper
            projectAssetAcquisitionManager.AcquireRelevantAssets(
                texture, true, null, new DummyProgressState());

            // assume strongly that it's now legit!
            textureWrapper = animationAssetAccessor.GetAsset(texture) as ITextureWrapper;
            if (textureWrapper == null)
            {
                return null;
            }

            // Extract image
            return textureWrapper.AssetImage;
        }
        #endregion

        #region events from data model
        private void PositionWatcherPositionChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged("DecalWidth");
            RaisePropertyChanged("DecalHeight");
        }

        // Called when the data model changes.
        private void DataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // If we're not on the Gui thread
            if (!Dispatcher.CheckAccess())
            {
                // BeginInvoke on the Dispatcher of the GUI, it will CheckAccess again and this time it hit's the first condition and we're done with it.
                Dispatcher.BeginInvoke(new EventHandler<PropertyChangedEventArgs>(DataModelPropertyChanged), sender, e);
                return;
            }

            if (this.Dispatcher != null)
                this.VerifyAccess();

            switch (e.PropertyName)
            {
                case "LocalSpaceProjection":
                    RaisePropertyChanged("DecalWidth");
                    RaisePropertyChanged("DecalHeight");

                    if (DecalWidth > MaxDecalWidth)
                    {
                        MaxDecalWidth = DecalWidth;
                    }

                    if (DecalHeight > MaxDecalHeight)
                    {
                        MaxDecalHeight = DecalHeight;
                    }

                    RaisePropertyChanged("PlanarRotation");
                    RaisePropertyChanged("CylindricalRotation");
                    RaisePropertyChanged("PlanarUOffset");
                    RaisePropertyChanged("PlanarVOffset");
                    RaisePropertyChanged("WorldPosition");
                    RaisePropertyChanged("WorldRotation");
                    RaisePropertyChanged("WorldScale");
                    RaisePropertyChanged("MatrixAX");
                    RaisePropertyChanged("MatrixAY");
                    RaisePropertyChanged("MatrixAZ");
                    RaisePropertyChanged("MatrixBX");
                    RaisePropertyChanged("MatrixBY");
                    RaisePropertyChanged("MatrixBZ");
                    RaisePropertyChanged("MatrixCX");
                    RaisePropertyChanged("MatrixCY");
                    RaisePropertyChanged("MatrixCZ");
                    RaisePropertyChanged("MatrixDX");
                    RaisePropertyChanged("MatrixDY");
                    RaisePropertyChanged("MatrixDZ");
                    return;
                case "Active":
                    RaisePropertyChanged("IsVisible");
                    return;
                case "Material":
                    RaisePropertyChanged("Material");
                    RaisePropertyChanged("ItemsSource");
                    RaisePropertyChanged("AppearanceName");
                    return;
                case "Enabled":
                    RaisePropertyChanged("IsEnabled");
                    return;
                case "EnableDecalAppearance":
                    RaisePropertyChanged("EnableDecalAppearance");
                    return;
                case "MaximumProjectionDepth":
                    RaisePropertyChanged("DecalDepth");
                    return;
                case "DecalCoordinateMapping":
                    RaisePropertyChanged("CurDecalCoordMapping");
                    return;
                case "TextureOperations":
                    RaisePropertyChanged("ShiftS");
                    RaisePropertyChanged("ShiftT");
                    RaisePropertyChanged("TileS");
                    RaisePropertyChanged("TileT");
                    RaisePropertyChanged("Rotation");
                    RaisePropertyChanged("DecalHeight");
                    RaisePropertyChanged("DecalWidth");
                    RaisePropertyChanged("PlanarVOffset");
                    RaisePropertyChanged("CylindricalOffsetAlongAxis");
                    RaisePropertyChanged("SphericalOffsetLatitude");
                    RaisePropertyChanged("SphericalOffsetLongitude");
                    return;
                case "Texture":
                    RaisePropertyChanged("ImageWidth");
                    RaisePropertyChanged("ImageHeight");
                    RaisePropertyChanged("ResolutionInfo");
                    return;
                case "EnableAutomaticReprojection":
                    RaisePropertyChanged("EnableAutomaticReprojection");
                    return;
                case "EnableMultiplePartProjection":
                    RaisePropertyChanged("EnableMultiplePartProjection");
                    return;
                case "ProjectionMappingHeight":
                    RaisePropertyChanged("ProjectionMappingHeight");
                    return;
                case "Opacity":
                    RaisePropertyChanged("Opacity");
                    return;
                case "Part":
                    //disable UV mode for parts whose meshes lack texture coordinates
                    if (DataModel.Part != null)
                    {
                        var asset = animationAssetAccessor.GetAsset(DataModel.Part.InventoryPart);
                        var partWrapper = asset as IMeshWrapper;
                        var mapping = DecalCoordinateMappings.FirstOrDefault(x => x.Mode == TextureCoordinateGenerationEnum.MeshLookupTC_0);
                        if (mapping != null)
                        {
                            if (partWrapper != null)
                            {
                                mapping.IsSupported = partWrapper.Mesh.HasAnyTextureCoordinates;
                            }
                            if (mapping.IsSupported == false)
                            {
                                if (CurDecalCoordMapping.Mode == TextureCoordinateGenerationEnum.MeshLookupTC_0)
                                    CurDecalCoordMapping = DecalCoordinateMappings.First();
                            }
                        }
                        RaisePropertyChanged("CurDecalCoordMapping");
                        CollectionViewSource.GetDefaultView(DecalCoordinateMappings).Refresh();
                    }
                    RaisePropertyChanged("IsAttachedToPart");
                    return;
                case "DecalFacingType":
                    RaisePropertyChanged("DecalFacingType");
                    return;
            }
        }

        private void DataModelAnimationCollectionChanged(object sender,
                                                         NotifyCollectionChangedEventArgs e)
        {
            if (this.Dispatcher != null)
                this.VerifyAccess();

            RaisePropertyChanged("IsAnimated");
        }


        #endregion

        #region appearance

        /// <summary>
        /// Deletes the appearance on decal.
        /// </summary>
        public void DeleteAppearanceOnDecal()
        {
            if (DataModel.Material != null)
            {
                Material = null;
            }
        }

        #endregion

        #region decal file watcher

        /// <summary>
        /// Called on a file system event.
        /// </summary>
        /// <remarks>
        /// Many programs update an image by writing a temporary file and renaming it to the source name, so renames
        /// are handled as well as changes and creations. The reload is deferred by a timer so that a burst of events
        /// results in a single reload.
        /// </remarks>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="FileSystemEventArgs"/> instance containing the event data.</param>
        private void OnFileSystemWatcherFileChanged(object sender, FileSystemEventArgs e)
        {
            bool reloadDecal = false;

            // handle file changes
            if (e.ChangeType == WatcherChangeTypes.Changed || e.ChangeType == WatcherChangeTypes.Created)
            {
                reloadDecal = true;
            }

            // filter on filename changes
            if (e.ChangeType == WatcherChangeTypes.Renamed)
            {
                //update our uri
                var assetHandle = DataModel.Texture.AssetHandle as UriImageHandle;
                if (assetHandle != null)
                {
                    assetHandle.Uri = new Uri(e.FullPath);
                    fileSystemWatcher.Filter = e.Name;
                    RaisePropertyChanged("DecalImagePath");
                }

                reloadDecal = true;
            }

            if (reloadDecal)
            {
                lock (fileWatcherLock)
                {
                    if (fileWatcherTimer == null)
                    {
                        fileWatcherTimer = new Timer(this.ExecuteReloadDecal, null, FILE_WATCHER_DELAY,
                                                 Timeout.Infinite);
                    }
                    else
                    {
                        fileWatcherTimer.Change(FILE_WATCHER_DELAY, Timeout.Infinite);
                    }
                }
            }
        }

        /// <summary>
        /// Execute the reload decal.
        /// </summary>
        /// <param name="state"></param>
        private void ExecuteReloadDecal(object state)
        {
            // try to verify all the changes have been commited to disk 
            bool tryReloadDecal = true;
            try
            {
                // try to open the file - any exceptions indicate the file is still locked
                using (FileStream fs = File.Open(DecalImagePath, FileMode.Open, FileAccess.Read))
                {
                }
            }
            catch (Exception)
            {
                // the file is still locked, try again later
                lock (fileWatcherLock)
                {
                    fileWatcherTimer = new Timer(this.ExecuteReloadDecal, null, FILE_WATCHER_DELAY, Timeout.Infinite);
                }
                tryReloadDecal = false;
            }

            if (!tryReloadDecal) return;

            // reload the texture on the UI thread when a dispatcher is available
            if (this.Dispatcher != null)
            {
                Action action = () =>
                {
                    DecalCommands.RefreshDecalTextureFromDisk.Execute(this, Application.Current.MainWindow);
                };
                this.Dispatcher.BeginInvoke(action);
            }
            else
            {
                DecalCommands.RefreshDecalTextureFromDisk.Execute(this, Application.Current.MainWindow);
            }

            
            lock (fileWatcherLock)
            {
                fileWatcherTimer.Dispose();
                fileWatcherTimer = null;
            }
        }
        #endregion

        /// <summary>
        /// Gets the local rotation value, can be different from the rotation value passed to the constructor
        /// This can occur if we don't know the decal planar rotation if it's been manipulated away from 0/90/180 since render start or undo
        /// </summary>
        private float GetPlanarRotationFromLocalMatrix()
        {
            var dh = GetDecalHelper();
            //get the plane we'll be intersecting, record its Z axis
            Matrix34 plnXform = new Matrix34();
            if (DataModel.DecalCoordinateMapping == TextureCoordinateGenerationEnum.Ortho)
            {
                dh?.GetZNormalMatrix(DataModel, new DummyProgressState(), true, out plnXform);
            }
            if (DataModel.DecalCoordinateMapping == TextureCoordinateGenerationEnum.Cylindrical)
            {
                dh?.GetCylindricalAxisNormalMatrix(DataModel, new DummyProgressState(), true, out plnXform);
            }

            float theDot = Float3.Dot(plnXform.A.Normalize(), Float3.XAxis);
            if (DataModel.DecalCoordinateMapping == TextureCoordinateGenerationEnum.Ortho
                && plnXform.B.Equals(Float3.NegZAxis))
            {
                theDot = Float3.Dot(plnXform.A.Normalize(), Float3.NegXAxis);
            }
            if (DataModel.DecalCoordinateMapping == TextureCoordinateGenerationEnum.Cylindrical)
            {
                theDot = Float3.Dot(plnXform.C.Normalize(), Float3.ZAxis);
            }

            float rotation = (float)Math.Acos(theDot);
            float rotationInDegrees = MathHelpers.RadiansToDegrees(rotation);

            if (plnXform.A.Y < 0)
                return 360f - rotationInDegrees;
            return MathHelpers.RadiansToDegrees(rotation);
        }

        /// <summary>
        /// Gets the cylindrical rotation from local matrix.
        /// </summary>
        /// <returns></returns>
        private float GetCylindricalRotationFromLocalMatrix()
        {
            var dh = GetDecalHelper();
            Matrix34 plnXform = new Matrix34();

            if (dh != null && dh.GetCylindricalAxisNormalMatrix(DataModel, new DummyProgressState(), true, out plnXform))
            {
                float theDot = Float3.Dot(plnXform.A.Normalize(), Float3.XAxis);

                float rotation = (float)Math.Acos(theDot);
                float rotationInDegrees = MathHelpers.RadiansToDegrees(rotation);

                if (!(MathHelpers.FloatingEqual(plnXform.A.Z, 0)) && (plnXform.A.Z > 0))
                    return 360f - rotationInDegrees;
                return MathHelpers.RadiansToDegrees(rotation);
            }
            return 0;
        }

        private Matrix34 rotateDecalMatrix(float degrees, Float3 axis)
        {
            var rotMatrix = Matrix33.Rotation(MathHelpers.DegreesToRadians(degrees), axis);
            var mat = Matrix33.Multiply(DataModel.LocalSpaceProjection.ToMatrix33(), rotMatrix);
            return new Matrix34(mat.A, mat.B, mat.C, DataModel.LocalSpaceProjection.D);

        }

        private void SetupForNewProjection(
            TextureCoordinateGenerationEnum oldMapping,
            TextureCoordinateGenerationEnum newMapping)
        {
            //get current state for prior mode
            var mappingInfo = new MappingInfo(DataModel.LocalSpaceProjection, TileS, TileT, ShiftS, ShiftT, DecalDepth, Rotation);
            if (oldMapping == TextureCoordinateGenerationEnum.Ortho)
                changer.ChangeProperty(DataModel, "PlanarMappingInfo", mappingInfo);
            else if (oldMapping == TextureCoordinateGenerationEnum.Spherical)
                changer.ChangeProperty(DataModel, "SphericalMappingInfo", mappingInfo);
            else if (oldMapping == TextureCoordinateGenerationEnum.Cylindrical)
                changer.ChangeProperty(DataModel, "CylindricalMappingInfo", mappingInfo);
            else if (oldMapping == TextureCoordinateGenerationEnum.MeshLookupTC_0)
                changer.ChangeProperty(DataModel, "UVMappingInfo", mappingInfo);

            //set state for new mode
            if (newMapping == TextureCoordinateGenerationEnum.Ortho
                && DataModel.PlanarMappingInfo.projMtx.IsZero() == false)
            {
                Rotation = DataModel.PlanarMappingInfo.rotation;
                DecalDepth = DataModel.PlanarMappingInfo.depth;
                TileS = DataModel.PlanarMappingInfo.tileS;
                TileT = DataModel.PlanarMappingInfo.tileT;
                ShiftS = DataModel.PlanarMappingInfo.shiftS;
                ShiftT = DataModel.PlanarMappingInfo.shiftT;
                changer.ChangeProperty(DataModel, "LocalSpaceProjection", DataModel.PlanarMappingInfo.projMtx);
                return;
            }

            if (newMapping == TextureCoordinateGenerationEnum.Spherical
                && DataModel.SphericalMappingInfo.projMtx.IsZero() == false)
            {
                Rotation = DataModel.SphericalMappingInfo.rotation;
                DecalDepth = DataModel.SphericalMappingInfo.depth;
                TileS = DataModel.SphericalMappingInfo.tileS;
                TileT = DataModel.SphericalMappingInfo.tileT;
                ShiftS = DataModel.SphericalMappingInfo.shiftS;
                ShiftT = DataModel.SphericalMappingInfo.shiftT;
                changer.ChangeProperty(DataModel, "LocalSpaceProjection", DataModel.SphericalMappingInfo.projMtx);
                return;
            }

            if (newMapping == TextureCoordinateGenerationEnum.Cylindrical
                && DataModel.CylindricalMappingInfo.projMtx.IsZero() == false)
            {
                Rotation = DataModel.CylindricalMappingInfo.rotation;
                DecalDepth = DataModel.CylindricalMappingInfo.depth;
                TileS = DataModel.CylindricalMappingInfo.tileS;
                TileT = DataModel.CylindricalMappingInfo.tileT;
                ShiftS = DataModel.CylindricalMappingInfo.shiftS;
                ShiftT = DataModel.CylindricalMappingInfo.shiftT;
                changer.ChangeProperty(DataModel, "LocalSpaceProjection", DataModel.CylindricalMappingInfo.projMtx);
                return;
            }
            if (newMapping == TextureCoordinateGenerationEnum.MeshLookupTC_0
                 && DataModel.UVMappingInfo.projMtx.IsZero() == false)
            {
                Rotation = DataModel.UVMappingInfo.rotation;
                DecalDepth = DataModel.UVMappingInfo.depth;
                TileS = DataModel.UVMappingInfo.tileS;
                TileT = DataModel.UVMappingInfo.tileT;
                ShiftS = DataModel.UVMappingInfo.shiftS;
                ShiftT = DataModel.UVMappingInfo.shiftT;
                changer.ChangeProperty(DataModel, "LocalSpaceProjection", DataModel.UVMappingInfo.projMtx);
                return;
            }

            //we don't have default states for this configuration, so need to set some reasonble defaults
            var partAABB = GetPartAabb(DataModel.Part.InventoryPart, 0);
            var xform = Matrix34.Translation(partAABB.GetCenter());
            var origXform = DataModel.LocalSpaceProjection;
            xform.a = origXform.a;
            xform.b = origXform.b;
            xform.c = origXform.c;
            DecalDepth = 100;

            if (newMapping == TextureCoordinateGenerationEnum.Ortho
                || oldMapping == TextureCoordinateGenerationEnum.Ortho)
            {
                changer.ChangeProperty(DataModel, "LocalSpaceProjection", xform);
            }
        }

        private void FitWorldProjectionToPart(TextureCoordinateGenerationEnum mapping)
        {
            var partAABB = GetPartAabb(DataModel.Part.InventoryPart, 0);
            Matrix34 DecalXformMtx = Matrix34.Identity;

            if (DataModel.Part != null)
            {
                var partMeshXForm = Matrix34.Identity;
                var xForm = Matrix34.Identity;
                partMeshXForm = DataModel.Part.GetMeshWorldMatrix();
                var maxPartRadius = partAABB.GetMaxEdgeSize();
                xForm = partMeshXForm * Matrix34.Scale(maxPartRadius);

                //if we have an untransformed part, then an untransformed decal should fit the entire part
                if (partMeshXForm.ToMatrix33().IsIdentity())
                {
                    xForm = partMeshXForm * partAABB.GetTransformFromUnitBox();
                }

                var invMtx = FixAnyNullVectorsInScaleMtx(xForm);

                if (mapping == TextureCoordinateGenerationEnum.Cylindrical)
                {
                    //fit to the vertical part of the subhead for height
                    if (partMeshXForm.ToMatrix33().IsIdentity() == false)
                    {
                        //isotropic scaling is present, so bound physical geometry by cutting this dimension in half
                        invMtx.B = invMtx.B * 0.5f;
                    }

                    //scale circumference based on reciporical of magnitude of y-axis, which is a direct scaling, and gives equal height and radii
                    var v1 = invMtx.C; v1 = v1.Normalize();
                    invMtx.C = v1.Scale(invMtx.A.Magnitude());
                }
                else if (mapping == TextureCoordinateGenerationEnum.Spherical)
                {
                    //since all we have is height, figure out what would fit the height of the part / uniform scale of z-relevant-axis
                    var v1 = invMtx.B; v1 = v1.Normalize();
                    invMtx.B = v1.Scale(invMtx.A.Magnitude());
                    v1 = invMtx.C; v1 = v1.Normalize();
                    invMtx.C = v1.Scale(invMtx.A.Magnitude());
                }

                DecalXformMtx = invMtx;

                if (mapping == TextureCoordinateGenerationEnum.Ortho)
                {
                    var z = invMtx.B;
                    invMtx.B = invMtx.C;
                    invMtx.C = z;

                    float originalRatio = invMtx.A.Magnitude() / (float)DecalAspectBeforeMappingChange;          //use same aspect as previous mapping

                    //ensure height does not get bigger
                    var v1 = invMtx.C;
                    v1 = v1.Normalize();
                    var v2 = v1.Scale(originalRatio);
                    invMtx.C = v2;

                    DecalXformMtx = Matrix34.Scale(0.5f) * invMtx;
                }

                DecalXformMtx.D = DataModel.GetWorldMatrix().D;

                //automatically set parameters for these modes so they fit as expected
                if (mapping == TextureCoordinateGenerationEnum.Spherical)
                {
                    TileS = 2.0f / DataModel.TextureOperations.PreScaleS / ImageAspect;                 //spherical projections would not be the expected tile factor, so user is clamped to a fit-to-part automatically
                }
                else if (mapping == TextureCoordinateGenerationEnum.MeshLookupTC_0)
                {
                    TileS = 1.0f / DataModel.TextureOperations.PreScaleS / ImageAspect;
                }
                else
                {
                    TileS = 1.0f / DataModel.TextureOperations.PreScaleS;
                }
                TileT = 1.0f / DataModel.TextureOperations.PreScaleT;
            }
            positionChanger.ChangeWorldPosition(DataModel, DecalXformMtx);
        }
        Matrix34 FixAnyNullVectorsInScaleMtx(Matrix34 matrixIn)
        {
            Matrix34 retMtx = matrixIn;
            if (MathHelpers.FloatingEqual(matrixIn.A.Magnitude(), 0))
            {
                retMtx.A = DataModel.LocalSpaceProjection.A;
            }
            if (MathHelpers.FloatingEqual(matrixIn.B.Magnitude(), 0))
            {
                retMtx.B = DataModel.LocalSpaceProjection.B;
            }
            if (MathHelpers.FloatingEqual(matrixIn.C.Magnitude(), 0))
            {
                retMtx.C = DataModel.LocalSpaceProjection.C;
            }
            return retMtx;
        }

        /// <summary>
        /// Translate the  decal to center, preserving scale
        /// </summary>
        private void CenterOnPart()
        {
            if (DataModel.Part != null)
            {
                var partAABB = GetPartAabb(DataModel.Part.InventoryPart, 0);
                var xform = DataModel.LocalSpaceProjection;

                xform.D = Matrix34.Translation(partAABB.GetCenter()).D;   //apply recentering


                changer.ChangeProperty(DataModel, "LocalSpaceProjection", xform);
            }
        }

        /// <summary>
        /// Returns if second decal on main part
        /// </summary>
        /// <returns></returns>
        public bool MainPartHasMultipleDecals
        {
            get
            {
                if (IsAttachedToPart)
                {

                    var viewContext = mainWindowController.FindVisibleViewportViewContext();
                    if (viewContext == null)
                        return false;

                    var animationCurrents = viewContext.GetService<IAnimationCurrents>();

                    var modelSet = animationCurrents.CurrentModelSet;
                    if (modelSet == null)
                        return false;
                    var currentSet = modelSet.Decals.ToList();
                    if (currentSet.Count <= 1)
                        return false;
                    foreach (var m in currentSet)
                    {
                        if (DataModel != m && DataModel.Part == m.Part)
                            return true;
                    }
                }
                return false;

            }

        }

        public IDecalHelpers GetDecalHelper()
        {
            var viewContext = mainWindowController.FindVisibleViewportViewContext();

            if (viewContext == null)
                return null;

            return viewContext.GetService<IDecalHelpers>();
        }

        /// <summary>
        /// returns the cylindrical mapping projection radius as a per c++ BE2
        /// </summary>
        public float GetCylindricalMappingProjectionRadius()
        {
            return GetCylindricalMappingProjectionMatrix().C.Magnitude();
        }

        /// <summary>
        /// returns the cylindrical mapping projection height as a per c++ BE2
        /// </summary>
        public float GetCylindricalMappingProjectionHeight()
        {
            return GetCylindricalMappingProjectionMatrix().B.Magnitude();
        }

        /// <summary>
        /// calculates the scratch transform matrix as per c++ BE2
        /// </summary>
        public Matrix34 GetCylindricalMappingProjectionMatrix()
        {
            var currentXForm = DataModel.GetWorldMatrix();

            return
                Matrix34.Translation(0.0f, -0.5f, 0.0f) *
                Matrix34.Scale(new Float3(0.5f, DataModel.ProjectionMappingHeight, 0.5f)) *
                currentXForm;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a folder.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is folder; otherwise, <c>false</c>.
        /// </value>
        public bool IsFolder { get; set; }
    }
}
