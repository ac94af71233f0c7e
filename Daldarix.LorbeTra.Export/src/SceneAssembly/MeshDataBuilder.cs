/*
 * Converts a mesh wrapper into an exchange MeshData by transforming its vertices, turning each
 * triangle face into a three-index polygon and, when the mesh has any per-vertex attribute or a
 * material is given, adding one geometry layer. That layer holds normals, tangents, colors, the
 * first texture coordinate set, one material and atlas coordinates. When a lightmap mapping is
 * present, the work is done on a clone whose texture coordinates are rebuilt first, so the
 * caller's wrapper is left as it was. Baked lighting swaps vertex colors for greyscale values
 * decoded from two-sided PRT or AO coefficients, and materials are built by the
 * MaterialDataBuilder given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Common.Import.Utility;
using Matrix34 = Daldarix.Common.Base.Types.Matrix34;
using Float3 = Daldarix.Common.Base.Types.Float3;
using Float4 = Daldarix.Exchange.Common.Types.Float4;

namespace Daldarix.LorbeTra.Export.SceneAssembly
{
    /// <summary>
    /// Its only state is the read-only material builder, so one instance can convert any number of
    /// meshes one after another.
    /// </summary>
    public class MeshDataBuilder
    {
        /// <summary>
        /// Used only when BuildMeshData gets a material data model; it produces the single material
        /// stored in the layer.
        /// </summary>
        public MaterialDataBuilder MaterialDataBuilder { get; }

        public MeshDataBuilder(MaterialDataBuilder materialDataBuilder)
        {
            // Stored as given; a null builder only fails once a mesh with a material is built.
            this.MaterialDataBuilder = materialDataBuilder;
        }


        public MeshData BuildMeshData(IMeshWrapper meshWrapper, Matrix34 meshTransformationMatrix, bool hasBakedLighting, IInventoryMaterialDataModel materialDataModel, IEnumerable<IAnimationDataModel> materialAnimationNodes)
        {
            // Missing vertices or missing faces both give null rather than an empty MeshData, so
            // callers must check the result.
            if (!meshWrapper.Mesh.HasVertices || !meshWrapper.Mesh.HasAnyFaces)
            {
                // empty mesh, skip it
                return null;
            }

            // if texture coordinates exist for my model, build new texture coordinates to be in sync with the vertices
            if (meshWrapper.TextureCoordinateMappingSet != null && meshWrapper.TextureCoordinateMappingSet.HasChannelData(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel.Lightmap))
            {
                // clone mesh wrapper because we shouldn't modify mesh wrapper data
                meshWrapper = meshWrapper.Clone(false, true);
                // Rebuilds the clone's coordinates from the lightmap mapping so they line up with
                // the vertex array; the progress object is created here and not kept.
                meshWrapper.BuildTextureCoordinates(meshWrapper.TextureCoordinateMappingSet[(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel.Lightmap)], new DummyProgressState(), false);
            }

            MeshData meshData = new MeshData();
            meshData.ApplySymmetry = meshWrapper.ForceSymmetry;
            meshData.SymmetryPlane = ExchangeBasicTypesConverter.Convert(meshWrapper.ForcedSymmetricPlane);
            // Presized to one entry per vertex and one polygon per face, the counts the loops
            // below add.
            meshData.Vertices.Capacity = meshWrapper.Mesh.Vertices.Count;
            meshData.Polygons.Capacity = meshWrapper.Mesh.Faces.Count;
            foreach (Float3 vertex in meshWrapper.Mesh.Vertices)
            {
                // Vertices get the full transform, translation included, so a translation of
                // (1,0,0) moves (0,0,0) to (1,0,0); W is set to 0.
                Float3 transformedVertex = meshTransformationMatrix.Transform(vertex);
                meshData.Vertices.Add(new Float4(transformedVertex.X, transformedVertex.Y, transformedVertex.Z, 0.0f));
            }
            foreach (Int3 face in meshWrapper.Mesh.Faces)
            {
                // Each face is a triangle whose indices point into Vertices, whose order the loop
                // above keeps.
                PolygonData polygon = new PolygonData();
                polygon.VertexIndices.Add(face.x);
                polygon.VertexIndices.Add(face.y);
                polygon.VertexIndices.Add(face.z);
                meshData.Polygons.Add(polygon);
            }

            // Without any attribute or material no layer is made, and the MeshData has no geometry
            // layer at all.
            if (meshWrapper.Mesh.HasNormals || meshWrapper.Mesh.HasTangents || meshWrapper.Mesh.HasColors || meshWrapper.Mesh.HasAnyTextureCoordinates || materialDataModel != null)
            {
                GeometryLayerData geomLayerData = new GeometryLayerData();
                if (meshWrapper.Mesh.HasNormals)
                {
                    geomLayerData.Normals = new LayerElementData<Float4>(LayerMappingModeType.PolygonVertex, LayerReferenceModeType.Direct, meshWrapper.Mesh.Normals.Count);
                    // Normals use the inverse transpose without the translation, so non-uniform
                    // scale keeps them perpendicular to the surface; they are renormalized after it.
                    Matrix34 normalTransformationMatrix = Matrix34.Transpose(meshTransformationMatrix.Invert());
                    foreach (Float3 normal in meshWrapper.Mesh.Normals)
                    {
                        // Transform3x3 leaves out translation, and the result is normalized again
                        // after the inverse transpose.
                        Float3 transformedNormal = normalTransformationMatrix.Transform3x3(normal).NormalizeSafely();
                        geomLayerData.Normals.Data.Add(new Float4(transformedNormal.X, transformedNormal.Y, transformedNormal.Z, 0.0f));
                    }
                }
                if (meshWrapper.Mesh.HasTangents)
                {
                    geomLayerData.Tangents = new LayerElementData<Float4>(LayerMappingModeType.PolygonVertex, LayerReferenceModeType.Direct, meshWrapper.Mesh.Tangents.Count);
                    foreach (Float3 tangent in meshWrapper.Mesh.Tangents)
                    {
                        // Tangents lie in the surface, so they use the forward matrix rather than
                        // the inverse transpose and are normalized again.
                        Float3 transformedTangent = meshTransformationMatrix.Transform3x3(tangent).NormalizeSafely();
                        geomLayerData.Tangents.Data.Add(new Float4(transformedTangent.X, transformedTangent.Y, transformedTangent.Z, 0.0f));
                    }
                }
                if (meshWrapper.Mesh.HasColors)
                {
                    geomLayerData.VertexColors = new LayerElementData<Float4>(LayerMappingModeType.PolygonVertex, LayerReferenceModeType.Direct, meshWrapper.Mesh.Colors.Count);
                    foreach (Color4 color in meshWrapper.Mesh.Colors)
                    {
                        // Color channels are copied unchanged, with alpha going into W.
                        geomLayerData.VertexColors.Data.Add(new Float4(color.R, color.G, color.B, color.A));
                    }
                }

                // Baked values replace any vertex colors set above, PRT data wins over AO data,
                // and with neither the mesh's own colors stay.
                if (hasBakedLighting)
                {
                    // we want to bake vertex prt/ao results into vertex colors

                    if (meshWrapper.Mesh.HasTwoSidedPrtCoeffs)
                    {
                        float prtCoeffBias = meshWrapper.Mesh.TwoSidedPrtData.PrtCoeffBias;
                        float prtCoeffScale = meshWrapper.Mesh.TwoSidedPrtData.PrtCoeffScale;

                        geomLayerData.VertexColors = new LayerElementData<Float4>(LayerMappingModeType.PolygonVertex, LayerReferenceModeType.Direct, meshWrapper.Mesh.Normals.Count);
                        for (int vertexIndex = 0; vertexIndex < meshWrapper.Mesh.Vertices.Count; ++vertexIndex)
                        {
                            // Each vertex owns 18 consecutive coefficients, of which only the one
                            // at position 9 is read.
                            int offset = vertexIndex * 18;
                            // The stored value is scaled from 0–255 to 0–1, then mapped through
                            // bias and scale; for example a value of 255 with bias 0 and scale 0.5
                            // gives 0.5 × 1.1235955 ≈ 0.562.
                            float vertexPrt = (prtCoeffBias + meshWrapper.Mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[offset + 9] * (1.0f / 255.0f) * prtCoeffScale) * 1.1235955f;

                            // clamp to 0-1 range        
                            if (vertexPrt < 0.0)
                                vertexPrt = 0.0f;

                            // Clamping keeps the grey within 0–1, and alpha is fixed at 1.
                            if (vertexPrt > 1.0)
                                vertexPrt = 1.0f;

                            geomLayerData.VertexColors.Data.Add(new Float4(vertexPrt, vertexPrt, vertexPrt, 1.0f));
                        }
                    }
                    else if (meshWrapper.Mesh.HasTwoSidedAOCoeffs)
                    {
                        float aoCoeffBias = meshWrapper.Mesh.TwoSidedAOData.AoCoeffBias;
                        float aoCoeffScale = meshWrapper.Mesh.TwoSidedAOData.AoCoeffScale;

                        geomLayerData.VertexColors = new LayerElementData<Float4>(LayerMappingModeType.PolygonVertex, LayerReferenceModeType.Direct, meshWrapper.Mesh.Normals.Count);
                        for (int vertexIndex = 0; vertexIndex < meshWrapper.Mesh.Vertices.Count; ++vertexIndex)
                        {
                            // Each vertex owns two coefficients, and only the second is read.
                            int offset = vertexIndex * 2;
                            // For example a value of 0 with bias 0.2 gives 0.2 × 1.1235955 ≈
                            // 0.225, which lies within the clamp range.
                            float vertexAo = (aoCoeffBias + meshWrapper.Mesh.TwoSidedAOData.CompressedAOCoeffs[offset + 1] * (1.0f / 255.0f) * aoCoeffScale) * 1.1235955f;

                            // clamp to 0-1 range
                            if (vertexAo < 0.0)
                                vertexAo = 0.0f;

                            if (vertexAo > 1.0)
                                vertexAo = 1.0f;

                            geomLayerData.VertexColors.Data.Add(new Float4(vertexAo, vertexAo, vertexAo, 1.0f));
                        }
                    }
                }

                // Only the first texture coordinate set is exported, and only when it has two
                // components; sets with other component counts are skipped.
                if (meshWrapper.Mesh.HasAnyTextureCoordinates && meshWrapper.Mesh.TextureCoordinates[0].NumberOfComponents == 2)
                {
                    geomLayerData.TextureCoordinates = new LayerElementData<Daldarix.Exchange.Common.Types.Float2>(LayerMappingModeType.PolygonVertex, LayerReferenceModeType.Direct, meshWrapper.Mesh.TextureCoordinates[0].Tex2.Count);
                    foreach (Daldarix.Common.Base.Types.Float2 uvPairs in meshWrapper.Mesh.TextureCoordinates[0].Tex2)
                    {
                        geomLayerData.TextureCoordinates.Data.Add(ExchangeBasicTypesConverter.Convert(uvPairs));
                    }
                }
                if (materialDataModel != null)
                {
                    // AllSame with one entry means this single material covers the whole mesh.
                    geomLayerData.Materials = new LayerElementData<MaterialData>(LayerMappingModeType.AllSame, LayerReferenceModeType.Direct);
                    // The animation nodes are passed through unchanged for the material builder to
                    // use.
                    geomLayerData.Materials.Data.Add(MaterialDataBuilder.BuildMaterial(materialDataModel, materialAnimationNodes));
                }

                // Atlas coordinates need the flag set and a non-null, non-empty list.
                if (meshWrapper.Mesh.HasAtlas && meshWrapper.Mesh.Atlas != null && meshWrapper.Mesh.Atlas.Count > 0)
                {
                    geomLayerData.Atlas = new LayerElementData<Daldarix.Exchange.Common.Types.Float2>(LayerMappingModeType.PolygonVertex, LayerReferenceModeType.Direct, meshWrapper.Mesh.Atlas.Count);
                    foreach (Daldarix.Common.Base.Types.Float2 uvPairs in meshWrapper.Mesh.Atlas)
                    {
                        geomLayerData.Atlas.Data.Add(ExchangeBasicTypesConverter.Convert(uvPairs));
                    }
                }

                // Only this one layer is ever added, so the result carries at most one geometry
                // layer.
                meshData.GeometryLayerData.Add(geomLayerData);
            }

            return meshData;
        }
    }
}
