using System.Collections.Generic;
using Daldarix.Common.Interfaces.Draw;

namespace Daldarix.Common.Graphics.Geometry
{
	/// <summary>
	/// This class is used to combine meshes
	/// </summary>
	public class MeshCombiner
	{
		/// <summary>
		/// Combines the specified meshes.
		/// </summary>
		/// <param name="meshes">The meshes.</param>
		/// <returns>Returns the combined mesh</returns>
		public static IMesh Combine(ICollection<IMesh> meshes)
		{
			// An empty collection gives null rather than an empty mesh, so callers must check for
			// null.
			if (meshes.Count == 0)
				return null;
			// A fresh mesh is the target, so none of the input meshes is changed by combining.
			IMesh baseMesh = new Mesh();
            foreach (var mesh in meshes)
			{
				// Meshes are appended in enumeration order, so each mesh's indices are shifted by
				// the vertex count of all meshes before it.
				Assimilate(baseMesh, mesh);
			}
			return baseMesh;
		}

		/// <summary>
		/// Appends meshToAdd onto baseMesh in place. A null mesh or one without vertices leaves
		/// baseMesh untouched, since its indices would have nothing to refer to.
		/// </summary>
		public static void Assimilate(IMesh baseMesh, IMesh meshToAdd)
		{
			// Check the meshes exist
			if (baseMesh == null || meshToAdd == null)
				return;
			// Check the second mesh has vertices
			if (!meshToAdd.HasVertices)
				return;
			// The vertex offset. Needed when adding other data to the mesh
			int vertexOffset;

			// Add vertices from the second mesh
			if (baseMesh.Vertices == null)
				baseMesh.CreateVertexList();
			// Taken before the new vertices are added. If baseMesh already has 100 vertices, a
			// face (0,1,2) of meshToAdd becomes (100,101,102).
			vertexOffset = baseMesh.Vertices.Count;
			// Vertices must be added before any index lists, because the offset above is read from
			// the vertex count.
			baseMesh.AddVertices(meshToAdd.Vertices, true);

			// Add normals from the second mesh
			if (meshToAdd.HasNormals)
			{
				// The list is created only on first need, so a base mesh without normals gains a
				// list only once some added mesh brings them.
				if (baseMesh.Normals == null)
					baseMesh.CreateNormalList();
				// Normals are appended unchanged and are not offset; they line up with vertices
				// only if every earlier mesh also had normals, which the length matching at the
				// end relies on.
				baseMesh.AddNormals(meshToAdd.Normals);
			}

			// Add tangents from the second mesh
			if (meshToAdd.HasTangents)
			{
				// Created on first need, as for normals.
				if (baseMesh.Tangents == null)
					baseMesh.CreateTangentList();
				baseMesh.AddTangents(meshToAdd.Tangents);
			}

			// Add color list for the the second mesh (if present)
			if (meshToAdd.HasColors)
			{
				// Created on first need, as for normals.
				if (baseMesh.Colors == null)
					baseMesh.CreateColorList();
				baseMesh.AddColors(meshToAdd.Colors);
			}

			// Add face list for the the second mesh (if present)
			// Faces are indices so they have to be offset
			if (meshToAdd.HasFaces)
			{
				// Created on first need, as for normals.
				if (baseMesh.Faces == null)
					baseMesh.CreateFacesList();
				// Face indices are shifted by vertexOffset so they point at this mesh's vertices
				// within the combined list.
				baseMesh.AddTrianglesWithOffset(meshToAdd.Faces, vertexOffset);
			}

			// Add face strip list for the the second mesh (if present)
			// Faces are indices so they have to be offset
			if (meshToAdd.HasFacesStrip)
			{
				if (baseMesh.FacesStrip == null)
					baseMesh.CreateFacesStripList();
				// Strip entries are single vertex indices, so each is shifted by the same offset.
				baseMesh.AddFacesStripWithOffset(meshToAdd.FacesStrip, vertexOffset);
			}

			// Add line list for the the second mesh (if present)
			// lines are indices so they have to be offset
			if (meshToAdd.HasLines)
			{
				if (baseMesh.Lines == null)
					baseMesh.CreateLineList();
				// Both ends of each line are shifted by vertexOffset.
				baseMesh.AddLinesWithOffset(meshToAdd.Lines, vertexOffset);
			}

			// Add point list for the the second mesh (if present)
			// points are indices so they have to be offset
			if (meshToAdd.HasPoints)
			{
				if (baseMesh.Points == null)
					baseMesh.CreatePointList();
				// Each point index is shifted by vertexOffset.
				baseMesh.AddPointsWithOffset(meshToAdd.Points, vertexOffset);
			}

			// Make sure the target mesh has enough texture coordinate channels
			for (int i = 0; i < meshToAdd.TextureCoordinates.NumberOfChannels; ++i)
			{
				// Only missing channels are created, with the component count of the incoming
				// channel. A channel the base already has keeps its own component count, even if
				// it differs.
				if (i >= baseMesh.TextureCoordinates.NumberOfChannels)
				{
					baseMesh.TextureCoordinates.CreateTextureCoordinateChannel(meshToAdd.TextureCoordinates.GetChannel(i).NumberOfComponents);
				}
			}

			// Add texture coordinates to all texture channels
			for (int i = 0; i < meshToAdd.TextureCoordinates.NumberOfChannels; ++i)
			{
				// Only 2- and 3-component channels are copied; a channel of any other width adds
				// no coordinates.
				if (meshToAdd.TextureCoordinates.GetChannel(i).NumberOfComponents == 2)
				{
					baseMesh.TextureCoordinates.GetChannel(i).AddTextureCoordinates(
						meshToAdd.TextureCoordinates.GetChannel(i).Tex2);
				}
				else if (meshToAdd.TextureCoordinates.GetChannel(i).NumberOfComponents == 3)
				{
					baseMesh.TextureCoordinates.GetChannel(i).AddTextureCoordinates(
						meshToAdd.TextureCoordinates.GetChannel(i).Tex3);
				}
			}
			// Runs last, after every list has been appended, so that lists which only some meshes
			// supplied are brought to the same length.
			baseMesh.EnforceArrayLengthMatching();	// Make sure all array types have the same number of elements
		}
	}
}
