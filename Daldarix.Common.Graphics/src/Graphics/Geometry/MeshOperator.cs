using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Graphics.Interfaces.Draw;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.SunSky;

namespace Daldarix.Common.Graphics.Geometry
{
    /// <summary>
    /// This class provides static methods for testing and 
    /// manipulating IMeshes.
    /// </summary>
    public class MeshOperator
    {
        #region Check Equality
        /// <summary>
        /// Check to see if the given mesh includes the given semantic
        /// </summary>
        /// <param name="mesh">The mesh to check for inclusion</param>
        /// <param name="semantic">The semantic to search for</param>
        /// <returns>True if the mesh holds data for the semantic, otherwise false</returns>
        public static bool IncludesSemantic(IMesh mesh, MeshComponent semantic)
        {
            if (mesh == null)
                return false;

            switch (semantic)
            {
                case MeshComponent.Normal:
                    return mesh.HasNormals;
                case MeshComponent.Color:
                    return mesh.HasColors;
                case MeshComponent.Vertex:
                    return mesh.HasVertices;
                case MeshComponent.Tangent:
                    return mesh.HasTangents;
                case MeshComponent.TextureCoordinate:
                    return mesh.HasAnyTextureCoordinates;
            }

            // Semantics not listed in the switch report false.
            return false;
        }
        #endregion // Check Equality

        #region Information
        /// <summary>
        ///     Get the minimum distance between the vertices of two meshes
        /// </summary>
        /// <param name="mesh1">The first mesh</param>
        /// <param name="mesh2">The second mesh</param>
        /// <returns>The closest vertex distance between the two meshes</returns>
        public static float GetDistanceBetweenClosestSurfacePoints(Mesh mesh1, Mesh mesh2)
        {
            using (new Base.Diagnostics.FunctionTimer("GetDistanceBetweenClosestSurfacePoints"))
            {
                float minDistance = float.MaxValue;
                foreach (Float3 v1 in mesh1.Vertices)
                {
                    foreach (Float3 v2 in mesh2.Vertices)
                    {
                        // Squared distances are compared, and the square root is taken once at the
                        // end. The cost is proportional to the product of both vertex counts.
                        float dist = Float3.Distance2(v1, v2);
                        if (dist < minDistance)
                            minDistance = dist;
                    }
                }

                // If either mesh has no vertices, the minimum stays at MaxValue and its root is
                // returned.
                return (float)Math.Sqrt(minDistance);
            }
        }
        #endregion // Information

        #region Normal related Functions
        /// <summary>
        /// This function generates a normal for every vertex in the
        /// supplied mesh.  If the mesh has no face information, the function
        /// returns successfully with no effect on the mesh.  The mesh must
        /// have vertex data, otherwise an exception will be thrown.  If the 
        /// supplied mesh already has a normal list, the values in that list 
        /// will be reused and overwritten.
        /// </summary>
        /// <param name="mesh">The mesh for which the normals will be generated</param>
        /// <returns>True if successful, false otherwise</returns>
        public static bool BuildNormals(IMesh mesh)
        {
            // If there are no faces, success
            if (mesh.HasAnyFaces == false)
                return true;

            // Convert strips to faces for this operation
            if (mesh.HasFacesStrip)
                ConvertFromTriangleStrips(mesh);

            ConnectivityMesh.VertexFaceAdjacency vfa;
            ConnectivityMesh.FaceNormals fn;

            // Ensure that required mesh components exist
            if (mesh.HasNormals == false)
            {
                mesh.CreateNormalList();
                // List lengths are matched before per-vertex indexing into Normals.
                mesh.EnforceArrayLengthMatching();
            }
            else
            {
                mesh.EnforceArrayLengthMatching();

                // Existing normals are zeroed because the loop below accumulates into them with
                // +=.
                int count = mesh.Normals.Count;
                for (int i = 0; i < count; i++)
                    mesh.Normals[i] = Float3.Origin;
            }

            vfa = ConnectivityMesh.GenerateVertexFaceAdjacency(mesh);
                if (vfa == null)
            {
                ConsoleOutput.Warning("Failed to build Vertex Face Adjacency. BuildNormals will fail.");
                return false;
            }

            // Compute normals for each triangle
            fn = ConnectivityMesh.GenerateFaceNormals(mesh);
            if (fn == null)
            {
                ConsoleOutput.Warning("Failed to build FaceNormals. BuildNormals will fail.");
                return false;
            }

            // For each vertex, compute a normal by averaging the normals
            // for each triangle attached to that vertex
            for (int j = 0; j < mesh.Vertices.Count; j++)
            {
                for (int k = 0; k < vfa.VertexAdjacency[j].Faces.Count; k++)
                    mesh.Normals[j] += fn.Normals[vfa.VertexAdjacency[j].Faces[k]];

                // A squared length at or below 1e-8, meaning length 1e-4, is treated as no usable
                // direction. This covers isolated vertices and cancelling face normals, and such
                // vertices get +Y instead.
                if (mesh.Normals[j].Magnitude2() > 1e-8f)
                    mesh.Normals[j] = mesh.Normals[j].Normalize();
                else
                    mesh.Normals[j] = Float3.YAxis;
            }

            // Flush out prt vector since there is new shading
            mesh.ClearPRTData();

            return true;
        }

        /// <summary>
        /// This function can be used to build normals for a faceted
        /// mesh - vertices whose normals differ by more than the
        /// supplied angle will be divided into separate vertices.
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="creaseAngleRadians"></param>
        /// <param name="doNotAssignNewFaceNormals"></param>
        /// <returns></returns>
        public static bool BuildFacetedNormals(IMesh mesh, float creaseAngleRadians, bool doNotAssignNewFaceNormals)
        {
            // If there are no faces, success
            if (mesh.HasAnyFaces == false)
                return true;

            // Angles beyond pi join every face, so build smooth normals instead
            if (creaseAngleRadians > (float)Math.PI)
                return BuildNormals(mesh);

            if (mesh.HasFacesStrip)
                ConvertFromTriangleStrips(mesh);

            ConnectivityMesh.VertexFaceAdjacency vfa = ConnectivityMesh.GenerateVertexFaceAdjacency(mesh);
            if (vfa == null)
            {
                ConsoleOutput.Warning("Failed to build Vertex Face Adjacency. BuildNormals will fail.");
                return false;
            }

            // Compute normals for each triangle
            ConnectivityMesh.FaceNormals fn = ConnectivityMesh.GenerateFaceNormals(mesh);
            if (fn == null)
            {
                ConsoleOutput.Warning("Failed to build FaceNormals. BuildNormals will fail.");
                return false;
            }

            // Faces join a group only when the dot product of their normals with the group normal
            // exceeds this cosine. For example, a crease of pi/6 gives about 0.866, so faces more
            // than 30 degrees apart are split.
            float creaseAngleCosine = (float)Math.Cos(creaseAngleRadians);

            // For each vertex, compute a normal by averaging the normals for each face attached to that vertex
            // Any faces that are past the crease angle from the others are given their own vertex
            int vertCount = mesh.Vertices.Count;
            // The count is captured before the loop, so vertices appended by DuplicateVertex are
            // not visited again.
            for (int i = 0; i < vertCount; i++)
            {
                // This vertex has at least one incident face
                if (vfa.VertexAdjacency[i].Faces.Count >= 1)
                {
                    // The first group, containing the first face
                    List<List<int>> faceGroup = new List<List<int>>();
                    List<Float3> faceGroupNormal = new List<Float3>();
                    faceGroup.Add(new List<int>());
                    faceGroup[0].Add(vfa.VertexAdjacency[i].Faces[0]);
                    faceGroupNormal.Add(fn.Normals[vfa.VertexAdjacency[i].Faces[0]]);

                    // Sort incident faces into groups based on their normals
                    for (int j = 1; j < vfa.VertexAdjacency[i].Faces.Count; j++)
                    {
                        bool inSameGroup = false;
                        // Attach to an existing group if possible
                        for (int g = 0; g < faceGroup.Count && inSameGroup == false; ++g)
                        {
                            // A face goes to the first group within the crease angle, not the
                            // closest one. The grouping therefore depends on the order of the
                            // adjacency list.
                            if (Float3.Dot(faceGroupNormal[g], fn.Normals[vfa.VertexAdjacency[i].Faces[j]]) > creaseAngleCosine)
                            {
                                // Face group contains the definite list of vertex faces attached to vertex i
                                faceGroup[g].Add(vfa.VertexAdjacency[i].Faces[j]);

                                // Compute new average normal using the incoming normal and the weighted old group normal
                                faceGroupNormal[g] = Float3.Normalize(faceGroupNormal[g] * ((faceGroup[g].Count - 1) / (float)faceGroup[g].Count) +
                                    fn.Normals[vfa.VertexAdjacency[i].Faces[j]] * (1.0f / faceGroup[g].Count));

                                inSameGroup = true;
                            }
                        }

                        // Current face wasn't a member of any existing group - create a new group
                        if (inSameGroup == false)
                        {
                            faceGroup.Add(new List<int>());
                            faceGroup[faceGroup.Count - 1].Add(vfa.VertexAdjacency[i].Faces[j]);
                            faceGroupNormal.Add(fn.Normals[vfa.VertexAdjacency[i].Faces[j]]);
                        }
                    }

                    // This vertex has faces that span items not included in a single normal group
                    if (faceGroup.Count > 1)
                    {
                        // Now that normals are sorted, duplicate vertex and reassign faces to the duplicated vertex
                        for (int j = 1; j < faceGroup.Count; j++)
                        {
                            // Group 0 keeps the original vertex. Each later group gets its own
                            // copy, and its faces are repointed to that copy.
                            int newVertId = mesh.DuplicateVertex(i);

                            // Adjust faces pointing to the duplicated vertex
                            for (int k = 0; k < faceGroup[j].Count; k++)
                                mesh.ChangeFaceVertex(faceGroup[j][k], i, newVertId);
                        }
                    }
                }
            }

            // Flush out prt vector since there is new shading
            mesh.ClearPRTData();

            // Build correct normals for new mesh
            if (!doNotAssignNewFaceNormals)
            {
                // Normals are rebuilt after splitting so each copy averages only its own group's
                // faces.
                BuildNormals(mesh);
            }

            return true;
        }
		
        public static void CleanupMesh(IMesh mesh)
        {
            // Degenerate faces are removed before NaN cleanup, so NaN normals from zero-area faces
            // still get reset.
            ClearDegenerateTriangles(mesh);
            ClearNaNData(mesh);
        }

		/// <summary>
		/// This function can be used to ensure all vertex normals point to the same side
		/// as the faces they belong to.
		/// 
		/// This operation does nothing if the mesh has no faces, vertices or normals.
		/// </summary>
		/// <param name="mesh"></param>
		/// <returns></returns>
		public static bool FixFaceWindingNormals(IMesh mesh)
        {
            // If there are no faces, success
            if (mesh.HasAnyFaces == false || mesh.HasVertices == false|| mesh.HasNormals == false)
                return true;

            if (mesh.HasFacesStrip)
                ConvertFromTriangleStrips(mesh);

            // Compute normals for each triangle
            ConnectivityMesh.FaceNormals fn = ConnectivityMesh.GenerateFaceNormals(mesh);
            if (fn == null)
            {
                ConsoleOutput.Warning("Failed to build FaceNormals. FixFaceWindingNormals will fail.");
                return false;
            }

            // For each face, if face normal is not within 90 of both the vertex normals, flip the vertex's normal
            for (int i = 0; i < fn.Normals.Count; ++i)
            {
                int[] fv = new int[3] { mesh.Faces[i].x, mesh.Faces[i].y, mesh.Faces[i].z };
                for (int j = 0; j < fv.Length; ++j )
                {
                    // A vertex shared by several faces can be flipped by each face in turn, so the
                    // final direction depends on face order.
                    if (Float3.Dot(fn.Normals[i], mesh.Normals[fv[j]]) < 0)
                        mesh.Normals[fv[j]] = -mesh.Normals[fv[j]];
                }
            }

            return true;
        }
        #endregion // Normal related Functions

