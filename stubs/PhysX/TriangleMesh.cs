// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): a cooked triangle mesh.
using System.Numerics;

namespace PhysX
{
    public class TriangleMesh
    {
        private readonly Vector3[] _vertices;
        private readonly int[] _triangles;

        internal TriangleMesh(Vector3[] vertices, int[] triangles)
        {
            _vertices = vertices;
            _triangles = triangles;
        }

        public Vector3[] GetVertices()
        {
            return _vertices;
        }

        public int[] GetTriangles()
        {
            return _triangles;
        }
    }
}
