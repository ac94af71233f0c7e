using System;
using Daldarix.Common.Base.Types;

using System.Xml.Serialization;

namespace Daldarix.Common.Graphics.Physics
{
    /// <summary>
    /// XmlSerializer only reads and writes subclasses listed here when they sit behind a
    /// UserPhysics-typed member. A new subclass must be added to this list.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(StaticBodyPhysics))]
    [XmlInclude(typeof(RigidBodyPhysics))]
    [XmlInclude(typeof(CarPhysics))]
    [XmlInclude(typeof(NullUserPhysics))]
    public abstract class UserPhysics :  ICloneable
    {
        private float _staticFriction = 0.7f;
        private float _dynamicFriction = 0.7f;
        private float _restitution = 0.1f;
        /// <summary>
        /// Collision source and primitive collider type start at their enum zero values.
        /// </summary>
        private PhysicsCollisionSourceType _collisionType;
        private PrimitiveColliderType _primitiveColliderType;
        private bool _convexEnabled;

        public virtual PhysicsCollisionSourceType CollisionType { get => _collisionType; set => _collisionType = value; }

        public virtual VehicleBuilderOrientation? AutomaticModeVehicleBuilderOrientation { get; set; }

        /// <summary>
        /// MemberwiseClone is a shallow copy. All current fields are value types, so a clone shares
        /// nothing, but any reference-type member added later would be shared between the copies.
        /// </summary>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Surface friction within the rigid body entity (default is 0.7f)
        /// </summary>
        public float StaticFriction { get => _staticFriction; set => _staticFriction = value; }

        /// <summary>
        /// Surface dynamic friction within the rigid body entity (default is 0.7f)
        /// </summary>
        public float DynamicFriction { get => _dynamicFriction; set => _dynamicFriction = value; }

        /// <summary>
        /// Bounciness of the entity when collision takes place. Restitution of 0
        /// gives a perfectly inelastic collision and restitution of 1 give a perfectly
        /// elastic collision (default is 0.1f)
        /// </summary>
        public float Restitution { get => _restitution; set => _restitution = value; }

        /// <summary>
        /// Whether the physics entity is convex
        /// </summary>
        public bool ConvexEnabled { get => _convexEnabled; set => _convexEnabled = value; }


        public PrimitiveColliderType PrimitiveColliderType { get => _primitiveColliderType; set => _primitiveColliderType = value; }


    }
}