        #region Adjacency related Functions
        /// <summary>
        /// Takes a mesh with faceted normals and builds a new 
        /// mesh with a single normal per vertex.
        /// </summary>
        /// <param name="mesh">The mesh to collapse</param>
        /// <returns>A new mesh with no duplicate vertices</returns>
		public static IMesh CollapseFacetedVertices(IMesh mesh)
		{
			List<int> oldVertToNewVertMap;
			return CollapseFacetedVertices(mesh, out oldVertToNewVertMap);
		}

		/// <summary>
		/// Takes a mesh with faceted normals and builds a new 
		/// mesh with a single normal per vertex.
		/// </summary>
		/// <param name="mesh">The mesh to collapse</param>
		/// <param name="oldVertToNewVertMap">The mapping from the old vert indexing to the new vert indexing</param>
		/// <returns>A new mesh with no duplicate vertices</returns>
		public static IMesh CollapseFacetedVertices(IMesh mesh, out List<int> oldVertToNewVertMap)
		{
			// The map stays null on the early returns, and the input mesh is returned as is.
			oldVertToNewVertMap = null;
            if (mesh.HasAnyFaces == false)
                return mesh;

            if (!mesh.HasVertices)
                return mesh;

            if (mesh.HasFacesStrip)
                ConvertFromTriangleStrips(mesh);

            mesh.ClearPRTData();
            // Positions are compared while normals and texture coordinates are ignored, so
            // vertices split only by those attributes merge. Precomputed lighting is cleared first
            // because indices change.
            return MeshOptimizer.Optimize(mesh, VertexComparisonOptions.IgnoreNormalsAndTexCoords, out oldVertToNewVertMap);
        }

        /// <summary>
        /// Tangent vectors are currently computed for each 
        /// vertex by assuming that each vertices tangent is 
        /// the average tangent of each of the surrounding triangles.
        /// </summary>
        /// <param name="mesh">The mesh whose tangents must be defined</param>
        /// <returns>True if successful, false otherwise</returns>
        public static bool BuildTangentsFromUVs(IMesh mesh)
        {
            // If there are no faces, success
            if (mesh.HasAnyFaces == false)
                return true;

            if (mesh.HasFacesStrip)
                ConvertFromTriangleStrips(mesh);

            // Ensure that required mesh components exist
            if (mesh.HasTangents == false)
                mesh.CreateTangentList();
            mesh.EnforceArrayLengthMatching();

            ConnectivityMesh.VertexFaceAdjacency vfa;

            vfa = ConnectivityMesh.GenerateVertexFaceAdjacency(mesh);
            if (vfa == null)
            {
                ConsoleOutput.Warning("Failed to build Vertex Face Adjacency. BuildTangentsFromUVs will fail.");
                return false;
            }

            // For each vertex, compute a tangent
            for (int j = 0; j < mesh.Vertices.Count; j++)
            {
                Float3 averageTangent = Float3.Origin;

                foreach(int faceIndex in vfa.VertexAdjacency[j].Faces)
                {
                    Int3 indices = mesh.Faces[faceIndex];

                    Float3 vertex1 = mesh.Vertices[indices.x];
                    Float3 vertex2 = mesh.Vertices[indices.y];
                    Float3 vertex3 = mesh.Vertices[indices.z];
                                                                  
                    // Channel 0 must have two-component coordinates for every vertex.
                    Float2 texCoord1 = mesh.TextureCoordinates[0].Tex2[indices.x];
                    Float2 texCoord2 = mesh.TextureCoordinates[0].Tex2[indices.y];
                    Float2 texCoord3 = mesh.TextureCoordinates[0].Tex2[indices.z];

					Float3 v2_v1 = vertex2 - vertex1;
					Float3 v3_v1 = vertex3 - vertex1;

					Float2 tc2_tc1 = texCoord2 - texCoord1;
					Float2 tc3_tc1 = texCoord3 - texCoord1;

					// This is the reciprocal of the UV-area determinant. Zero UV area gives
					// infinity, and 0/0 gives NaN; both are caught below.
					float tangentDet = 1f / (tc2_tc1.X * tc3_tc1.Y - tc2_tc1.Y * tc3_tc1.X);
					// Multiplied by tangentDet, this is the standard UV-derived tangent (dv2 * e1
					// - dv1 * e2) / det.
					Float3 normDetVec = tc3_tc1.Y * v2_v1 - tc2_tc1.Y * v3_v1;

					if (normDetVec.Magnitude() < 1e-9f || float.IsInfinity(tangentDet) || float.IsNaN(tangentDet))
					{
						// Degenerate texture coordinates: fall back to a direction built from the
						// triangle edges, so that valid triangles still dominate the average
						Float3 normal = Float3.Cross(Float3.Cross(vertex3 - vertex1, vertex2 - vertex1), vertex3 - vertex1).Normalize();
						averageTangent += normal;
					}
					else
					{
                        // Each face's tangent is weighted by the cross-product magnitude (twice
                        // the triangle area), so larger triangles influence the average more.
                        float countersignParallelogramArea = Float3.Cross(v2_v1, v3_v1).Magnitude();
						averageTangent -= normDetVec * countersignParallelogramArea * tangentDet;
					}
				}

				if (averageTangent.Magnitude2() > float.MinValue)
					mesh.Tangents[j] = -averageTangent.Normalize();
            }

            return true;
        }

		public static void BuildTextureCoordinates(IMesh mesh, TextureCoordinateMapping mapping)
        {
			BuildTextureCoordinates(mesh, mapping, true);
		}
		

		public static void BuildTextureCoordinates(IMesh mesh, TextureCoordinateMapping mapping, bool overridefirstchannel)
		{
			if (mesh == null)
				return;

			int channelToWriteInto = 0;
			// With no channels yet, a channel sized by the mapping is created. Otherwise the
			// diffuse channel is overwritten.
			if (mesh.TextureCoordinates.NumberOfChannels == 0)
			{
				channelToWriteInto = mesh.TextureCoordinates.CreateTextureCoordinateChannel(mapping.GetNumberOfTextureCoordinateComponents(mesh,TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel));
			}
			else
			{
				channelToWriteInto = mesh.TextureCoordinates.GetDataChannel(TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel);
			}

			if (!mesh.HasTangents)
				mesh.CreateTangentList();

			mesh.EnforceArrayLengthMatching();

            for (int vertIndex = 0; vertIndex < mesh.Vertices.Count; vertIndex++)
            {
				Float4 uvw = Float4.Origin;
				Float3 tan = Float3.Origin;
				mapping.GetMappingAt(vertIndex, mesh, TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel, ref uvw, ref tan);
				// Only the first two mapping components are stored, as two-component coordinates.
				mesh.TextureCoordinates.GetChannel(channelToWriteInto).Tex2[vertIndex] = new Float2(uvw.X, uvw.Y);
				mesh.Tangents[vertIndex] = tan;
			}
		}

		public static void BakeMaterialAndTextureTilingIntoMesh(IMesh mesh, TextureOperations materialTextureOperations, TextureOperations diffuseTextureOperations)
		{
			// Each texture operation supplies a tiling (scale) and a shift (offset).
			// Scales are multiplied and offsets are added, then the result is applied
			// to the diffuse texture coordinates.
			Float2 accumulatedScaleST = new Float2( 1, 1 );

			Float2 accumulatedSTOffset = new Float2( 0, 0 );

			if (materialTextureOperations != null)
			{
				accumulatedScaleST.X *= materialTextureOperations.TileS;
				accumulatedScaleST.Y *= materialTextureOperations.TileT;
				accumulatedSTOffset.X += materialTextureOperations.ShiftS;
				accumulatedSTOffset.Y += materialTextureOperations.ShiftT;
			}
			if (diffuseTextureOperations != null)
			{
				accumulatedScaleST.X *= diffuseTextureOperations.TileS;
				accumulatedScaleST.Y *= diffuseTextureOperations.TileT;
				accumulatedSTOffset.X += diffuseTextureOperations.ShiftS;
				accumulatedSTOffset.Y += diffuseTextureOperations.ShiftT;
			}

			// Identity scale and zero offset leave coordinates unchanged, so the pass is skipped.
			if ( accumulatedScaleST.X == 1 && accumulatedScaleST.Y == 1 && accumulatedSTOffset.X == 0 && accumulatedSTOffset.Y == 0 )
				return;

			int diffuseChannel = mesh.TextureCoordinates.GetDataChannel(TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel);
			if (diffuseChannel >= 0)
			{
				IMeshTextureCoordinateChannel tc = mesh.TextureCoordinates.GetChannel(diffuseChannel);
				if (tc.Tex2 != null)
				{
					for (int i=0, numTCs = tc.Tex2.Count; i < numTCs; ++i)
					{
						Float2 texCoord = tc.Tex2[i];
						texCoord.X *= accumulatedScaleST.X;
						texCoord.Y *= accumulatedScaleST.Y;
						texCoord.X += accumulatedSTOffset.X;
						texCoord.Y += accumulatedSTOffset.Y;
						tc.Tex2[i] = texCoord;
					}
				}
			}
		}
        #endregion // AdjacencyRelated Functions

        #region Normal-Face relationship enforcement
        /// <summary>
        /// Takes a mesh and ensures that every normal
        /// on the mesh faces outward of the mesh on at
        /// least one surface.  If a normal is inwardly facing
        /// on all its surfaces, that normal will be negated.
        /// </summary>
        /// <param name="mesh">The mesh on which to adjust normals</param>
        public static void MakeFaceNormalsAndVertexNormalsConsistent(IMesh mesh)
        {
            if (mesh == null)
                return;

            // If there are no faces, success
            if (mesh.HasAnyFaces == false)
                return;

            // No normals exist, do nothing
            if (mesh.HasNormals == false)
                return;

            // Normals will be changed, flush PRT
            mesh.ClearPRTData();

            ConnectivityMesh.FaceNormals fn = ConnectivityMesh.GenerateFaceNormals(mesh);
            ConnectivityMesh.VertexFaceAdjacency vfa = ConnectivityMesh.GenerateVertexFaceAdjacency(mesh);

            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                Float3 vertexNormal = mesh.Normals[i];

                bool foundPositive = false;
                bool foundNegative = false;

                foreach (int faceIndex in vfa.VertexAdjacency[i].Faces)
                {
                    // A dot product of exactly zero counts as facing away.
                    if (Float3.Dot(vertexNormal, fn.Normals[faceIndex]) > 0)
                        foundPositive = true;
                    else
                        foundNegative = true;
                }

                // A normal is negated only when it disagrees with every incident face. A vertex
                // with no faces keeps its normal.
                if (foundNegative && !foundPositive)
                    mesh.Normals[i] = -vertexNormal;
            }
        }
        #endregion // Normal-Face relationship enforcement

        #region Face Relationship functions

        /// <summary>
        /// Flips all the faces in a mesh compared to the mesh's vertex and ordering
        /// </summary>
        /// <param name="mesh"></param>
        public static void FlipAllFaces(IMesh mesh)
        {
            if (mesh == null)
                return;

            if (mesh.HasFaces)
            {
                for ( int i = 0; i < mesh.Faces.Count; i++ )
                {
                    Int3 f = mesh.Faces[i];
                    // Swapping the last two indices reverses the winding while keeping the same
                    // vertices.
                    mesh.Faces[i] = new Int3( f.x, f.z, f.y );
                }
            }

            if (mesh.HasFacesStrip)
            {
                // Repeating the first index shifts every later triangle by one position. This
                // flips the strip parity and so reverses every triangle's winding. It reads index
                // 0, so the strip must not be empty.
                mesh.FacesStrip.Insert( 0, mesh.FacesStrip[0] );
			}
        }

