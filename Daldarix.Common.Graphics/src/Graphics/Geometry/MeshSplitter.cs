/*
 * Cuts one indexed triangle mesh into several smaller meshes, either by sequential face and vertex
 * limits (Split) or by an explicit per-triangle target list (SplitMeshByTriangleIndices). Both
 * walk the source faces in order and copy each referenced vertex into its target through
 * IMesh.DuplicateVertexIntoMesh. A per-target dictionary from source index to target index makes
 * sure a vertex shared by several faces of one target is copied once, while a vertex used by faces
 * of different targets is copied into each of them. Only triangles are carried over; source lines,
 * points and strips are not.
 */
using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Draw;

namespace Daldarix.Common.Graphics.Geometry
{
    /// <summary>
    /// Represents a mesh splitter.
    /// </summary>
    public class MeshSplitter
    {
        /// <summary>
        /// Splits the mesh based on the specified max counts.
        /// </summary>
        /// <param name="mesh"> the source mesh </param>
        /// <param name="maxFaceCount"> Max number of faces </param>
        /// <param name="maxVertexCount"> Max number of vertices </param>
        public static List<IMesh> Split(IMesh mesh, int maxFaceCount, int maxVertexCount)
        {
            var meshes = new List<IMesh>();

            if (mesh == null)
            {
                return meshes;
            }
            // A mesh without vertices or faces, or one already within both limits, comes back as
            // the single element of the list. It is the same instance, not a copy.
            if (!mesh.HasVertices || !mesh.HasFaces ||
                mesh.Faces.Count <= maxFaceCount && mesh.Vertices.Count <= maxVertexCount)
            {
                meshes.Add(mesh);
                return meshes;
            }

            // faceIndex is shared by the outer and inner loops, so each sub-mesh starts at the
            // first face the previous one did not take.
            var faceIndex = 0;
            // each loop is one new mesh
            while (faceIndex < mesh.Faces.Count)
            {
                var newMesh = new Mesh();
                newMesh.CreateFacesList();
                newMesh.CreateVertexList();
                if (mesh.HasColors) newMesh.CreateColorList();
                if (mesh.HasNormals) newMesh.CreateNormalList();
                if (mesh.HasTangents) newMesh.CreateTangentList();
                newMesh.TextureCoordinates.CopyChannelTypesOnly(mesh.TextureCoordinates);
                // For each coefficient kind, only one list is created, compressed or plain,
                // depending on whether the source has compressed data. One-sided and two-sided PRT
                // are handled independently here.
                if (mesh.HasPrtCoeffs)
                {
                    if (mesh.PrtData.CompressedSelfShadowCoeffs != null)
                    {
                        newMesh.CreateCompressedPRTCoeffList(newMesh.Vertices.Count);
                    }
                    else
                    {
                        newMesh.CreatePRTCoeffList(newMesh.Vertices.Count);
                    }
                }

                if (mesh.HasTwoSidedPrtCoeffs)
                {
                    if (mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs != null)
                    {
                        newMesh.CreateTwoSidedCompressedPRTCoeffList(newMesh.Vertices.Count);
                    }
                    else
                    {
                        newMesh.CreateTwoSidedPRTCoeffList(newMesh.Vertices.Count);
                    }
                }

                if (mesh.HasTwoSidedAOCoeffs)
                {
                    if (mesh.TwoSidedAOData.CompressedAOCoeffs != null)
                    {
                        newMesh.CreateTwoSidedCompressedAOCoeffList(newMesh.Vertices.Count);
                    }
                    else
                    {
                        newMesh.CreateTwoSidedAOCoeffList(newMesh.Vertices.Count);
                    }
                }

                // create a collection that maps the big mesh's vert indices to the small mesh's vert indices
                var vertDictionary = new Dictionary<int, int>();
                // The vertex test reserves room for a whole face: a face is admitted only while
                // the count is below maxVertexCount - 3, and it adds at most three vertices. With
                // maxVertexCount 100, a face is still taken at 96 vertices, so a sub-mesh ends
                // with at most 99. Each pass must take at least one face for faceIndex to advance,
                // which needs maxFaceCount of at least 1 and maxVertexCount above 3.
                while (faceIndex < mesh.Faces.Count
                       && (newMesh.Faces.Count < maxFaceCount)
                       && (newMesh.Vertices.Count < (maxVertexCount - 3))
                    )
                {
                    Int3 face = mesh.Faces[faceIndex++];
                    var newFace = new Int3
                    {
                        X = GetNewVertexIndex(face.X, mesh, newMesh, vertDictionary), 
                        Y = GetNewVertexIndex(face.Y, mesh, newMesh, vertDictionary), 
                        Z = GetNewVertexIndex(face.Z, mesh, newMesh, vertDictionary)
                    };

                    newMesh.Faces.Add(newFace);
                }
                meshes.Add(newMesh);
            }

            return meshes;
        }

