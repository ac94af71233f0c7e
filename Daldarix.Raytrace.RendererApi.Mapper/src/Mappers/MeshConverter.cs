/*
 * Turns a mesh asset into a renderer TriangleMesh, and can mirror a TriangleMesh across a plane.
 * The wrapper-level Convert rejects missing meshes and picks the diffuse-channel mapping. It drops
 * that mapping when the renderer can reproduce it procedurally, then passes to the plain converter
 * when the offset is zero and to the doubled-shell converter otherwise. Both converters merge
 * listed and strip faces, copy geometry, fill UVs either per vertex from the mapping or from
 * stored diffuse coordinates, and set four attribute flags. ApplySymmetry changes a mesh in place
 * by appending mirrored copies; the only shared state is the logger.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    public static class MeshConverter
    {
        /// <summary>
        /// Logger for the declaring type; used by the plain Convert to report degenerate faces and
        /// invalid normals.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Returns null for a null wrapper or one without a mesh; otherwise the offset chooses the
        /// builder, e.g. 0 gives a plain copy and 0.01 gives a doubled shell.
        /// </summary>
        public static TriangleMesh Convert(IMeshWrapper meshAsset, float bidirectionalNormalOffset, IRendererApi rendererApi, IMaterialMapData currentMaterial)
        {
            if (meshAsset == null)
            {
                return null;
            }

            if (!meshAsset.HasMesh())
            {
                return null;
            }

            // Stays null when the diffuse channel has no mapping data, so UVs can only come from
            // stored coordinates.
            TextureCoordinateMapping mapping = null;
            if (meshAsset.TextureCoordinateMappingSet.HasChannelData(TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel))
            {
                mapping = meshAsset.TextureCoordinateMappingSet[TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel];
            }

            // Clearing the mapping means no per-vertex UVs are generated from it; the converter
            // then uses stored diffuse coordinates if the mesh has any channels.
            if (rendererApi.Details.MeshSupportsProceduralMapping && IsMappingProcedurallyImplementable(mapping, currentMaterial))
            {
                mapping = null;
            }

            // Exact comparison, so any nonzero value, negative included, takes the doubled path.
            return bidirectionalNormalOffset == 0f
                ? Convert(meshAsset.Mesh, mapping)
                : ConvertWithBidirectionalNormalOffset(meshAsset.Mesh, mapping, bidirectionalNormalOffset);
        }

        /// <summary>
        /// True only when a material model exists, a mapping exists, the material type is not the
        /// named one, and the generation kind is one of the six listed cases.
        /// </summary>
        private static bool IsMappingProcedurallyImplementable(TextureCoordinateMapping mapping, IMaterialMapData currentMaterial)
        {
            if (currentMaterial?.MaterialDataModel == null)
            {
                return false;
            }

            if (mapping == null || currentMaterial.MaterialDataModel.Material.MaterialType.Equals("GenericMdlMaterial"))
            {
                return false;
            }

            var internalMapping = mapping.GetMaterialHashEnumerationType(null);

            switch (internalMapping)
            {
                case TextureCoordinateGenerationEnum.CylindricalMapping:
                case TextureCoordinateGenerationEnum.ProjectionFromEye:
                case TextureCoordinateGenerationEnum.ProjectionFromBackSide:
                case TextureCoordinateGenerationEnum.Raytrace:
                case TextureCoordinateGenerationEnum.ProjectionFromBox:
                case TextureCoordinateGenerationEnum.Auto:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Faces from the face list come first; triangles built from the strip are appended after
        /// them.
        /// </summary>
        public static TriangleMesh Convert(IMesh mesh, TextureCoordinateMapping mapping)
        {
            var resultMesh = new TriangleMesh();

            resultMesh.Faces = new List<Int3>(mesh.Faces);

            if (mesh.HasFacesStrip)
            {
                var stripFaces = MeshOperator.BuildFacesFromFacesStrip(mesh.FacesStrip);
	            resultMesh.Faces.AddRange(stripFaces);
            }

            // degenerate triangle denotion
            if (resultMesh.Faces.Where(face => face.x == face.y || face.y == face.z || face.x == face.z).Any())
            {
                // Only logged; the mesh is still returned with the degenerate face, e.g. (3,3,5),
                // in place.
                log.ErrorFormat("Degenerate triangles found when sending to IRay.");
            }

            resultMesh.Vertices = new List<Float3>(mesh.Vertices);
            resultMesh.Normals = new List<Float3>(mesh.Normals);

            // A normal counts as invalid if its length exceeds 100 or any component is NaN; this
            // is also only logged.
            if (resultMesh.Normals.Where(nrm => nrm.Magnitude() > 100f || float.IsNaN(nrm.x) || float.IsNaN(nrm.y) || float.IsNaN(nrm.z)).Any())
            {
                log.ErrorFormat("Invalid normals found when sending to IRay.");
            }

            // uvz and dudvdw are reused across calls by ref, and only uvz.x and uvz.y are kept,
            // giving one UV per vertex.
            if (mapping != null)
            {
                var uvz = Float4.Origin;
                var dudvdw = Float3.Origin;
                resultMesh.UVs = new List<Float2>(mesh.Vertices.Count);
                for (int i = 0; i < mesh.Vertices.Count; i++)
                {
                    mapping.GetMappingAt(i, mesh, TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel, ref uvz, ref dudvdw);
                    resultMesh.UVs.Add(new Float2(uvz.x, uvz.y));
                }
            }
            else if (mesh.TextureCoordinates.NumberOfChannels > 0)
            {
                // When there is no mapping and no channels, UVs are not assigned here.
                resultMesh.UVs = new List<Float2>(mesh.TextureCoordinates[TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel].Tex2);
            }

            // All four flags are set to true, so the mesh takes part in shadow, reflection,
            // refraction and final gather.
            resultMesh.AssignAttribute("shadow", true);
            resultMesh.AssignAttribute("reflection", true);
            resultMesh.AssignAttribute("refraction", true);
            resultMesh.AssignAttribute("finalgather", true);
            return resultMesh;
        }

        /// <summary>
        /// Builds an outer copy pushed along each normal and an inner copy pulled back with negated
        /// normals, e.g. vertex (0,0,0), normal (0,0,1) and offset 0.5 give (0,0,0.5) and
        /// (0,0,-0.5) with normal (0,0,-1). Unlike Convert, it runs no degenerate or normal checks.
        /// </summary>
        public static TriangleMesh ConvertWithBidirectionalNormalOffset(IMesh mesh, TextureCoordinateMapping mapping, float meshOffset)
        {
            var resultMesh = new TriangleMesh();

            resultMesh.Faces = new List<Int3>(mesh.Faces);

            if (mesh.HasFacesStrip)
            {
                var stripFaces = MeshOperator.BuildFacesFromFacesStrip(mesh.FacesStrip);
                resultMesh.Faces.AddRange(stripFaces);
            }
            resultMesh.Vertices = new List<Float3>(mesh.Vertices.Count * 2);
            resultMesh.Normals = new List<Float3>(mesh.Normals.Count * 2);

            var vertexCount = mesh.Vertices.Count;
            // Captured before the inner faces are appended, so the loop copies only the original
            // faces; vertexCount is the index shift for the inner copy.
            var faceCount = resultMesh.Faces.Count;

            // Build out vertices with normal offset
            for (int idx = 0; idx < mesh.Vertices.Count; ++idx)
            {
                // Reads Normals by vertex index, so each vertex needs a normal.
                resultMesh.Vertices.Add(mesh.Vertices[idx] + mesh.Normals[idx] * meshOffset);
                resultMesh.Normals.Add(mesh.Normals[idx]);
            }

            for (int idx = 0; idx < mesh.Vertices.Count; ++idx)
            {
                resultMesh.Vertices.Add(mesh.Vertices[idx] - mesh.Normals[idx] * meshOffset);
                resultMesh.Normals.Add(-mesh.Normals[idx]);
            }

            for (int idx = 0; idx < faceCount; ++idx)
            {
                // Swapping y and z reverses the winding so the inner faces point the other way,
                // e.g. face (0,1,2) with 4 vertices becomes (4,6,5).
                resultMesh.Faces.Add(new Int3(resultMesh.Faces[idx].x + vertexCount, resultMesh.Faces[idx].z + vertexCount, resultMesh.Faces[idx].y + vertexCount));
            }

            if (mapping != null)
            {
                var uvz = Float4.Origin;
                var dudvdw = Float3.Origin;
                resultMesh.UVs = new List<Float2>(mesh.Vertices.Count * 2);
                for (int i = 0; i < mesh.Vertices.Count; i++)
                {
                    mapping.GetMappingAt(i, mesh, TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel, ref uvz, ref dudvdw);
                    resultMesh.UVs.Add(new Float2(uvz.x, uvz.y));
                }

                // Repeats the same per-vertex UVs so that vertex i and vertex i+vertexCount share
                // coordinates.
                for (int i = 0; i < mesh.Vertices.Count; i++)
                {
                    mapping.GetMappingAt(i, mesh, TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel, ref uvz, ref dudvdw);
                    resultMesh.UVs.Add(new Float2(uvz.x, uvz.y));
                }
            }
            else if (mesh.TextureCoordinates.NumberOfChannels > 0)
            {
                // The stored coordinates are appended twice to match the doubled vertex list.
                resultMesh.UVs = new List<Float2>(mesh.TextureCoordinates[TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel].Tex2.Count * 2);
                resultMesh.UVs.AddRange(mesh.TextureCoordinates[TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel].Tex2);
                resultMesh.UVs.AddRange(mesh.TextureCoordinates[TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel].Tex2);
            }

            resultMesh.AssignAttribute("shadow", true);
            resultMesh.AssignAttribute("reflection", true);
            resultMesh.AssignAttribute("refraction", true);
            resultMesh.AssignAttribute("finalgather", true);

            return resultMesh;
        }

        /// <summary>
        /// Leaves the original data untouched and appends mirrored vertices, normals and UVs, then
        /// faces; normals and UVs are extended only when already non-empty.
        /// </summary>
        public static void ApplySymmetry(TriangleMesh mesh, Plane symmetryPlane)
        {
            var oldVertexCount = mesh.Vertices.Count;

            mesh.Vertices.Capacity = oldVertexCount * 2;

            if (mesh.Normals.Count > 0)
            {
                mesh.Normals.Capacity = oldVertexCount * 2;
            }

            if (mesh.UVs.Count > 0)
            {
                mesh.UVs.Capacity = oldVertexCount * 2;
            }

            var flipMatrix = symmetryPlane.BuildFlipMatrix();

            // Indexing with i - oldVertexCount reads only original entries, because new ones are
            // appended past them.
            for (int i = oldVertexCount; i < oldVertexCount * 2; i++)
            {
                mesh.Vertices.Add(flipMatrix.Transform(mesh.Vertices[i - oldVertexCount]));

                if (mesh.Normals.Count > 0)
                {
                    // Transform3x3 skips the translation part, so normals are only reflected.
                    mesh.Normals.Add(flipMatrix.Transform3x3(mesh.Normals[i - oldVertexCount]));
                }

                if (mesh.UVs.Count > 0)
                {
                    // UVs are copied unchanged, so the mirrored half reuses the same texture
                    // coordinates.
                    mesh.UVs.Add(mesh.UVs[i - oldVertexCount]);
                }
            }

            // Mirrored faces are shifted by oldVertexCount and have y and z swapped because a
            // reflection flips orientation, e.g. with 3 vertices, face (0,1,2) becomes (3,5,4).
            var oldFaceCount = mesh.Faces.Count;

            mesh.Faces.Capacity = oldFaceCount * 2;
            for (int i = oldFaceCount; i < oldFaceCount * 2; i++)
            {
                var face = mesh.Faces[i - oldFaceCount];

                mesh.Faces.Add(new Int3(face.x + oldVertexCount, face.z + oldVertexCount, face.y + oldVertexCount));
            }
        }
    }
}
