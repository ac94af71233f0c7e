/*
 * Exposes a node's UserPhysics object as bindable properties: body type, collision source,
 * material values and visibility flags. Every edit follows one path. A new or cloned UserPhysics
 * is changed, then handed to SetPhysicsTo. SetPhysicsTo asks the animation data provider for the
 * mapped model and submits a UserPhysics property change through the changer. The DataModel setter
 * hooks DataModel_PropertyChanged on the current model, so subclasses can react to that change.
 * Subclasses also supply the simulated-object checks and the collider-cache clearing, and the
 * physics manager's IsPhysicsActive changes are passed on as this view model's own notification.
 */
#nullable enable

using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Daldarix.Common.Animation.Physics.Interfaces;
using Daldarix.Common.Animation.Physics.Manage;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Graphics.Physics;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Common.Project;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;

public abstract class PhysicsViewModel<T> : BaseDataModelViewModel<T>, IPhysicsViewModel
    where T : class, IPhysicsColliderDataModel
{
    /// <summary>
    /// Maps the displayed model to the model that SetPhysicsTo actually changes.
    /// </summary>
    protected readonly IAnimationDataProvider _animationDataProvider;

    protected readonly IPhysicsManager _physicsManager;

    protected PhysicsViewModel(
        IUiChanger changer,
        IProjectPackageDataStoreProvider projectPackageDataStoreProvider,
        ICurrentViewportContextProvider currentViewportContextProvider,
        IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
        IUserSettings userSettings,
        IUiPositionChanger positionChanger,
        IAnimationAssetAccessor animationAssetAccessor,
        IDeveloperSettings developerSettings,
        IComposerProductSettings composerProductSettings,
        IAnimationDataProvider animationDataProvider,
        IPhysicsManager physicsManager) : base(changer, projectPackageDataStoreProvider,
        currentViewportContextProvider, nodeThumbnailQueue, userSettings, positionChanger, animationAssetAccessor,
        developerSettings, composerProductSettings)
    {
        _animationDataProvider = animationDataProvider;
        _physicsManager = physicsManager;
        // Hooked at construction, so IsPhysicsActive bindings update whenever the manager reports
        // a change.
        _physicsManager.PropertyChanged += PhysicsManagerPropertyChanged;
    }

    public override T? DataModel
    {
        get => base.DataModel;
        set
        {
            // Moves the handler from the old model to the new one, so only the current model
            // reaches DataModel_PropertyChanged.
            if (base.DataModel != null)
            {
                base.DataModel.PropertyChanged -= DataModel_PropertyChanged;
            }

            base.DataModel = value;

            if (base.DataModel != null)
            {
                base.DataModel.PropertyChanged += DataModel_PropertyChanged;
            }
        }
    }

    public PhysicsTypeEnum PhysicsType
    {
        get
        {
            // The feature flag overrides the stored physics: without physics support, every model
            // reports None.
            if (!composerProductSettings.FeatureSettings.SupportsPhysics)
            {
                return PhysicsTypeEnum.None;
            }

            if (DataModel ?.UserPhysics == null)
            {
                return PhysicsTypeEnum.None;
            }

            if (DataModel.UserPhysics is NullUserPhysics)
            {
                return PhysicsTypeEnum.None;
            }

            // The first matching type test wins, so the order of these checks decides the result
            // for an object that matches more than one of them.
            if (DataModel.UserPhysics is StaticBodyPhysics)
            {
                return PhysicsTypeEnum.Static;
            }

            if (DataModel.UserPhysics is CarPhysics)
            {
                return PhysicsTypeEnum.Car;
            }

            if (DataModel.UserPhysics is RigidBodyPhysics)
            {
                return PhysicsTypeEnum.Dynamic;
            }

            // Any other UserPhysics subtype is reported as None.
            return PhysicsTypeEnum.None;
        }
        set
        {
            // Compares against the getter, so when physics is unsupported and the getter always
            // gives None, setting None does nothing.
            if (value == PhysicsType)
            {
                return;
            }

            switch (value)
            {
                case PhysicsTypeEnum.None:
                    // The new object keeps the current collision type, read before the switch.
                    // Friction, restitution and mass are not carried over, so they take the new
                    // object's own values.
                    SetPhysicsTo(new NullUserPhysics
                    {
                        CollisionType = CollisionType
                    });

                    break;
                case PhysicsTypeEnum.Static:
                    // Must run before SetPhysicsTo, while the old physics is still in place.
                    ClearCacheCollider();

                    SetPhysicsTo(new StaticBodyPhysics
                    {
                        CollisionType = CollisionType
                    });

                    break;
                case PhysicsTypeEnum.Dynamic:
                    ClearCacheCollider();

                    SetPhysicsTo(new RigidBodyPhysics
                    {
                        CollisionType = CollisionType
                    });

                    break;
                case PhysicsTypeEnum.Car:
                    // Car always uses Mesh, which matches AllCollisionTypes offering only Mesh for
                    // Car.
                    SetPhysicsTo(new CarPhysics
                    {
                        CollisionType = PhysicsCollisionSourceType.Mesh
                    });

                    break;
            }

            // AllCollisionTypes depends on the body type, so its list is refreshed as well.
            RaiseThisPropertyChanged();
            RaisePropertyChanged("AllCollisionTypes");
        }
    }

    /// <summary>
    /// Every physics type; a part narrows the list.
    /// </summary>
    public virtual IEnumerable<PhysicsTypeEnum> AllPhysicsTypes => (PhysicsTypeEnum[])System.Enum.GetValues(typeof(PhysicsTypeEnum));

    public IEnumerable<PhysicsCollisionSourceType> AllCollisionTypes
    {
        get
        {
            // Example: Car gives [Mesh]; Static or Dynamic gives [Mesh, CompoundCollider].
            return PhysicsType == PhysicsTypeEnum.Car
                ? new[] { PhysicsCollisionSourceType.Mesh }
                : [PhysicsCollisionSourceType.Mesh, PhysicsCollisionSourceType.CompoundCollider];
        }
    }

    public PhysicsCollisionSourceType CollisionType
    {
        // Reads Mesh when there is no model or no physics.
        get => DataModel?.UserPhysics?.CollisionType ?? PhysicsCollisionSourceType.Mesh;
        set
        {
            if (DataModel?.UserPhysics == null)
            {
                return;
            }

            // An unchanged value returns early, so no redundant change is submitted.
            if (DataModel.UserPhysics.CollisionType == value)
            {
                return;
            }

            UserPhysics clone = DataModel.UserPhysics.Clone() as UserPhysics;

            clone.CollisionType = value;

            SetPhysicsTo(clone);
        }
    }
    
    private void PhysicsManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "IsPhysicsActive")
        {
            // Passed on under the same name because IsPhysicsActive below just reads the manager.
            RaisePropertyChanged("IsPhysicsActive");
        }
    }

    public bool IsPhysicsActive => _physicsManager.IsPhysicsActive;

    public IDeveloperSettings DeveloperSettings => developerSettings;

    public float Mass
    {
        // Reads 1 whenever the physics is missing or is not a RigidBodyPhysics.
        get => (DataModel ?.UserPhysics as RigidBodyPhysics)?.Mass ?? 1f;
        set
        {
            // Gets a clone only when the current physics is a RigidBodyPhysics; otherwise it gets
            // null, so setting Mass on static or no physics is ignored.
            RigidBodyPhysics modifying = (RigidBodyPhysics)GetRigidPhysicsToModify();
            if (modifying == null)
            {
                return;
            }

            modifying.Mass = value;
            SetPhysicsTo(modifying);
        }
    }

    public float StaticFriction
    {
        // Defaults to 1 when the model has no physics.
        get => DataModel.UserPhysics?.StaticFriction ?? 1f;
        set
        {
            if (DataModel.UserPhysics == null)
            {
                return;
            }

            // Like Mass and CollisionType, this edits a clone, so the stored physics keeps the old
            // value for the change to record.
            UserPhysics clone = (UserPhysics)DataModel.UserPhysics.Clone();
            clone.StaticFriction = value;
            SetPhysicsTo(clone);
        }
    }

    public float DynamicFriction
    {
        get => DataModel.UserPhysics?.DynamicFriction ?? 1f;
        set
        {
            if (DataModel.UserPhysics == null)
            {
                return;
            }

            UserPhysics clone = (UserPhysics)DataModel.UserPhysics.Clone();
            clone.DynamicFriction = value;
            SetPhysicsTo(clone);
        }
    }

    public float Restitution
    {
        get => DataModel.UserPhysics?.Restitution ?? 1f;
        set
        {
            if (DataModel.UserPhysics == null)
            {
                return;
            }

            UserPhysics clone = (UserPhysics)DataModel.UserPhysics.Clone();
            clone.Restitution = value;
            SetPhysicsTo(clone);
        }
    }

    public bool ConvexEnabled
    {
        // Reads false for Mesh, so this value only matters for compound colliders.
        get => CollisionType == PhysicsCollisionSourceType.CompoundCollider && DataModel.UserPhysics.ConvexEnabled;
        set
        {
            // Writes are ignored unless the collision source is CompoundCollider.
            if (CollisionType != PhysicsCollisionSourceType.CompoundCollider)
            {
                return;
            }

            if (DataModel.UserPhysics == null)
            {
                return;
            }

            UserPhysics clone = (UserPhysics)DataModel.UserPhysics.Clone();
            clone.ConvexEnabled = value;
            SetPhysicsTo(clone);
        }
    }

    public abstract void DataModel_PropertyChanged(object sender, PropertyChangedEventArgs e);
    
    protected void SetPhysicsTo(UserPhysics userPhysics)
    {
        // Without a model, no change is submitted.
        if(DataModel == null)
            return;
        
        // The change targets the model that the provider returns for DataModel, which need not be
        // the same object.
        T dataModelAnimationToDocument = _animationDataProvider.GetMappedDataModelAnimationToDocument(DataModel);

        // The property name UserPhysics here is the same name that subclasses match in
        // DataModel_PropertyChanged.
        changer.ChangeProperty(dataModelAnimationToDocument, "UserPhysics", userPhysics);
    }

    private RigidBodyPhysics? GetRigidPhysicsToModify()
    {
        if (DataModel?.UserPhysics is RigidBodyPhysics)
        {
            return (RigidBodyPhysics)DataModel.UserPhysics.Clone();
        }

        return null;
    }

    protected abstract void ClearCacheCollider();

    public Visibility PhysicsPropertyVisibility
    {
        get
        {
            // Example: Static with CompoundCollider is Visible; Dynamic with CompoundCollider is
            // Collapsed.
            if (DataModel.UserPhysics is StaticBodyPhysics && CollisionType == PhysicsCollisionSourceType.CompoundCollider)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }
    }

    public Visibility RigidPropertyVisibility
    {
        get
        {
            if (DataModel.UserPhysics is RigidBodyPhysics)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }
    }

    public Visibility CommonPropertyVisibility
    {
        get
        {
            // Visible for Static and Dynamic bodies and hidden for None and Car. A null
            // UserPhysics matches both negated patterns, so it also shows as Visible.
            if (DataModel.UserPhysics is not NullUserPhysics and not CarPhysics)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }
    }

    public Visibility PhysicsColliderEnableVisibility
    {
        get
        {
            // Shown to developers only.
            if (!developerSettings.IsDeveloper)
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }
    }

    public bool ModelTabPhysicsMaterialPropertiesExpanded
    {
        // Stored in user settings under the material-properties key, so the expander state
        // outlives this view model.
        get => userSettings.ModelTabMaterialPropertiesExpanded;
        set => userSettings.ModelTabMaterialPropertiesExpanded = value;
    }

    public bool ModelTabVehicleSetupExpanded
    {
        get => userSettings.ModelTabVehicleSetupExpanded;
        set => userSettings.ModelTabVehicleSetupExpanded = value;
    }

    public bool ModelTabAdvancedVehiclePropertiesExpanded
    {
        get => userSettings.ModelTabAdvancedVehiclePropertiesExpanded;
        set => userSettings.ModelTabAdvancedVehiclePropertiesExpanded = value;
    }

    /// <summary>
    /// Subclasses answer these against their own model tree.
    /// </summary>
    public abstract bool IsDescendantOfSimulatedObject { get; }
    public abstract bool IsAncestorOfSimulatedObject { get; }
}
