// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): the settings a scene is made from.
using System.Numerics;

namespace PhysX
{
    public class SceneDesc
    {
        public SceneDesc(TolerancesScale? tolerancesScale)
        {
        }

        public Vector3 Gravity { get; set; }

        public SimulationFilterShader FilterShader { get; set; }
    }

    /// <summary>
    /// The scale of lengths and speeds the engine's tolerances are set for.
    /// </summary>
    public struct TolerancesScale
    {
    }
}
