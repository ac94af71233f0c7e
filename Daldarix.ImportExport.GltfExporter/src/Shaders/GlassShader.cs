/*
 * Shades a mesh's vertices for glass. For each processed vertex it looks at nearby vertices whose
 * normal points the other way in Z, then blends the set colour with white by how far the farthest
 * such vertex lies. Initialize builds the bounding box from every vertex and must run before
 * DoShading, which sizes its search radius from that box. Normals come from the first geometry
 * layer and are indexed by the same vertex indices as the mesh vertices.
 */
using System;
using System.Linq;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.ImportExport.GltfExporter.Shaders
{
    public class GlassShader : VertexColorShader
    {
        private MeshData mData;
        private GeometryLayerData mGeom;

        private GltfBoundingBox mBox;
        private float mSize;
        public Float3 mColor;

        public GlassShader(MeshData data, Matrix34 objectToWorld)
            : base(data, objectToWorld)
        {
            this.mData = data;
            mGeom = mData.GeometryLayerData[0];
        }

        private float Distance(Float3 a, Float3 b)
        {
            float a_x = (a.X - b.X);
            float a_y = (a.Y - b.Y);
            float a_z = (a.Z - b.Z);
            return (float)System.Math.Sqrt(a_x * a_x + a_y * a_y + a_z * a_z);
        }

        public override void Initialize()
        {
            mBox = new GltfBoundingBox();
            foreach (var pos in mData.Vertices)
            {
                mBox.AddPoint(pos.XYZ);
            }
            mSize = 1.0f / Distance(mBox.mMax, mBox.mMin);
        }

        bool RayTriangleIntersect(Float3 orig, Float3 dir, Float3 v0, Float3 v1, Float3 v2)
        {
            float t, u, v;
            // find vectors for two edges sharing vert0
            var edge1 = v1 - v0;
            var edge2 = v2 - v0;

            // begin calculating determinant - also used to calculate U parameter
            var pvec = Float3.Cross(dir, edge2);

            // if determinant is near zero, ray lies in plane of triangle
            float det = Float3.Dot(edge1, pvec);

            float EPSILON = 0.000001f;
            // A determinant below EPSILON rejects triangles seen from behind (negative det) and
            // rays parallel to the plane, so only front-facing hits for the winding v0, v1, v2
            // pass.
            if (det < EPSILON)
                return false;
            float inv_det = 1.0f / det;
            // calculate distance from vert0 to ray origin
            var tvec = orig - v0;

            {   // calculate U parameter and test bound
                u = Float3.Dot(tvec, pvec) * inv_det;
                if (u < 0.0 || u > 1.0)
                    return false;
            }

            // prepare to test V parameter
            var qvec = Float3.Cross(tvec, edge1);

            // calculate V parameter and test bound
            v = Float3.Dot(dir, qvec) * inv_det;
            // u and v are barycentric coordinates, and the point lies inside only when both are
            // non-negative and sum to at most 1.
            if (v < 0.0 || u + v > 1.0)
                return false;

            // calculate t, ray intersects triangle
            t = Float3.Dot(edge2, qvec);
            return true;

        }


        public override ShaderFloat4 DoShading(Float3 p, Float3 n, int vertexBeingProcessed)
        {
            ShaderFloat4 col;
            // The search radius is 1% of what Max3 returns for the box extent, so a value of 200
            // gives a radius of 2.
            float maxLength = GltfUtility.Max3(mBox.mMax - mBox.mMin) * 0.01f;
            // This starts below any real distance, so bestHit >= 0 afterwards means at least one
            // candidate was found.
            float bestHit = float.MinValue;
            foreach (var triangle in mData.Polygons)
            {
                for (int i = 0; i < 3; i++)
                {
                    int vertexIndex = triangle.VertexIndices[i];
                    if (vertexIndex != vertexBeingProcessed)
                    {
                        // Only vertices whose normal Z sign differs from n.Z count. Math.Sign
                        // returns 0 for zero, so a zero Z forms its own sign class.
                        if (Math.Sign(n.Z) != Math.Sign(mGeom.Normals.Data[vertexIndex].Z))
                        {
                            Float3 otherPoint = mData.Vertices[vertexIndex].XYZ;
                            float dist = Distance(otherPoint, p);
                            // This keeps the largest distance within the radius, so the farthest
                            // opposite-facing vertex wins, not the nearest one.
                            if (dist <= maxLength && dist > bestHit)
                            {
                                bestHit = dist;
                            }
                        }
                    }
                }

            }
            if (bestHit >= 0)
            {
                // bestHit never exceeds maxLength, so the mix factor stays within 0..1. For
                // example, a hit at 1.5 with a radius of 2 gives 0.75.
                col = ShaderFloat4.Mix(new ShaderFloat4(mColor, 1.0f), new ShaderFloat4(1.0f, 1.0f, 1.0f, 1.0f), bestHit / maxLength);
            }
            else
            {
                col = new ShaderFloat4(mColor, 1.0f);
            }

            return col;
        }
    }
}
