// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): the points and triangles a mesh is cooked from.
using System.Numerics;

namespace PhysX
{
    public class ConvexMeshDesc
    {
        public Vector3[] Points { get; set; }

        public int[] Triangles { get; set; }
    }

    public class TriangleMeshDesc
    {
        public Vector3[] Points { get; set; }

        public int[] Triangles { get; set; }
    }
}
