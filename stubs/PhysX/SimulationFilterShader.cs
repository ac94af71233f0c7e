// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): decides whether two shapes collide, from their simulation filter data.
namespace PhysX
{
    public abstract class SimulationFilterShader
    {
        public abstract FilterFlag Filter(FilterData filterData0, FilterData filterData1);
    }
}
