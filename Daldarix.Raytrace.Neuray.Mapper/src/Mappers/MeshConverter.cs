using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using System.Reflection;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
	/// <summary>
	/// Builds render-engine triangle meshes from scene meshes: a plain copy, a thickened
	/// double-sided copy, or a copy mirrored in place across a plane.
	/// </summary>
	public static class MeshConverter
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Converts a given meshAsset into a TriangleMesh for use in Iray
		/// </summary>
		/// <param name="meshAsset">The mesh to convert</param>
		/// <param name="renderApi">The Iray Api used for the rendering algorithm and nuances</param>
		/// <param name="bidirectionalNormalOffset">Mesh will be thicken by this amount in both directions from the normal. If 0 than returns a singled sided mesh.</param>
		/// <param name="currentMaterial">If the material needs special consideration we pass it in here</param>
		/// <returns>returns a TriangleMesh that represents the given meshAsset</returns>
		public static TriangleMesh Convert(IMeshWrapper meshAsset, float bidirectionalNormalOffset, INeurayApi renderApi, 
			IMaterialMapData currentMaterial)
		{
			if (meshAsset == null)
			{
				return null;
			}
			if (!meshAsset.HasMesh())
			{
				return null;
			}

			TextureCoordinateMapping textCoordMapping = null;
			if (meshAsset.TextureCoordinateMappingSet.HasChannelData(TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel))
			{
				textCoordMapping = meshAsset.TextureCoordinateMappingSet[TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel];
			}

			// The Stellar and ProRender engines keep the mapping, since they implement the procedural mapping calls themselves
			if (!(renderApi is IStellarApi) && !(renderApi is LANLETRA.ProRender.Visualize.Api.IRprVizApi) && 
				IsMappingProcedurallyImplementable(textCoordMapping, currentMaterial))
			{
				// Dropping the mapping here leaves the converter to fall back to channel 0
				// coordinates, if the mesh has any, because the procedural mapping is expected to
				// be applied through the material instead.
				textCoordMapping = null;
			}

			// An exact zero offset gives the single-sided mesh; any other value, negative
			// included, goes to the thickened variant.
			if (bidirectionalNormalOffset == 0)
			{
				return Convert(meshAsset.Mesh, textCoordMapping);
			}

			return ConvertWithBidirectionalNormalOffset(meshAsset.Mesh, textCoordMapping, bidirectionalNormalOffset);
		}

		private static bool IsMappingProcedurallyImplementable(TextureCoordinateMapping mapping, IMaterialMapData currentMaterial)
		{
			var materialDataModel = currentMaterial?.MaterialDataModel;
			if (materialDataModel == null)
			{
				return false;
			}

			// Materials of type GenericMdlMaterial always keep the baked mapping, even when its
			// type could be generated procedurally.
			if (mapping == null || materialDataModel.Material.MaterialType.Equals("GenericMdlMaterial"))
			{
				return false; // no need for more code path complexity...
			}

			TextureCoordinateGenerationEnum textCoordType = mapping.GetMaterialHashEnumerationType(null);

			switch (textCoordType)
			{
				case TextureCoordinateGenerationEnum.Ortho:
				case TextureCoordinateGenerationEnum.Boxmap:
				case TextureCoordinateGenerationEnum.Cylindrical:
				case TextureCoordinateGenerationEnum.Spherical:
				case TextureCoordinateGenerationEnum.CylindricalLegacy:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Convert mesh and texture coordinates(assumes channel 0)
		/// </summary>
		/// <param name="mesh">The mesh to convert</param>
		/// <param name="mapping">The type of mapping that should be sent to Iray</param>
		/// <returns>a single triangle mesh that represents the given mesh</returns>
		public static TriangleMesh Convert(IMesh mesh, TextureCoordinateMapping mapping)
		{
			// Strip faces are appended after the plain faces, so face order is plain faces first,
			// then faces built from the strip.
			var triangleMesh = new TriangleMesh();
			triangleMesh.Faces = new List<Int3>(mesh.Faces);
			if (mesh.HasFacesStrip)
			{
				List<Int3> facesFromStrip = MeshOperator.BuildFacesFromFacesStrip(mesh.FacesStrip);
				triangleMesh.Faces.AddRange(facesFromStrip);
			}

			//have to check for degenerates triangles since IRay rejects them (if it contains a degenerate, it rejects the whole mesh).
			if (triangleMesh.Faces.Where(face => face.x == face.y || face.y == face.z || face.x == face.z).Any())
			{
				log.ErrorFormat("Degenerate triangles found when sending to IRay.");
			}

			triangleMesh.Vertices = new List<Float3>(mesh.Vertices);

			triangleMesh.Normals = new List<Float3>(mesh.Normals);
			// A magnitude above 100 or any NaN component is treated as invalid; like the
			// degenerate check, this logs and does not filter.
			if (triangleMesh.Normals.Where(nrm => nrm.Magnitude() > 100.0f || float.IsNaN(nrm.x) || float.IsNaN(nrm.y) || float.IsNaN(nrm.z)).Any())
			{
				log.ErrorFormat("Invalid normals found when sending to IRay.");
			}

			if (mapping != null)
			{
				Float4 textureMap = Float4.Origin;
				Float3 textureRotation = Float3.Origin;

				// One UV per vertex: the mapping is evaluated per point index, so the UV list
				// lines up with Vertices.
				triangleMesh.UVs = new List<Float2>(mesh.Vertices.Count);
				for(int pointId = 0; pointId < mesh.Vertices.Count; pointId++)
				{
					mapping.GetMappingAt(pointId, mesh, TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel, ref textureMap, ref textureRotation);
					triangleMesh.UVs.Add(new Float2(textureMap.x, textureMap.y));
				}
			}
			else if(mesh.TextureCoordinates.NumberOfChannels > 0)
			{
				// Without a mapping only channel 0 is used; if the mesh has no channels, UVs stays
				// unassigned.
				triangleMesh.UVs = new List<Float2>(mesh.TextureCoordinates[0].Tex2);
			}

			triangleMesh.AssignAttribute("shadow", true);
			triangleMesh.AssignAttribute("reflection", true);
			triangleMesh.AssignAttribute("refraction", true);
			triangleMesh.AssignAttribute("finalgather", true);

			return triangleMesh;
		}

		/// <summary>
		/// Method that does the 'Walls have Thickness' filter - simple approach
		/// </summary>
		/// <param name="mesh">Mesh to operate on</param>
		/// <param name="mapping">If there is texture data on the mesh, this mapping can convert it accordingly.</param>
		/// <param name="meshOffset">The thickness of the mesh</param>
		public static TriangleMesh ConvertWithBidirectionalNormalOffset(IMesh mesh, TextureCoordinateMapping mapping, float meshOffset)
		{
			var triangleMesh = new TriangleMesh();
			triangleMesh.Faces = new List<Int3>(mesh.Faces);
			if (mesh.HasFacesStrip)
			{
				List<Int3> facesFromStrip = MeshOperator.BuildFacesFromFacesStrip(mesh.FacesStrip);
				triangleMesh.Faces.AddRange(facesFromStrip);
			}

			// Vertex layout is [pushed-out copy, pushed-in copy], each of length vc, so index i
			// and i + vc are the two sides of vertex i. With an offset of 0.1 and normal (0,0,1),
			// vertex (0,0,0) becomes (0,0,0.1) and (0,0,-0.1).
			triangleMesh.Vertices = new List<Float3>(mesh.Vertices.Count * 2);
			triangleMesh.Normals = new List<Float3>(mesh.Normals.Count * 2);

			//Create vertices that have twice as many vertices for simple thickening
			int vc = mesh.Vertices.Count;
			// This indexes Normals by vertex index, so the mesh needs at least one normal per
			// vertex.
			for (int i = 0; i < mesh.Vertices.Count; i++)
			{
				//one half has all the vertices pushed out in the normal direction
				triangleMesh.Vertices.Add(mesh.Vertices[i] + mesh.Normals[i] * meshOffset);
				triangleMesh.Normals.Add(mesh.Normals[i]);
			}

			for (int i = 0; i < mesh.Vertices.Count; i++)
			{
				//other half has all the original vertices pushed out in the opposite normal direction
				triangleMesh.Vertices.Add(mesh.Vertices[i] - mesh.Normals[i] * meshOffset);
				// The inner shell gets flipped normals so it faces away from the outer shell.
				triangleMesh.Normals.Add(-mesh.Normals[i]);
			}

			//create faces that have twice as many faces for simple thickening
			int fc = triangleMesh.Faces.Count;
			for (int i = 0; i < fc; i++)
			{
				// Swapping y and z reverses the winding, which matches the flipped normals of the
				// inner shell. Face (0,1,2) with vc = 4 becomes (4,6,5).
				triangleMesh.Faces.Add(new Int3(triangleMesh.Faces[i].x + vc, triangleMesh.Faces[i].z + vc, triangleMesh.Faces[i].y + vc));
			}

			if (mapping != null)
			{
				Float4 textureMap = Float4.Origin;
				Float3 textureRotation = Float3.Origin;

				// texture x twice
				triangleMesh.UVs = new List<Float2>(mesh.Vertices.Count * 2);
				for (int pointId = 0; pointId < mesh.Vertices.Count; pointId++)
				{
					mapping.GetMappingAt(pointId, mesh, TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel, ref textureMap, ref textureRotation);
					triangleMesh.UVs.Add(new Float2(textureMap.x, textureMap.y));
				}

				// The second pass repeats the same UVs for the inner shell, so UV index i + vc
				// matches vertex i + vc.
				for (int pointId = 0; pointId < mesh.Vertices.Count; pointId++)
				{
					mapping.GetMappingAt(pointId, mesh, TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel, ref textureMap, ref textureRotation);
					triangleMesh.UVs.Add(new Float2(textureMap.x, textureMap.y));
				}
			}
			else if (mesh.TextureCoordinates.NumberOfChannels > 0)
			{
				triangleMesh.UVs = new List<Float2>(mesh.TextureCoordinates[0].Tex2.Count * 2);

				// texture x twice
				triangleMesh.UVs.AddRange(mesh.TextureCoordinates[0].Tex2);
				triangleMesh.UVs.AddRange(mesh.TextureCoordinates[0].Tex2);
			}

			triangleMesh.AssignAttribute("shadow", true);
			triangleMesh.AssignAttribute("reflection", true);
			triangleMesh.AssignAttribute("refraction", true);
			triangleMesh.AssignAttribute("finalgather", true);

			return triangleMesh;
		}

		/// <summary>
		/// Applies a symmetry plane to the mesh, so that the outgoing mesh will be twice as large as the incoming,
		/// and every triangle and point will be duplicate precisely but reflected across the given symmetry plane.
		/// </summary>
		/// <param name="mesh">Mesh to operate on</param>
		/// <param name="symmetryPlane">plane on which to reflect the newly generated mesh half</param>
		public static void ApplySymmetry(TriangleMesh mesh, Plane symmetryPlane)
		{
			// Works in place: the incoming vertices, normals, UVs and faces are kept and the
			// mirrored half is appended after them.
			int oldVectorCount = mesh.Vertices.Count;
			mesh.Vertices.Capacity = oldVectorCount * 2;
			// Normals and UVs are extended only when present, so an empty list stays empty instead
			// of getting half-filled. The Count checks assume Normals and UVs are non-null.
			if (mesh.Normals.Count > 0)
			{
				mesh.Normals.Capacity = oldVectorCount * 2;
			}

			if (mesh.UVs.Count > 0)
			{
				mesh.UVs.Capacity = oldVectorCount * 2;
			}

			// This line assumes that the symmetry plane has norm one...
			Matrix34 flipMatrix = symmetryPlane.BuildFlipMatrix();
			// Each new vertex at index k is the mirror of vertex k - oldVectorCount, so the
			// mirrored half keeps the original order.
			for (int vertIndex = oldVectorCount; vertIndex < oldVectorCount * 2; vertIndex++)
			{
				mesh.Vertices.Add(flipMatrix.Transform(mesh.Vertices[vertIndex - oldVectorCount]));

				if (mesh.Normals.Count > 0)
				{
					// Normals use only the 3x3 part, so the translation part of the flip does not
					// move them.
					mesh.Normals.Add(flipMatrix.Transform3x3(mesh.Normals[vertIndex - oldVectorCount]));
				}

				if (mesh.UVs.Count > 0)
				{
					mesh.UVs.Add(mesh.UVs[vertIndex - oldVectorCount]);
				}
			}

			int oldFaceCount = mesh.Faces.Count;
			mesh.Faces.Capacity = oldFaceCount * 2;
			for (int faceIndex = oldFaceCount; faceIndex < oldFaceCount * 2; faceIndex++)
			{
				var oldFace = mesh.Faces[faceIndex - oldFaceCount];
				// A reflection reverses handedness, so y and z are swapped to keep the mirrored
				// faces wound the same way as their originals.
				mesh.Faces.Add(new Int3(oldFace.x + oldVectorCount, oldFace.z + oldVectorCount, oldFace.y + oldVectorCount));
			}
		}
	}
}
