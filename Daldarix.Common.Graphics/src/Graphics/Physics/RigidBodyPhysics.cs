/*
 * Adds mass, defaulting to 1, and a kinematic flag to the shared physics settings. IsKinematic has
 * no setter, so XML serialization skips it.
 */
using System;
using Daldarix.Common.Base.Types;

using System.Xml.Serialization;

namespace Daldarix.Common.Graphics.Physics
{
    [Serializable()]
    public class RigidBodyPhysics : UserPhysics
    {
        private float _mass = 1;
        private bool _isKinematic;

        /// <summary>
        /// Mass of the physics entity
        /// </summary>
        public float Mass { get => _mass; set => _mass = value;}

        public bool IsKinematic { get => _isKinematic; }
    }
}
