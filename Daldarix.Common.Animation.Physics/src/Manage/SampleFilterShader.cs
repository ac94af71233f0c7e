using PhysX;

namespace Daldarix.Common.Animation.Physics.Manage
{
    /// <summary>
    /// Two shapes collide only when each one's Word0 group is in the other's Word1 mask, as the
    /// CollisionFlag groups and their _AGAINST masks are set up.
    /// </summary>
    public class SampleFilterShader : SimulationFilterShader
    {
        public override FilterFlag Filter(FilterData filterData0, FilterData filterData1)
        {
            if ((filterData0.Word0 & filterData1.Word1) == 0 || (filterData1.Word0 & filterData0.Word1) == 0)
            {
                return FilterFlag.Suppress;
            }
            return FilterFlag.Default;
        }
    }
}
