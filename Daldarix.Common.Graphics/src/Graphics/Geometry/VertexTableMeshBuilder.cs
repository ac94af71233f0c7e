/*
 * Turns indexed face data, where each face corner refers separately to a position, a texture
 * coordinate and a normal, into a Mesh with one vertex per distinct corner triple. BuildMesh first
 * sizes the mesh from the face ranges through CreateInitializedMesh. It then walks the ranges in
 * order, adding a mesh vertex the first time a triple is seen and reusing that vertex's index
 * afterwards, and adds one polygon per face.
 */
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using System;
using System.Collections.Generic;

namespace Daldarix.Common.Graphics.Geometry
{
    /// <summary>
    /// Corner triple of indices into the position, texture coordinate and normal lists; all three
    /// default to -1.
    /// </summary>
    public class VertexTableInfo
    {
        public int VertexIndex { get; set; }
        public int UvIndex { get; set; }
        public int NormalIndex { get; set; }

        public VertexTableInfo()
        {
            VertexIndex = -1;
            UvIndex = -1;
            NormalIndex = -1;
        }
        public VertexTableInfo(int v, int tv, int vn)
        {
            VertexIndex = v;
            UvIndex = tv;
            NormalIndex = vn;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is VertexTableInfo))
                return false;

            var otherObj = obj as VertexTableInfo;
            if (otherObj.VertexIndex != this.VertexIndex)
                return false;

            if (otherObj.UvIndex != this.UvIndex)
                return false;

            if (otherObj.NormalIndex != this.NormalIndex)
                return false;

            return true;
        }
        /// <summary>
        /// Hashes only VertexIndex, which stays consistent with Equals because equal triples share
        /// it; triples with the same position but a different uv or normal land in the same bucket.
        /// </summary>
        public override int GetHashCode() => this.VertexIndex.GetHashCode();
    }


    public static class VertexTableMeshBuilder
    {
        /// <summary>
        /// Start and end face indices, both inclusive.
        /// </summary>
        public class FaceIndexRange
        {
            public int FaceIndexStart { get; set; }
            public int FaceIndexEnd { get; set; }

            public FaceIndexRange() { }
        }
        public static Mesh BuildMesh(IList<VertexTableFace> faces, IList<Float4> vertices, IList<Float3> normals, IList<Float2> uvs)
        {
            FaceIndexRange fr = new FaceIndexRange();
            fr.FaceIndexStart = 0;
            // End is Count - 1, so the range covers every face. An empty list gives an end of -1,
            // but the overload below returns null before using it.
            fr.FaceIndexEnd = faces.Count - 1;

            return BuildMesh(new List<FaceIndexRange> { fr },
                faces,
                vertices,
                normals,
                uvs);
        }

        public static Mesh BuildMesh(IList<FaceIndexRange> faceIndexRangeList, IList<VertexTableFace> faces, IList<Float4> vertices, IList<Float3> normals, IList<Float2> uvs)
        {
            // Returns null for an empty face list, whatever ranges are passed.
            if (faces.Count == 0)
                return null;

            // A null or empty normal or uv list means the mesh gets no normal list or texture
            // coordinate channel at all.
            bool hasNormals = normals != null && normals.Count > 0;
            bool hasUvs = uvs != null && uvs.Count > 0;
            Mesh mesh = CreateInitializedMesh(faceIndexRangeList, faces, hasNormals, hasUvs);

            // have we already used a v-t-n?
            Dictionary<VertexTableInfo, int> vertexMap = new Dictionary<VertexTableInfo, int>();

            // vertexMap is shared across all ranges, so a corner triple used in two ranges becomes
            // one mesh vertex.
            foreach (var fr in faceIndexRangeList)
            {
                for (int fi = fr.FaceIndexStart; fi <= fr.FaceIndexEnd; ++fi)
                {
                    var face = faces[fi];
                    int[] vertexIndexList = new int[face.Vertices.Count];

                    for (int vertexIndex = 0; vertexIndex < face.Vertices.Count; ++vertexIndex)
                    {
                        VertexTableInfo info = face.Vertices[vertexIndex];

                        if (!vertexMap.ContainsKey(info))
                        {
                            // The new vertex's index is the vertex count recorded before
                            // AddVertex, which matches the slot the vertex goes into. Example: two
                            // triangles sharing an edge have 6 corners but give 4 vertices.
                            vertexMap.Add(info, mesh.Vertices.Count);
                            // VertexIndex must be a valid index into vertices; the W component is
                            // dropped.
                            Float4 posinfo = vertices[info.VertexIndex];
                            mesh.AddVertex(new Float3(posinfo.X, posinfo.Y, posinfo.Z), true);

                            if (hasUvs)
                            {
                                // Out-of-range uv or normal indices, including -1, fall back to
                                // zero values, so these lists stay as long as the vertex list.
                                if (info.UvIndex >= 0 && info.UvIndex < uvs.Count)
                                    mesh.TextureCoordinates[0].AddTextureCoordinate(uvs[info.UvIndex]);
                                else
                                    mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(0, 0));
                            }

                            if (hasNormals)
                            {
                                if (info.NormalIndex >= 0 && info.NormalIndex < normals.Count)
                                    mesh.Normals.Add(normals[info.NormalIndex]);
                                else
                                    mesh.Normals.Add(new Float3(0, 0, 0));
                            }
                        }

                        vertexIndexList[vertexIndex] = vertexMap[info];
                    }
                    mesh.AddPolygon(vertexIndexList);
                }
            }

            return mesh;
        }

        static Mesh CreateInitializedMesh(IEnumerable<FaceIndexRange> faceIndexRangeList, IList<VertexTableFace> faces, bool hasNormals, bool hasUvs)
        {
            int faceCount = 0;
            int vertexCount = 0;
            foreach (var fr in faceIndexRangeList)
            {
                // Ranges are inclusive, so 0..2 counts 3 faces. vertexCount sums face corners, an
                // upper bound on the distinct vertices BuildMesh will add.
                faceCount += fr.FaceIndexEnd - fr.FaceIndexStart + 1;
                for (int fi = fr.FaceIndexStart; fi <= fr.FaceIndexEnd; ++fi)
                    vertexCount += faces[fi].Vertices.Count;
            }


            var mesh = new Mesh();
            mesh.CreateFacesList(faceCount);
            mesh.CreateVertexList(vertexCount);
            if (hasNormals)
                mesh.CreateNormalList(vertexCount);

            if (hasUvs)
                mesh.TextureCoordinates.CreateTextureCoordinateChannel(2);

            return mesh;
        }
    }
}
