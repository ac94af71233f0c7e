// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): a collision shape and the actor it belongs to.
using System.Numerics;

namespace PhysX
{
    public class Shape
    {
        public Actor Actor { get; set; }

        public Geometry Geometry { get; internal set; }

        public string Name { get; set; }

        /// <summary>
        /// The pose relative to the actor.
        /// </summary>
        public Matrix4x4 LocalPose { get; set; } = Matrix4x4.Identity;

        /// <summary>
        /// The pose in the scene: the local pose moved by the actor's.
        /// </summary>
        public Matrix4x4 GlobalPose => Actor is RigidActor actor ? LocalPose * actor.GlobalPose : LocalPose;

        /// <summary>
        /// Filter data steers collisions and scene queries, which the stand-in scene does not run.
        /// </summary>
        public void SetSimulationFilterData(FilterData filterData)
        {
        }

        public void SetQueryFilterData(FilterData filterData)
        {
        }
    }
}
