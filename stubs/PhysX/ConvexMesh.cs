// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): a cooked convex mesh; the stand-in keeps the points and triangles it was cooked from (no hull is computed).
using System;
using System.Linq;
using System.Numerics;

namespace PhysX
{
    public class ConvexMesh : IDisposable
    {
        private readonly Vector3[] _vertices;
        private readonly int[] _triangles;

        internal ConvexMesh(Vector3[] vertices, int[] triangles)
        {
            _vertices = vertices;
            _triangles = triangles;
        }

        public int NumberOfPolygons => _triangles.Length / 3;

        public Vector3[] GetVertices()
        {
            return _vertices;
        }

        public Vector3[] GetPolygonVertices(int polygon)
        {
            return _triangles.Skip(polygon * 3).Take(3).Select(index => _vertices[index]).ToArray();
        }

        public void Dispose()
        {
        }
    }
}
