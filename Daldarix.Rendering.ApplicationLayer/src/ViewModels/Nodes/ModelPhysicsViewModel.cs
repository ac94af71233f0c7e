/*
 * Exposes the vehicle (CarPhysics) settings, vehicle presets, physics path points and the vehicle
 * setup wizard of a model instance to the UI. Every car setter follows the same path:
 * GetCarPhysicsToModify clones the current UserPhysics, one field of the clone is changed, and the
 * clone is handed to SetPhysicsTo, so the live physics object is never edited in place. When the
 * data model reports a new UserPhysics, DataModel_PropertyChanged re-raises change notifications
 * for every dependent property and then runs ValidateVehicleSetup, which drops the selected preset
 * back to the first "none" entry once the values no longer match it. Opening the wizard saves the
 * current selecting mode and selection, and its Closed handler restores them, so the two calls
 * must stay paired.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Daldarix.Common.Animation.Physics.Interfaces;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Graphics.Physics;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Animation.Physics.Manage;
using Daldarix.LocalizationResources.NodePropertiesResources;
using Daldarix.Presentation.BasicControls;
using Daldarix.UI.Commands;
using Daldarix.UI.Physics.VehicleSetupWizard;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using ICommand = System.Windows.Input.ICommand;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Base;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
    /// <summary>
    /// Every car property reads through DataModel.UserPhysics at call time instead of caching
    /// values, which is why one UserPhysics change notification is enough to refresh all of them.
    /// </summary>
    public class ModelPhysicsViewModel : PhysicsViewModel<IModelInstanceDataModel>, IModelPhysicsViewModel
    {
        /// <summary>
        /// Services below are used only by the wizard, path point and selection code in this class;
        /// the base class receives the rest from the constructor.
        /// </summary>
        private readonly IMainWindowProvider _mainWindowProvider;
        private readonly IVehicleBuildingManager _vehicleBuildingManager;
        private readonly ISelectingMode _selectingMode;
        private readonly DocumentViewModel _documentViewModel;
        private readonly IMainWindowViewModel _mainWindowViewModel;
        private readonly INotifications _notifications;
        /// <summary>
        /// Selecting mode saved by ShowVehicleWizard and written back by VehicleSetupWizardClosed.
        /// </summary>
        private SelectingModes _previousSelectingMode;
        /// <summary>
        /// Selection saved when the wizard opens and passed back to SetSelectedItems when it
        /// closes; it starts as an empty list so a restore before any save clears the selection.
        /// </summary>
        private IList _previousSelectedItems = new ArrayList();
        /// <summary>
        /// Number of path points BuildDefaultPhysicsPathPoints creates when Behavior is switched to
        /// Path on a model with no points.
        /// </summary>
        public const int NumDefaultPhysicsPathPoints = 3;
        /// <summary>
        /// Spacing in world units between those default points, so with 3 points they sit at 0, 20
        /// and 40 units from the model.
        /// </summary>
        public const float DistBwPhysicsPathPoints = 20f;

        /// <summary>
        /// Hands the shared services to the base view model and keeps the wizard, selection and
        /// notification services for this class's own use.
        /// </summary>
        public ModelPhysicsViewModel(ICurrentViewportContextProvider currentViewportContextProvider, IUiChanger changer,
            IProjectPackageDataStoreProvider projectPackageDataStoreProvider, IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
            IUiPositionChanger positionChanger, IAnimationAssetAccessor animationAssetAccessor, IAnimationDataProvider animationDataProvider, IComposerProductSettings composerProductSettings,
            IPhysicsManager physicsManager, IDeveloperSettings developerSettings, IUserSettings userSettings,
            IMainWindowProvider mainWindowProvider,
            IVehicleBuildingManager vehicleBuildingManager,
            ISelectingMode selectingMode,
            DocumentViewModel documentViewModel,
            IMainWindowViewModel mainWindowViewModel,
            INotifications notifications)
            : base(changer, projectPackageDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings, positionChanger, animationAssetAccessor, developerSettings, composerProductSettings, animationDataProvider, physicsManager)
        {
            _mainWindowProvider = mainWindowProvider;
            _vehicleBuildingManager = vehicleBuildingManager;
            _selectingMode = selectingMode;
            _documentViewModel = documentViewModel;
            _mainWindowViewModel = mainWindowViewModel;
            _notifications = notifications;
        }

        private bool _vehicleSetupWizardActive;
        /// <summary>
        /// Raises a change notification on every assignment, even when the value is unchanged.
        /// </summary>
        public bool VehicleSetupWizardActive
        {
            get { return _vehicleSetupWizardActive; }
            set
            {
                // Set to true by ShowVehicleWizard and back to false by VehicleSetupWizardClosed.
                _vehicleSetupWizardActive = value;
                RaisePropertyChanged("VehicleSetupWizardActive");
            }
        }

        /// <summary>
        /// A model instance is treated as never lying beneath a simulated object, so this is fixed
        /// at false.
        /// </summary>
        public override bool IsDescendantOfSimulatedObject => false;

        // Check if any part of the model is a simulated physics object
        public override bool IsAncestorOfSimulatedObject => DataModel.Parts.Any(PhysicsHelpers.IsSimulatedObject);

        #region CarPhysics

        /// <summary>
        /// Reads 0 when the physics is not a CarPhysics; writes are ignored in that case because
        /// GetCarPhysicsToModify returns null.
        /// </summary>
        public float Acceleration
        {
            get => (DataModel.UserPhysics as CarPhysics)?.Acceleration ?? 0;
            set 
            { 
                var cp = GetCarPhysicsToModify();
                // The FloatingEqual check skips SetPhysicsTo when the value has not really
                // changed, so a slider echoing the same value does not produce a new physics
                // object.
                if (cp == null || MathHelpers.FloatingEqual(cp.Acceleration, value)) return;
                cp.Acceleration = value;
                // The modified clone, not the current object, is passed on; SetPhysicsTo is the
                // only route by which the change reaches the data model.
                SetPhysicsTo(cp);
            }
        }

        public float EnginePeakTorque
        {
            get => (DataModel.UserPhysics as CarPhysics)?.EnginePeakTorque ?? 0;
            set 
            {
                var cp = GetCarPhysicsToModify();
                if (cp == null || MathHelpers.FloatingEqual(cp.EnginePeakTorque, value)) return;
                cp.EnginePeakTorque = value;
                SetPhysicsTo(cp);
            }
        }

        /// <summary>
        /// The UI name EngineRPM maps to CarPhysics.EngineRpm; the notification list in
        /// DataModel_PropertyChanged must use the UI name.
        /// </summary>
        public float EngineRPM
        {
            get => (DataModel.UserPhysics as CarPhysics)?.EngineRpm ?? 0;
            set 
            {
                var cp = GetCarPhysicsToModify(); 
                if (cp == null || MathHelpers.FloatingEqual(cp.EngineRpm, value)) return;
                cp.EngineRpm = value;
                SetPhysicsTo(cp);
            }

        }

        /// <summary>
        /// The UI works on a 0 to 1 value while CarPhysics stores friction between 0 and 4; the
        /// getter maps the stored value down with Range and the setter maps it back up with Lerp
        /// over the same bounds.
        /// </summary>
        public float WheelFriction // expose normalized
        {
            get
            {
                var carPhysics = DataModel.UserPhysics as CarPhysics;
                return carPhysics != null ? MathHelpers.Range(carPhysics.WheelFriction, 0f, 4f) : 0;
            }
            set
            {
                // The conversion happens before the equality check, so the comparison is made in
                // stored units, not in the 0 to 1 UI units.
                var friction = MathHelpers.Lerp(0f, 4f, value);
                var cp = GetCarPhysicsToModify();
                if (cp == null || MathHelpers.FloatingEqual(cp.WheelFriction, friction)) return;
                cp.WheelFriction = friction;
                SetPhysicsTo(cp);
            }
        }

        /// <summary>
        /// Same normalized scheme as WheelFriction, but with stored bounds of 0.25 to 100, so
        /// changing either pair of bounds here must be mirrored in both getter and setter.
        /// </summary>
        public float WheelDampingRate // expose normalized
        {
            get
            {
                var carPhysics = DataModel.UserPhysics as CarPhysics;
                return carPhysics != null ? MathHelpers.Range(carPhysics.WheelDampingRate, 0.25f, 100f) : 0;
            }
            set
            {
                var dampingRate = MathHelpers.Lerp(0.25f, 100f, value);
                var cp = GetCarPhysicsToModify();
                if (cp == null || MathHelpers.FloatingEqual(cp.WheelDampingRate, dampingRate)) return;
                cp.WheelDampingRate = dampingRate;
                SetPhysicsTo(cp);
            }
        }
        
        public float MaxSteerAngleInDegrees
        {
            get => (DataModel.UserPhysics as CarPhysics)?.MaxSteerAngleInDegrees ?? 0;
            set 
            {
                var cp = GetCarPhysicsToModify();
                if (cp == null || MathHelpers.FloatingEqual(cp.MaxSteerAngleInDegrees, value)) return;
                cp.MaxSteerAngleInDegrees = value;
                SetPhysicsTo(cp);
            }
        }

        /// <summary>
        /// Normalized over stored bounds 0 to 0.9; RearWheelsRideHeight uses the identical bounds,
        /// and the two must be kept in step.
        /// </summary>
        public float FrontWheelsRideHeight
        {
            get
            {
                var carPhysics = DataModel.UserPhysics as CarPhysics;
                return carPhysics != null ? MathHelpers.Range(carPhysics.FrontWheelsRideHeight, 0f, 0.9f) : 0;
            }
            set
            {
                float rideHeight = MathHelpers.Lerp(0f, 0.9f, value);
                var cp = GetCarPhysicsToModify();
                if (cp == null || MathHelpers.FloatingEqual(cp.FrontWheelsRideHeight, rideHeight)) return;
                cp.FrontWheelsRideHeight = rideHeight;
                SetPhysicsTo(cp);
            }
        }

        public float RearWheelsRideHeight
        {
            get
            {
                var carPhysics = DataModel.UserPhysics as CarPhysics;
                return carPhysics != null ? MathHelpers.Range(carPhysics.RearWheelsRideHeight, 0f, 0.9f) : 0;
            }
            set
            {
                var rideHeight = MathHelpers.Lerp(0f, 0.9f, value);
                var cp = GetCarPhysicsToModify();
                if (cp == null || MathHelpers.FloatingEqual(cp.RearWheelsRideHeight, rideHeight)) return;
                cp.RearWheelsRideHeight = rideHeight;
                SetPhysicsTo(cp);
            }
        }

        public float SuspensionSpringMaxDroopDist
        {
            get => (DataModel.UserPhysics as CarPhysics)?.SuspensionSpringMaxDroopDist ?? 0;
            set
            {
                var cp = GetCarPhysicsToModify();
                if (cp == null || MathHelpers.FloatingEqual(cp.SuspensionSpringMaxDroopDist, value)) return;
                cp.SuspensionSpringMaxDroopDist = value;
                SetPhysicsTo(cp);
            }
        }

        public float SuspensionSpringMaxCompressionDist
        {
            get => (DataModel.UserPhysics as CarPhysics)?.SuspensionSpringMaxCompressionDist ?? 0;
            set
            {
                var cp = GetCarPhysicsToModify();
                if (cp == null || MathHelpers.FloatingEqual(cp.SuspensionSpringMaxCompressionDist, value)) return;
                cp.SuspensionSpringMaxCompressionDist = value;
                SetPhysicsTo(cp);
            }
        }

        /// <summary>
        /// A missing CarPhysics yields a null comparison, which "== true" turns into false.
        /// </summary>
        public bool StopOnLastPathPoint
        {
            get => (DataModel.UserPhysics as CarPhysics)?.StopOnLastPathPoint == true;
            set
            {
                var cp = GetCarPhysicsToModify();
                if (cp == null || cp.StopOnLastPathPoint == value) return;
                cp.StopOnLastPathPoint = value;
                SetPhysicsTo(cp);
            }
        }

        /// <summary>
        /// Normalized over stored bounds 1 to 15, read through an "is" check and a cast instead of
        /// "as".
        /// </summary>
        public float TargetReachCheckRange
        {
            get
            {
                return (DataModel.UserPhysics is CarPhysics) ? MathHelpers.Range(((CarPhysics)DataModel.UserPhysics).TargetReachCheckRange, 1f, 15f) : 0;
            }
            set
            {
                var checkRange = MathHelpers.Lerp(1f, 15f, value);
                var cp = GetCarPhysicsToModify();
                // Unlike the other float setters this compares against float.Epsilon, so only
                // practically identical values are skipped and any other difference is written.
                if (cp == null || Math.Abs(cp.TargetReachCheckRange - checkRange) < float.Epsilon) return;
                cp.TargetReachCheckRange = checkRange;
                SetPhysicsTo(cp);
            }
        }

        /// <summary>
        /// The fallback when the physics is not a car is Rear here and for BrakeWheels, but Both
        /// for SteerWheels.
        /// </summary>
        public WheelAssignment DriveWheels
        {
            get => (DataModel.UserPhysics as CarPhysics)?.DriveWheels ?? WheelAssignment.Rear;
            set
            {
                var cp = GetCarPhysicsToModify();
                if (cp == null || cp.DriveWheels == value) return;
                cp.DriveWheels = value;
                SetPhysicsTo(cp);
            }
        }

        public WheelAssignment BrakeWheels
        {
            get => (DataModel.UserPhysics as CarPhysics)?.BrakeWheels ?? WheelAssignment.Rear;
            set
            {
                var cp = GetCarPhysicsToModify();
                if (cp == null || cp.BrakeWheels == value) return;
                cp.BrakeWheels = value;
                SetPhysicsTo(cp);
            }
        }

        public WheelAssignment SteerWheels
        {
            get => (DataModel.UserPhysics as CarPhysics)?.SteerWheels ?? WheelAssignment.Both;
            set
            {
                var cp = GetCarPhysicsToModify();
                if (cp == null || cp.SteerWheels == value) return;
                cp.SteerWheels = value;
                SetPhysicsTo(cp);
            }
        }

        /// <summary>
        /// Choices offered to the wheel assignment selectors; a new array is built on every read.
        /// </summary>
        public IEnumerable<WheelAssignment> AllWheelAssignments
        {
            get
            {
                return new[] { WheelAssignment.Front, WheelAssignment.Rear, WheelAssignment.Both };
            }
        }

        /// <summary>
        /// Besides storing the behavior, switching to Path seeds the model with default path points
        /// when it has none.
        /// </summary>
        public AutoDrivingBehavior Behavior
        {
            get => (DataModel.UserPhysics as CarPhysics)?.Behavior ?? AutoDrivingBehavior.Straight;
            set
            {
                var cp = GetCarPhysicsToModify();
                if (cp == null || cp.Behavior == value) return;
                cp.Behavior = value;
                // The physics is replaced before the points are built, so the new behavior is
                // stored even if building points fails.
                SetPhysicsTo(cp);
            
                // The check uses DataModel.PathPoints, while the points themselves are added to
                // the instance mapped through the animation data provider.
                if (value == AutoDrivingBehavior.Path && !DataModel.PathPoints.Any())
                {
                    // With the constants, three points are created 20 units apart starting at the
                    // model's ground position.
                    BuildDefaultPhysicsPathPoints(NumDefaultPhysicsPathPoints, DistBwPhysicsPathPoints);
                }

            }
        }

        public float CamberAngleFrontWheels
        {
            get => (DataModel.UserPhysics as CarPhysics)?.CamberAngleFrontWheels ?? 0;
            set
            {
                var cp = GetCarPhysicsToModify();
                if (cp == null || MathHelpers.FloatingEqual(cp.CamberAngleFrontWheels, value)) return;
                cp.CamberAngleFrontWheels = value;
                SetPhysicsTo(cp);
            }
        }

        public float CamberAngleRearWheels
        {
            get => (DataModel.UserPhysics as CarPhysics)?.CamberAngleRearWheels ?? 0;
            set
            {
                var cp = GetCarPhysicsToModify();
                if (cp == null || MathHelpers.FloatingEqual(cp.CamberAngleRearWheels, value)) return;
                cp.CamberAngleRearWheels = value;
                SetPhysicsTo(cp);
            }
        }

        /// <summary>
        /// Returns null whenever the data model is missing or its physics is not a CarPhysics,
        /// which is the single condition under which every car setter does nothing.
        /// </summary>
        private CarPhysics GetCarPhysicsToModify()
        {
            if (!(DataModel?.UserPhysics is CarPhysics))
                return null;
            // Cloning keeps the current UserPhysics untouched, so the data model only changes when
            // the clone is passed to SetPhysicsTo.
            return (CarPhysics)DataModel.UserPhysics.Clone();
        }
        #endregion

        #region View Visibility

        /// <summary>
        /// Turn-specific fields are shown only for a car whose behavior is Turn; any other physics
        /// type collapses them.
        /// </summary>
        public Visibility TurnBehaviorPropertyVisibility
        {
            get
            {
                if (!(DataModel.UserPhysics is CarPhysics carPhysics) || carPhysics.Behavior != AutoDrivingBehavior.Turn)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Path-specific fields, such as the path point commands, are shown only for a car whose
        /// behavior is Path.
        /// </summary>
        public Visibility PathBehaviorPropertyVisibility
        {
            get
            {
                if (!(DataModel.UserPhysics is CarPhysics carPhysics) || carPhysics.Behavior != AutoDrivingBehavior.Path)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
         
        /// <summary>
        /// Collapses all car fields unless the current physics is a CarPhysics.
        /// </summary>
        public Visibility CarPropertyVisibility
        {
            get
            {
                if (!(DataModel.UserPhysics is CarPhysics))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        #endregion

        #region VehiclePreset
        // currently selected preset
        private VehiclePreset _selectedVehiclePreset;
        /// <summary>
        /// Lazily defaults to the first preset, the "none" entry, so a fresh view model shows no
        /// preset selected.
        /// </summary>
        public VehiclePreset SelectedVehiclePreset
        {
            get => _selectedVehiclePreset ?? (_selectedVehiclePreset = AllVehiclePresets.First());
            set
            {
                // Presets are compared by reference, which works because every selection comes
                // from the single cached AllVehiclePresets list.
                if (_selectedVehiclePreset == value) return;
                // The field is assigned before ApplyVehicleSetup so that, if the resulting physics
                // change reaches ValidateVehicleSetup, the check runs against the newly selected
                // preset rather than the old one.
                _selectedVehiclePreset = value;
                // For the "none" preset Setup is null and ApplyVehicleSetup returns at once, so
                // selecting none keeps the current physics values.
                ApplyVehicleSetup(value.Setup);
                RaiseThisPropertyChanged("SelectedVehiclePreset");
            }
        }


        // all known vehicle presets
        private IEnumerable<VehiclePreset> _allVehiclePresets;
        /// <summary>
        /// Built once per view model and then reused, which keeps the reference comparisons in
        /// SelectedVehiclePreset and ValidateVehicleSetup valid.
        /// </summary>
        public IEnumerable<VehiclePreset> AllVehiclePresets
        {
            get { return _allVehiclePresets ?? (_allVehiclePresets = CreateVehiclePresets());}
        }

        /// <summary>
        /// The order matters: SelectedVehiclePreset and ValidateVehicleSetup both treat the first
        /// entry as "none", so it has to stay first. The remaining entries carry a full
        /// VehicleSetup each and differ mainly in mass, acceleration, torque, RPM, driven wheels,
        /// ride heights and suspension limits.
        /// </summary>
        private static IEnumerable<VehiclePreset> CreateVehiclePresets()
        {
            return new[]
            {
                new VehiclePreset
                {
                    // Display names come from localized resources, so only the Setup values, not
                    // the names, identify a preset's physics.
                    Name = NodePropertiesResource.MNV_Vehicle_No_Preset_Selected,
                    Setup = null
                    // no setup because the None preset should not be associated with any setup values
                },
                new VehiclePreset()
                {
                    Name = NodePropertiesResource.MNV_Vehicle_Preset_Sports_Car,
                    Setup = new VehicleSetup()
                    {
                        Mass = 800,
                        Acceleration = 1,
                        PeakTorque = 800,
                        Rpm = 8000,
                        DriveWheels = WheelAssignment.Rear,
                        BrakeWheels = WheelAssignment.Both,
                        SteerWheels = WheelAssignment.Front,
                        MaxSteerAngle = 60.0f,
                        WheelFriction = 0.5f,
                        WheelDampingRate = 0.05f,
                        FrontWheelsHeight = 0.01f,
                        RearWheelsHeight = 0.01f,
                        MaxCompression = 1f,
                        MaxDroop = 0.3f,
                        FrontWheelsCamberAngle = -2,
                        RearWheelsCamberAngle = -2
                    }
                },
                new VehiclePreset
                {
                    Name = NodePropertiesResource.MNV_Vehicle_Preset_Compact_Car,
                    Setup = new VehicleSetup()
                    {
                        Mass = 1000,
                        Acceleration = 0.3f,
                        PeakTorque = 300,
                        Rpm = 5000,
                        DriveWheels = WheelAssignment.Rear,
                        BrakeWheels = WheelAssignment.Both,
                        SteerWheels = WheelAssignment.Front,
                        MaxSteerAngle = 60.0f,
                        WheelFriction = 0.5f,
                        WheelDampingRate = 0.05f,
                        FrontWheelsHeight = 0.01f,
                        RearWheelsHeight = 0.02f,
                        MaxCompression = 0.25f,
                        MaxDroop = 0.3f,
                        FrontWheelsCamberAngle = 0,
                        RearWheelsCamberAngle = 0
                    }
                },
                new VehiclePreset()
                {
                    Name = NodePropertiesResource.MNV_Vehicle_Preset_Intermediate_Car,
                    Setup = new VehicleSetup()
                    {
                        Mass = 1200,
                        Acceleration = 0.5f,
                        PeakTorque = 400,
                        Rpm = 6000,
                        DriveWheels = WheelAssignment.Rear,
                        BrakeWheels = WheelAssignment.Both,
                        SteerWheels = WheelAssignment.Front,
                        MaxSteerAngle = 60.0f,
                        WheelFriction = 0.5f,
                        WheelDampingRate = 0.05f,
                        FrontWheelsHeight = 0.02f,
                        RearWheelsHeight = 0.02f,
                        MaxCompression = 0.25f,
                        MaxDroop = 0.25f,
                        FrontWheelsCamberAngle = 0,
                        RearWheelsCamberAngle = 0
                    }
                },
                new VehiclePreset
                {
                    Name = NodePropertiesResource.MNV_Vehicle_Preset_Small_SUV,
                    Setup = new VehicleSetup()
                    {
                        Mass = 1300,
                        Acceleration = 0.4f,
                        PeakTorque = 500,
                        Rpm = 5000,
                        DriveWheels = WheelAssignment.Both,
                        BrakeWheels = WheelAssignment.Both,
                        SteerWheels = WheelAssignment.Front,
                        MaxSteerAngle = 60.0f,
                        WheelFriction = 0.5f,
                        WheelDampingRate = 0.05f,
                        FrontWheelsHeight = 0.01f,
                        RearWheelsHeight = 0.01f,
                        MaxCompression = 0.5f,
                        MaxDroop = 0.3f,
                        FrontWheelsCamberAngle = 0,
                        RearWheelsCamberAngle = 0
                    }
                },
                new VehiclePreset
                {
                    Name = NodePropertiesResource.MNV_Vehicle_Preset_Large_SUV,
                    Setup = new VehicleSetup()
                    {
                        Mass = 1600,
                        Acceleration = 0.3f,
                        PeakTorque = 800,
                        Rpm = 5000,
                        DriveWheels = WheelAssignment.Both,
                        BrakeWheels = WheelAssignment.Both,
                        SteerWheels = WheelAssignment.Front,
                        MaxSteerAngle = 60.0f,
                        WheelFriction = 0.5f,
                        WheelDampingRate = 0.05f,
                        FrontWheelsHeight = 0.02f,
                        RearWheelsHeight = 0.02f,
                        MaxCompression = 0.65f,
                        MaxDroop = 0.65f,
                        FrontWheelsCamberAngle = 0,
                        RearWheelsCamberAngle = 0
                    }
                },
                new VehiclePreset
                {
                    Name = NodePropertiesResource.MNV_Vehicle_Preset_Van,
                    Setup = new VehicleSetup()
                    {
                        Mass = 1800,
                        Acceleration = 0.3f,
                        PeakTorque = 600,
                        Rpm = 4000,
                        DriveWheels = WheelAssignment.Rear,
                        BrakeWheels = WheelAssignment.Both,
                        SteerWheels = WheelAssignment.Front,
                        MaxSteerAngle = 60.0f,
                        WheelFriction = 0.5f,
                        WheelDampingRate = 0.05f,
                        FrontWheelsHeight = 0.02f,
                        RearWheelsHeight = 0.02f,
                        MaxCompression = 0.4f,
                        MaxDroop = 0.4f,
                        FrontWheelsCamberAngle = 0,
                        RearWheelsCamberAngle = 0
                    }
                },
                new VehiclePreset()
                {
                    Name = NodePropertiesResource.MNV_Vehicle_Pickup,
                    Setup = new VehicleSetup()
                    {
                        Mass = 1800,
                        Acceleration = 0.8f,
                        PeakTorque = 600,
                        Rpm = 6000,
                        DriveWheels = WheelAssignment.Both,
                        BrakeWheels = WheelAssignment.Both,
                        SteerWheels = WheelAssignment.Front,
                        MaxSteerAngle = 60.0f,
                        WheelFriction = 0.5f,
                        WheelDampingRate = 0.05f,
                        FrontWheelsHeight = 0.05f,
                        RearWheelsHeight = 0.03f,
                        MaxCompression = 0.76f,
                        MaxDroop = 10f,
                        FrontWheelsCamberAngle = 0,
                        RearWheelsCamberAngle = 0
                    }
                }
            };
        }

        /// <summary>
        /// Set the physics object to match the given setup.
        /// All the supplemental vehicle's data that isn't in the vehicle setup is maintained.
        /// </summary>
        private void ApplyVehicleSetup(VehicleSetup vs)
        {
            // A null setup means the "none" preset, which carries no values to apply.
            if (vs == null) return;
            var cp = GetCarPhysicsToModify();
            // A non-car physics object has nothing these values could be written to, so presets
            // are ignored for it.
            if (cp == null) return;
            // The setup values are copied into the clone, leaving its other car fields such as
            // behavior as they were.
            vs.ToCarPhysics(cp);
            SetPhysicsTo(cp);
        }

        /// <summary>
        /// Check if the current configuration still matches the active preset and clear the preset if it doesn't.
        /// </summary>
        private void ValidateVehicleSetup()
        {
            // With "none" selected there is nothing to compare, so the check stops here; the
            // comparison is by reference against the cached first entry.
            if (SelectedVehiclePreset == AllVehiclePresets.First()) return; // special 'none' signifies no match
            var vs = VehicleSetup.FromCarPhysics((DataModel?.UserPhysics as CarPhysics));
            // Each value is compared with a tolerance of 0.001, so tiny float drift from round
            // trips through the normalized sliders does not clear the preset.
            if (!SelectedVehiclePreset.Setup.EqualTo(vs, 0.001f))
            {
                // the current settings don't match the preset anymore
                SelectedVehiclePreset = AllVehiclePresets.First(); // none
            }
        }
        #endregion

        /// <summary>
        /// Reacts only to a replaced UserPhysics; since every car property reads from that object,
        /// all of them, the visibility flags and the base class physics fields are re-announced
        /// together. A new bound property must be added to this list or the UI will keep showing a
        /// stale value.
        /// </summary>
        public override void DataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "UserPhysics")
            {
                RaisePropertyChanged("CollisionType");
                RaisePropertyChanged("PhysicsType");
                RaisePropertyChanged("Mass");
                RaisePropertyChanged("StaticFriction");
                RaisePropertyChanged("DynamicFriction");
                RaisePropertyChanged("Restitution");

                RaisePropertyChanged("CommonPropertyVisibility");
                RaisePropertyChanged("PhysicsPropertyVisibility");
                RaisePropertyChanged("RigidPropertyVisibility");
                RaisePropertyChanged("CarPropertyVisibility");

                RaisePropertyChanged("TurnBehaviorPropertyVisibility");
                RaisePropertyChanged("PathBehaviorPropertyVisibility");

                RaisePropertyChanged("WheelDampingRate");
                RaisePropertyChanged("SuspensionSpringMaxCompressionDist");
                RaisePropertyChanged("SuspensionSpringMaxDroopDist");
                RaisePropertyChanged("EnginePeakTorque");
                RaisePropertyChanged("EngineRPM");
                RaisePropertyChanged("RearWheelsRideHeight");
                RaisePropertyChanged("FrontWheelsRideHeight");
                RaisePropertyChanged("WheelFriction");
                RaisePropertyChanged("DriveWheels");
                RaisePropertyChanged("BrakeWheels");
                RaisePropertyChanged("SteerWheels");
                RaisePropertyChanged("MaxSteerAngleInDegrees");
                RaisePropertyChanged("Acceleration");
                RaisePropertyChanged("StopOnLastPathPoint");
                RaisePropertyChanged("TargetReachCheckRange");
                RaisePropertyChanged("Behavior");
                RaisePropertyChanged("CamberAngleFrontWheels");
                RaisePropertyChanged("CamberAngleRearWheels");
                // Runs last, after all properties report the new values, so a manual edit that no
                // longer matches the preset leaves the preset display showing none.
                ValidateVehicleSetup();
            }
        }

        /// <summary>
        /// Only additions and removals of parts clear the cached collider; other collection actions
        /// such as replace, move or reset leave it in place.
        /// </summary>
        public void PartsCollectionChanged(object sender, NotifyCollectionChangedEventArgsEx e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove)
            {
                ClearCacheCollider();
            }
        }

        /// <summary>
        /// Places numPathPoints points on the ground plane in a straight line along the model's
        /// horizontal facing direction, each added through the changer as a separate reference.
        /// </summary>
        private void BuildDefaultPhysicsPathPoints(int numPathPoints, float distBetweenPathPoint)
        {
            // Points are attached to the instance returned by the animation data provider, not
            // directly to DataModel.
            var modelInstance = _animationDataProvider.GetMappedDataModelAnimationToDocument<IModelInstanceDataModel>(DataModel);

            var worldM = modelInstance.GetWorldMatrix();

            // The direction is the negated third column of the world matrix with its height set to
            // zero and then normalized, so the line stays level regardless of the model's pitch.
            var inDir = new Float3(-worldM.c.x, 0.0f, -worldM.c.z).Normalize();

            // Point i lands at i times the spacing along that direction from the model's position
            // with y = 0; with 3 points and spacing 20, offsets are 0, 20 and 40. Names are
            // numbered from 1.
            for (int i = 0; i < numPathPoints; ++i)
            {
                var pp = new PhysicsPointDataModel()
                {
                    Name = modelInstance.Name + " Path Pt #" + (i + 1),
                    Position = Matrix34.Translation((float) i * inDir * distBetweenPathPoint
                                                    + new Float3(worldM.d.x, 0.0f, worldM.d.z))
                };

                changer.AddReference(modelInstance, "PathPoints", pp);
            }
        }

        /// <summary>
        /// Car and null physics do not use the per-part cached collider data, so they are left
        /// alone.
        /// </summary>
        protected override void ClearCacheCollider()
        {
            if (DataModel == null) return;

            if (DataModel.UserPhysics is NullUserPhysics || DataModel.UserPhysics is CarPhysics)
            {
                return;
            }

            // we need to clear the cached collision geometry, since it may have changed
            foreach(IPartInstanceDataModel partInstance in DataModel.Parts)
                partInstance.ColliderData = null;
        }

        private ICommand createPathPointCommand;
        /// <summary>
        /// Created on first read and reused; it has no CanExecute condition, so it is always
        /// enabled.
        /// </summary>
        public ICommand CreatePathPointCommand
        {
            get
            {
                if (createPathPointCommand == null)
                {
                    createPathPointCommand = new RelayCommand(param => CreateNewPathPoint());
                }

                return createPathPointCommand;
            }
        }

        /// <summary>
        /// Adds one path point, choosing its position from how many points already exist, and names
        /// it with the next number in sequence.
        /// </summary>
        private void CreateNewPathPoint()
        {
            var modelInstance = _animationDataProvider.GetMappedDataModelAnimationToDocument<IModelInstanceDataModel>(DataModel);

            var numPathPoints = modelInstance.PathPoints.Count();
            var pp = new PhysicsPointDataModel()
            {
                Name = modelInstance.Name + " Path Pt #" + (numPathPoints+1)
            };

            var worldM = modelInstance.GetWorldMatrix();

            // Same level facing direction as the default path points, used only when exactly one
            // point exists.
            var inDir = new Float3(-worldM.c.x, 0.0f, -worldM.c.z).Normalize();

            // With no points, the first one is placed at the model's position dropped to y = 0.
            if (numPathPoints == 0)
            {
                pp.Position = Matrix34.Translation(worldM.d.x, 0.0f, worldM.d.z);
            }
            else if (numPathPoints == 1)
            {
                // With one point, the new one goes 5 units from the first point along the model's
                // facing direction.
                var fp = modelInstance.PathPoints.First().GetWorldMatrix();
                pp.Position = Matrix34.Translation(fp.d + inDir * 5.0f);
            }
            else
            {
                // With two or more, the path is extended 5 units beyond the last point along the
                // line from the second-last to the last; for example points at (0,0,0) and
                // (0,0,10) give a new point at (0,0,15).
                var p0 = modelInstance.PathPoints.ElementAt(numPathPoints-2).GetWorldMatrix();
                var p1 = modelInstance.PathPoints.ElementAt(numPathPoints-1).GetWorldMatrix();
                var dir = Float3.FromTo(p0.d, p1.d).Normalize();
                pp.Position = Matrix34.Translation(p1.d + dir * 5.0f);
            }

            // Added through the changer, the same route DeletePathPoint uses for removal.
            changer.AddReference(modelInstance, "PathPoints", pp);
        }

        private ICommand deletePathPointCommand;
        /// <summary>
        /// Enabled only while more than one path point exists, so the path can never be emptied
        /// through this command.
        /// </summary>
        public ICommand DeletePathPointCommand
        {
            get
            {
                if (deletePathPointCommand == null)
                {
                    deletePathPointCommand = new RelayCommand(param => DeletePathPoint(), param => DataModel.PathPoints.Count() > 1);
                }

                return deletePathPointCommand;
            }
        }

        /// <summary>
        /// Always removes the last point, and repeats the more-than-one check on the mapped
        /// instance in case it differs from DataModel.
        /// </summary>
        private void DeletePathPoint()
        {
            var modelInstance = _animationDataProvider.GetMappedDataModelAnimationToDocument<IModelInstanceDataModel>(DataModel);

            if (modelInstance.PathPoints.Count() > 1)
            {
                changer.RemoveReference(modelInstance, "PathPoints", modelInstance.PathPoints.Last());
            }
        }

        private ICommand _showVehicleWizardCommand;

        /// <summary>
        /// Fills the setup view model of the visible viewport with a fresh setup data model for
        /// this model, then shows the wizard as a modeless window owned by the main window.
        /// </summary>
        private void ShowVehicleWizard(object obj)
        {
            var pvsmvm = currentViewportContextProvider.FindVisibleViewportViewContext().Get<PhysicsVehicleSetupViewModel>();
            var physicsVehicleSetupDataModel = new PhysicsVehicleSetupDataModel()
            {
                Model = DataModel,
                VehicleBuildingManager = _vehicleBuildingManager,
                Notifications = _notifications
            };
            pvsmvm.DataModel = physicsVehicleSetupDataModel;
            // The wizard starts with the vehicle builder orientation saved in the current physics.
            pvsmvm.CurrentVehicleBuilderOrientation = DataModel.UserPhysics.AutomaticModeVehicleBuilderOrientation;

            var vehicleSetupWizard = new VehicleSetupWizard
            {
                DataContext = pvsmvm,
                DoNotShowWelcomeScreenAgain = pvsmvm.DoNotShowWelcomeScreenAgain,
                PhysicsVehicleSetupDataModel = pvsmvm.DataModel
            };
            // Initialize runs before Show, after the data context and setup model have been
            // assigned.
            vehicleSetupWizard.Initialize();
            // With no main window provider, Owner is set to null and the wizard is not tied to the
            // main window.
            vehicleSetupWizard.Owner = _mainWindowProvider?.MainWindow;
            vehicleSetupWizard.Show();

            // Subscribed after Show; the handler unsubscribes itself so each wizard instance
            // triggers the restore exactly once.
            vehicleSetupWizard.Closed += VehicleSetupWizardClosed;
            VehicleSetupWizardActive = true;

            // Show returns immediately, so the editor stays usable; scene selection is suspended
            // by switching the mode to None and clearing the selection, after saving both for the
            // Closed handler.
            _previousSelectingMode = _selectingMode.CurrentMode;
            _selectingMode.CurrentMode = SelectingModes.None;
            _previousSelectedItems = _documentViewModel.SelectedItems;
            _documentViewModel.SetSelectedItems(new ArrayList());
        }

        /// <summary>
        /// Undoes what ShowVehicleWizard changed: clears the active flag, restores the saved
        /// selecting mode and selection, then opens the physics manager if it is closed and may be
        /// opened.
        /// </summary>
        private void VehicleSetupWizardClosed(object sender, EventArgs e)
        {
            var vehicleSetupWizard = (VehicleSetupWizard)sender;
            // Removing the handler stops the closed wizard from holding a reference to this view
            // model through its event.
            vehicleSetupWizard.Closed -= VehicleSetupWizardClosed;
            VehicleSetupWizardActive = false;

            _selectingMode.CurrentMode = _previousSelectingMode;
            _documentViewModel.SetSelectedItems(_previousSelectedItems);

            // The physics manager is opened only when it is not already open and its command
            // allows it in the current state.
            if (!_mainWindowViewModel.PhysicsManagerOpen && AnimationCommands.ShowPhysicsManager.CanExecute(this, null))
            {
                AnimationCommands.ShowPhysicsManager.Execute(this, null);
            }
        }

        /// <summary>
        /// Lazily created and reused; the command parameter is passed to ShowVehicleWizard, which
        /// does not use it.
        /// </summary>
        public ICommand ShowVehicleWizardCommand =>
            _showVehicleWizardCommand ?? (_showVehicleWizardCommand = new RelayCommand(ShowVehicleWizard));

        /// <summary>
        /// False when there is no vehicle building manager, and otherwise whatever the manager
        /// reports for this model.
        /// </summary>
        public bool IsVehicleSetupCompleted => _vehicleBuildingManager?.IsVehicleSetupCompleted(DataModel) == true;
    }
}
