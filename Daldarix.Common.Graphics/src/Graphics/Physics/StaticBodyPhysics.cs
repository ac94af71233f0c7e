/*
 * A physics type with no settings beyond those inherited from UserPhysics.
 */
using System;
using Daldarix.Common.Graphics.Material;


namespace Daldarix.Common.Graphics.Physics
{
    [Serializable()]
    public class StaticBodyPhysics : UserPhysics
    {

        public StaticBodyPhysics() : base()
        {

        }

    }
}
