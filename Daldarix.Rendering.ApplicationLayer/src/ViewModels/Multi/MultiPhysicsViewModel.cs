/*
 * Exposes the physics settings of a multi-selection as single properties for binding. Each getter
 * asks the base class for a value that all selected items share, and falls back to a fixed default
 * when the values differ or an item lacks the property. Each setter writes the value to every item
 * in one composite command. The PhysicsType and CollisionType getters also cache their result and
 * raise notifications for PhysicTypesDiffer and CollisionTypesDiffer. Those two flags read only
 * that cache, so they update only after the matching type property is read or set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Graphics.Physics;
using Daldarix.Common.Interfaces.System;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Multi
{
  [Obfuscation(Exclude = true)]
  public class MultiPhysicsViewModel<T> : MultiDataModelViewModel<T> where T : class, IPhysicsViewModel
  {
    private PhysicsTypeEnum? _physicsType;
    private PhysicsCollisionSourceType? _collisionType;

    public MultiPhysicsViewModel(IUiChanger changer, IUserSettings userSettings) : base(changer, userSettings)
    {
    }

    /// <summary>
    /// Builds a new list on each read, keeping only items that also implement
    /// IBaseDataModelViewModel; it is null when ViewModels is null.
    /// </summary>
    public IList<IBaseDataModelViewModel> BaseViewModels
    {
      get { return ViewModels?.OfType<IBaseDataModelViewModel>().ToList(); }
    }

    public bool? IsPhysicsActive
    {
      get { return GetMultiNodeStructProperty<bool>(nameof(IsPhysicsActive)); }
      set
      {
        // A null value, such as the one a mixed selection shows, is ignored rather than written to
        // the items.
        if (value.HasValue)
        {
          SetMultiNodeProperty(nameof(IsPhysicsActive), value.Value);
        }
      }
    }

    /// <summary>
    /// A mixed or unavailable value yields true here and in IsAncestorOfSimulatedObject below.
    /// </summary>
    public bool IsDescendantOfSimulatedObject => GetMultiNodeStructProperty<bool>(nameof(IsDescendantOfSimulatedObject)) ?? true;

    public bool IsAncestorOfSimulatedObject => GetMultiNodeStructProperty<bool>(nameof(IsAncestorOfSimulatedObject)) ?? true;

    public bool PhysicTypesDiffer
    {
      get
      {
        // Reads the value cached by the last PhysicsType get or set, not the items themselves.
        return _physicsType == PhysicsTypeEnum.None;
      }
    }

    public bool CollisionTypesDiffer
    {
      get
      {
        return _collisionType == PhysicsCollisionSourceType.MultiSelectionNull;
      }
    }

    public virtual IEnumerable<PhysicsTypeEnum> AllPhysicsTypes
    {
      get
      {
        // The first item's choices are offered for the whole selection.
        return ViewModels.First().AllPhysicsTypes;
      }
    }

    public PhysicsTypeEnum PhysicsType
    {
      get
      {
        // Values A, A, B give null, so None is cached and PhysicTypesDiffer then reports true.
        _physicsType = GetMultiNodeStructProperty<PhysicsTypeEnum>(nameof(PhysicsType)) ?? PhysicsTypeEnum.None;
        RaisePropertyChanged("PhysicTypesDiffer");
        return _physicsType.Value;
      }
      set
      {
        SetMultiNodeProperty(nameof(PhysicsType), value);
        // The cache takes the written value, so PhysicTypesDiffer reads false afterwards unless
        // None itself was written.
        _physicsType = value;
        RaiseThisPropertyChanged(nameof(PhysicsType));
        // Tells bindings on CollisionType to re-read it after the physics type changes.
        RaisePropertyChanged(nameof(CollisionType));
      }
    }

    public virtual IEnumerable<PhysicsCollisionSourceType> AllCollisionTypes
    {
      get
      {
        return ViewModels.First().AllCollisionTypes;
      }
    }

    public PhysicsCollisionSourceType CollisionType
    {
      get
      {
        // MultiSelectionNull marks a mixed or unavailable collision type and is the value
        // CollisionTypesDiffer checks for.
        _collisionType =
          GetMultiNodeStructProperty<PhysicsCollisionSourceType>(nameof(CollisionType)) ?? PhysicsCollisionSourceType.MultiSelectionNull;
        RaisePropertyChanged("CollisionTypesDiffer");
        return _collisionType.Value;
      }
      set
      {
        SetMultiNodeProperty(nameof(CollisionType), value);
        // Caching the written value keeps CollisionTypesDiffer in step without another read of the
        // items.
        _collisionType = value;
        RaiseThisPropertyChanged(nameof(CollisionType));
      }
    }

    public bool ModelTabPhysicsMaterialPropertiesExpanded
    {
      get
      {
        // Mixed expansion states show as collapsed.
        return GetMultiNodeStructProperty<bool>(nameof(ModelTabPhysicsMaterialPropertiesExpanded)) ?? false;
      }
      set => SetMultiNodeProperty(nameof(ModelTabPhysicsMaterialPropertiesExpanded), value);
    }
    public float StaticFriction
    {
      get
      {
        // Mixed or missing values show as 0; DynamicFriction, Restitution and Mass below use the
        // same fallback.
        return GetMultiNodeStructProperty<float>(nameof(StaticFriction)) ?? 0;
      }
      set { SetMultiNodeProperty(nameof(StaticFriction), value); }
    }

    public float DynamicFriction
    {
      get
      {
        return GetMultiNodeStructProperty<float>(nameof(DynamicFriction)) ?? 0;
      }
      set { SetMultiNodeProperty(nameof(DynamicFriction), value); }
    }

    public float Restitution
    {
      get
      {
        return GetMultiNodeStructProperty<float>(nameof(Restitution)) ?? 0;
      }
      set { SetMultiNodeProperty(nameof(Restitution), value); }
    }

    public float Mass
    {
      get
      {
        return GetMultiNodeStructProperty<float>(nameof(Mass)) ?? 0;
      }
      set { SetMultiNodeProperty(nameof(Mass), (float)value); }
    }

    public Visibility PhysicsPropertyVisibility
    {
      // Mixed or missing visibility collapses the bound control; the three Visibility properties
      // below behave the same way.
      get { return GetMultiNodeStructProperty<Visibility>(nameof(PhysicsPropertyVisibility)) ?? Visibility.Collapsed; }
      set { SetMultiNodeProperty(nameof(PhysicsPropertyVisibility), value); }
    }
    public Visibility RigidPropertyVisibility
    {
      get { return GetMultiNodeStructProperty<Visibility>(nameof(RigidPropertyVisibility)) ?? Visibility.Collapsed; }
      set { SetMultiNodeProperty(nameof(RigidPropertyVisibility), value); }
    }

    public Visibility CommonPropertyVisibility
    {
      get { return GetMultiNodeStructProperty<Visibility>(nameof(CommonPropertyVisibility)) ?? Visibility.Collapsed; }
      set { SetMultiNodeProperty(nameof(CommonPropertyVisibility), value); }
    }

    public Visibility PhysicsColliderEnableVisibility
    {
      get { return GetMultiNodeStructProperty<Visibility>(nameof(PhysicsColliderEnableVisibility)) ?? Visibility.Collapsed; }
      set { SetMultiNodeProperty(nameof(PhysicsColliderEnableVisibility), value); }
    }
  }
}
