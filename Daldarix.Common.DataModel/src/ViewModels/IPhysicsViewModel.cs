/*
 * Read-only physics state for display: where the node sits relative to simulated objects, the
 * current physics and collision types with the lists of all options, friction, restitution and
 * mass, and WPF Visibility values for groups of controls.
 */
namespace Daldarix.Common.DataModel.ViewModels {
    using System.Collections.Generic;
    using System.Windows;

    using Daldarix.Common.Graphics.Physics;

    public interface IPhysicsViewModel : IBaseDataModelViewModel {
        bool IsDescendantOfSimulatedObject { get; }
        bool IsAncestorOfSimulatedObject { get; }

        bool IsPhysicsActive { get; }

        IEnumerable<PhysicsTypeEnum> AllPhysicsTypes { get; }
        PhysicsTypeEnum PhysicsType { get; }

        IEnumerable<PhysicsCollisionSourceType> AllCollisionTypes { get; }
        PhysicsCollisionSourceType CollisionType { get; }

        float StaticFriction { get; }
        float DynamicFriction { get; }
        float Restitution { get; }
        float Mass { get; }
        bool ModelTabPhysicsMaterialPropertiesExpanded { get; }

        /// <summary>
        /// These are Visibility values rather than bools, so WPF elements can bind them straight to
        /// their Visibility property without a converter.
        /// </summary>
        Visibility PhysicsPropertyVisibility { get; }
        Visibility RigidPropertyVisibility { get; }
        Visibility CommonPropertyVisibility { get; }
        Visibility PhysicsColliderEnableVisibility { get; }
    }
}
