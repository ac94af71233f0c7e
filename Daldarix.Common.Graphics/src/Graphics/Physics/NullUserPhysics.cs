/*
 * A physics type with no settings of its own beyond the UserPhysics defaults.
 */
using System;
using Daldarix.Common.Graphics.Material;
using SharpDX;

namespace Daldarix.Common.Graphics.Physics
{
    [Serializable()]
    public class NullUserPhysics : UserPhysics
    {
        public NullUserPhysics() : base()
        {
        }

    }
}
