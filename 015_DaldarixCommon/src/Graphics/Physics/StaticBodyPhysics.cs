using System;
using Daldarix.Common.Graphics.Material;
using PropertyGridUtilities;
using Daldarix.Common.Base.Utils;


namespace Daldarix.Common.Graphics.Physics
{
    /// <summary>
    /// Carries only the shared UserPhysics settings, with no mass.
    /// </summary>
    [Serializable()]
    public class StaticBodyPhysics : UserPhysics
    {

        public StaticBodyPhysics() : base()
        {

        }

    }
}
