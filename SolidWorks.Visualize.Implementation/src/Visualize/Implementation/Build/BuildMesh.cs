/*
 * Turns SolidWorks face tessellation or facet arrays into meshes and collects them in
 * MeshCacheContainers held by a BuildPartsCache. Containers are grouped either by render material
 * id alone or by material and component. Initialize must run first, because it sets the
 * texture-coordinate scale and the grouping mode that later calls read. A face mesh either becomes
 * its own decal mesh cache or is merged into its container's single visible or hidden mesh. A
 * facet mesh is merged into the container's graphics mesh. Merged meshes are transformed by their
 * position before storing, while decal meshes keep the position as an offset.
 */
using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using SolidWorks.Visualize.Implementation.Utils;
using SolidWorks.Visualize.Interfaces;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Presentation.BasicControls;

namespace SolidWorks.Visualize.Implementation.Build
{
    public class BuildMesh
    {
        /// <summary>
        /// Stays 0 until Initialize runs, and a scale of 0 would set every texture coordinate to
        /// zero.
        /// </summary>
        private float TextureCoordinateScale { get; set; }
        private PartGroupingMode_e PartGroupingMode { get; set; }

        public void Initialize(ModelDoc2 swModel, PartGroupingMode_e partGroupingMode)
        {
            AxisAlignedBoundingBox modelBoundingBox = BuilderHelpers.GetBoundingBox(swModel);
            // Converts the model's diagonal from meters to inches, so a 1 m diagonal gives
            // InchesPerMeter.
            this.TextureCoordinateScale = modelBoundingBox.GetDiagonalLength() * Daldarix.Exchange.SolidWorksUtils.TextureUtils.InchesPerMeter;
            this.PartGroupingMode = partGroupingMode;
        }

        /// <summary>
        /// A face without tessellation data adds nothing to the cache.
        /// </summary>
        public void Build(ModelDoc2 model, Component2 component, Face2 swFace, uint renderMaterialId, Matrix34 position, bool isHidden, bool hasDecals,
            BuildPartsCache cache, string currentCompName)
        {
            Mesh mesh = CreateMeshFromFace(swFace);
            if (mesh == null) return;
            AssimilateMesh(model, component, swFace, mesh, renderMaterialId, isHidden, hasDecals, cache, position, currentCompName);
        }

        /// <summary>
        /// Facet meshes carry no hidden state, decal flag or face record, and all of them go into
        /// the container's single graphics mesh.
        /// </summary>
        public void Build(Array facetArray, ModelDoc2 model, Component2 component, uint renderMaterialId, Matrix34 position, BuildPartsCache cache)
        {
            Mesh mesh = CreateMeshFromFacets(facetArray);
            MeshCacheContainer cacheContainer = GetOrCreateMeshCacheContainer(renderMaterialId, model, component, cache);
            UpdateGraphicsMeshCache(cacheContainer, mesh, position);
        }

        private Mesh CreateMeshFromFace(Face2 swFace)
        {
            float[] triStrips = (float[])swFace.GetTessTriStrips(true);
            if (triStrips == null) return null;
            float[] normals = (float[])swFace.GetTessTriStripNorms();
            // Texture coordinates are read only when the face reports that it has them, and null
            // makes CreateMesh skip the texture channel.
            float[] texCoords = !swFace.HasTextureCoordinates()
                                    ? null
                                    : (float[])swFace.GetTessTriStripTextures();

            List<Int3> triangleIndices;
            BuilderHelpers.CreateTriangleIndicies(triStrips, out triangleIndices);

            return CreateMesh(triStrips, triangleIndices, normals, texCoords, this.TextureCoordinateScale);
        }

