// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): a box around the shape's origin.
using System.Numerics;

namespace PhysX
{
    public class BoxGeometry : Geometry
    {
        public BoxGeometry(Vector3 halfExtents)
        {
            HalfExtents = halfExtents;
        }

        public Vector3 HalfExtents { get; }
    }
}
