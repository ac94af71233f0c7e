// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): an actor with a pose and collision shapes.
using System.Collections.Generic;
using System.Numerics;

namespace PhysX
{
    public abstract class RigidActor : Actor
    {
        private readonly List<Shape> _shapes = new List<Shape>();

        public Matrix4x4 GlobalPose { get; set; } = Matrix4x4.Identity;

        /// <summary>
        /// In the order the shapes were created.
        /// </summary>
        public IList<Shape> Shapes => _shapes;

        public Shape CreateShape(Geometry geometry, Material material)
        {
            var shape = new Shape { Actor = this, Geometry = geometry };
            _shapes.Add(shape);
            return shape;
        }
    }
}