        /// <summary>
        /// Returns the sub-mesh index for a source vertex. On first use it copies the vertex into
        /// the sub-mesh and caches the index that DuplicateVertexIntoMesh returns.
        /// </summary>
        private static int GetNewVertexIndex(int oldVertexIndex, IMesh oldMesh, IMesh newMesh, IDictionary <int, int> sourceVertexIndexToDestVertexIndexDictionary)
        {
            if (sourceVertexIndexToDestVertexIndexDictionary.ContainsKey(oldVertexIndex))
            {
                return sourceVertexIndexToDestVertexIndexDictionary[oldVertexIndex];
            }
            int newVertIndex = oldMesh.DuplicateVertexIntoMesh(oldVertexIndex, newMesh);
            sourceVertexIndexToDestVertexIndexDictionary.Add(oldVertexIndex, newVertIndex);
            return newVertIndex;
        }

        /// <summary>
        /// trianglemeshselection[i] names the output mesh for source face i, so it is read in step
        /// with mesh.Faces, must be no longer than it, and must hold non-negative values. Selection
        /// [0, 2, 0] gives three entries: entry 0 with two triangles, entry 1 null and entry 2 with
        /// one.
        /// </summary>
        public static List<IMesh> SplitMeshByTriangleIndices(IMesh mesh, List<int> trianglemeshselection)
        {
            var newmeshes = new List<IMesh>();
            var newmeshes_to_oldmesh = new List<Dictionary<int, int>>();

            for (int faceIndex = 0; faceIndex < trianglemeshselection.Count; ++faceIndex)
            {
                var newmeshogindex = trianglemeshselection[faceIndex];
                // Grows both lists together with null entries, so a mesh and its index dictionary
                // share a slot. Slots that no face selects stay null in the result.
                while (newmeshes.Count <= newmeshogindex)
                {
                    newmeshes.Add(null);
                    newmeshes_to_oldmesh.Add(null);
                }

                if (newmeshes[newmeshogindex] == null)
                {
                    newmeshes[newmeshogindex] = new Mesh();
                    newmeshes[newmeshogindex].CreateFacesList();
                }

                if (newmeshes_to_oldmesh[newmeshogindex] == null)
                {
                    newmeshes_to_oldmesh[newmeshogindex] = new Dictionary<int, int>();
                }

                IMesh newmesh = newmeshes[newmeshogindex];
                Dictionary<int, int> oldindtonew = newmeshes_to_oldmesh[newmeshogindex];

                Int3 oldface = mesh.Faces[faceIndex];
                Int3 newface = new Int3();


                // Each corner reuses the target's copy of the source vertex if there is one;
                // otherwise it copies the vertex in and records the new index. Vertex numbering in
                // a target therefore follows the order of first use.
                if (oldindtonew.ContainsKey(oldface.x))
                {
                    newface.x = oldindtonew[oldface.x];
                }
                else
                {
                    // doesn't exist yet, so we'll add it.
                    int newindex = mesh.DuplicateVertexIntoMesh(oldface.x, newmesh);
                    oldindtonew.Add(oldface.x, newindex);
                    newface.x = newindex;
                }

                if (oldindtonew.ContainsKey(oldface.y))
                {
                    newface.y = oldindtonew[oldface.y];
                }
                else
                {
                    // doesn't exist yet, so we'll add it.
                    int newindex = mesh.DuplicateVertexIntoMesh(oldface.y, newmesh);
                    oldindtonew.Add(oldface.y, newindex);
                    newface.y = newindex;
                }

                if (oldindtonew.ContainsKey(oldface.z))
                {
                    newface.z = oldindtonew[oldface.z];
                }
                else
                {
                    // doesn't exist yet, so we'll add it.
                    int newindex = mesh.DuplicateVertexIntoMesh(oldface.z, newmesh);
                    oldindtonew.Add(oldface.z, newindex);
                    newface.z = newindex;
                }

                newmesh.AddTriangle(newface);


            }

            return newmeshes;


        }
    }
}
