/*
 * Builds connectivity tables and face normals for a triangle mesh whose triangles come from an
 * explicit face list, a face strip, or both. Every generator numbers triangles the same way:
 * explicit faces first as 0..n-1, then the triangles that MeshOperator.BuildFacesFromFacesStrip
 * derives from the strip as n, n+1 and so on. Because of this, a face index from one table can be
 * used in another. The vertex-face table is the input for the face-face table and for the
 * shared-face searches, so it must first be generated from the same mesh. Each generator returns
 * null when the mesh has no faces or no vertices.
 */
using System.Collections.Generic;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Graphics.Geometry
{
    public class ConnectivityMesh
    {
        /// <summary>
        /// Returns, for each vertex index, the distinct vertices that share a triangle with it, in
        /// order of first appearance. For example, faces (0,1,2) then (0,2,3) give vertex 0 the
        /// list [1,2,3] and vertex 2 the list [0,1,3].
        /// </summary>
        public static VertexVertexAdjacency GenerateVertexVertexAdjacency(Daldarix.Common.Interfaces.Draw.IMesh mesh)
        {
            if (!mesh.HasAnyFaces)
                return (null);
            if (!mesh.HasVertices)
                return (null);

            // One list per vertex is created up front so any corner index can be used directly. A
            // corner index at or beyond the vertex count makes the list indexer throw.
            var vvAdjacency = new VertexVertexAdjacency();
            // Build empty vertices
            for (var i = 0; i < mesh.Vertices.Count; i++)
            {
                vvAdjacency.VertexAdjacency.Add(new VertexVertexAdjacencyList());
            }

            // Populate appropriately
            if (mesh.HasFaces)
            {
                // Each corner records the other two, and Contains keeps each list free of
                // duplicates at a linear cost per check. A triangle that repeats a corner, such as
                // (4,4,5), makes vertex 4 list itself.
                for (var i = 0; i < mesh.Faces.Count; i++)
                {
                    if (!vvAdjacency.VertexAdjacency[mesh.Faces[i].x].Vertices.Contains(mesh.Faces[i].y))
                        vvAdjacency.VertexAdjacency[mesh.Faces[i].x].Vertices.Add(mesh.Faces[i].y);
                    if (!vvAdjacency.VertexAdjacency[mesh.Faces[i].x].Vertices.Contains(mesh.Faces[i].z))
                        vvAdjacency.VertexAdjacency[mesh.Faces[i].x].Vertices.Add(mesh.Faces[i].z);

                    if (!vvAdjacency.VertexAdjacency[mesh.Faces[i].y].Vertices.Contains(mesh.Faces[i].x))
                        vvAdjacency.VertexAdjacency[mesh.Faces[i].y].Vertices.Add(mesh.Faces[i].x);
                    if (!vvAdjacency.VertexAdjacency[mesh.Faces[i].y].Vertices.Contains(mesh.Faces[i].z))
                        vvAdjacency.VertexAdjacency[mesh.Faces[i].y].Vertices.Add(mesh.Faces[i].z);

                    if (!vvAdjacency.VertexAdjacency[mesh.Faces[i].z].Vertices.Contains(mesh.Faces[i].x))
                        vvAdjacency.VertexAdjacency[mesh.Faces[i].z].Vertices.Add(mesh.Faces[i].x);
                    if (!vvAdjacency.VertexAdjacency[mesh.Faces[i].z].Vertices.Contains(mesh.Faces[i].y))
                        vvAdjacency.VertexAdjacency[mesh.Faces[i].z].Vertices.Add(mesh.Faces[i].y);
                }
            }
            // Strip triangles go through the same pairing as explicit faces. Duplicates across
            // both sources are still filtered because the same per-vertex lists are used for both.
            if (mesh.HasFacesStrip)
            {
                var facesStrip = MeshOperator.BuildFacesFromFacesStrip(mesh.FacesStrip);

                for (var i = 0; i < facesStrip.Count; i++)
                {
                    if (!vvAdjacency.VertexAdjacency[facesStrip[i].x].Vertices.Contains(facesStrip[i].y))
                        vvAdjacency.VertexAdjacency[facesStrip[i].x].Vertices.Add(facesStrip[i].y);
                    if (!vvAdjacency.VertexAdjacency[facesStrip[i].x].Vertices.Contains(facesStrip[i].z))
                        vvAdjacency.VertexAdjacency[facesStrip[i].x].Vertices.Add(facesStrip[i].z);

                    if (!vvAdjacency.VertexAdjacency[facesStrip[i].y].Vertices.Contains(facesStrip[i].x))
                        vvAdjacency.VertexAdjacency[facesStrip[i].y].Vertices.Add(facesStrip[i].x);
                    if (!vvAdjacency.VertexAdjacency[facesStrip[i].y].Vertices.Contains(facesStrip[i].z))
                        vvAdjacency.VertexAdjacency[facesStrip[i].y].Vertices.Add(facesStrip[i].z);

                    if (!vvAdjacency.VertexAdjacency[facesStrip[i].z].Vertices.Contains(facesStrip[i].x))
                        vvAdjacency.VertexAdjacency[facesStrip[i].z].Vertices.Add(facesStrip[i].x);
                    if (!vvAdjacency.VertexAdjacency[facesStrip[i].z].Vertices.Contains(facesStrip[i].y))
                        vvAdjacency.VertexAdjacency[facesStrip[i].z].Vertices.Add(facesStrip[i].y);
                }
            }

            return (vvAdjacency);
        }

        /// <summary>
        /// Neighbour vertex indices of one vertex.
        /// </summary>
        public class VertexVertexAdjacencyList
        {
            public List<int> Vertices { get; } = new List<int>();
        }

        /// <summary>
        /// Indexed by vertex: entry i holds the neighbours of vertex i.
        /// </summary>
        public class VertexVertexAdjacency
        {
            public List<VertexVertexAdjacencyList> VertexAdjacency { get; } = new List<VertexVertexAdjacencyList>();
        }

        /// <summary>
        /// Face indices touching one vertex, using the shared numbering of explicit faces followed
        /// by strip triangles.
        /// </summary>
        public class VertexFaceAdjacencyList
        {
            public List<int> Faces { get; } = new List<int>();
        }

        /// <summary>
        /// Indexed by vertex: entry i lists each face that has vertex i as a corner, once per
        /// corner occurrence.
        /// </summary>
        public class VertexFaceAdjacency
        {
            public List<VertexFaceAdjacencyList> VertexAdjacency { get; } = new List<VertexFaceAdjacencyList>();

            /// <summary>
            /// Returns the first face in vert1's list that also appears in vert2's list and is not
            /// ignoringFace, or -1 if there is none. Passing -1 as ignoringFace excludes nothing.
            /// </summary>
            public int FindCommonFace(int vert1, int vert2, int ignoringFace)
            {
                foreach (var face1 in VertexAdjacency[vert1].Faces)
                {
                    foreach (var face2 in VertexAdjacency[vert2].Faces)
                    {
                        if ((face1 == face2) && (face1 != ignoringFace))
                            return (face1);
                    }
                }
                return (-1);
            }
        }

        /// <summary>
        /// Holds the neighbour face across each edge of one triangle, with -1 where no other face
        /// shares that edge.
        /// </summary>
        public class SingleFaceAdjacency
        {
            public Int3 Faces { get; set; }
        }

        /// <summary>
        /// VFA keeps the vertex-face table the neighbours were derived from. FaceAdjacency has one
        /// entry per face in the shared numbering.
        /// </summary>
        public class FaceFaceAdjacency
        {
            public VertexFaceAdjacency VFA { get; set; }
            public List<SingleFaceAdjacency> FaceAdjacency { get; } = new List<SingleFaceAdjacency>();
        }

        /// <summary>
        /// Records each triangle index under each of its three corners, so a face such as (4,4,5)
        /// is listed twice under vertex 4.
        /// </summary>
        public static VertexFaceAdjacency GenerateVertexFaceAdjacency(Daldarix.Common.Interfaces.Draw.IMesh mesh)
        {
            if (!mesh.HasAnyFaces)
                return (null);
            if (!mesh.HasVertices)
                return (null);

            var vfAdjacency = new VertexFaceAdjacency();

            // Build empty vertices
            int FACES;

            for (var i = 0; i < mesh.Vertices.Count; i++)
            {
                vfAdjacency.VertexAdjacency.Add(new VertexFaceAdjacencyList());
            }

            // FACES stays 0 when there are no explicit faces, so strip triangles then start at
            // index 0.
            FACES = 0;

            // Populate appropriately
            if (mesh.HasFaces)
            {
                FACES = mesh.Faces.Count;
                for (var i = 0; i < mesh.Faces.Count; i++)
                {
                    vfAdjacency.VertexAdjacency[mesh.Faces[i].x].Faces.Add(i);
                    vfAdjacency.VertexAdjacency[mesh.Faces[i].y].Faces.Add(i);
                    vfAdjacency.VertexAdjacency[mesh.Faces[i].z].Faces.Add(i);
                }
            }
            if (mesh.HasFacesStrip)
            {
                var facesStrip = MeshOperator.BuildFacesFromFacesStrip(mesh.FacesStrip);
                for (var i = 0; i < facesStrip.Count; i++)
                {

                    // Strip triangle i gets index i + FACES; with 10 explicit faces, the first
                    // strip triangle is face 10.
                    vfAdjacency.VertexAdjacency[facesStrip[i].x].Faces.Add(i + FACES);
                    vfAdjacency.VertexAdjacency[facesStrip[i].y].Faces.Add(i + FACES);
                    vfAdjacency.VertexAdjacency[facesStrip[i].z].Faces.Add(i + FACES);
                }
            }

            return (vfAdjacency);
        }

        /// <summary>
        /// For each face, finds the neighbour across edge x-y (X), y-z (Y) and z-x (Z) by looking
        /// for another face that contains both ends of the edge. vfa must come from
        /// GenerateVertexFaceAdjacency on the same mesh, since the face numbering and vertex lists
        /// are read from it; a null vfa throws on the first face. Where more than two faces share
        /// an edge, only the first one found in the first vertex's list is recorded.
        /// </summary>
        public static FaceFaceAdjacency GenerateFaceFaceAdjacency(Daldarix.Common.Interfaces.Draw.IMesh mesh, VertexFaceAdjacency vfa)
        {
            if (!mesh.HasAnyFaces || !mesh.HasVertices)
                return (null);

            var ffAdjacency = new FaceFaceAdjacency();
            ffAdjacency.VFA = vfa;

            int FACES;
            FACES = 0;


            if (mesh.HasFaces)
            {
                // Populate faces
                for (var i = 0; i < mesh.Faces.Count; i++)
                {
                    var s = new SingleFaceAdjacency()
                    {
                        Faces = new Int3()
                        {
                            X = FindSharedFace(mesh.Faces[i].x, mesh.Faces[i].y, i, vfa),
                            Y = FindSharedFace(mesh.Faces[i].y, mesh.Faces[i].z, i, vfa),
                            Z = FindSharedFace(mesh.Faces[i].z, mesh.Faces[i].x, i, vfa)
                        }
                    };
                    ffAdjacency.FaceAdjacency.Add(s);
                }
                // Set after the loop, because the explicit-face loop uses i directly and only the
                // strip loop needs the offset.
                FACES = mesh.Faces.Count;
            }

            // Populate strip faces
            if (mesh.HasFacesStrip)
            {
                var facesStrip = MeshOperator.BuildFacesFromFacesStrip(mesh.FacesStrip);

                for (var i = 0; i < facesStrip.Count; i++)
                {
                    // Passes i + FACES as the face to skip, so a strip triangle does not report
                    // itself as its own neighbour.
                    var s = new SingleFaceAdjacency()
                    {
                        Faces = new Int3()
                        {
                            X = FindSharedFace(facesStrip[i].x, facesStrip[i].y, i + FACES, vfa),
                            Y = FindSharedFace(facesStrip[i].y, facesStrip[i].z, i + FACES, vfa),
                            Z = FindSharedFace(facesStrip[i].z, facesStrip[i].x, i + FACES, vfa)
                        }
                    };
                    ffAdjacency.FaceAdjacency.Add(s);
                }
            }

            return (ffAdjacency);
        }

        /// <summary>
        /// Compares every face of vertex1 with every face of vertex2 and returns the first common
        /// index other than exceptForFace, or -1. Example: with faces 0=(0,1,2) and 1=(0,2,3),
        /// vertices 0 and 2 both list [0,1], and FindSharedFace(0, 2, 0, vfa) skips face 0 and
        /// returns 1. Cost grows with the product of the two list lengths.
        /// </summary>
        public static int FindSharedFace(int vertex1, int vertex2, int exceptForFace, VertexFaceAdjacency vfa)
        {
            foreach (var face1 in vfa.VertexAdjacency[vertex1].Faces)
            {
                foreach (var face2 in vfa.VertexAdjacency[vertex2].Faces)
                {
                    if ((face1 == face2) && (face1 != exceptForFace))
                        return (face1);
                }
            }
            return (-1);
        }

        /// <summary>
        /// Finds a face whose winding contains the directed edge v1 to v2 and returns its third
        /// corner through nextVert. For example, face (0,1,2) matches v1=1, v2=2 through its y-z
        /// edge and gives nextVert 0. No face is excluded, and the first match in v1's face list
        /// wins. With no match, both the result and nextVert are -1.
        /// </summary>
        public static int FindOrderedSharedFace(Daldarix.Common.Interfaces.Draw.IMesh mesh, int v1, int v2, VertexFaceAdjacency vfa, out int nextVert)
        {
            foreach (var face1 in vfa.VertexAdjacency[v1].Faces)
            {
                // Strip triangle indices start at Faces.Count, so they are skipped. With no
                // explicit faces, every candidate is skipped and the method returns -1.
                if (!mesh.HasFaces || face1 >= mesh.Faces.Count)
                    continue;
                var f1 = mesh.Faces[face1];
                // The three branches test the edge in each rotation of the corners. A face stored
                // as (2,0,1) therefore still matches v1=1, v2=2 through its z-x edge and yields
                // nextVert 0.
                if ((f1.x == v1) && (f1.y == v2))
                {
                    nextVert = f1.z;
                    return (face1);
                }
                else if ((f1.y == v1) && (f1.z == v2))
                {
                    nextVert = f1.x;
                    return (face1);
                }
                else if ((f1.z == v1) && (f1.x == v2))
                {
                    nextVert = f1.y;
                    return (face1);
                }
            }
            nextVert = -1;
            return (-1);
        }

        /// <summary>
        /// One normal per face, indexed by the shared face numbering.
        /// </summary>
        public class FaceNormals
        {
            public List<Float3> Normals { get; } = new List<Float3>();
        }

        /// <summary>
        /// Each normal is the normalized cross product of (y − x) and (z − x), so it follows the
        /// corner order. Corners (0,0,0), (1,0,0), (0,1,0) give (0,0,1), and reversing the winding
        /// flips the normal.
        /// </summary>
        public static FaceNormals GenerateFaceNormals(Daldarix.Common.Interfaces.Draw.IMesh mesh)
        {
            if (!mesh.HasAnyFaces)
                return (null);
            if (!mesh.HasVertices)
                return (null);

            // Create a place to hold the strip faces
            var facesList = new List<Int3>();

            // Generate a factor list from the facesStrip
            if (mesh.HasFacesStrip)
            {
                // The strip is expanded first so its triangle count is known for the capacity and
                // for the loop below.
                facesList = MeshOperator.BuildFacesFromFacesStrip(mesh.FacesStrip);
            }

            // Starts as the strip triangle count (0 with no strip) and then becomes the total face
            // count.
            var additionalFaces = facesList.Count;

            if (mesh.HasFaces)
            {
                additionalFaces = additionalFaces + mesh.Faces.Count;
            }

            var faceNormals = new FaceNormals();

            // Capacity is preset to the total so the list does not grow while it is being filled.
            faceNormals.Normals.Capacity = additionalFaces;

            // First, take care of faces
            if (mesh.HasFaces)
            {
                for (var i = 0; i < mesh.Faces.Count; i++)
                {
                    var e1 = mesh.Vertices[mesh.Faces[i].y] - mesh.Vertices[mesh.Faces[i].x];
                    var e2 = mesh.Vertices[mesh.Faces[i].z] - mesh.Vertices[mesh.Faces[i].x];

                    var vertex = Float3.Cross(e1, e2);

                    // A cross product with zero squared length comes from a face with coincident
                    // or collinear corners. Float3.Origin is stored instead of normalizing, which
                    // keeps the slot so indices stay aligned with face numbers.
                    if (vertex.Magnitude2() > 0.0f)
                    {
                        var normalizedVertex = vertex.Normalize();
                        faceNormals.Normals.Add(normalizedVertex);
                    }
                    else
                    {
                        faceNormals.Normals.Add(Float3.Origin);
                    }
                }
            }

            // Strip normals are appended after explicit faces, matching the numbering used by the
            // adjacency tables.
            if (mesh.HasFacesStrip)
            {
                // Take care of strips
                for (var i = 0; i < facesList.Count; i++)
                {
                    var e1 = mesh.Vertices[facesList[i].y] - mesh.Vertices[facesList[i].x];
                    var e2 = mesh.Vertices[facesList[i].z] - mesh.Vertices[facesList[i].x];

                    var vertex = Float3.Cross(e1, e2);
                    if (vertex.Magnitude2() > 0.0f)
                    {
                        var normalizedVertex = vertex.Normalize();
                        faceNormals.Normals.Add(normalizedVertex);
                    }
                    else
                    {
                        faceNormals.Normals.Add(Float3.Origin);
                    }
                }
            }

            return (faceNormals);
        }

        /// <summary>
        /// Calculates the normal of a single face.
        /// </summary>
        /// <param name="mesh">An IMesh</param>
        /// <param name="face">The index of the face in the mesh's faces</param>
        /// <returns>The normalized face normal, or the origin for a degenerate face</returns>
        public static Float3 CalculateFaceNormal(Daldarix.Common.Interfaces.Draw.IMesh mesh, int face)
        {
            // Only mesh.Faces is read, so face must index an explicit face, not a strip triangle.
            var e1 = mesh.Vertices[mesh.Faces[face].y] - mesh.Vertices[mesh.Faces[face].x];
            var e2 = mesh.Vertices[mesh.Faces[face].z] - mesh.Vertices[mesh.Faces[face].x];

            var vertex = Float3.Cross(e1, e2);

            // The threshold here is 1e-9 rather than the exact zero used in GenerateFaceNormals. A
            // face whose squared cross product lies between 0 and 1e-9 therefore gets
            // Float3.Origin here but a normalized vector there.
            if (vertex.Magnitude2() > 1e-9f)
            {
                return vertex.Normalize();
            }

            return Float3.Origin;
        }
    }
}