        /// <summary>
        /// Each facet adds three vertices of its own, all sharing one flat normal taken from the
        /// first three vertices. Triangle i uses indices 3i, 3i+1 and 3i+2, so facet 2 uses 6, 7
        /// and 8. This works only if every facet yields exactly three vertices.
        /// </summary>
        private Mesh CreateMeshFromFacets(Array facetArray)
        {
            Mesh mesh = new Mesh();
            mesh.CreateVertexList();
            mesh.CreateNormalList();
            mesh.CreateFacesList();

            for (int i = 0; i < facetArray.Length; i++)
            {
                Facet currFacet = (Facet)facetArray.GetValue(i);

                Float3[] vertices = BuilderHelpers.GetFacetVertices(currFacet);

                Float3 normal = BuilderHelpers.CalculateNormal(vertices[0], vertices[1], vertices[2]);

                foreach (Float3 v in vertices)
                {
                    mesh.AddVertex(v, true);
                    mesh.AddNormal(normal);
                }

                mesh.AddTriangle(new Int3(){X = i * 3, Y = i * 3 + 1, Z = i * 3 + 2});
            }

            mesh.RecalculateBoundingBox();

            return mesh;
        }

        /// <summary>
        /// A decal face keeps its own MeshCache and is never merged. Its position is stored as
        /// MeshOffset rather than applied to the vertices.
        /// </summary>
        private void AssimilateMesh(ModelDoc2 model, Component2 component, Face2 swFace, Mesh mesh, uint renderMaterialId, bool isHidden, bool hasDecals,
            BuildPartsCache cache, Matrix34 position, string currentCompName)
        {
            MeshCacheContainer cacheContainer = GetOrCreateMeshCacheContainer(renderMaterialId, model, component, cache);
            if (hasDecals)
            {
                MeshCache meshCache = new MeshCache
                {
                    Mesh = mesh,
                    MeshOffset = position,
                    IsDecalMeshCache = true,
                };
                meshCache.Faces.Add(new FaceInstance()
                {
                    Face = swFace,
                    Name = currentCompName
                });

                if (isHidden)
                {
                    cacheContainer.HiddenDecalMeshes.Add(meshCache);
                }
                else
                {
                    cacheContainer.VisibleDecalMeshes.Add(meshCache);
                }
            }
            else
            {
                UpdateMeshCache(cacheContainer, isHidden, mesh, swFace, position, currentCompName);
            }
        }

        /// <summary>
        /// Without per-component grouping, the container is keyed by material id alone. With
        /// per-component grouping, the key is the material id plus a component or model name. In
        /// per-component mode a null model returns null.
        /// </summary>
        public MeshCacheContainer GetOrCreateMeshCacheContainer(uint renderMaterialId, ModelDoc2 model, Component2 component,
            BuildPartsCache cache)
        {
            MeshCacheContainer cacheContainer = null;
            if (PartGroupingMode != PartGroupingMode_e.PerComponent &&  // not grouping by component (material-only)
                !cache.AppearanceGroupingToMeshCacheContainer.TryGetValue(renderMaterialId, out cacheContainer))
            {
                cacheContainer = new MeshCacheContainer();
                cache.AppearanceGroupingToMeshCacheContainer[renderMaterialId] = cacheContainer;
            }
            if (PartGroupingMode == PartGroupingMode_e.PerComponent     // grouping by component and material
                && model != null) 
            {
                // A component uses its Name2 and a top-level part uses the model title, so equal
                // names with the same material share one container.
                string path = component != null ? component.Name2 : model.GetTitle();
                if (!cache.PartGroupingToMeshCacheContainer.TryGetValue((renderMaterialId, path), out cacheContainer))
                {
                    cacheContainer = new MeshCacheContainer();
                    cache.PartGroupingToMeshCacheContainer[(renderMaterialId, path)] = cacheContainer;
                }
            }
            return cacheContainer;
        }

        /// <summary>
        /// The first mesh is adopted as the container's graphics mesh and transformed in place.
        /// Each later mesh is transformed and then merged into it.
        /// </summary>
        private void UpdateGraphicsMeshCache(MeshCacheContainer meshCacheContainer, Mesh mesh, Matrix34 position)
        {
            GraphicsMeshCache graphicsMeshCache = meshCacheContainer.GraphicsMesh;
            if (graphicsMeshCache == null)
            {
                graphicsMeshCache = new GraphicsMeshCache
                {
                    Mesh = mesh
                };
                TranslateMesh(graphicsMeshCache.Mesh, position);
                meshCacheContainer.GraphicsMesh = graphicsMeshCache;
            }
            else
            {
                TranslateMesh(mesh, position);
                MeshCombiner.Assimilate(graphicsMeshCache.Mesh, mesh);
            }
        }

