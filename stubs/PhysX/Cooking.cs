// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): cooks meshes into a stream; the stand-in's cooked form is the point and triangle lists themselves.
using System.IO;
using System.Numerics;

namespace PhysX
{
    public class Cooking
    {
        internal Cooking()
        {
        }

        /// <summary>
        /// The points and triangles are written out as given; PhysX computes a convex hull and
        /// fails on an invalid description, while the only check here is for an empty point list.
        /// </summary>
        public bool CookConvexMesh(ConvexMeshDesc desc, Stream stream)
        {
            return Write(stream, desc.Points, desc.Triangles);
        }

        public bool CookTriangleMesh(TriangleMeshDesc desc, Stream stream)
        {
            return Write(stream, desc.Points, desc.Triangles);
        }

        private static bool Write(Stream stream, Vector3[] points, int[] triangles)
        {
            if (points == null || points.Length == 0)
                return false;
            triangles = triangles ?? new int[0];
            var writer = new BinaryWriter(stream);
            writer.Write(points.Length);
            foreach (var point in points)
            {
                writer.Write(point.X);
                writer.Write(point.Y);
                writer.Write(point.Z);
            }
            writer.Write(triangles.Length);
            foreach (var index in triangles)
                writer.Write(index);
            writer.Flush();
            return true;
        }

        /// <summary>
        /// False when the stream holds no cooked mesh.
        /// </summary>
        internal static bool Read(Stream stream, out Vector3[] points, out int[] triangles)
        {
            points = null;
            triangles = null;
            try
            {
                var reader = new BinaryReader(stream);
                points = new Vector3[reader.ReadInt32()];
                for (int i = 0; i < points.Length; i++)
                    points[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                triangles = new int[reader.ReadInt32()];
                for (int i = 0; i < triangles.Length; i++)
                    triangles[i] = reader.ReadInt32();
                return points.Length > 0;
            }
            catch (System.Exception e) when (e is EndOfStreamException || e is System.OverflowException || e is System.OutOfMemoryException)
            {
                return false;
            }
        }
    }
}
