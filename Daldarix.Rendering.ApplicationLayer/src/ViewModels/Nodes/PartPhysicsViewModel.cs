/*
 * Adapts the physics view model to part instances. It offers only None, Static and Dynamic as body
 * types. It decides whether a part lies inside a simulated object by checking its model and
 * walking its parent chain, and whether it lies above one by searching its child parts. When
 * UserPhysics is replaced, it raises change notifications for the properties that depend on it.
 * Clearing the collider cache covers the part and all its recursive child parts. The vehicle-setup
 * members are plain stored auto-properties with no logic of their own.
 */
#nullable enable

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.Animation.Physics.Interfaces;
using Daldarix.Common.Animation.Physics.Manage;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Graphics.Physics;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Common.Project;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;

public class PartPhysicsViewModel : PhysicsViewModel<IPartInstanceDataModel>, IPartPhysicsViewModel
{
    /// <summary>
    /// Narrower than the base list, which returns every enum value: Car is left out, so a part
    /// cannot be switched to car physics through this list.
    /// </summary>
    public override IEnumerable<PhysicsTypeEnum> AllPhysicsTypes
    {
        get
        {
            return
            [
                PhysicsTypeEnum.None,
                PhysicsTypeEnum.Static,
                PhysicsTypeEnum.Dynamic
            ];
        }
    }

    public PartPhysicsViewModel(
        ICurrentViewportContextProvider currentViewportContextProvider,
        IUiChanger changer,
        IProjectPackageDataStoreProvider projectPackageDataStoreProvider,
        IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
        IUiPositionChanger positionChanger,
        IAnimationAssetAccessor animationAssetAccessor,
        IAnimationDataProvider animationDataProvider, IComposerProductSettings composerProductSettings,
        IPhysicsManager physicsManager, IDeveloperSettings developerSettings, IUserSettings userSettings) : base(
        changer, projectPackageDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings,
        positionChanger, animationAssetAccessor, developerSettings, composerProductSettings, animationDataProvider,
        physicsManager)
    {
    }
    
    /// <summary>
    /// These vehicle values are stored as given, and their setters raise no change notification.
    /// </summary>
    public float Acceleration { get; set; }
    public IEnumerable<AutoDrivingBehavior> AllBehaviorTypes { get; set; }
    public IEnumerable<VehiclePreset> AllVehiclePresets { get; set; }
    public IEnumerable<WheelAssignment> AllWheelAssignments { get; set; }
    public AutoDrivingBehavior Behavior { get; set; }
    public WheelAssignment BrakeWheels { get; set; }
    public float CamberAngleFrontWheels { get; set; }
    public float CamberAngleRearWheels { get; set; }
    public ICommand CreatePathPointCommand { get; set; }
    public ICommand DeletePathPointCommand { get; set; }
    public WheelAssignment DriveWheels { get; set; }
    public float EnginePeakTorque { get; set; }
    public float EngineRPM { get; set; }
    public float FrontWheelsRideHeight { get; set; }
    public bool IsVehicleSetupCompleted { get; set; }
    public bool MaxSteerAngleInDegrees { get; set; }
    public Visibility PathBehaviorPropertyVisibility { get; set; }
    public float RearWheelsRideHeight { get; set; }
    public VehiclePreset SelectedVehiclePreset { get; set; }
    public ICommand ShowVehicleWizardCommand { get; set; }
    public WheelAssignment SteerWheels { get; set; }
    public bool StopOnLastPathPoint { get; set; }
    public float SuspensionSpringMaxCompressionDist { get; set; }
    public float SuspensionSpringMaxDroopDist { get; set; }
    public float TargetReachCheckRange { get; set; }
    public float WheelDampingRate { get; set; }
    public float WheelFriction { get; set; }

    public bool VehicleSetupWizardActive { get; set; }

    public override bool IsDescendantOfSimulatedObject
    {
        get
        {
            // The part's own model is checked first, then each ancestor in turn; the first
            // simulated one ends the search.
            if (PhysicsHelpers.IsSimulatedObject(DataModel.Model))
            {
                return true;
            }

            // Ancestors that are not part instances become null through the as cast and are still
            // passed to IsSimulatedObject.
            for (IPositionableDataModel parent = DataModel.Parent; parent != null; parent = parent.Parent)
            {
                if (PhysicsHelpers.IsSimulatedObject(parent as IPartInstanceDataModel))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// True as soon as any part returned by FindAllRecursiveChildParts is simulated; Any stops at
    /// the first match.
    /// </summary>
    public override bool IsAncestorOfSimulatedObject => DataModel.FindAllRecursiveChildParts()
                                                                 .Any(PhysicsHelpers.IsSimulatedObject);

    public override void DataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // A new UserPhysics object can change every value derived from it. Each setter in the base
        // class submits its edit as a whole UserPhysics replacement, so this one name refreshes
        // all of the dependent bindings together.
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
        }
    }

    protected override void ClearCacheCollider()
    {
        // In the base PhysicsType setter this runs before SetPhysicsTo, so it sees the old
        // physics. For example, switching from None to Static returns here without clearing
        // anything.
        if (DataModel == null || DataModel.UserPhysics is NullUserPhysics)
        {
            return;
        }

        // Drops the cached collider data on the part and on every descendant part.
        foreach (IPartInstanceDataModel partInstanceDataModel in DataModel.FindAllRecursiveChildPartsAndSelf())
        {
            partInstanceDataModel.ColliderData = null;
        }
    }
}
