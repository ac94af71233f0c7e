/*
 * Wraps a light data model for the WPF interface. Each bindable property reads straight from the
 * model, and writes go through the changer's ChangeProperty or, for world and aim-target matrices,
 * through positionChanger, never by assigning model fields directly. The DataModel setter moves a
 * PropertyChanged subscription onto the new model. LightDataModelPropertyChanged moves model
 * notifications onto the dispatcher thread and re-raises them under the view-model property names
 * that depend on them. The positional and directional intensity ceilings rise whenever a larger
 * intensity is set or loaded. The aiming properties convert between the degrees shown and the
 * radians held in AimableManipulationData, which is constrained before it is written back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Common.Project.Base;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.Helpers;
using Daldarix.LorbeTra.Manipulate.Camera;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.UI.Commands;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
    [SuppressMessage("ReSharper", "IdentifierTypo")]
    [Obfuscation(Exclude = true)]
    public class LightViewModel : AnimatableViewModel<ILightDataModel>, ILightViewModel
    {
        /// <summary>
        /// Result of the most recent IESProfilePath read; ShowIESProfilePath returns it, so it
        /// matches the model only as of that read.
        /// </summary>
        private bool showIESProfilePath;
        private readonly IProjectAssetAcquisitionManager projectAssetAcquisitionManager;
        /// <summary>
        /// Created on the first read of LockCommand and reused after that.
        /// </summary>
        private RelayCommand lockCommand;
        /// <summary>
        /// Upper range for the positional intensity control; starts at 100000 and is raised by the
        /// DataModel and PositionalIntensity setters when a larger intensity appears.
        /// </summary>
        private float positionalIntensityMax = 100000;
        /// <summary>
        /// Upper range for the directional intensity control; starts at 10 and follows the same
        /// raising rule as the positional one.
        /// </summary>
        private float directionalIntensityMax = 10;

        /// <summary>
        /// Hands every service except the asset acquisition manager to the base class; note that
        /// the base constructor takes the data store provider before the viewport context provider,
        /// so the argument order differs from this signature.
        /// </summary>
        public LightViewModel(IUiChanger changer, ICurrentViewportContextProvider currentViewportContextProvider,
                              IProjectPackageDataStoreProvider projectDataStoreProvider,
                              IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
                              IUserSettings userSettings, IComposerProductSettings productSettings,
                              IAnimationAssetAccessor animationAssetAccessor, IUiPositionChanger positionChanger,
                              IDeveloperSettings developerSettings, FollowableViewModelProvider followableViewModelProvider,
                              IProjectAssetAcquisitionManager projectAssetAcquisitionManager)
            : base(changer, projectDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue,
                   userSettings, positionChanger, animationAssetAccessor, developerSettings, followableViewModelProvider, productSettings)
        {
            this.projectAssetAcquisitionManager = projectAssetAcquisitionManager;

            SetModelTreeType();
        }

        /// <summary>
        /// Swapping the model moves the PropertyChanged handler, so only the current model feeds
        /// notifications here, and widens the intensity ceilings to fit the incoming model's
        /// values.
        /// </summary>
        public override ILightDataModel DataModel
        {
            get { return base.DataModel; }
            set
            {
                // Unsubscribes from the outgoing model first, or its later changes would still
                // reach this view model; the explicit cast throws InvalidCastException if a model
                // does not implement INotifyPropertyChanged.
                if (DataModel != null)
                    ((INotifyPropertyChanged)DataModel).PropertyChanged -= LightDataModelPropertyChanged;
                
                base.DataModel = value;
                
                if (DataModel != null)
                {
                    ((INotifyPropertyChanged)DataModel).PropertyChanged += LightDataModelPropertyChanged;

                    // These reads already see the new model. Example: a model loaded with
                    // DirectionalIntensity 25 raises DirectionalIntensityMax from 10 to 25, while
                    // a value of 8 leaves the ceiling at 10.
                    if (DirectionalIntensity > DirectionalIntensityMax)
                        DirectionalIntensityMax = DirectionalIntensity;
                    
                    // Same rule for positional intensity, whose ceiling starts at 100000; a
                    // ceiling raised by an earlier model is not lowered for a later one.
                    if (PositionalIntensity > PositionalIntensityMax)
                        PositionalIntensityMax = PositionalIntensity;
                }
            }
        }

        /// <summary>
        /// A light node never reports itself as a container.
        /// </summary>
        public bool IsAFolder
        {
            get { return false; }
        }

        /// <summary>
        /// IsDefaultIESProfile looks for this file name inside the stored profile path.
        /// </summary>
        public static string DefaultIESProfileName
        {
            get { return "Default Visualize Profile.ies"; }
        }

        private bool IsDefaultIESProfile
        {
            // Substring match, so a path in any folder that contains this name counts as the
            // default. It would throw on a null path, which IESProfilePath rules out by checking
            // for an empty path before calling it.
            get { return DataModel.IesProfileAssetHandlePath.Contains(DefaultIESProfileName); }
        }


        /// <summary>
        /// Indicates that the currently selected light is a cylinder area light.
        /// </summary>
        [SuppressMessage("ReSharper", "CollectionNeverUpdated.Global")]
        public bool IsCylinderLight
        {
            // Each shape flag also requires LightType to be Area, so switching to another type
            // clears every shape flag while AreaLightShape itself keeps its stored value.
            get { return LightType == LightTypes.Area && AreaLightShape == AreaLightShapes.Cylinder; }
        }

        /// <summary>
        /// Indicates that the currently selected light is a directional light.
        /// </summary>
        public bool IsDirectionalLight
        {
            get { return LightType == LightTypes.Directional; }
        }

        /// <summary>
        /// Indicates that the currently selected light is of type disc area light.
        /// </summary>
        public bool IsDiscLight
        {
            get { return LightType == LightTypes.Area && AreaLightShape == AreaLightShapes.Disc; }
        }

        /// <summary>
        /// Indicates that the currently selected light is of type sphere area light.
        /// </summary>
        public bool IsPointLight
        {
            get { return LightType == LightTypes.Area && AreaLightShape == AreaLightShapes.Sphere; }
        }

        /// <summary>
        /// Indicates that the currently selected light is of type rectangle area light.
        /// </summary>
        public bool IsRectangleLight
        {
            get { return LightType == LightTypes.Area && AreaLightShape == AreaLightShapes.Rectangle; }
        }

        /// <summary>
        /// Indicates that the currently selected light is a spotlight.
        /// </summary>
        public bool IsSpotLight
        {
            get { return LightType == LightTypes.Spot; }
        }

        /// <summary>
        /// Returns true if the Light Type supports geometry attachments
        /// </summary>
        public bool LightTypeSupportsGeometry
        {
            // Only Area and Spot qualify; any other type, such as Directional or IESProfile,
            // returns false.
            get { return LightType == LightTypes.Area || LightType == LightTypes.Spot; }
        }

        /// <summary>
        /// Returns true if the light type supports twist
        /// </summary>
        public bool LightTypeSupportsTransformTwist
        {
            get
            {
                //exclude point
                return IsCylinderLight || IsRectangleLight;
            }
        }

        /// <summary>
        /// The type of Light that this Light VM encapsulates.    
        /// </summary>
        public LightTypes LightType
        {
            get { return DataModel.LightType; }
            set
            {
                // Setting the current type again returns early, so no command is recorded.
                if (value == DataModel.LightType)
                    return;

                // The shape fix, the type change and any default profile load all run inside one
                // composite command, opened by the changer and closed when the using block
                // disposes it.
                using (changer.BeginCompositeCommand())
                {
                    // special case munging: area light with "Mesh" shape doesn't really make much sense to us,
                    // so if we transition to area light, and the shape is currently mesh; toggle the shape back
                    // down to Rectangle
                    if (value == LightTypes.Area && this.AreaLightShape == AreaLightShapes.None)
                        changer.ChangeProperty(DataModel, "AreaLightShape", AreaLightShapes.Rectangle);

                    // The shape is written before the type, so by the time the LightType change is
                    // reported the area shape is already valid.
                    changer.ChangeProperty(DataModel, "LightType", value);

                    // Fires when switching to IESProfile while IESProfilePath reads empty, which
                    // covers a missing path, a file not on disk and the default profile. It also
                    // needs the routed command to report that it can execute with a null target.
                    if (value == LightTypes.IESProfile && string.IsNullOrEmpty(IESProfilePath) && LightCommands.LoadDefaultIesProfile.CanExecute(null, null))
                        LightCommands.LoadDefaultIesProfile.Execute(null, null);
                }
            }
        }

        /// <summary>
        /// The shape of the light.
        /// </summary>
        public AreaLightShapes AreaLightShape
        {
            get { return DataModel.AreaLightShape; }
            set
            {
                // Equal shapes return early, so no command is recorded.
                if (value == DataModel.AreaLightShape)
                    return;
                
                changer.ChangeProperty(DataModel, "AreaLightShape", value);
            }
        }

        /// <summary>
        /// The Color or Tint of the light.
        /// </summary>
        public Color Color
        {
            // The model stores a Color3, and ToMediaColor and ToColor3 convert each way. The
            // equality test runs on the converted value, so a colour that round-trips to the
            // stored one records nothing.
            get { return DataModel.Color.ToMediaColor(); }
            set
            {
                Color3 valueColor = value.ToColor3();

                if (valueColor == DataModel.Color)
                    return;

                changer.ChangeProperty(DataModel, "Color", valueColor);
                // Color, ColorTemperature and PositionalIntensity queue a thumbnail rebuild; the
                // size, shape and directional intensity setters do not.
                QueueRebuildThumbnail(true);
            }
        }

        /// <summary>
        /// The color temperature of the light being represented.
        /// </summary>
        public double ColorTemperature
        {
            get { return DataModel.ColorTemperature; }
            set
            {
                // The double from the binding is narrowed to float, the model's type, before
                // MathHelpers.FloatingEqual compares it, so a value that differs only beyond float
                // precision counts as unchanged.
                if (MathHelpers.FloatingEqual((float) value, DataModel.ColorTemperature))
                    return;

                changer.ChangeProperty(DataModel, "ColorTemperature", (float) value);
                QueueRebuildThumbnail(true);
            }
        }

        /// <summary>
        /// The "size" of an area light which is dependent upon the shape. Sphere size is the diameter, Rectangle size is the length of a side,
        /// Disc size is the diameter.
        /// </summary>
        public double AreaLightSize
        {
            get { return DataModel.AreaLightSize; }
            set
            {
                if (MathHelpers.FloatingEqual((float) value, DataModel.AreaLightSize))
                    return;

                changer.ChangeProperty(DataModel, "AreaLightSize", (float) value);
            }
        }

        /// <summary>
        /// Follows the same pattern as AreaLightSize: a double for binding, narrowed to float, and
        /// skipped when FloatingEqual matches the stored field. Width, length, cylinder length and
        /// cylinder radius are each separate model fields.
        /// </summary>
        public double AreaLightWidth
        {
            get { return DataModel.AreaLightWidth; }
            set
            {
                if (MathHelpers.FloatingEqual((float) value, DataModel.AreaLightWidth))
                    return;

                changer.ChangeProperty(DataModel, "AreaLightWidth", (float) value);
            }
        }

        public double AreaLightLength
        {
            get { return DataModel.AreaLightLength; }
            set
            {
                if (MathHelpers.FloatingEqual((float) value, DataModel.AreaLightLength))
                    return;

                changer.ChangeProperty(DataModel, "AreaLightLength", (float) value);
            }
        }

        public double AreaLightLengthCylinder
        {
            get { return DataModel.AreaLightLengthCylinder; }
            set
            {
                if (MathHelpers.FloatingEqual((float) value, DataModel.AreaLightLengthCylinder))
                    return;

                changer.ChangeProperty(DataModel, "AreaLightLengthCylinder", (float) value);
            }
        }

        public double AreaLightRadiusCylinder
        {
            get { return DataModel.AreaLightRadiusCylinder; }
            set
            {
                if (MathHelpers.FloatingEqual((float) value, DataModel.AreaLightRadiusCylinder))
                    return;

                changer.ChangeProperty(DataModel, "AreaLightRadiusCylinder", (float) value);
            }
        }

        /// <summary>
        /// LightTypeModes yields these four types in this order. The LightType setter does not
        /// check against this list.
        /// </summary>
        private static List<LightTypes> lightTypesModes = new List<LightTypes>()
                                                          {
                                                              LightTypes.Area,
                                                              LightTypes.Directional,
                                                              LightTypes.Spot,
                                                              LightTypes.IESProfile
                                                          };


        /// <summary>
        /// Provides a collection of <see cref="LightTypes"/>'s that the UI can expose to the user for selection.
        /// </summary>
        public static IEnumerable<LightTypes> LightTypeModes
        {
            get { return lightTypesModes; }
        }

        /// <summary>
        /// Leaves out AreaLightShapes.None, which the LightType setter replaces with Rectangle when
        /// a light becomes an area light.
        /// </summary>
        private static List<AreaLightShapes> areaLightShapesList = new List<AreaLightShapes>()
                                                                   {AreaLightShapes.Sphere,
                                                                    AreaLightShapes.Rectangle,
                                                                    AreaLightShapes.Cylinder,
                                                                    AreaLightShapes.Disc};

        /// <summary>
        /// Provides a collection of <see cref="AreaLightShapes"/> that the UI can expose to the user for selection.
        /// </summary>
        public static IEnumerable<AreaLightShapes> AreaLightShapesList
        {
            get { return areaLightShapesList; }
        }

        public float PositionalIntensity
        {
            get { return DataModel.PositionalIntensity; }
            set
            {
                if (MathHelpers.FloatingEqual(value, DataModel.PositionalIntensity))
                    return;

                // The model is written before the ceiling is checked. Example: typing 150000
                // stores it and then lifts PositionalIntensityMax from 100000 to 150000, so the
                // control's range can show it.
                changer.ChangeProperty(DataModel, "PositionalIntensity", value);
                if (value > PositionalIntensityMax)
                    PositionalIntensityMax = value;

                QueueRebuildThumbnail(true);
            }
        }

        public float PositionalIntensityMax
        {
            get { return positionalIntensityMax; }
            set
            {
                // The public setter can also lower the ceiling; nothing here compares the new
                // ceiling with the current intensity.
                if (MathHelpers.FloatingEqual(value, positionalIntensityMax))
                    return;

                positionalIntensityMax = value;
                RaiseThisPropertyChanged();
            }
        }

        public float DirectionalIntensity
        {
            get { return DataModel.DirectionalIntensity; }
            set
            {
                if (MathHelpers.FloatingEqual(value, DataModel.DirectionalIntensity))
                    return;

                // Unlike PositionalIntensity, this setter queues no thumbnail rebuild; the ceiling
                // logic matches, starting from 10.
                changer.ChangeProperty(DataModel, "DirectionalIntensity", value);
                if (value > DirectionalIntensityMax)
                    DirectionalIntensityMax = value;
            }
        }

        public float DirectionalIntensityMax
        {

            get { return directionalIntensityMax; }
            set
            {
                if (MathHelpers.FloatingEqual(value, directionalIntensityMax))
                    return;

                directionalIntensityMax = value;
                RaiseThisPropertyChanged();
            }
        }

        public float SpotLightFalloff
        {
            // falloff is 1 - minAngle as a percentage of the maxAngle
            // minAngle = (1 - falloff) * maxAngle
            get { return 1 - DataModel.SpotLightMinAngle/DataModel.SpotLightMaxAngle; }
            // Uses the stored max angle. Example: max 0.8 rad and min 0.6 rad read as a falloff of
            // 1 - 0.75 = 0.25, and setting a falloff of 0.5 writes a min of 0.4. A falloff of 0
            // makes min equal to max, and 1 makes min 0. A later max angle change keeps the stored
            // min, so the falloff read back changes. With a max of 0 the getter's float division
            // gives NaN or infinity rather than an exception.
            set
            {
                float minAngle = (1 - value)*DataModel.SpotLightMaxAngle;
                changer.ChangeProperty(DataModel, "SpotLightMinAngle", minAngle);
            }
        }

        public float SpotLightMaxAngle
        {
            // The model holds radians and the interface shows degrees; for example, 0.5236 rad
            // reads as about 30, and setting 30 writes about 0.5236 back.
            get
            {
                // convert radians to degrees
                return DataModel.SpotLightMaxAngle/(float) Math.PI*180;
            }
            set
            {
                float valueInRadians = value*(float) Math.PI/180;
                changer.ChangeProperty(DataModel, "SpotLightMaxAngle", valueInRadians);
            }
        }

        public bool ShadowEnabled
        {
            get { return DataModel.ShadowEnabled; }
            // ShadowEnabled, Active and Visible write without an equality check, so setting the
            // same value still goes through ChangeProperty.
            set { changer.ChangeProperty(DataModel, "ShadowEnabled", value); }
        }

        public bool Active
        {
            get { return DataModel.Active; }
            set { changer.ChangeProperty(DataModel, "Active", value); }
        }

        public bool Visible
        {
            get { return DataModel.Visible; }
            set { changer.ChangeProperty(DataModel, "Visible", value); }
        }

        #region explorer display props

        public string GroupType
        {
            // Every light node returns the same fixed group label.
            get { return NODE_TYPE_NAME; }
        }

        private const string NODE_TYPE_NAME = "Light";

        #endregion

        #region components

        public bool SceneTabLightFollowExpanded
        {
            // Panel expansion states live in the injected user settings, not on the model, so
            // every light view model that shares that settings object shows the same state.
            get { return userSettings.SceneTabLightFollowExpanded; }
            set { userSettings.SceneTabLightFollowExpanded = value; }
        }

        public bool SceneTabLightTransformExpanded
        {
            get { return userSettings.SceneTabLightTransformExpanded; }
            set { userSettings.SceneTabLightTransformExpanded = value; }
        }

        public bool SceneTabLightPreviewOptionsExpanded
        {
            get { return userSettings.SceneTabLightPreviewOptionsExpanded; }
            set { userSettings.SceneTabLightPreviewOptionsExpanded = value; }
        }

        public string IESProfilePath
        {
            get
            {
                // Must run on the dispatcher thread: VerifyAccess throws on any other thread, and
                // this getter checks the file system and raises a notification.
                if (Dispatcher != null)
                    Dispatcher.VerifyAccess();

                // Each call also recomputes showIESProfilePath and raises ShowIESProfilePath. The
                // gate here is AssetHandle, so a light without an asset handle reads empty even
                // when a profile path is stored.
                if (DataModel == null || DataModel.AssetHandle == null)
                {
                    showIESProfilePath = false;
                    RaisePropertyChanged("ShowIESProfilePath");
                    return string.Empty;
                }

                string profileAssetHandlePath = DataModel.IesProfileAssetHandlePath;

                // A path whose file is no longer on disk reads as empty, although the model keeps
                // it.
                if (string.IsNullOrEmpty(profileAssetHandlePath) || !System.IO.File.Exists(profileAssetHandlePath))
                {
                    showIESProfilePath = false;
                    RaisePropertyChanged("ShowIESProfilePath");
                    return string.Empty;
                }

                // The default profile also reads as empty. Example: any path containing Default
                // Visualize Profile.ies returns an empty string and hides the path.
                if (IsDefaultIESProfile)
                {
                    showIESProfilePath = false;
                    RaisePropertyChanged("ShowIESProfilePath");
                    return string.Empty;
                }

                showIESProfilePath = true;
                RaisePropertyChanged("ShowIESProfilePath");
                return profileAssetHandlePath;
            }
            set
            {
                // Compares with the raw model path, not with the filtered getter result. Writing
                // back the empty string the getter returned for a hidden path therefore replaces
                // the stored path.
                if (string.Equals(value, DataModel.IesProfileAssetHandlePath))
                    return;

                changer.ChangeProperty(DataModel, "IesProfileAssetHandlePath", value);
            }
        }

        public bool ShowIESProfilePath
        {
            get { return showIESProfilePath; }
        }

        public LightTabTabItem CurrentLightTabTabItem
        {
            // The selected tab is kept in user settings, like the expansion states, rather than on
            // the model.
            get { return userSettings.SelectedLightTabTabItem; }
            set { userSettings.SelectedLightTabTabItem = value; }
        }

        #endregion

        #region Models

        public float GroundHeight
        {
            get
            {
                // Height is the y of the matrix's translation d. The setter keeps x, z and the
                // rotation, and passes the whole matrix through positionChanger.
                Matrix34 worldMatrix = DataModel.GetWorldMatrix();
                return worldMatrix.d.y;
            }
            set
            {
                Matrix34 worldMatrix = DataModel.GetWorldMatrix();
                worldMatrix.d.y = value;
                positionChanger.ChangeWorldPosition(DataModel, worldMatrix);
            }
        }

        public float GroundDistance
        {
            get
            {
                Matrix34 worldMatrix = DataModel.GetWorldMatrix();
                Matrix34 aimTargetMatrix = DataModel.GetAimTargetMatrix();
                // Measures horizontal distance only, in the x-z plane, ignoring height. Example: a
                // light at (3, 10, 4) with its target at the origin reads 5.
                Float2 vectorBetweenCameraAndTarget = new Float2(worldMatrix.d.x - aimTargetMatrix.d.x, worldMatrix.d.z - aimTargetMatrix.d.z);
                return vectorBetweenCameraAndTarget.Magnitude();
            }
            set
            {
                Matrix34 worldMatrix = DataModel.GetWorldMatrix();
                Matrix34 aimTargetMatrix = DataModel.GetAimTargetMatrix();
                Float2 vectorBetweenCameraAndTarget = new Float2(worldMatrix.d.x - aimTargetMatrix.d.x, worldMatrix.d.z - aimTargetMatrix.d.z);
                float distance = vectorBetweenCameraAndTarget.Magnitude();

                // Below 0.0005 the offset has no usable direction, so the x axis stands in with a
                // distance of 1 to avoid dividing by a near-zero value.
                if (distance < 0.0005f)
                {
                    vectorBetweenCameraAndTarget = Float2.XAxis;
                    distance = 1;
                }

                // Scaling the offset keeps its direction. Continuing the example, setting 10 gives
                // scaleFactor 10/5 - 1 = 1 and adds (3, 4), moving the light to (6, 10, 8), which
                // is 10 from the target horizontally with the height unchanged.
                float scaleFactor = (value / distance) - 1;
                worldMatrix.d.x += (scaleFactor * vectorBetweenCameraAndTarget.x);
                worldMatrix.d.z += (scaleFactor * vectorBetweenCameraAndTarget.y);
                positionChanger.ChangeWorldPosition(DataModel, worldMatrix);
            }
        }

        public float FocusHeight
        {
            get
            {
                // Mirrors GroundHeight but for the aim target, written through
                // ChangeAimTargetPosition so the light's own matrix stays as it is.
                Matrix34 aimTargetMatrix = DataModel.GetAimTargetMatrix();
                return aimTargetMatrix.d.y;
            }
            set
            {
                Matrix34 aimTargetMatrix = DataModel.GetAimTargetMatrix();
                aimTargetMatrix.d.y = value;
                positionChanger.ChangeAimTargetPosition(DataModel, aimTargetMatrix);
            }
        }

        public float DistanceToFocalPlane
        {
            get
            {
                // Full 3D distance between light and target, unlike the horizontal GroundDistance.
                // The setter replaces Distance in fresh aimable data and writes it through the
                // same constrain-then-write path as the angles.
                return Float3.Distance(DataModel.GetWorldMatrix().d, DataModel.GetAimTargetMatrix().d);
            }
            set
            {
                AimableManipulationData manipulationData = new AimableManipulationData();
                manipulationData.FromAimableData(DataModel);

                manipulationData.Distance = value;
                WriteAimableManipulationData(manipulationData);
            }
        }

        public float Azimuth
        {
            // Radians in AimableManipulationData are shown as degrees. Each angle setter reads
            // fresh data from the model, changes one angle and writes all of it back; for example,
            // 90 becomes about 1.5708 rad.
            get { return (float)(GetAimableManipulationData().Azimuth * 180 / Math.PI); }
            set
            {
                AimableManipulationData manipulationData = GetAimableManipulationData();
                manipulationData.Azimuth = (float)(value * Math.PI / 180);
                WriteAimableManipulationData(manipulationData);
            }
        }

        public float Incline
        {
            get { return (float)(GetAimableManipulationData().Incline * 180 / Math.PI); }
            set
            {
                AimableManipulationData manipulationData = GetAimableManipulationData();
                manipulationData.Incline = (float)(value * Math.PI / 180);
                WriteAimableManipulationData(manipulationData);
            }
        }

        public float Twist
        {
            get { return (float)(GetAimableManipulationData().Twist * 180 / Math.PI); }
            set
            {
                AimableManipulationData manipulationData = GetAimableManipulationData();
                manipulationData.Twist = (float)(value * Math.PI / 180);
                WriteAimableManipulationData(manipulationData);
            }
        }

        /// <summary>
        /// Sets the model tree type of this object
        /// </summary>
        public void SetModelTreeType()
        {
            ModelTreeType = Common.Base.Types.ModelTreeType.Light;
        }


        public ICommand LockCommand
        {
            get
            {
                // Built lazily once. The command ignores its parameter and flips IsLocked on each
                // execution.
                if (lockCommand == null)
                {
                    lockCommand = new RelayCommand((param) => { IsLocked = !IsLocked; });
                }
                return lockCommand;
            }
        }

        private void LightDataModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Model events can arrive on any thread. Off the dispatcher thread, the handler queues
            // itself again with BeginInvoke, passing the same sender and arguments, and returns,
            // so the mapping below runs on the dispatcher thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Common.Base.General.PropertyChangedDelegate(LightDataModelPropertyChanged), sender, e);
                return;
            }
            if (Dispatcher != null)
                Dispatcher.VerifyAccess();

            // Moving the light or its target changes every derived aiming value, so all seven are
            // raised together.
            if (e.PropertyName == "Position" || e.PropertyName == "Target")
            {
                RaisePropertyChanged("GroundHeight");
                RaisePropertyChanged("GroundDistance");
                RaisePropertyChanged("FocusHeight");
                RaisePropertyChanged("Azimuth");
                RaisePropertyChanged("Incline");
                RaisePropertyChanged("Twist");
                RaisePropertyChanged("DistanceToFocalPlane");
            }
            else if (e.PropertyName == "SpotLightMinAngle")
                RaisePropertyChanged("SpotLightFalloff");
            else if (e.PropertyName == "LightType" || e.PropertyName == "AreaLightShape")
            {
                // A change to either the type or the shape can flip any flag computed from them,
                // so both share this full set of notifications.
                RaisePropertyChanged("LightType");
                RaisePropertyChanged("LightTypeSupportsGeometry");
                RaisePropertyChanged("LightTypeSupportsTransformTwist");
                RaisePropertyChanged("AreaLightShape");
                RaisePropertyChanged("IsRectangleLight");
                RaisePropertyChanged("IsCylinderLight");
                RaisePropertyChanged("IsSpotLight");
                RaisePropertyChanged("IsDirectionalLight");
                RaisePropertyChanged("IsDiscLight");
                RaisePropertyChanged("IsPointLight");
            }
            else if (e.PropertyName == "AssetHandle")
                RaisePropertyChanged("IESProfilePath");
            else
            {
                // Other model names are re-raised unchanged, which matches properties exposed here
                // under the same name, such as Color, Active or SpotLightMaxAngle. An AssetHandle
                // change instead re-raises IESProfilePath, because that getter depends on it.
                RaisePropertyChanged(e.PropertyName);
            }
        }

        private AimableManipulationData GetAimableManipulationData()
        {
            // Builds a new snapshot of the model's aiming state on each call, so edits to it reach
            // the model only through WriteAimableManipulationData.
            AimableManipulationData manipulationData = new AimableManipulationData();
            manipulationData.FromAimableData(DataModel);
            return manipulationData;
        }


        private void WriteAimableManipulationData(AimableManipulationData aimableManipulationData)
        {
            // Constrains before writing, so a value typed in the interface is adjusted by
            // ConstrainToSettings before WriteToAimable pushes it to the model through both
            // changers.
            aimableManipulationData.ConstrainToSettings();
            aimableManipulationData.WriteToAimable(DataModel, positionChanger, changer);
        }

        private void FlipForIES()
        {
            Matrix34 directionAndPosition = DataModel.Position;
            Matrix34 directionQuaternion = directionAndPosition.Invert();
            directionQuaternion.D = DataModel.Position.D;

            Matrix34 noobTarget = DataModel.Target;
            Float3 fromTargetToPosition = Float3.Subtract(noobTarget.D, directionAndPosition.D);
            Float3 flippedTargetPosition = noobTarget.D.Subtract(fromTargetToPosition.Scale(2));
            noobTarget.D = flippedTargetPosition;
            changer.ChangeProperty(DataModel, "Target", noobTarget);
        }

        #endregion
    }
}