        /// <summary>
        /// Works like the graphics path but keeps separate visible and hidden meshes. Every face is
        /// recorded with its component name, whether its mesh was adopted or merged.
        /// </summary>
        private void UpdateMeshCache(MeshCacheContainer meshCacheContainer, bool isHidden, Mesh mesh, Face2 swFace, Matrix34 position, string currentCompName)
        {
            MeshCache meshCache = isHidden ? meshCacheContainer.HiddenMesh : meshCacheContainer.VisibleMesh;
            if (meshCache == null)
            {
                meshCache = new MeshCache
                {
                    Mesh = mesh
                };
                TranslateMesh(meshCache.Mesh, position);
                if (isHidden)
                {
                    meshCacheContainer.HiddenMesh = meshCache;
                }
                else
                {
                    meshCacheContainer.VisibleMesh = meshCache;
                }
            }
            else
            {
                TranslateMesh(mesh, position);
                MeshCombiner.Assimilate(meshCache.Mesh, mesh);
            }

            meshCache.Faces.Add(new FaceInstance()
            {
                Face = swFace,
                Name = currentCompName
            });
        }

        private Mesh CreateMesh(float[] triStrips, List<Int3> triangleIndices, float[] normals, float[] texCoords, float textureCoordinateScale)
        {
            Mesh mesh = new Mesh();
            mesh.CreateVertexList();
            mesh.CreateNormalList();
            mesh.CreateFacesList();

            // The first float holds an integer in its bits, so it is reinterpreted rather than
            // converted. Coordinate data starts after the header of stripCount + 1 entries.
            int stripCount = BitConverter.ToInt32(BitConverter.GetBytes(triStrips[0]), 0);
            // Every three floats after the header form one vertex position.
            for (int i = stripCount + 1; i < triStrips.Length; i += 3)
            {
                Float3 v = new Float3(triStrips[i], triStrips[i + 1], triStrips[i + 2]);
                mesh.AddVertex(v, true);
            }
            // Triangles are added only after all vertices exist, since their indices refer to
            // them.
            mesh.AddTriangles(triangleIndices);

            for (int n = stripCount + 1; n < normals.Length; n += 3)
            {
                Float3 vn = new Float3(normals[n], normals[n + 1], normals[n + 2]);
                mesh.AddNormal(vn);
            }

            if (texCoords != null)
            {
                int textureChannel = mesh.TextureCoordinates.CreateTextureCoordinateChannel(2);
                IMeshTextureCoordinateChannel channel = mesh.TextureCoordinates.GetChannel(textureChannel);

                // The normals array holds s + 1 + 3k floats for k vertices and s strips. The count
                // (s + 1 + 3k − s + 1) / 3 = (3k + 2) / 3 equals k by integer division, so with 3
                // vertices and s = 2 it gives 11 / 3 = 3.
                int texCoordCount = (normals.Length - stripCount + 1) / 3;
                // Reads k pairs of coordinates, one per vertex, starting after a header of the
                // same size as the vertex array's header.
                for (int t = stripCount + 1; t < stripCount + (texCoordCount * 2) + 1; t += 2)
                {
                    Float2 vt = new Float2(texCoords[t], texCoords[t + 1]);
                    // Multiplies each coordinate by the scale set in Initialize.
                    vt *= textureCoordinateScale;
                    channel.Tex2.Add(vt);
                }
            }

            mesh.RecalculateBoundingBox();

            return mesh;
        }

        private void TranslateMesh(Mesh mesh, Matrix34 position)
        {
            // The flag marks transforms with a negative determinant, which mirror the geometry,
            // such as a scale of −1 along X.
            MeshTranslator.TranslateMesh(mesh, position, position.CalculateDeterminant() < 0);
        }
    }
}