        /// <summary>
        /// Flips all the faces and normals in a mesh compared to the mesh's vertex and ordering
        /// </summary>
        /// <param name="mesh"></param>
        public static void FlipAllFacesAndNormals(IMesh mesh)
        {
            if (mesh == null)
                return;

            if (!mesh.HasNormals)
                return;

            if (mesh.HasFaces)
            {
                for (int i = 0; i < mesh.Faces.Count; i++)
                {
                    Int3 f = mesh.Faces[i];
                    mesh.Faces[i] = new Int3(f.x, f.z, f.y);
                }
            }

            if (mesh.HasFacesStrip)
            {
                mesh.FacesStrip.Insert(0, mesh.FacesStrip[0]);
            }

            for (int i = 0; i < mesh.Normals.Count; i++)
            {
                mesh.Normals[i] = -mesh.Normals[i];
            }
        }

        public static int GetCountOfFacesFacingAwayFromCenter(IMesh mesh)
        {
            if (mesh == null)
                return 0;

            if (!mesh.HasFaces)
                return 0;

            Float3 center = mesh.BoundingBox.GetCenter();
            ConnectivityMesh.FaceNormals fn = ConnectivityMesh.GenerateFaceNormals(mesh);

            int count = 0;
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                // Only the first corner is tested, so a face counts when that corner lies behind
                // its plane as seen from the box centre.
                float d = Float3.Dot(mesh.Vertices[mesh.Faces[i].x] - center, fn.Normals[i]);
                if (d < 0)
                    count++;
            }
            return count;
        }
        /// <summary>
        /// Builds a copy of the mesh mirrored across the given plane,
        /// with its faces flipped to keep their winding.
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="planeOfSymmetry"></param>
        /// <returns></returns>
        public static IMesh GetReflection(IMesh mesh, Plane planeOfSymmetry)
        {
            // A mirror reverses handedness, so the faces are flipped afterwards to keep their
            // outward winding.
            Matrix34 flipAcrossSym = planeOfSymmetry.BuildFlipMatrix();
            IMesh mirrorMesh = mesh.Clone() as IMesh;
            if (mesh.HasVertices)
            {
                for (int i = 0; i < mesh.Vertices.Count; i++)
                    mirrorMesh.Vertices[i] = flipAcrossSym.Transform(mesh.Vertices[i]);
            }
            if (mesh.HasNormals)
            {
                for (int i = 0; i < mesh.Normals.Count; i++)
                    mirrorMesh.Normals[i] = flipAcrossSym.Transform3x3(mesh.Normals[i]);
            }
            FlipAllFaces(mirrorMesh);
            return mirrorMesh;
        }

        #endregion // Face Relationship functions

        #region PickInfo

        /// <summary>
        /// Locates the face on the mesh which is closest to the supplied point.
        /// </summary>
        /// <param name="mesh">The mesh on which to search</param>
        /// <param name="location">The location to which to look</param>
        /// <param name="threshold">The distance a face must be within in order to be used</param>
        /// <returns>The index of the minimum distance face if one is found, otherwise -1</returns>
        public static int CalculateClosestFaceTo(IMesh mesh, Float3 location, float threshold)
        {
            // Find the face that is closest to the location
            // unless it was >thresh away in which case its a miss
            float minDistance = threshold;
            int leastDistanceIndex = -1;

            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                Int3 tri = mesh.Faces[i];
                Float3 closestPoint;
                float distanceToTriangle = TriangleMath.CalculateDistanceToPoint(mesh.Vertices[tri.x], mesh.Vertices[tri.y], mesh.Vertices[tri.z],
                    location, out closestPoint);
                // The threshold starts as the current best, so only faces strictly closer than it
                // can win. The result is -1 when none is.
                if (Math.Abs(distanceToTriangle) < minDistance)
                {
                    minDistance = Math.Abs(distanceToTriangle);
                    leastDistanceIndex = i;
                }
            }

            return leastDistanceIndex;
        }

        #endregion //PickInfo

        #region Discrete Mesh functions

        /// <summary>
        /// An algorithm for separating a compound mesh into multiple
        /// discrete meshes.
        /// </summary>
        /// <param name="sourceMesh">The mesh to divide</param>
        /// <returns>An enumerable list of meshes</returns>
        public static ICollection<IMesh> DivideIntoDiscreteMeshes(IMesh sourceMesh)
        {
            if (sourceMesh.HasFacesStrip)
                ConvertFromTriangleStrips(sourceMesh);

            // Each index in the meshSelector will be the sourceMesh index with
            // a number specifying which mesh this vertex is part of
            Dictionary<int,int> vertToMeshAssignment = new Dictionary<int,int>();

            // Meshes is an array of old vertex to new vertex dictionaries
            // for each mesh
            List<DoubleDictionary<int, int>> meshMaps = new List<DoubleDictionary<int, int>>();

            ConnectivityMesh.VertexVertexAdjacency vertexVertexAdjacency =
                ConnectivityMesh.GenerateVertexVertexAdjacency(sourceMesh);
            ConnectivityMesh.VertexFaceAdjacency vertexFaceAdjacency =
                ConnectivityMesh.GenerateVertexFaceAdjacency(sourceMesh);

            // Separate each of them
            for (int i = 0; i < sourceMesh.Vertices.Count; i++)
            {
                // Determine which mesh this vertex belongs to
                if (!vertToMeshAssignment.ContainsKey(i))
                {
                    // The next free index identifies the new mesh
                    int meshIndex = meshMaps.Count;

                    // Create new mesh map
                    DoubleDictionary<int, int> currMeshMap = new DoubleDictionary<int, int>();

                    // Push the map onto the array
                    meshMaps.Add(currMeshMap);

                    // Search down the branches of this tree iteratively
                    IterativelyRegisterVertices(vertexVertexAdjacency, i, meshIndex, vertToMeshAssignment, currMeshMap);
                }
            }

            // Create seperate meshes
            List<IMesh> separatedMeshes = new List<IMesh>();
            foreach (DoubleDictionary<int, int> currMeshMap in meshMaps)
            {
                Mesh newMesh = new Mesh();
                // Size each of these lists appropriately
                newMesh.CreateVertexList(currMeshMap.Count);
                newMesh.CreateFacesList();
                newMesh.CreateTwoSidedCompressedPRTCoeffList(newMesh.Vertices.Count);
                newMesh.CreateTwoSidedPRTCoeffList(newMesh.Vertices.Count);

                Dictionary<Int3, bool> facesAdded = new Dictionary<Int3, bool>(sourceMesh.Faces.Count);
                // Assign values to mesh
                for (int i = 0; i < currMeshMap.ReverseDictionary.Keys.Count; i++)
                {
                    int oldVertIndex = currMeshMap.ReverseDictionary[i];
                    
                    // Always create vertex and face lists
                    newMesh.AddVertex(sourceMesh.Vertices[oldVertIndex], true);
                    // other lists might not exist
                    if (sourceMesh.HasNormals)
                    {
                        if (newMesh.Normals == null)
                            newMesh.CreateNormalList();
                        newMesh.AddNormal(sourceMesh.Normals[oldVertIndex]);
                    }
                    if (sourceMesh.HasTangents)
                    {
                        if (newMesh.Tangents == null)
                            newMesh.CreateTangentList();
                        newMesh.AddTangent(sourceMesh.Tangents[oldVertIndex]);
                    }
                    if (sourceMesh.HasColors)
                    {
                        if (newMesh.Colors == null)
                            newMesh.CreateColorList();
                        newMesh.AddColor(sourceMesh.Colors[oldVertIndex]);
                    }
                    if (sourceMesh.HasLines)
                    {
                        if (newMesh.Lines == null)
                            newMesh.CreateLineList();
                        newMesh.AddLine(sourceMesh.Lines[oldVertIndex]);
                    }
                    if (sourceMesh.HasPoints)
                    {
                        if (newMesh.Points == null)
                            newMesh.CreatePointList();
                        newMesh.AddPoint(sourceMesh.Points[oldVertIndex]);
                    }
					for (int tcCh = 0; tcCh < sourceMesh.TextureCoordinates.NumberOfChannels; ++tcCh)
					{
						if (tcCh >= newMesh.TextureCoordinates.NumberOfChannels)
							newMesh.TextureCoordinates.CreateTextureCoordinateChannel(sourceMesh.TextureCoordinates.GetChannel(tcCh).NumberOfComponents);
					}
					for (int tcCh = 0; tcCh < sourceMesh.TextureCoordinates.NumberOfChannels; ++tcCh)
					{
						if (sourceMesh.TextureCoordinates.GetChannel(tcCh).NumberOfComponents == 2 )
							newMesh.TextureCoordinates.GetChannel(tcCh).AddTextureCoordinate(sourceMesh.TextureCoordinates.GetChannel(tcCh).Tex2[oldVertIndex]);
						else if (sourceMesh.TextureCoordinates.GetChannel(tcCh).NumberOfComponents == 3 )
							newMesh.TextureCoordinates.GetChannel(tcCh).AddTextureCoordinate(sourceMesh.TextureCoordinates.GetChannel(tcCh).Tex3[oldVertIndex]);
					}
					
                    // Add PRT if it exists
                    if (sourceMesh.HasPrtCoeffs)
                    {
                        if (newMesh.PrtData.SelfShadowCoeffs == null)
                            newMesh.CreatePRTCoeffList(newMesh.Vertices.Count);
                        newMesh.AddPRTCoeffsAtVertex(oldVertIndex, sourceMesh);

                        if (newMesh.PrtData.CompressedSelfShadowCoeffs == null)
                            newMesh.CreateCompressedPRTCoeffList(newMesh.Vertices.Count);
                        newMesh.AddCompressedPRTCoeffsAtVertex(oldVertIndex, sourceMesh);
                    }

                    // Add two-sided PRT if it exists
                    if (sourceMesh.HasTwoSidedPrtCoeffs)
                    {
                        if (newMesh.TwoSidedPrtData.SelfShadowCoeffs == null)
                            newMesh.CreateTwoSidedPRTCoeffList(newMesh.Vertices.Count);
                        newMesh.AddTwoSidedPRTCoeffsAtVertex(oldVertIndex, sourceMesh);

                        if (newMesh.TwoSidedPrtData.CompressedSelfShadowCoeffs == null)
                            newMesh.CreateTwoSidedCompressedPRTCoeffList(newMesh.Vertices.Count);
                        newMesh.AddTwoSidedCompressedPRTCoeffsAtVertex(oldVertIndex, sourceMesh);

                        // Bias and scale are copied per vertex from the same source, so the last
                        // write holds the same values as the first.
                        newMesh.TwoSidedPrtData.PrtCoeffBias = sourceMesh.TwoSidedPrtData.PrtCoeffBias;
                        newMesh.TwoSidedPrtData.PrtCoeffScale = sourceMesh.TwoSidedPrtData.PrtCoeffScale;
                    }

                    // Add two-sided AO if it exists
                    if (sourceMesh.HasTwoSidedAOCoeffs)
                    {
                        if (newMesh.TwoSidedAOData.AOCoeffs == null)
                            newMesh.CreateTwoSidedAOCoeffList(newMesh.Vertices.Count);
                        newMesh.AddTwoSidedAOCoeffsAtVertex(oldVertIndex, sourceMesh);

                        if (newMesh.TwoSidedAOData.CompressedAOCoeffs == null)
                            newMesh.CreateTwoSidedCompressedAOCoeffList(newMesh.Vertices.Count);
                        newMesh.AddTwoSidedCompressedAOCoeffsAtVertex(oldVertIndex, sourceMesh);

                        newMesh.TwoSidedAOData.AoCoeffBias = sourceMesh.TwoSidedAOData.AoCoeffBias;
                        newMesh.TwoSidedAOData.AoCoeffScale = sourceMesh.TwoSidedAOData.AoCoeffScale;
                    }

                    // Add all adjacent faces
                    foreach (int faceIndex in vertexFaceAdjacency.VertexAdjacency[oldVertIndex].Faces)
                    {
                        // All three corners of an adjacent face are in the same component, so the
                        // map lookup succeeds.
                        int a = currMeshMap[sourceMesh.Faces[faceIndex].x];
                        int b = currMeshMap[sourceMesh.Faces[faceIndex].y];
                        int c = currMeshMap[sourceMesh.Faces[faceIndex].z];
                        Int3 newFace = new Int3(a, b, c);
                        // Each face is reached from each of its three vertices, so duplicates are
                        // skipped.
                        if (!facesAdded.ContainsKey(newFace))
                        {
                            newMesh.AddTriangle(newFace);
                            facesAdded.Add(newFace, true);
                        }
                    }
                }

                separatedMeshes.Add(newMesh);
            }

            return separatedMeshes;
        }

        /// <summary>
        /// Divide a mesh into discreate meshes
        /// </summary>
        /// <param name="sourceMesh">Source mesh</param>
        /// <param name="minDistanceToDivide">The minimum distance that would cause a grouping to happen</param>
        /// <returns></returns>
        public static ICollection<IMesh> DivideIntoDiscreteMeshes(IMesh sourceMesh, float minDistanceToDivide)
        {
            if (sourceMesh.HasFacesStrip)
                ConvertFromTriangleStrips(sourceMesh);

            ICollection<IMesh> separatedMeshes = DivideIntoDiscreteMeshes(sourceMesh);

            List<IMesh> combinedMeshes = new List<IMesh>();
            foreach (Mesh currMesh in separatedMeshes)
            {
                bool combined = false;
                // Merging is first-fit: a part joins the first kept mesh closer than the
                // threshold. Later parts compare against the grown mesh.
                foreach (Mesh combinableMesh in combinedMeshes)
                {
                    // Combine only if mesh is special distance
                    // or less from another mesh
                    if (GetDistanceBetweenClosestSurfacePoints(currMesh, combinableMesh) < minDistanceToDivide)
                    {
                        MeshCombiner.Assimilate(combinableMesh, currMesh);
                        combined = true;
                        break;
                    }
                }

                if (!combined)
                    combinedMeshes.Add(currMesh);
            }

            return combinedMeshes;
        }

        /// <summary>
        /// This function iterates down the vertex connectivity 
        /// chain and adds all attached vertices to the group.
        /// </summary>
        /// <param name="vva">Vertex-Vertex Adjacency information</param>
        /// <param name="vertexIndex">The current vertex to be considered</param>
        /// <param name="meshIndex">The current index for this group</param>
        /// <param name="oldVertexIndexToNewMeshIndexDictionary">A dictionary without duplicate keys that associates mesh indices to nodes in vva</param>
        /// <param name="meshOldToNewVertexIndexDictionary">The keys are old indices, the values are new indices</param>
        public static void IterativelyRegisterVertices(
            ConnectivityMesh.VertexVertexAdjacency vva, int vertexIndex, int meshIndex,
            IDictionary<int, int> oldVertexIndexToNewMeshIndexDictionary,
            DoubleDictionary<int, int> meshOldToNewVertexIndexDictionary)
        {
            // This is a breadth-first walk, with the list used as a queue. The start vertex is
            // entered only when a neighbour leads back to it, so a vertex with no adjacent
            // vertices is never assigned.
            int currVertIndex = vertexIndex;

            // Derefence all adjacent verts into an array
            List<int> adjacentVerts = new List<int>();
            foreach (int adjVert in vva.VertexAdjacency[currVertIndex].Vertices)
                adjacentVerts.Add(adjVert);

            while (adjacentVerts.Count > 0)
            {
                int adjVert = adjacentVerts[0];

                // If this vertex hasn't been assigned, assign it
                if (!oldVertexIndexToNewMeshIndexDictionary.ContainsKey(adjVert))
                {
                    // Indicate that this vertex has been assigned
                    oldVertexIndexToNewMeshIndexDictionary.Add(adjVert, meshIndex);

                    // Register the slot in the local dictionary so that we know
                    // where to put the vertex in the new mesh
                    meshOldToNewVertexIndexDictionary.Add(adjVert, meshOldToNewVertexIndexDictionary.Keys.Count);

                    // Push new adjacent verts in
                    foreach (int newAdjVert in vva.VertexAdjacency[adjVert].Vertices)
                        adjacentVerts.Add(newAdjVert);
                }

                adjacentVerts.RemoveAt(0);
            }
        }

        /// <summary>
        /// Takes a Mesh (with faces and vertices) and 
        /// cuts it up into a mesh which only contains all the
        /// faces/vertices in a specified quadrant of the given space.
        /// </summary>
        /// <param name="sourceMesh">The mesh to cut</param>
        /// <param name="planeType">Two of X,Y,Z axes for the plane axes</param>
        /// <param name="quadrantType">A quadrant of the plane</param>
        /// <param name="applySymmetry">Should the symmetry be applied</param>
        /// <param name="symmetryPlane">A plane of symmetry for the mesh</param>
        /// <param name="axisOffsetA">The offset along the first plane axis</param>
        /// <param name="axisOffsetB">The offset along the second plane axis</param>
        /// <returns>The portion of the mesh in the quadrant</returns>
        public static IMesh GetMeshSectionInQuadrant(IMesh sourceMesh, PlaneType planeType, QuadrantType quadrantType, bool applySymmetry, Plane symmetryPlane, 
            float axisOffsetA, float axisOffsetB)
        {
            // Empty input throws here, whereas other operations in this class return quietly.
            if (sourceMesh.HasAnyFaces == false || sourceMesh.HasVertices == false)
                throw new ApplicationException("The input mesh specified must contain vertices and faces");

            if (sourceMesh.HasFacesStrip)
                ConvertFromTriangleStrips(sourceMesh);

            IMesh reflectedMesh;
            // Determine wheter or not we should use a reflection or
            // the original mesh data
            if (applySymmetry)
            {
                // With symmetry, the quadrant is cut from the mesh plus its mirror, so geometry
                // from the opposite side can fill the quadrant.
                reflectedMesh = (IMesh)sourceMesh.Clone();
                MeshCombiner.Assimilate(reflectedMesh, GetReflection(sourceMesh, symmetryPlane));
            }
            else
                reflectedMesh = sourceMesh;
                
            // Build a new mesh
            IMesh finalMesh = new Mesh();

            // Create array indices which match
            // the exact filling in the reflected mesh data
            finalMesh.CreateVertexList();
            finalMesh.CreateFacesList();

            if (reflectedMesh.HasNormals)
                finalMesh.CreateNormalList();
            if (reflectedMesh.HasTangents)
                finalMesh.CreateTangentList();
			for (int i=0, tcCount = reflectedMesh.TextureCoordinates.NumberOfChannels; i < tcCount; ++i)
			{
				// A channel without two-component data is assumed to hold three components.
				finalMesh.TextureCoordinates.CreateTextureCoordinateChannel((reflectedMesh.TextureCoordinates.GetChannel(i).Tex2 != null) ? 2 : 3);
			}

			if (reflectedMesh.HasPrtCoeffs)
			{
				finalMesh.PrtData.PrtCoeffBias = reflectedMesh.PrtData.PrtCoeffBias;
				finalMesh.PrtData.PrtCoeffScale = reflectedMesh.PrtData.PrtCoeffScale;
				finalMesh.CreatePRTCoeffList();
				finalMesh.CreateCompressedPRTCoeffList();
			}

			if (reflectedMesh.HasTwoSidedPrtCoeffs)
			{
				finalMesh.TwoSidedPrtData.PrtCoeffBias = reflectedMesh.TwoSidedPrtData.PrtCoeffBias;
				finalMesh.TwoSidedPrtData.PrtCoeffScale = reflectedMesh.TwoSidedPrtData.PrtCoeffScale;
				finalMesh.CreateTwoSidedPRTCoeffList();
				finalMesh.CreateTwoSidedCompressedPRTCoeffList();
			}

			if (reflectedMesh.HasTwoSidedAOCoeffs)
			{
				finalMesh.TwoSidedAOData.AoCoeffBias = reflectedMesh.TwoSidedAOData.AoCoeffBias;
				finalMesh.TwoSidedAOData.AoCoeffScale = reflectedMesh.TwoSidedAOData.AoCoeffScale;
				finalMesh.CreateTwoSidedAOCoeffList();
				finalMesh.CreateTwoSidedCompressedAOCoeffList();
			}

			int vertexCount = reflectedMesh.Vertices.Count;
			Dictionary<int, int> vertexOldToNewMap = new Dictionary<int, int>();

			// Iterate over every vertex and keep those inside the quadrant
			for (int i = 0; i < vertexCount; ++i)
			{
				// Quadrant bounds are inclusive on both sides, so points on a dividing axis belong
				// to two quadrants.
				if (PointIsInQuadrant(reflectedMesh.Vertices[i], planeType, quadrantType, axisOffsetA, axisOffsetB))
				{
					vertexOldToNewMap.Add(i, finalMesh.Vertices.Count);

					finalMesh.AddVertex(reflectedMesh.Vertices[i],true);
					if (reflectedMesh.HasNormals)
						finalMesh.AddNormal(reflectedMesh.Normals[i]);
					if (reflectedMesh.HasTangents)
						finalMesh.AddTangent(reflectedMesh.Tangents[i]);
					for (int tcCh = 0; tcCh < reflectedMesh.TextureCoordinates.NumberOfChannels; ++tcCh)
					{
						if (reflectedMesh.TextureCoordinates[tcCh].Tex2 != null)
							finalMesh.TextureCoordinates.AddTextureCoordinate(tcCh,reflectedMesh.TextureCoordinates[tcCh].Tex2[i]);
						if (reflectedMesh.TextureCoordinates[tcCh].Tex3 != null)
							finalMesh.TextureCoordinates.AddTextureCoordinate(tcCh,reflectedMesh.TextureCoordinates[tcCh].Tex3[i]);
					}

					if (reflectedMesh.HasPrtCoeffs)
					{
						if (reflectedMesh.PrtData.CompressedSelfShadowCoeffs != null)
							finalMesh.AddCompressedPRTCoeffsAtVertex(i, reflectedMesh);
						finalMesh.AddPRTCoeffsAtVertex(i, reflectedMesh);
					}

					if (reflectedMesh.HasTwoSidedPrtCoeffs)
					{
						if (reflectedMesh.TwoSidedPrtData.CompressedSelfShadowCoeffs != null)
							finalMesh.AddTwoSidedCompressedPRTCoeffsAtVertex(i, reflectedMesh);
						finalMesh.AddTwoSidedPRTCoeffsAtVertex(i, reflectedMesh);
					}

					if (reflectedMesh.HasTwoSidedAOCoeffs)
					{
						if (reflectedMesh.TwoSidedAOData.CompressedAOCoeffs != null)
							finalMesh.AddTwoSidedCompressedAOCoeffsAtVertex(i, reflectedMesh);
						finalMesh.AddTwoSidedAOCoeffsAtVertex(i, reflectedMesh);
					}
				}
			}

			// Iterate over every face and add faces when appropriate
			foreach (Int3 face in reflectedMesh.Faces)
			{
                // A face survives only if all three of its vertices were kept. Faces crossing the
                // boundary are dropped, not cut.
                if (vertexOldToNewMap.ContainsKey(face.x) && vertexOldToNewMap.ContainsKey(face.y) && vertexOldToNewMap.ContainsKey(face.z))
                {
                    finalMesh.AddTriangle(new Int3(
                        vertexOldToNewMap[face.x],
                        vertexOldToNewMap[face.y],
                        vertexOldToNewMap[face.z]));
                }
			}

            return finalMesh;
        }

        /// <summary>
        /// Tests whether a point lies in the given quadrant of the given plane
        /// </summary>
        /// <param name="point"></param>
        /// <param name="planeType"></param>
        /// <param name="quadrantType"></param>
        /// <param name="axisOffsetA"></param>
        /// <param name="axisOffsetB"></param>
        /// <returns></returns>
        public static bool PointIsInQuadrant(Float3 point, PlaneType planeType, QuadrantType quadrantType, float axisOffsetA, float axisOffsetB)
        {
            // The location of the point in the plane
            float a = 0;
            float b = 0;

            switch (planeType)
            {
                case MeshOperator.PlaneType.YZ: a = point.Y; b = point.Z; break;
                case MeshOperator.PlaneType.XZ: a = point.X; b = point.Z; break;
                case MeshOperator.PlaneType.XY: a = point.X; b = point.Y; break;
            }

            switch (quadrantType)
            {
                // Pos and Neg refer to the first and second plane axes relative to the offsets.
                // For example, PosNeg means the first coordinate is at or above offset A and the
                // second is at or below offset B.
                case QuadrantType.PosPos:
                    return (a >= axisOffsetA && b >= axisOffsetB);
                case QuadrantType.PosNeg:
                    return (a >= axisOffsetA && b <= axisOffsetB);
                case QuadrantType.NegNeg:
                    return (a <= axisOffsetA && b <= axisOffsetB);
                case QuadrantType.NegPos:
                    return (a <= axisOffsetA && b >= axisOffsetB);
            }

            return false;
        }

		public static void ExpandAtlasCoordinatesToFillAtlasMap(IMesh mesh)
		{
			if (mesh == null)
				return;

			if (!mesh.HasAtlas)
				return;

			AxisAlignedBoundingBox aabb = new AxisAlignedBoundingBox();
			aabb.SetAccumulationStartValues();

			for (int i = 0; i < mesh.Atlas.Count; ++i)
			{
				// The atlas is 2D, so it is lifted to z = 0 to reuse the 3D box.
				aabb.ExpandToInclude(new Float3(mesh.Atlas[i], 0));
			}

			Float2 min = new Float2(aabb.min.X, aabb.min.Y);
			// Atlas coordinates are remapped so their bounding box fills 0..1. For example, x
			// values spanning 0.2 to 0.6 map 0.4 to 0.5.
			Float2 scale = new Float2(1 / (aabb.max.X - aabb.min.X), 1 / (aabb.max.Y - aabb.min.Y));

			for (int i = 0; i < mesh.Atlas.Count; ++i)
			{
				Float2 coord = mesh.Atlas[i];
				coord.X = (coord.X - min.X) * scale.X;
				coord.Y = (coord.Y - min.Y) * scale.Y;
				mesh.Atlas[i] = coord;
			}
		}

        public static Plane SearchMeshForCommonPlane(IMesh mesh)
        {
            if (mesh == null || !mesh.HasVertices || !mesh.HasAnyFaces)
                return Plane.FromNormalAndPoint(Float3.YAxis, Float3.Origin);

            // Compute the normal of each face
            ConnectivityMesh.FaceNormals fn = ConnectivityMesh.GenerateFaceNormals(mesh);

            // Weighted average of all plane eqs we find
            Plane planeToEq = new Plane();
            planeToEq.Distance = 0;
            planeToEq.Normal = Float3.Origin;

            float areaSum = 0;

            int numFacesProcessed = 0;

            // For each triangle
            if (mesh.HasFaces)
            {
                for (int i = 0; i < mesh.Faces.Count; ++i)
                {
                    Float3 faceNormal = fn.Normals[i];
                    Float3 vert = mesh.Vertices[mesh.Faces[i].x];
                    Float3 edgeA = mesh.Vertices[mesh.Faces[i].y] - mesh.Vertices[mesh.Faces[i].x];
                    Float3 edgeB = mesh.Vertices[mesh.Faces[i].z] - mesh.Vertices[mesh.Faces[i].x];
                    float area = Float3.Cross(edgeA, edgeB).Magnitude() * 0.5f;

                    Plane meshPlane = Plane.FromNormalAndPoint(faceNormal, vert);

                    // Each face's plane is weighted by its area, so large faces dominate the
                    // averaged plane.
                    planeToEq.Distance += meshPlane.Distance * area;
                    planeToEq.Normal += meshPlane.Normal * area;

                    areaSum += area;
                }
                numFacesProcessed = mesh.Faces.Count;
            }
            
            if ( mesh.HasFacesStrip )
            {
                List<Int3> stripFaces = BuildFacesFromFacesStrip(mesh.FacesStrip);
                for ( int i = 0; i < stripFaces.Count; ++i )
                {
                    // Strip faces follow list faces in the face-normal array, hence the offset.
                    Float3 faceNormal = fn.Normals[i + numFacesProcessed];
                    Float3 vert = mesh.Vertices[stripFaces[i].x];
                    Float3 edgeA = mesh.Vertices[stripFaces[i].y] - mesh.Vertices[stripFaces[i].x];
                    Float3 edgeB = mesh.Vertices[stripFaces[i].z] - mesh.Vertices[stripFaces[i].x];
                    float area = Float3.Cross(edgeA, edgeB).Magnitude() * 0.5f;

                    Plane meshPlane = Plane.FromNormalAndPoint(faceNormal, vert);

                    planeToEq.Distance += meshPlane.Distance * area;
                    planeToEq.Normal += meshPlane.Normal * area;

                    areaSum += area;

                }
            }
            planeToEq.Distance = planeToEq.Distance*(1f / areaSum);
            planeToEq.Normal = planeToEq.Normal*(1f / areaSum);
            // Normalize to get avg
            planeToEq.Normal = planeToEq.Normal.Normalize();

            return planeToEq;
        }

        /// <summary>
        /// If the portion type corresponds directly to a
        /// quadrant of the car, this function will compute
        /// the quadrant type.  If it does not directly correspond, an
        /// exception is thrown.
        /// </summary>
        /// <param name="portion">The quadrant portion</param>
        /// <returns>Corresponding quadrant type</returns>
        public static QuadrantType GetQuadrantTypeFromPortion(PortionType portion)
        {
            switch (portion)
            {
                // In this mapping, front means the second axis is at or below the centre, and
                // right means the first axis is at or above it.
                case PortionType.QuadrantFrontRight: return QuadrantType.PosNeg;
                case PortionType.QuadrantFrontLeft: return QuadrantType.NegNeg;
                case PortionType.QuadrantRearLeft: return QuadrantType.NegPos;
                case PortionType.QuadrantRearRight: return QuadrantType.PosPos;
            }

            // This is also reached for None and Entirety, so callers must handle those before
            // calling.
            throw new ApplicationException("Unexpected quadrant enum value");
        }

        public static IMesh ComputeMeshPortion(IMesh mesh, PortionType portion)
        {
            return ComputeMeshPortion(mesh, mesh.BoundingBox, false, null, portion, PlaneType.XZ);
        }
        public static IMesh ComputeMeshPortion(IMesh mesh, AxisAlignedBoundingBox boundingBox, PortionType portion)
        {
            return ComputeMeshPortion(mesh, boundingBox, false, null, portion, PlaneType.XZ);
        }
        public static IMesh ComputeMeshPortion(IMesh mesh, AxisAlignedBoundingBox boundingBox, PortionType portion, PlaneType planeType)
        {
            return ComputeMeshPortion(mesh, boundingBox, false, null, portion, planeType);
        }
        public static IMesh ComputeMeshPortion(IMesh mesh, AxisAlignedBoundingBox boundingBox, Plane symmetryPlane, PortionType portion)
        {
            return ComputeMeshPortion(mesh, boundingBox, true, symmetryPlane, portion, PlaneType.XZ);
        }
        public static IMesh ComputeMeshPortion(IMesh mesh, AxisAlignedBoundingBox boundingBox, Plane symmetryPlane, PortionType portion, PlaneType planeType)
        {
            return ComputeMeshPortion(mesh, boundingBox, true, symmetryPlane, portion, planeType);
        }
        private static IMesh ComputeMeshPortion(IMesh mesh, AxisAlignedBoundingBox boundingBox, bool applySymmetry,
            Plane symmetryPlane, PortionType portion, PlaneType quadrantPlaneType)
        {
            // The entire mesh needs no sectioning
            if (portion == PortionType.Entirety)
                return mesh;

            // For other portions, a missing mesh, vertices or faces gives null rather than an
            // exception.
            if ( mesh == null || !mesh.HasVertices || !mesh.HasFaces)
                return null;

            Float3 boundingBoxCenter = boundingBox.GetCenter();
            float x;
            float y;
            // The quadrant centre is the bounding-box centre projected onto the chosen plane's two
            // axes.
            if (quadrantPlaneType == PlaneType.XZ)
            {
                x = boundingBoxCenter.X;
                y = boundingBoxCenter.Z;
            }
            else if (quadrantPlaneType == PlaneType.YZ)
            {
                x = boundingBoxCenter.Y;
                y = boundingBoxCenter.Z;
            }
            else
            {
                x = boundingBoxCenter.X;
                y = boundingBoxCenter.Y;
            }

            QuadrantType quadrantType = GetQuadrantTypeFromPortion(portion);
            return GetMeshSectionInQuadrant(mesh, quadrantPlaneType, quadrantType, applySymmetry, symmetryPlane, x, y);
        }
        #endregion // Discrete Mesh functions

        #region Compressed PRT functions
        /// <summary>
        /// This function performs a simple laplacian smoothing operation on the supplied mesh.
        /// </summary>
        /// <param name="mesh">The mesh to smooth</param>
        /// <param name="lambda">Lambda is the smoothing parameter in the equation f(t+1) = f(t) + lambda * \Delta f(t).</param>
        /// <param name="numPasses">The number of iterative smoothing passes to make</param>
        public static void LaplacianSmoothPrtCoefficients(IMesh mesh, float lambda, int numPasses)
        {
            if (mesh == null)
                return;

            // Only uncompressed coefficients can be smoothed; byte-compressed data alone is not
            // enough.
            if (mesh.PrtData.SelfShadowCoeffs == null && mesh.TwoSidedPrtData.SelfShadowCoeffs == null)
            {
                ConsoleOutput.Debug("No uncompressed PRT coefficients to smooth. Smoothing failed.");
                return;
            }

            // Vertex adjacency is built from the face list, so strips must be expanded first.
            if (mesh.HasFacesStrip)
                ConvertFromTriangleStrips(mesh);

            ConnectivityMesh.VertexVertexAdjacency vva = ConnectivityMesh.GenerateVertexVertexAdjacency(mesh);

            if (vva == null)
                return;

            float del = 0;

            int ownerCoeffCount;
            // When both coefficient sets exist, smoothing works on the two-sided set only.
            if (mesh.TwoSidedPrtData.SelfShadowCoeffs != null)
                ownerCoeffCount = mesh.TwoSidedPrtData.SelfShadowCoeffs.Count/mesh.Vertices.Count;
            else
                ownerCoeffCount = mesh.PrtData.SelfShadowCoeffs.Count/mesh.Vertices.Count;

            for (int pass = 0; pass < numPasses; ++pass)
            {
                // Updates go into a copy while neighbours are read from the unchanged list. This
                // way every vertex in a pass sees the values from the end of the previous pass,
                // and the result does not depend on vertex order.
                List<float> tempCoefficients;
                if (mesh.TwoSidedPrtData.SelfShadowCoeffs != null)
                    tempCoefficients = new List<float>(mesh.TwoSidedPrtData.SelfShadowCoeffs);
                else
                    tempCoefficients = new List<float>(mesh.PrtData.SelfShadowCoeffs);

                // For each vertex index
                for (int vertexIndex = 0; vertexIndex < mesh.Vertices.Count; ++vertexIndex)
                {
                    // For every index into the SSC vectors
                    for (int prtIndex = 0; prtIndex < ownerCoeffCount; ++prtIndex)
                    {
                        // for every vertex adjacent to the given vertex
                        // average up the smoothing effects of adjacent vertices
                        for (int adjIndex = 0; adjIndex < vva.VertexAdjacency[vertexIndex].Vertices.Count; ++adjIndex)
                        {
                            if (mesh.TwoSidedPrtData.SelfShadowCoeffs != null)
                            {
                                // This is the Laplacian term: each neighbour contributes
                                // (neighbour - self) / neighbourCount, so del ends up as the mean
                                // neighbour value minus the vertex's own value. For example, a
                                // vertex at 0.0 with neighbours 1.0 and 0.5 gives del = 0.75. With
                                // lambda 0.5 the vertex moves to 0.375.
                                del += (mesh.TwoSidedPrtData.SelfShadowCoeffs[vva.VertexAdjacency[vertexIndex].Vertices[adjIndex] * ownerCoeffCount + prtIndex]
                                    - mesh.TwoSidedPrtData.SelfShadowCoeffs[vertexIndex * ownerCoeffCount + prtIndex])
                                        /vva.VertexAdjacency[vertexIndex].Vertices.Count;
                            }
                            else
                            {
                                del += (mesh.PrtData.SelfShadowCoeffs[vva.VertexAdjacency[vertexIndex].Vertices[adjIndex]*ownerCoeffCount + prtIndex] -
                                    mesh.PrtData.SelfShadowCoeffs[vertexIndex * ownerCoeffCount + prtIndex])/vva.VertexAdjacency[vertexIndex].Vertices.Count;
                            }
                        }

                        // Apply the delta to this particular vertex
                        del *= lambda;
                        tempCoefficients[vertexIndex * ownerCoeffCount + prtIndex] += del;
                        // del accumulates across neighbours, so it must be reset before the next
                        // coefficient.
                        del = 0;
                    }
                }

                if (mesh.TwoSidedPrtData.SelfShadowCoeffs != null)
                    mesh.TwoSidedPrtData.SelfShadowCoeffs = tempCoefficients;
                else
                    mesh.PrtData.SelfShadowCoeffs = tempCoefficients;
            }

            // Smoothing ends with compression, which nulls the uncompressed list. A second
            // smoothing call on the same mesh therefore finds no float coefficients and returns
            // early.
            CompressPrtCoefficientsToBytes(mesh);
        }

        public static void CompressPrtCoefficientsToBytes(IMesh mesh)
        {
            if (mesh == null)
                return;

            if (mesh.PrtData.SelfShadowCoeffs == null && mesh.TwoSidedPrtData.SelfShadowCoeffs == null)
            {
                ConsoleOutput.Debug("No PRT coefficients to compress.  Compression failed.");
                return;
            }

            int vertexCount = mesh.Vertices.Count;
            int ownerCoeffCount;
            IList<float> owningCoeffs;
            // One-sided coefficients take precedence over two-sided ones here. Only one of the two
            // sets is compressed per call.
            if (mesh.PrtData.SelfShadowCoeffs != null)
            {
                // Coefficients are stored vertex-major: vertex v's k-th coefficient sits at v *
                // ownerCoeffCount + k. The count is derived by integer division, so the list
                // length is expected to be an exact multiple of the vertex count.
                ownerCoeffCount = mesh.PrtData.SelfShadowCoeffs.Count / mesh.Vertices.Count;
                owningCoeffs = mesh.PrtData.SelfShadowCoeffs;
            }
            else
            {
                ownerCoeffCount = mesh.TwoSidedPrtData.SelfShadowCoeffs.Count / mesh.Vertices.Count;
                owningCoeffs = mesh.TwoSidedPrtData.SelfShadowCoeffs;
            }

            float vertNormalMinMax = float.MaxValue;
            float vertNormalMaxMin = float.MinValue;

            for (int i = 0; i < owningCoeffs.Count; ++i)
            {
                if (owningCoeffs[i] < vertNormalMinMax)
                    vertNormalMinMax = owningCoeffs[i];

                if (owningCoeffs[i] > vertNormalMaxMin)
                    vertNormalMaxMin = owningCoeffs[i];
            }

            List<byte> compressedCoefficients = new List<byte>(owningCoeffs.Count);
            compressedCoefficients.Clear();

            // The raw range is widened by 1/128 of itself at each end, so the padded range is
            // delta * 130 / 128. This margin keeps the extreme values inside the byte range after
            // rounding.
            float delta = vertNormalMaxMin - vertNormalMinMax;
            float deltaScale = delta / (float)(128);
            delta += 2.0f * deltaScale;
            // Pad the range by deltaScale on both ends
            vertNormalMinMax -= deltaScale;
            // This is the factor that maps the padded range onto 0..256 byte steps.
            float rangeCompress = ((1.0f) * (float)(256)) / delta;

            for (int i = 0; i < vertexCount; ++i)
                for (int j = 0; j < ownerCoeffCount; ++j)
                {
                    // Each coefficient becomes (value - bias) * rangeCompress, rounded by adding
                    // 0.5 before truncation. Because of the padding, the largest input lands at
                    // 256 * 129 / 130, about 254.03, so it becomes 254 and never wraps past 255.
                    // The smallest input lands at 256 / 130, about 1.97, so it becomes 2. For
                    // example, coefficients spanning 0 to 1.28 give deltaScale 0.01, a padded
                    // range of 1.30, bias -0.01 and rangeCompress of about 196.92. The value 0.64
                    // then maps to (0.65 * 196.92) + 0.5, about 128.5, which truncates to 128.
                    byte compressedVal = (byte)(int)(((owningCoeffs[i * ownerCoeffCount + j] - vertNormalMinMax) * rangeCompress) + 0.5);
                    compressedCoefficients.Add(compressedVal);
                }

            if (mesh.PrtData.SelfShadowCoeffs != null)
            {
                mesh.PrtData.SelfShadowCoeffs = null;
                mesh.PrtData.CompressedSelfShadowCoeffs = compressedCoefficients;
                mesh.PrtData.PrtCoeffBias = vertNormalMinMax;
                // The stored scale equals the padded range (256 / rangeCompress), and the stored
                // bias is the padded minimum. Together they are the pair needed to turn a byte
                // back into the float range. The uncompressed list is dropped, so after this call
                // only the byte form remains.
                mesh.PrtData.PrtCoeffScale = 256 / rangeCompress;
            }
            else
            {
                mesh.TwoSidedPrtData.SelfShadowCoeffs = null;
                mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs = compressedCoefficients;
                mesh.TwoSidedPrtData.PrtCoeffBias = vertNormalMinMax;
                mesh.TwoSidedPrtData.PrtCoeffScale = 256 / rangeCompress;
            }
        }

        public static void CompressAOCoefficientsToBytes(IMesh mesh)
        {
            if (mesh == null)
                return;

            if (mesh.TwoSidedAOData.AOCoeffs == null)
            {
                ConsoleOutput.Debug("No AO coefficients to compress.  Compression failed.");
                return;
            }

            int vertexCount = mesh.Vertices.Count;
            int ownerCoeffCount = mesh.TwoSidedAOData.AOCoeffs.Count / mesh.Vertices.Count;
            IList<float> owningCoeffs = mesh.TwoSidedAOData.AOCoeffs;

            float vertNormalMinMax = float.MaxValue;
            float vertNormalMaxMin = float.MinValue;

            for (int i = 0; i < owningCoeffs.Count; ++i)
            {
                if (owningCoeffs[i] < vertNormalMinMax)
                    vertNormalMinMax = owningCoeffs[i];

                if (owningCoeffs[i] > vertNormalMaxMin)
                    vertNormalMaxMin = owningCoeffs[i];
            }

            List<byte> compressedCoefficients = new List<byte>(owningCoeffs.Count);
            compressedCoefficients.Clear();

            float delta = vertNormalMaxMin - vertNormalMinMax;
            float deltaScale = delta / (float)(128);
            delta += 2.0f * deltaScale;
            // Pad the range by deltaScale on both ends
            vertNormalMinMax -= deltaScale;
            float rangeCompress = ((1.0f) * (float)(256)) / delta;

            for (int i = 0; i < vertexCount; ++i)
                for (int j = 0; j < ownerCoeffCount; ++j)
                {
                    // This uses the same mapping as the PRT compression: bias is the padded
                    // minimum, and bytes run from about 2 to 254 across the actual value range.
                    byte compressedVal = (byte)(int)(((owningCoeffs[i * ownerCoeffCount + j] - vertNormalMinMax) * rangeCompress) + 0.5);
                    compressedCoefficients.Add(compressedVal);
                }

            {
                mesh.TwoSidedAOData.AOCoeffs = null;
                mesh.TwoSidedAOData.CompressedAOCoeffs = compressedCoefficients;
                mesh.TwoSidedAOData.AoCoeffBias = vertNormalMinMax;
                // The uncompressed AO list is cleared, so callers that still need the float values
                // must read them before calling.
                mesh.TwoSidedAOData.AoCoeffScale = 256 / rangeCompress;
            }
        }
        #endregion // Compressed PRT functions

        #region Build Information
        /// <summary>
        /// For each triangle, vertices whose summed PRT coefficients fall below one
        /// take over the coefficients of the triangle's vertex with the highest sum.
        /// The coefficients are then compressed to bytes.
        /// </summary>
        /// <param name="mesh"></param>
        public static void FixShadowProblem(IMesh mesh)
        {
            // Convert strip to faces
            if (mesh.HasFacesStrip)
                ConvertFromTriangleStrips(mesh);

            // This assumes one-sided float coefficients exist and the length is a multiple of the
            // vertex count.
            int ownerCoeffCount = mesh.PrtData.SelfShadowCoeffs.Count / mesh.Vertices.Count;
            List<float> tempCoefficients = new List<float>(mesh.PrtData.SelfShadowCoeffs);

            // Go through each triangle
            for (int i = 0; i < mesh.Faces.Count; ++i)
            {
                Int3 curTri = mesh.Faces[i];
                float d1 = GetOcclusionValue(curTri.x, mesh, ownerCoeffCount, ownerCoeffCount, 0);
                float d2 = GetOcclusionValue(curTri.y, mesh, ownerCoeffCount, ownerCoeffCount, 0);
                float d3 = GetOcclusionValue(curTri.z, mesh, ownerCoeffCount, ownerCoeffCount, 0);

                int fixedVert;

                // fixedVert picks the corner with the largest summed absolute coefficients. Ties
                // favour the earlier corner: if d1 == d2 == d3, corner 0 is chosen.
                if (d2 > d1)
                {
                    fixedVert = 1;
                    if (d3 > d2)
                        fixedVert = 2;
                }
                else
                {
                    fixedVert = 0;
                    if (d3 > d1)
                        fixedVert = 2;
                }

                int[] fixedFace = new int[3] { curTri.x, curTri.y, curTri.z };
                // Vertex 1 contains info that can be interpolated
                if (CheckForOcclusion(curTri.x, mesh, ownerCoeffCount, ownerCoeffCount, 0))
                {
                    // Reads come from the unchanged list and writes go to the copy, so a copy made
                    // for one face never feeds another face in the same pass. A vertex shared by
                    // several faces keeps whatever the last of those faces wrote.
                    for (int prtCoeff = 0; prtCoeff < ownerCoeffCount; ++prtCoeff)
                        tempCoefficients[fixedFace[0] * ownerCoeffCount + prtCoeff] =
                            mesh.PrtData.SelfShadowCoeffs[fixedFace[fixedVert] * ownerCoeffCount + prtCoeff];    
                }

                // Vertex 2 contains info that can be interpolated
                if (CheckForOcclusion(curTri.y, mesh, ownerCoeffCount, ownerCoeffCount, 0))
                {
                    for (int prtCoeff = 0; prtCoeff < ownerCoeffCount; ++prtCoeff)
                        tempCoefficients[fixedFace[1] * ownerCoeffCount + prtCoeff] =
                            mesh.PrtData.SelfShadowCoeffs[fixedFace[fixedVert] * ownerCoeffCount + prtCoeff];  
                }

                // Vertex 3 contains info that can be interpolated
                if (CheckForOcclusion(curTri.z, mesh, ownerCoeffCount, ownerCoeffCount, 0))
                {
                    for (int prtCoeff = 0; prtCoeff < ownerCoeffCount; ++prtCoeff)
                        tempCoefficients[fixedFace[2] * ownerCoeffCount + prtCoeff] =
                            mesh.PrtData.SelfShadowCoeffs[fixedFace[fixedVert] * ownerCoeffCount + prtCoeff];
                }
            }

            mesh.PrtData.SelfShadowCoeffs = tempCoefficients;

            // Now compress bits to bytes
            CompressPrtCoefficientsToBytes(mesh);

        }

        public static void FixTwoSidedShadowProblem(IMesh mesh)
        {
            if (mesh == null)
                return;

            if (mesh.TwoSidedPrtData == null)
                return;
            
            // This algorithm assumes that the two-sided coefficient set
            // has its first half oriented correctly
            int ownerCoeffCount = mesh.TwoSidedPrtData.SelfShadowCoeffs.Count / mesh.Vertices.Count;
            List<float> tempCoefficients = new List<float>(mesh.TwoSidedPrtData.SelfShadowCoeffs);

            // Convert strip to faces
            if (mesh.HasFacesStrip)
                ConvertFromTriangleStrips(mesh);

            if (mesh.HasFaces)
            {
                // Go through each triangle, assuming shadow information is in the
                // upper hemisphere currently
                for (int i = 0; i < mesh.Faces.Count; ++i)
                {
                    Int3 curTri = mesh.Faces[i];
                    // The first pass sums only the first half of each vector: stride is half the
                    // count, starting at zero.
                    float d1 = GetOcclusionValue(curTri.x, mesh, ownerCoeffCount, ownerCoeffCount / 2, 0);
                    float d2 = GetOcclusionValue(curTri.y, mesh, ownerCoeffCount, ownerCoeffCount / 2, 0);
                    float d3 = GetOcclusionValue(curTri.z, mesh, ownerCoeffCount, ownerCoeffCount / 2, 0);

                    int fixedVert;

                    if (d2 > d1)
                    {
                        fixedVert = 1;
                        if (d3 > d2)
                            fixedVert = 2;
                    }
                    else
                    {
                        fixedVert = 0;
                        if (d3 > d1)
                            fixedVert = 2;
                    }

                    int[] fixedFace = new int[3] { curTri.x, curTri.y, curTri.z };
                    // Vertex 1 contains info that can be interpolated
                    if (CheckForOcclusion(curTri.x, mesh, ownerCoeffCount, ownerCoeffCount / 2, 0))
                    {
                        for (int prtCoeff = 0; prtCoeff < ownerCoeffCount / 2; ++prtCoeff)
                            tempCoefficients[fixedFace[0] * ownerCoeffCount + prtCoeff] =
                                mesh.TwoSidedPrtData.SelfShadowCoeffs[fixedFace[fixedVert] * ownerCoeffCount + prtCoeff];
                    }

                    // Vertex 2 contains info that can be interpolated
                    if (CheckForOcclusion(curTri.y, mesh, ownerCoeffCount, ownerCoeffCount / 2, 0))
                    {
                        for (int prtCoeff = 0; prtCoeff < ownerCoeffCount / 2; ++prtCoeff)
                            tempCoefficients[fixedFace[1] * ownerCoeffCount + prtCoeff] =
                                mesh.TwoSidedPrtData.SelfShadowCoeffs[fixedFace[fixedVert] * ownerCoeffCount + prtCoeff];
                    }

                    // Vertex 3 contains info that can be interpolated
                    if (CheckForOcclusion(curTri.z, mesh, ownerCoeffCount, ownerCoeffCount / 2, 0))
                    {
                        for (int prtCoeff = 0; prtCoeff < ownerCoeffCount / 2; ++prtCoeff)
                            tempCoefficients[fixedFace[2] * ownerCoeffCount + prtCoeff] =
                                mesh.TwoSidedPrtData.SelfShadowCoeffs[fixedFace[fixedVert] * ownerCoeffCount + prtCoeff];
                    }
                }

                // Go through each triangle, assuming the shadow hemisphere is in the
                // lower half of the self shadow vector
                for (int i = 0; i < mesh.Faces.Count; ++i)
                {
                    Int3 curTri = mesh.Faces[i];
                    // The second pass repeats the repair on the second half by starting at
                    // ownerCoeffCount / 2. It still reads the unchanged original values.
                    float d1 = GetOcclusionValue(curTri.x, mesh, ownerCoeffCount, ownerCoeffCount / 2, ownerCoeffCount / 2);
                    float d2 = GetOcclusionValue(curTri.y, mesh, ownerCoeffCount, ownerCoeffCount / 2, ownerCoeffCount / 2);
                    float d3 = GetOcclusionValue(curTri.z, mesh, ownerCoeffCount, ownerCoeffCount / 2, ownerCoeffCount / 2);

                    int fixedVert;

                    if (d2 > d1)
                    {
                        fixedVert = 1;
                        if (d3 > d2)
                            fixedVert = 2;
                    }
                    else
                    {
                        fixedVert = 0;
                        if (d3 > d1)
                            fixedVert = 2;
                    }

                    int[] fixedFace = new int[3] { curTri.x, curTri.y, curTri.z };
                    // Vertex 1 contains info that can be interpolated
                    if (CheckForOcclusion(curTri.x, mesh, ownerCoeffCount, ownerCoeffCount / 2, ownerCoeffCount / 2))
                    {
                        // Both source and destination are offset by half the count, so only
                        // second-half entries are copied.
                        for (int prtCoeff = 0; prtCoeff < ownerCoeffCount / 2; ++prtCoeff)
                            tempCoefficients[fixedFace[0] * ownerCoeffCount + (ownerCoeffCount / 2) + prtCoeff] =
                                mesh.TwoSidedPrtData.SelfShadowCoeffs[fixedFace[fixedVert] * ownerCoeffCount + (ownerCoeffCount / 2) + prtCoeff];
                    }

                    // Vertex 2 contains info that can be interpolated
                    if (CheckForOcclusion(curTri.y, mesh, ownerCoeffCount, ownerCoeffCount / 2, ownerCoeffCount / 2))
                    {
                        for (int prtCoeff = 0; prtCoeff < ownerCoeffCount / 2; ++prtCoeff)
                            tempCoefficients[fixedFace[1] * ownerCoeffCount + (ownerCoeffCount / 2) + prtCoeff] =
                                mesh.TwoSidedPrtData.SelfShadowCoeffs[fixedFace[fixedVert] * ownerCoeffCount + (ownerCoeffCount / 2) + prtCoeff];
                    }

                    // Vertex 3 contains info that can be interpolated
                    if (CheckForOcclusion(curTri.z, mesh, ownerCoeffCount, ownerCoeffCount / 2, ownerCoeffCount / 2))
                    {
                        for (int prtCoeff = 0; prtCoeff < ownerCoeffCount / 2; ++prtCoeff)
                            tempCoefficients[fixedFace[2] * ownerCoeffCount + (ownerCoeffCount / 2) + prtCoeff] =
                                mesh.TwoSidedPrtData.SelfShadowCoeffs[fixedFace[fixedVert] * ownerCoeffCount + (ownerCoeffCount / 2) + prtCoeff];
                    }
                }
            }

            mesh.TwoSidedPrtData.SelfShadowCoeffs = tempCoefficients;

            // Now compress bits to bytes
            CompressPrtCoefficientsToBytes(mesh);
        }

        /// <summary>
        /// This sums the absolute values of 'stride' coefficients, starting at startIndex within
        /// vertex triIndex's block. The two-sided set is used whenever it exists.
        /// </summary>
        public static float GetOcclusionValue(int triIndex, IMesh mesh, int prtCoefficientCount, int stride, int startIndex)
        {
            float occlusionValue = 0;
            for (int prtCoeff = 0; prtCoeff < stride; ++prtCoeff)
            {
                if (mesh.TwoSidedPrtData.SelfShadowCoeffs != null)
                    occlusionValue += Math.Abs(mesh.TwoSidedPrtData.SelfShadowCoeffs[triIndex * prtCoefficientCount + startIndex + prtCoeff]);
                else
                    occlusionValue += Math.Abs(mesh.PrtData.SelfShadowCoeffs[triIndex * prtCoefficientCount + startIndex + prtCoeff]);
            }

            return occlusionValue;
        }

        public static bool CheckForOcclusion(int triIndex, IMesh mesh, int prtCoefficientCount, int stride, int startIndex)
        {
            // A summed magnitude below 1 counts as occluded. Exactly 1 or more does not.
            if (GetOcclusionValue(triIndex, mesh, prtCoefficientCount, stride, startIndex) < 1)
                return true;

            return false;
        }

        public static void ClearPrtData(IMesh mesh)
        {
            if (mesh.PrtData.SelfShadowCoeffs != null)
                mesh.PrtData.SelfShadowCoeffs = null;

            if (mesh.PrtData.CompressedSelfShadowCoeffs != null)
                mesh.PrtData.CompressedSelfShadowCoeffs = null;

            if (mesh.TwoSidedPrtData.SelfShadowCoeffs != null)
                mesh.TwoSidedPrtData.SelfShadowCoeffs = null;

            if (mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs != null)
                mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs = null;
        }
        #endregion // Prt Compression functions

        #region Transformation Information

        /// <summary>
        /// Apply the given transformation to a clone
        /// of the supplied mesh, then merge the transformed
        /// mesh onto the old mesh.
        /// 
        /// This may be useful for meshes like, a left tire
        /// that needs to be combined with a right tire.
        /// </summary>
        public static IMesh ApplyTransformAndMerge(IMesh mesh, Matrix34 transform)
        {
            // The clone is transformed and merged into the original mesh, and that same instance
            // is returned.
            IMesh transMesh = mesh.Clone() as IMesh;
            transMesh.Transform(transform);
            MeshCombiner.Assimilate(mesh, transMesh);
            return mesh;
        }

        #endregion // Transformation Information

        #region Triangle Strip operations
        /// <summary>
        /// This function takes a mesh with a face list and converts
        /// it into a mesh with a strip list.
        /// </summary>
        /// <param name="mesh">The mesh to convert</param>
        /// <returns>The same mesh only using face strips instead of faces</returns>
        public static IMesh ConvertToTriangleStrips(IMesh mesh)
        {
            if (!mesh.HasFaces || mesh.HasFacesStrip)
                return mesh;

            // The conversion works on a clone, so the caller's mesh keeps its face list. A mesh
            // that already has a strip is returned unchanged.
            mesh = mesh.Clone() as IMesh;
            List<int> faceStrip = new List<int>();
            ConnectivityMesh.VertexFaceAdjacency vfa = ConnectivityMesh.GenerateVertexFaceAdjacency(mesh);

            // This set is a pool of all remaining unstripped faces
            OrderedSelectionIntSet remainingFaces = new OrderedSelectionIntSet();
            
            // Begin with all faces unstripped
            remainingFaces.InsertRange(0, mesh.Faces.Count - 1);

            int degenTriCount = 0;  // debug statistics
            int faceCountSum = 0;
            int stripCount = 0;

            // Continue stripping until no faces are deemed unstripped
            while (remainingFaces.GetRemainingCount() > 0)
            {
                // Every continuing iteration of the loop will begin a new strip 
                // in the mesh

                // Pick a face from the faces remaining
                int startFace = remainingFaces.SelectRandom();

                // Three possible ways to begin strip, specified
                // by the vertex offset (at what offset in the
                // indices of the face do we begin forming the strip)
                List<int>[] strips = new List<int>[3];
                List<int>[] faceCollections = new List<int>[3];

                // If the current strip has an odd number of faces, when we attach the first face of this next strip
                // to the end of the previous strip, the first face of the current strip will gain a
                // back-facing triangle at its beginning as well... we therefore reverse the search
                // for a contiguous strip in this case
                bool useReversedRotation = faceStrip.Count % 2 == 1 && faceStrip.Count != 0;

                int maxStripLength = -1;
                int maxIndex = -1;

                // Find the longest strip
                for (int i = 0; i < 3; i++)
                {
                    // Each of the three rotations of the start face is tried, and the rotation
                    // covering the most faces wins. Ties keep the earlier rotation.
                    FindStripPath(mesh, startFace, i, useReversedRotation, vfa, remainingFaces,
                        out strips[i], out faceCollections[i] );
                    
                    if (faceCollections[i].Count > maxStripLength)
                    {
                        // This one is currently the best match, so far
                        maxIndex = i;
                        maxStripLength = faceCollections[i].Count;
                    }
                }
                
                // At this point, we have found the itinerary for our new
                // strip in strip[maxIndex].

                // Book keep degen tri usage
                faceCountSum += strips[maxIndex].Count;
                ++stripCount;

                // Tack a degenerate face onto front and end of the
                // other faces
                if (faceStrip.Count > 0)
                {
                    // Add triangle
                    int lastVert = faceStrip[faceStrip.Count - 1];
                    faceStrip.Add(lastVert);
                    faceStrip.Add(strips[maxIndex][0]);
                    degenTriCount += 2;
                }

                // Stitch up the strip we picked
                foreach (int vertIndex in strips[maxIndex])
                    faceStrip.Add(vertIndex);

                // Remove used faces from pool
                foreach (int faceIndex in faceCollections[maxIndex])
                    remainingFaces.Remove(faceIndex);
            }

            ConsoleOutput.Print("Tri Stripping: ");
            ConsoleOutput.Print("  " + (mesh.Faces.Count * 3) + " indices becomes " + faceStrip.Count + " stripped indices.");
            ConsoleOutput.Print("  Created " + degenTriCount + " degenerate triangles.");
            // stripCount is at least one here, because HasFaces was checked and every loop pass
            // adds a strip.
            ConsoleOutput.Print("  Average strip face length: " + (faceCountSum / stripCount )+ ".");
            // Clear out old faces list and assign a strip
            mesh.ClearFaces();
            mesh.CreateFacesStripList(faceStrip);

            return mesh;
        }

        /// <summary>
        /// This function finds a possibly triangle strip which contains
        /// the specified starting face.  Only faces that are in the
        /// remaining faces set are considered.
        /// </summary>
        /// <param name="mesh">The mesh which contains the faces to strip</param>
        /// <param name="startFace">The face from which to branch out and form strips</param>
        /// <param name="rotation">Since the face is a triangle, the order (as tracked in CCW fashion) can be shifted... this
        /// parameter designates which rotation we should use when forming the strip</param>
        /// <param name="reversedPath">Should the direction of the strip be reversed before returning.  
        /// This is necessary if the function is called to join one strip onto the end of another</param>
        /// <param name="vfa">Vertex Face Adjacency information</param>
        /// <param name="remainingFaces">All faces not currently assigned to a strip</param>
        /// <param name="strip">The resultant vertex ordering in the face strip</param>
        /// <param name="faces">The resulting collection of face indices included in the strip</param>
        public static void FindStripPath(IMesh mesh, int startFace, int rotation, bool reversedPath,
            ConnectivityMesh.VertexFaceAdjacency vfa, OrderedSelectionIntSet remainingFaces,
            out List<int> strip, out List<int> faces)
        {
            strip = new List<int>();
            faces = new List<int>();

            // Need to know from which index to start
            Int3 startIndices = mesh.Faces[startFace];
            faces.Add(startFace);

            // Support tacking a face strip onto the end of another face strip
            if (reversedPath)
                startIndices = new Int3(startIndices.x, startIndices.z, startIndices.y);
            
            // Determine seed traversal path for strip
            Int3 startStrip = default(Int3);
            switch (rotation)
            {
                case 0: startStrip = new Int3(startIndices.x, startIndices.y, startIndices.z); break;
                case 1: startStrip = new Int3(startIndices.y, startIndices.z, startIndices.x); break;
                case 2: startStrip = new Int3(startIndices.z, startIndices.x, startIndices.y); break;
            }

            // Assign seed to the strip
            strip.Add(startStrip.x);
            strip.Add(startStrip.y);
            strip.Add(startStrip.z);

            int orderFlag = 0;

            // This bounds the first direction of the walk to 1000 steps.
            int iters = 1000;

            // Iterate until strip is lost
            while (iters-- > 0)
            {
                // Note the flag
                bool ccw = ((orderFlag % 2 == 1) ^ reversedPath);
                int adjVertOne;
                int adjFaceIndexOne;
                if (ccw)
                    adjFaceIndexOne = ConnectivityMesh.FindOrderedSharedFace(mesh, strip[0], strip[1], vfa, out adjVertOne);
                else
                    adjFaceIndexOne = ConnectivityMesh.FindOrderedSharedFace(mesh, strip[1], strip[0], vfa, out adjVertOne);

                // If at most one face is adjacent to the current edge, or face isn't in remainder pool
                // remaining faces don't compose a strip, in this direction
                if (adjFaceIndexOne == -1 || !remainingFaces.Contains(adjFaceIndexOne) || faces.Contains(adjFaceIndexOne))
                    break;
                
                // Add active face to strip face list
                strip[2] = strip[1];
                strip[1] = strip[0];
                strip[0] = adjVertOne;
                faces.Add(adjFaceIndexOne);

                // Note indice to start complete search from
                startFace = adjFaceIndexOne;

                ++orderFlag;
            }

            // Now that we must flip over and go the other way, we're cutting through strip data... which means we need to start at
            // beginning of list
            faces.Clear();
            faces.Add(startFace);

            // Repeat search for remaining direction
            while (true)
            {
                // Note the flag
                bool ccw = ((strip.Count % 2 == 1) ^ reversedPath);
                int adjVertTwo;
                int adjFaceIndexTwo;
                if (ccw)
                    adjFaceIndexTwo = ConnectivityMesh.FindOrderedSharedFace(mesh, strip[strip.Count - 1], strip[strip.Count - 2],
                        vfa, out adjVertTwo);
                else
                    adjFaceIndexTwo = ConnectivityMesh.FindOrderedSharedFace(mesh, strip[strip.Count - 2], strip[strip.Count - 1], 
                        vfa, out adjVertTwo);

                // If at most one face is adjacent to the current edge, or face isn't in remainder pool
                // remaining faces don't compose a strip, in this direction
                if (adjFaceIndexTwo == -1 || !remainingFaces.Contains(adjFaceIndexTwo) || faces.Contains(adjFaceIndexTwo))
                    break;
                
                // Add active face to strip face list
                strip.Add(adjVertTwo);
                faces.Add(adjFaceIndexTwo);
            }

            // An odd number of backward steps leaves the front on the wrong parity. Duplicating
            // the first index restores the expected winding for the strip's first triangle.
            if (orderFlag % 2 == 1)
                strip.Insert(0, strip[0]);
        }

        /// <summary>
        /// This function takes a mesh with a face list and converts
        /// it into a mesh with a strip list.
        /// </summary>
        /// <param name="mesh">The mesh to convert</param>
        public static void ConvertToNaiveTriangleStrips(IMesh mesh)
        {
            if (!mesh.HasFaces)
                return;

            List<int> faceStrip = new List<int>();
            bool switchVertOrder = false;
            foreach (Int3 face in mesh.Faces )
            {
                // Each face is written as five indices: the first vertex twice, then the other two
                // with the last one doubled. For face (a,b,c) on an even slot this is a,a,c,b,b.
                // Read back as a strip, this produces the real triangle (a,b,c) between two
                // degenerate ones.
                faceStrip.Add(face.x);
                faceStrip.Add(face.x);
                
                if (switchVertOrder)
                {
                    faceStrip.Add(face.y);
                    faceStrip.Add(face.z);
                    faceStrip.Add(face.z);
                }
                else
                {
                    faceStrip.Add(face.z);
                    faceStrip.Add(face.y);
                    faceStrip.Add(face.y);
                }
                
                // Five indices per face flip the strip parity from one face to the next.
                // Alternating the inner order compensates, so every decoded face keeps its
                // original winding.
                switchVertOrder = !switchVertOrder;
            }

            // Clear out old faces list and assign a strip
            mesh.ClearFaces();
            mesh.CreateFacesStripList(faceStrip);
        }

        /// <summary>
        /// This function converts a faces strip to a faces list.
        /// </summary>
        /// <param name="mesh">The mesh to convert</param>
        public static void ConvertFromTriangleStrips(IMesh mesh)
        {
            if (!mesh.HasFacesStrip)
                return;

            // The decoded list skips degenerate triangles, so the face count can be lower than
            // strip length minus two.
            List<Int3> faceList = BuildFacesFromFacesStrip(mesh.FacesStrip);

            // Clear out old strip and assign a faces list
            mesh.ClearFacesStrip();
            mesh.CreateFacesList();

            mesh.AddTriangles(faceList);
        }

        /// <summary>
        /// Extracts integer 3-tuples from a facesstrip
        /// </summary>
        /// <param name="facesstrip"></param>
        /// <returns></returns>
        public static List<Int3> BuildFacesFromFacesStrip(List<int> facesstrip)
        {
            List<Int3> faceList = new List<Int3>();
            // Insert faces until end of strip is encountered
            for (int f = 2; f < facesstrip.Count; ++f)
            {
                // Odd positions in a strip take their last two indices in swapped order, so that
                // every triangle keeps the same winding. For example, the strip 0,1,2,3 yields
                // (0,1,2) and (1,3,2).
                if (f % 2 == 0)
                {
                    Int3 newFace = 
                        new Int3(facesstrip[f - 2], facesstrip[f - 1], facesstrip[f]);
                    // Triangles with a repeated index are the degenerate bridges between strips,
                    // and they are dropped here. A strip of n indices therefore gives at most n -
                    // 2 faces.
                    if (newFace.x != newFace.y && newFace.x != newFace.z && newFace.y != newFace.z)
                        faceList.Add(newFace);
                }
                else
                {
                    Int3 newFace =
                        new Int3(facesstrip[f - 2], facesstrip[f], facesstrip[f - 1]);
                    if (newFace.x != newFace.y && newFace.x != newFace.z && newFace.y != newFace.z)
                        faceList.Add(newFace);
                }
            }

            return faceList;
        }
        #endregion // Triangle strip operations

        #region Cleanup functions
        public static void ClearDegenerateTriangles(IMesh mesh)
        {
            mesh.Faces.RemoveAll(
                delegate(Int3 f)
                {
                    // Any repeated index makes a face zero-area, and such faces are removed.
                    return f.x == f.y || f.x == f.z || f.y == f.z;
                }
            );
        }

        public static void ClearNaNData(IMesh mesh)
        {
            // Fix normals that are NAN
            if (mesh.HasNormals)
            {
                int numNormals = mesh.Normals.Count;
                for (int i = 0; i < numNormals; i++)
                {
                    if (float.IsNaN(mesh.Normals[i].x) ||
                        float.IsNaN(mesh.Normals[i].y) ||
                        float.IsNaN(mesh.Normals[i].z))
                        mesh.Normals[i] = Float3.Origin;
                }
            }

            // Fix tangents that are NAN
            if (mesh.HasTangents)
            {
                int numTangents = mesh.Tangents.Count;
                for (int i = 0; i < numTangents; i++)
                {
                    if (float.IsNaN(mesh.Tangents[i].x) ||
                        float.IsNaN(mesh.Tangents[i].y) ||
                        float.IsNaN(mesh.Tangents[i].z))
                        mesh.Tangents[i] = Float3.Origin;
                }
            }

        }
        #endregion // Cleanup functions

        [Obfuscation(Exclude = true)]
        public enum PlaneType
        {
            YZ = 0,
            XZ = 1,
            XY = 2,
        }

        [Serializable]
        [Obfuscation(Exclude = true)]
        public enum PortionType
        {
            None = 0,
            Entirety = 1,
            QuadrantFrontLeft = 2,
            QuadrantFrontRight = 3,
            QuadrantRearLeft = 4,
            QuadrantRearRight = 5,
        }

        [Obfuscation(Exclude = true)]
        public enum QuadrantType
        {
            PosPos = 0,
            PosNeg = 1,
            NegNeg = 2,
            NegPos = 3,
        }
    }
}
