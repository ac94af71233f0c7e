/*
 * Exports a scene tree as a Wavefront OBJ file plus an MTL file with the same base name, and
 * copies the textures it uses into the same folder. Save resets the running index offsets, writes
 * both headers and walks the nodes depth-first. Each node with a mesh becomes an OBJ group of
 * transformed vertices, texture coordinates, normals and triangle faces. Faces use 1-based indices
 * shifted past all earlier meshes, which is why the offsets are kept in fields across calls.
 * Materials are converted into MaterialInfo and then written as newmtl blocks, with a grey block
 * named default as the fallback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Daldarix.Exchange.Common.Delegates;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Interfaces;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;
using GenericMaterialData = Daldarix.Exchange.Scene.Types.Materials.GenericMaterialData;
using MetalMaterialData = Daldarix.Exchange.Scene.Types.Materials.MetalMaterialData;
using MatteMaterialData = Daldarix.Exchange.Scene.Types.Materials.MatteMaterialData;
using PaintMaterialData = Daldarix.Exchange.Scene.Types.Materials.PaintMaterialData;
using System.Runtime.InteropServices.ComTypes;
using Daldarix.ImportExport.SceneExportUtility;
using Float4 = Daldarix.Exchange.Common.Types.Float4;
using Float2 = Daldarix.Exchange.Common.Types.Float2;
using Float3 = Daldarix.Exchange.Common.Types.Float3;

namespace Daldarix.ImportExport.ObjSceneExporter
{
    [Daldarix.Exchange.Common.PlugIn.PlugIn("OBJ Exporter", Version = "1.0.0.0")]
    public class ObjExporter : ISceneExporter
    {
        /// <summary>
        /// Folder of the OBJ file; the MTL file is created there under the OBJ's base name.
        /// </summary>
        private string materialExportDirectory;
        private string outputFilename;
        /// <summary>
        /// Shared by every instance and built once in the static constructor.
        /// </summary>
        private static readonly SceneExporterInfo sceneExporterInfo;
        /// <summary>
        /// The 1-based OBJ index of the next mesh's first vertex. OBJ numbers v entries across the
        /// whole file, not per group.
        /// </summary>
        private int currentVertexIndexOffset;

        static ObjExporter()
        {
            // With an identity coordinate matrix, positions are written in the scene's own axes.
            // The flags tell the host that geometry, materials and texture references are all
            // exported.
            sceneExporterInfo = new SceneExporterInfo()
            {
                CoordinateSystemMatrix = Matrix34.Identity,
                ExportsGeometryData = true,
                ExportsMaterialData = true,
                ExportsTextureReferenceData = true,
            };
            sceneExporterInfo.AddFileTypeDescriptionAndPatternSet("OBJ Scene", "*.obj");
        }

        public SceneExporterInfo SceneExporterInfo
        {
            get { return sceneExporterInfo; }
        }


        public void Save(string filename, ISceneProvider sceneProvider, ProgressReportDelegate progressReportDelegate)
        {
            // This must be set before the walk, because ConvertToSubMaterialInfo copies textures
            // into this file's folder.
            this.outputFilename = filename;

            // Offsets restart at 1 because OBJ indices are 1-based. The name set is cleared so a
            // reused exporter starts empty.
            this.materialNames.Clear();
            this.currentVertexIndexOffset = 1;
            this.currentNormalIndexOffset = 1;
            this.currentTextureCoordinateIndexOffset = 1;

            materialExportDirectory = System.IO.Path.GetDirectoryName(filename);

            // Only the tree structure is fetched here; each node's data is fetched as the walk
            // reaches it.
            SceneNode rootNode = sceneProvider.FetchTree();

            // For example, out/scene.obj gives out/scene.mtl. Only the file name goes into the
            // mtllib line, so the two files must stay side by side.
            string outputMaterialFilename = System.IO.Path.Combine(materialExportDirectory, System.IO.Path.GetFileNameWithoutExtension(filename)) + ".mtl";
            // The using blocks dispose both writers whether the walk finishes or throws. A
            // non-triangle polygon therefore still closes the files, leaving whatever was written
            // up to that point.
            using (StreamWriter outputObjFileWriter = System.IO.File.CreateText(filename))
            {
                WriteObjHeader(outputObjFileWriter, Path.GetFileName(outputMaterialFilename));

                using (StreamWriter outputMtlFileWriter = System.IO.File.CreateText(outputMaterialFilename))
                {
                    WriteMtlHeader(outputMtlFileWriter);

                    int nodeCount = 0;
                    int nodeIndex = 0;
                    // The root counts as a node, so the last progress report reaches exactly 1.0.
                    // For example, a root with 3 descendants reports 0.25, 0.5, 0.75 and 1.
                    nodeCount = rootNode.GetDescendantCount() + 1;

                    WriteSceneNodesRecursively(rootNode, sceneProvider, outputObjFileWriter, outputMtlFileWriter, ref nodeIndex, nodeCount, progressReportDelegate);
                }
            }
        }

        /// <summary>
        /// Pre-order walk: a node's own mesh is written before its children. nodeIndex is passed by
        /// ref so the count keeps rising across sibling subtrees.
        /// </summary>
        private void WriteSceneNodesRecursively(SceneNode sceneNode, ISceneProvider sceneProvider, StreamWriter outputObjFileWriter, StreamWriter outputMtlFileWriter, ref int nodeIndex, int nodeCount, ProgressReportDelegate progressReportDelegate)
        {
            SceneNodeData sceneNodeData = sceneProvider.FetchData(sceneNode);
            // Nodes without data or a mesh only advance the progress report; their children are
            // still visited.
            if (sceneNodeData != null && sceneNodeData.MeshData != null)
            {
                // This matrix is applied to every vertex of the mesh, and through Transform3x3 to
                // every normal.
                Matrix34 meshAdjustmentMatrix = TransformationDataUtility.CalculateMeshAdjustmentMatrix(sceneNode, sceneProvider);
                WriteMeshData(sceneNodeData.MeshData, meshAdjustmentMatrix, sceneNode.NodeId.Name.FullName, outputObjFileWriter, outputMtlFileWriter);
            }

            // The pre-increment counts this node as done in the reported fraction.
            progressReportDelegate((float)(++nodeIndex) / (float)nodeCount, $@"Exporting node '{sceneNode.NodeId.Name}'");

            foreach (SceneNode child in sceneNode.Children)
            {
                WriteSceneNodesRecursively(child, sceneProvider, outputObjFileWriter, outputMtlFileWriter, ref nodeIndex, nodeCount, progressReportDelegate);
            }
        }

        /// <summary>
        /// Names of MTL blocks treated as already written; WriteMeshData skips a newmtl block whose
        /// name is in this set.
        /// </summary>
        private readonly Set<string> materialNames = new Set<string>();

        /// <summary>
        /// Like currentVertexIndexOffset, these hold the 1-based index of the mesh's first vt and
        /// vn entry. They advance only for meshes that wrote such entries.
        /// </summary>
        private Int32 currentTextureCoordinateIndexOffset;
        private Int32 currentNormalIndexOffset;

        /// <summary>
        /// Writes one mesh as an OBJ group in this order: v lines, then vt and vn lines from the
        /// first geometry layer, then usemtl with its MTL block, then one f line per triangle. The
        /// shared offsets are advanced afterwards. Faces index vt and vn by the vertex index, so
        /// the code relies on one texture coordinate and one normal per vertex.
        /// </summary>
        private void WriteMeshData(Daldarix.Exchange.Scene.Types.MeshData meshData, Daldarix.Exchange.Common.Types.Matrix34 meshAdjustmentMatrix, string groupName, StreamWriter outputObjFileWriter, StreamWriter outputMtlFileWriter)
        {
            Boolean hasNormals = false;
            Boolean hasTextureCoordinates = false;

            outputObjFileWriter.WriteLine();
            outputObjFileWriter.WriteLine(@"##########################");
            // Spaces become underscores because OBJ statements split on whitespace; for example,
            // node "Front Door" becomes group Front_Door.
            outputObjFileWriter.WriteLine(@"g {0}", groupName.Replace(' ', '_'));
            outputObjFileWriter.WriteLine(@"##########################");
            foreach (Daldarix.Exchange.Common.Types.Float4 vetex in meshData.Vertices)
            {
                Daldarix.Exchange.Common.Types.Float4 adjustedVertex = Daldarix.Exchange.Common.Types.Matrix34.Transform(meshAdjustmentMatrix, vetex);
                // InvariantCulture keeps a dot as the decimal separator whatever the machine's
                // locale.
                outputObjFileWriter.WriteLine(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}",
                    adjustedVertex.X, adjustedVertex.Y, adjustedVertex.Z));
            }

            // Without a geometry layer, the mesh gets no vt, vn or usemtl lines, and its faces use
            // the vertex-only format.
            if (meshData.GeometryLayerData != null && meshData.GeometryLayerData.Count > 0)
            {
                // Only the first geometry layer is exported.
                GeometryLayerData meshDataGeometryLayerData = meshData.GeometryLayerData[0];

                if(meshDataGeometryLayerData.TextureCoordinates != null)
                {
                    // Identity values, used when there is no diffuse texture; they leave
                    // coordinates unchanged apart from the V flip.
                    Float3 texScale = new Float3(1.0f, 1.0f, 1.0f);
                    Float3 texShift = new Float3(0.0f, 0.0f, 0.0f);
                    Float3 texRotate = new Float3(0.0f, 0.0f, 0.0f);
                    float rot = 0.0f;

                    // Tiling, shift and rotation from the first material's diffuse texture are
                    // baked into every coordinate. The MTL output writes no texture transform of
                    // its own.
                    if (meshDataGeometryLayerData.Materials != null && meshDataGeometryLayerData.Materials.Data.Count > 0)
                    {
                        var materialData = meshDataGeometryLayerData.Materials.Data[0];
                        var diffuseTextureData = materialData.DiffuseTextureData;
                        if (diffuseTextureData != null)
                        {
                            texScale.X = diffuseTextureData.TileS;
                            texScale.Y = diffuseTextureData.TileT;
                            texShift.X = diffuseTextureData.ShiftS;
                            texShift.Y = diffuseTextureData.ShiftT;
                            rot = diffuseTextureData.Rotation;
                        }
                    }

                    // Each coordinate is scaled, then shifted, then rotated about the origin by
                    // rot radians, then V is mirrored. For example, (0.25, 0.5) with tile 2, shift
                    // 0 and rot 0 becomes (0.5, 1.0) and is written as vt 0.5 0.
                    for (int i = 0; i < meshDataGeometryLayerData.TextureCoordinates.IndexCount; ++i)
                    {
                        Float2 texturecoordinate = meshDataGeometryLayerData.TextureCoordinates.GetData(i);
                        System.Single textureCoordinateX = texturecoordinate.X;
                        System.Single textureCoordinateY = texturecoordinate.Y;

                        textureCoordinateX *= texScale.X;
                        textureCoordinateY *= texScale.Y;

                        textureCoordinateX += texShift.X;
                        textureCoordinateY += texShift.Y;

                        float rotatedTextureCoordinateX = (float) (textureCoordinateX * System.Math.Cos(rot) - textureCoordinateY * System.Math.Sin(rot));
                        float rotatedTextureCoordinateY = (float) (textureCoordinateY * System.Math.Cos(rot) + textureCoordinateX * System.Math.Sin(rot));

                        // The mirror (1 - V) is applied after the rotation, so it acts on the
                        // final value.
                        rotatedTextureCoordinateY = 1.0f - rotatedTextureCoordinateY;

                        outputObjFileWriter.WriteLine(string.Format(CultureInfo.InvariantCulture, @"vt {0} {1}", rotatedTextureCoordinateX, rotatedTextureCoordinateY));
                    }

                    // This is set even when the layer holds zero coordinates, which still switches
                    // faces to the slash format with vt indices.
                    hasTextureCoordinates = true;
                }

                if (meshDataGeometryLayerData.Normals != null)
                {
                    for (int i = 0; i < meshDataGeometryLayerData.Normals.IndexCount; ++i)
                    {
                        Float4 normal = meshDataGeometryLayerData.Normals.GetData(i);
                        // Normals go through Transform3x3 rather than Transform, the call used for
                        // positions.
                        Float4 adjustedNormal = Daldarix.Exchange.Common.Types.Matrix34.Transform3x3(meshAdjustmentMatrix, normal);
                        outputObjFileWriter.WriteLine(string.Format(CultureInfo.InvariantCulture, @"vn {0} {1} {2}", adjustedNormal.X, adjustedNormal.Y, adjustedNormal.Z));
                    }

                    hasNormals = true;
                }

                MaterialInfo materialInfo = null;

                // The material comes from Materials.Data[0] only; any further materials on the
                // layer are not written.
                if (meshDataGeometryLayerData.Materials != null && meshDataGeometryLayerData.Materials.Data.Count > 0)
                {
                    materialInfo = ConvertToMaterialInfo(meshDataGeometryLayerData.Materials.Data[0]);
                }

                // A material without a name falls through to the shared default material.
                if (materialInfo != null && !String.IsNullOrEmpty(materialInfo.Name))
                {
                    // Spaces are replaced for the same reason as in the group name. The replaced
                    // name goes into both newmtl and usemtl, so the two match.
                    string materialName = materialInfo.Name.Replace(' ', '_');
                    MaterialData materialData = meshDataGeometryLayerData.Materials.Data[0];

                    if (!materialNames.Contains(materialName))
                    {
                        outputMtlFileWriter.WriteLine();
                        outputMtlFileWriter.WriteLine("newmtl {0}", materialName);

                        // ConvertToSubMaterialInfo always returns an object, so this and the other
                        // converted channels write their lines for every new block. Only the
                        // diffuse map honours TextureRepeat: a clamped texture gets -clamp on.
                        if (materialInfo.DiffuseInfo != null)
                        {
                            outputMtlFileWriter.WriteLine(string.Format(CultureInfo.InvariantCulture, @"Kd {0} {1} {2}", materialInfo.DiffuseInfo.Value.X, materialInfo.DiffuseInfo.Value.Y, materialInfo.DiffuseInfo.Value.Z));
                            // TexturePath is the full output path built in
                            // ConvertToSubMaterialInfo, and it is written as is.
                            String diffuseTexturPath = materialInfo.DiffuseInfo.TexturePath;
                            if (!String.IsNullOrEmpty(diffuseTexturPath)) {
                                if (!materialInfo.DiffuseInfo.TextureRepeat) {
                                    outputMtlFileWriter.WriteLine("map_Kd -clamp on {0}", diffuseTexturPath);
                                } else {
                                    outputMtlFileWriter.WriteLine("map_Kd {0}", diffuseTexturPath);
                                }
                            }
                        }

                        if (materialInfo.SpecularInfo != null)
                        {
                            outputMtlFileWriter.WriteLine(string.Format(CultureInfo.InvariantCulture, @"Ks {0} {1} {2}", materialInfo.SpecularInfo.Value.X, materialInfo.SpecularInfo.Value.Y, materialInfo.SpecularInfo.Value.Z));
                            String specularTexturePath = materialInfo.SpecularInfo.TexturePath;
                            if (!String.IsNullOrEmpty(specularTexturePath))
                            {
                                outputMtlFileWriter.WriteLine("map_Ks {0}", specularTexturePath);
                            }
                        }

                        if (materialInfo.AmbientInfo != null)
                        {
                            outputMtlFileWriter.WriteLine(string.Format(CultureInfo.InvariantCulture, @"Ka {0} {1} {2}", materialInfo.AmbientInfo.Value.X, materialInfo.AmbientInfo.Value.Y, materialInfo.AmbientInfo.Value.Z));
                            String ambientTexturePath = materialInfo.AmbientInfo.TexturePath;
                            if (!String.IsNullOrEmpty(ambientTexturePath))
                            {
                                outputMtlFileWriter.WriteLine("map_Ka {0}", ambientTexturePath);
                            }
                        }

                        if (materialInfo.BumpInfo != null)
                        {
                            String bumpMapTexturePath = materialInfo.BumpInfo.TexturePath;
                            if (!String.IsNullOrEmpty(bumpMapTexturePath))
                            {
                                if (materialInfo.BumpInfo.IsBumpMap)
                                {
                                    // A strength inside 0.99..1.01 counts as 1 and gives a plain
                                    // map_bump line. For example, 2 gives "map_bump -bm 2 path"
                                    // while 1.005 gives "map_bump path". A bump line with the same
                                    // path always follows.
                                    if (materialInfo.BumpStrength > 1.01 || materialInfo.BumpStrength < 0.99)
                                    {
                                        outputMtlFileWriter.WriteLine("map_bump -bm {0} {1}", materialInfo.BumpStrength.ToString(CultureInfo.InvariantCulture), bumpMapTexturePath);
                                    }
                                    else
                                    {
                                        outputMtlFileWriter.WriteLine("map_bump {0}", bumpMapTexturePath);
                                    }
                                    outputMtlFileWriter.WriteLine("bump {0}", bumpMapTexturePath);
                                }

                                else {
                                    // When DoNormalMapConversion was false, the texture goes out
                                    // on a norm line instead of the two bump lines.
                                    outputMtlFileWriter.WriteLine("norm {0}", bumpMapTexturePath);
                                }
                            }
                        }

                    
                        // Only the DsPBRMaterialData branch sets Value here, so for other material
                        // types pr is written with float's default of 0; pm and d below work the
                        // same way.
                        if (materialInfo.RoughnessInfo != null)
                        {
                            outputMtlFileWriter.WriteLine(string.Format(CultureInfo.InvariantCulture, @"pr {0}", materialInfo.RoughnessInfo.Value));
                            String roughnessTexturePath = materialInfo.RoughnessInfo.TexturePath;
                            if (!String.IsNullOrEmpty(roughnessTexturePath))
                            {
                                outputMtlFileWriter.WriteLine("map_pr {0}", roughnessTexturePath);
                            }
                        }

                        if (materialInfo.MetallicInfo != null)
                        {
                            outputMtlFileWriter.WriteLine(string.Format(CultureInfo.InvariantCulture, @"pm {0}", materialInfo.MetallicInfo.Value));
                            String metallicTexturePath = materialInfo.MetallicInfo.TexturePath;
                            if (!String.IsNullOrEmpty(metallicTexturePath))
                            {
                                outputMtlFileWriter.WriteLine("map_pm {0}", metallicTexturePath);
                            }
                        }

                        if (materialInfo.TransparencyInfo != null)
                        {
                            // TransparencyInfo.Value comes from CutOutOpacity in the PBR branch.
                            // Alpha below can add its own d line when it is under 1.
                            outputMtlFileWriter.WriteLine(string.Format(CultureInfo.InvariantCulture, @"d {0}", materialInfo.TransparencyInfo.Value));
                            String transparencyTexturePath = materialInfo.TransparencyInfo.TexturePath;
                            if (!String.IsNullOrEmpty(transparencyTexturePath))
                            {
                                outputMtlFileWriter.WriteLine("map_d {0}", transparencyTexturePath);
                            }
                        }

                        // IlluminationType keeps the MaterialInfo default of 2, because the
                        // converter never changes it.
                        outputMtlFileWriter.WriteLine(@"illum {0}", materialInfo.IlluminationType);

                        // NaN means no exponent was set; each converter branch that reads a
                        // roughness replaces it.
                        if (!float.IsNaN(materialInfo.SpecularExponent))
                        {
                            outputMtlFileWriter.WriteLine(string.Format(CultureInfo.InvariantCulture, @"Ns {0}", materialInfo.SpecularExponent));
                        }

                        if (materialInfo.Alpha < 1)
                        {
                            outputMtlFileWriter.WriteLine(string.Format(CultureInfo.InvariantCulture, @"d {0}", materialInfo.Alpha));
                        }
                    }

                    // usemtl is written for every mesh, even when its block already exists, so the
                    // faces below bind to it.
                    outputObjFileWriter.WriteLine(@"usemtl {0}", materialName);
                    // A real material named default also counts as the fallback, so no second
                    // default block is added.
                    if (materialName.Equals("default")) {
                        wroteDefaultMaterial = true;
                    }
                }
                else
                {
                    // The fallback block is written only while the flag is unset. Its grey matches
                    // SubMaterialColorInfo's default color.
                    if (!wroteDefaultMaterial)
                    {
                        outputMtlFileWriter.WriteLine("newmtl {0}", "default");
                        outputMtlFileWriter.WriteLine(@"Kd {0} {1} {2}", "0.5", "0.5", "0.5");
                        wroteDefaultMaterial = true;
                    }
                    outputObjFileWriter.WriteLine(@"usemtl {0}", "default");
                }
            }

            string formatString;

            // String.Format ignores unused arguments, so all four patterns take the same nine
            // values: the vertex, texture and normal index of each corner. For example, with
            // normals only and offsets of 1, triangle (0,1,2) gives f 1//1 2//2 3//3.
            if (hasNormals && hasTextureCoordinates)
            {
                formatString = @"f {0}/{1}/{2} {3}/{4}/{5} {6}/{7}/{8}";
            } else if (hasTextureCoordinates)
            {
                formatString = @"f {0}/{1} {3}/{4} {6}/{7}";
            } else if (hasNormals)
            {
                formatString = @"f {0}//{2} {3}//{5} {6}//{8}";
            } else
            {
                formatString = @"f {0} {3} {6}";
            }

            foreach (var polygon in meshData.Polygons)
            {
                // Any polygon without exactly three corners stops the whole export with this
                // exception.
                if (polygon.VertexIndices.Count != 3)
                {
                    throw new System.ApplicationException(@"ObjSceneExporter only supports triangulated meshes");
                }

                // Indices are 0-based within the mesh and shifted by the running offsets. For
                // example, after a first mesh of 4 vertices with coordinates and normals, every
                // offset is 5, and triangle (0,1,2) is written as f 5/5/5 6/6/6 7/7/7.
                outputObjFileWriter.WriteLine(formatString,
                    currentVertexIndexOffset + polygon.VertexIndices[0], 
                    polygon.VertexIndices[0] + currentTextureCoordinateIndexOffset,
                    polygon.VertexIndices[0] + currentNormalIndexOffset,
                    currentVertexIndexOffset + polygon.VertexIndices[1],
                    polygon.VertexIndices[1] + currentTextureCoordinateIndexOffset,
                    polygon.VertexIndices[1] + currentNormalIndexOffset,
                    currentVertexIndexOffset + polygon.VertexIndices[2],
                    polygon.VertexIndices[2] + currentTextureCoordinateIndexOffset,
                    polygon.VertexIndices[2] + currentNormalIndexOffset);
            }

            outputObjFileWriter.WriteLine(@"##########################");
            outputObjFileWriter.WriteLine();

            // All offsets advance by the vertex count, not by how many vt or vn lines were
            // written. Later meshes line up only when those counts equal the vertex count.
            currentVertexIndexOffset += meshData.Vertices.Count;

            if(hasNormals)
            {
                this.currentNormalIndexOffset += meshData.Vertices.Count;
            }

            if (hasTextureCoordinates)
            {
                this.currentTextureCoordinateIndexOffset += meshData.Vertices.Count;
            }
        }

        /// <summary>
        /// Builds MaterialInfo in two passes. First come the channels and textures common to every
        /// MaterialData. Then a chain of independent type checks overwrites colors, exponent and
        /// alpha with the specific material's defaults, so a material matching several checks ends
        /// up with the values of the last matching branch.
        /// </summary>
        private MaterialInfo ConvertToMaterialInfo(MaterialData materialData)
        {
            MaterialInfo materialInfo = new MaterialInfo();
            materialInfo.Name = materialData.Name;

            // DiffuseInfo.Value starts as DefaultColor and is replaced by most of the type
            // branches below.
            materialInfo.DiffuseInfo = ConvertToSubMaterialInfo<SubMaterialColorInfo>(materialData.DiffuseTextureData);
            if (materialInfo.DiffuseInfo == null)
            {
                materialInfo.DiffuseInfo = new SubMaterialColorInfo();
            }
            materialInfo.DiffuseInfo.Value = materialData.DefaultColor.DefaultValue;

            // An amplification inside 0.99..1.01 leaves BumpStrength at 1; for example, 0.5 is
            // stored and later written as -bm 0.5.
            materialInfo.BumpInfo = ConvertToSubMaterialInfo<SubMaterialColorInfo>(materialData.BumpTextureData);
            if (materialData.BumpTextureData != null)
            {
                if (materialData.BumpTextureData.Amplification > 1.01 || materialData.BumpTextureData.Amplification < 0.99)
                {
                    materialInfo.BumpStrength = materialData.BumpTextureData.Amplification;
                }
            }

            // Each call also copies its texture file, if there is one, into the output folder.
            materialInfo.SpecularInfo = ConvertToSubMaterialInfo<SubMaterialColorInfo>(materialData.SpecularTextureData);
            materialInfo.TransparencyInfo = ConvertToSubMaterialInfo<SubMaterialInfo<Single>>(materialData.TransparencyTextureData);
            materialInfo.MetallicInfo = ConvertToSubMaterialInfo<SubMaterialInfo<Single>>(materialData.MetallicTextureData);
            materialInfo.RoughnessInfo = ConvertToSubMaterialInfo<SubMaterialInfo<Single>>(materialData.RoughnessTextureData);

            GenericMaterialData documentGenericMaterialData = materialData as GenericMaterialData;
            if (documentGenericMaterialData != null)
            {
                // Transparency is turned into opacity; for example, transparency 0.25 gives Alpha
                // 0.75, which later adds d 0.75.
                materialInfo.Alpha = 1.0f - documentGenericMaterialData.Transparency.DefaultValue;
                materialInfo.DiffuseInfo.Value = documentGenericMaterialData.DiffuseColor.DefaultValue;
                if (materialInfo.SpecularInfo != null)
                {
                    materialInfo.SpecularInfo.Value = documentGenericMaterialData.SpecularColor.DefaultValue;
                }
                materialInfo.SpecularExponent = ConvertFromRoughnessToSpecularExponent(documentGenericMaterialData.Roughness.DefaultValue);
            }

            MetalMaterialData documentMetalMaterialData = materialData as MetalMaterialData;
            if (documentMetalMaterialData != null)
            {
                if (materialInfo.SpecularInfo != null)
                {
                    materialInfo.SpecularInfo.Value = documentMetalMaterialData.SpecularColor.DefaultValue;
                }
                materialInfo.SpecularExponent = ConvertFromRoughnessToSpecularExponent(documentMetalMaterialData.Roughness.DefaultValue);
            }

            MatteMaterialData documentMatteMaterialData = materialData as MatteMaterialData;
            if (documentMatteMaterialData != null)
            {
                materialInfo.DiffuseInfo.Value = documentMatteMaterialData.DiffuseColor.DefaultValue;
            }


            PaintMaterialData paintMaterialData =  materialData as PaintMaterialData;
            if(paintMaterialData != null)
            {
                materialInfo.DiffuseInfo.Value = paintMaterialData.DiffuseColor.DefaultValue;
            }

            MetallicPaintMaterialData metallicPaintMaterialData = materialData as MetallicPaintMaterialData;
            if(metallicPaintMaterialData != null)
            {
                materialInfo.DiffuseInfo.Value = metallicPaintMaterialData.MetalColor.DefaultValue;
            }

            PlasticMaterialData plasticMaterialData = materialData as PlasticMaterialData;
            if(plasticMaterialData != null)
            {
                materialInfo.DiffuseInfo.Value = plasticMaterialData.DiffuseColor.DefaultValue;
                materialInfo.SpecularExponent = ConvertFromRoughnessToSpecularExponent(plasticMaterialData.Roughness.DefaultValue);
                Float4 tranmission = plasticMaterialData.Transmission.DefaultValue;
                // Opacity is one minus the mean transmission; for example, transmission (0.3, 0.6,
                // 0.9) averages 0.6, giving Alpha 0.4.
                materialInfo.Alpha = 1.0f - (tranmission.X + tranmission.Y + tranmission.Z) / 3.0f;
            }

            GlassMaterialData glassMaterialData = materialData as GlassMaterialData;
            if (glassMaterialData != null)
            {
                materialInfo.DiffuseInfo.Value = glassMaterialData.GlassColor.DefaultValue;
                materialInfo.SpecularExponent = ConvertFromRoughnessToSpecularExponent(glassMaterialData.Roughness.DefaultValue);
            }

            DsPBRMaterialData dsPbrMaterialData = materialData as DsPBRMaterialData;
            if (dsPbrMaterialData != null)
            {
                materialInfo.DiffuseInfo.Value = dsPbrMaterialData.BaseColor.DefaultValue;
                materialInfo.SpecularExponent = ConvertFromRoughnessToSpecularExponent(dsPbrMaterialData.PbrRoughness.DefaultValue);
                // These need no null checks because ConvertToSubMaterialInfo never returns null.
                materialInfo.SpecularInfo.Value = dsPbrMaterialData.PbrSpecularColor.DefaultValue;
                materialInfo.MetallicInfo.Value = dsPbrMaterialData.PbrMetallic.DefaultValue;
                materialInfo.RoughnessInfo.Value = dsPbrMaterialData.PbrRoughness.DefaultValue;
                materialInfo.TransparencyInfo.Value = dsPbrMaterialData.CutOutOpacity.DefaultValue;
            }

            ColorMaterialData colorMaterialData = materialData as ColorMaterialData;
            if (colorMaterialData != null)
            {
                materialInfo.DiffuseInfo.Value = colorMaterialData.Color.DefaultValue;
            	
            }
            return materialInfo;
        }

        /// <summary>
        /// Always returns a new TSubInfo, whose Value is grey for colors and 0 for floats. Texture
        /// fields are filled only when the source file exists on disk; otherwise TexturePath stays
        /// null and no map line is written.
        /// </summary>
        private TSubInfo ConvertToSubMaterialInfo<TSubInfo>(TextureData textureData) where TSubInfo : ASubMaterialInfo, new()
        {
            TSubInfo subMaterialInfo = new TSubInfo();

            if (textureData != null && textureData.Source != null && File.Exists(textureData.Source.LocalPath))
            {
                string textureFileName = Path.GetFileName(textureData.Source.LocalPath);
                // Textures are copied next to the OBJ under their original file name; a different
                // file of the same name already there gets the next free numbered name instead.
                string outputTextureFilePath = Path.Combine(Path.GetDirectoryName(outputFilename), textureFileName);
                // Stops at the first name that is free or already holds a byte-identical copy. For
                // example, with a different wood.png present, wood_1.png and then wood_2.png are
                // tried.
                for (int i = 1; File.Exists(outputTextureFilePath) && !File.ReadAllBytes(outputTextureFilePath).SequenceEqual(File.ReadAllBytes(textureData.Source.LocalPath)); i++)
                {
                    outputTextureFilePath = Path.Combine(Path.GetDirectoryName(outputFilename), Path.GetFileNameWithoutExtension(textureFileName) + "_" + i + Path.GetExtension(textureFileName));
                }
                try {
                    // File.Copy without overwrite throws when the target exists, as it does after
                    // the loop finds an identical copy; the catch lets that path be reused.
                    File.Copy(textureData.Source.LocalPath, outputTextureFilePath);
                } catch {
                    //The same texture gets used multiple times, just continue and don't copy the file
                }

                subMaterialInfo.TexturePath = outputTextureFilePath;

                // A clamp on either axis turns off repeat for the whole texture, since -clamp on
                // has one switch.
                if (textureData.AddressU == TextureData.AddressType.Clamp ||
                    textureData.AddressV == TextureData.AddressType.Clamp)
                {
                    subMaterialInfo.TextureRepeat = false;
                }

                // This flag decides later whether the texture is written as map_bump/bump or as
                // norm.
                subMaterialInfo.IsBumpMap = textureData.DoNormalMapConversion;
            }

            return subMaterialInfo;
        }

        /// <summary>
        /// Maps roughness r to a Phong exponent: s = r², then (s + 0.1) / (s + 0.001). For example,
        /// r = 0 gives 100, r = 0.5 gives 0.35/0.251 ≈ 1.39, and r = 1 gives 1.1/1.001 ≈ 1.10.
        /// </summary>
        private static float ConvertFromRoughnessToSpecularExponent(float r)
        {
            r *= r;
            return (r + 0.1f) / (r + 0.001f);
        }

        /// <summary>
        /// Set once the default MTL block exists or a material named default has been used.
        /// </summary>
        private Boolean wroteDefaultMaterial = false;

        /// <summary>
        /// Four comment lines shared by both files; fileDescription fills the second line.
        /// </summary>
        private static void WriteHeader(TextWriter writer, string fileDescription)
        {
            writer.WriteLine("#");
            writer.WriteLine(@"# {0}", fileDescription);
            writer.WriteLine(@"# http://www.renderstudio.example");
            writer.WriteLine("#");
        }

        private static void WriteObjHeader(TextWriter writer, string mtlFilename)
        {
            WriteHeader(writer, "Daldarix OBJ File");
            // Path.GetFileName strips any folder, so the reference is relative to the OBJ file's
            // own folder.
            writer.WriteLine("mtllib {0}", Path.GetFileName(mtlFilename));
        }

        private static void WriteMtlHeader(TextWriter writer)
        {
            WriteHeader(writer, @"Daldarix OBJ Material File");
        }
    }

    /// <summary>
    /// Hash-based set: each distinct item is stored once as both key and value of a Dictionary.
    /// Lookups take about constant time, and enumeration follows the dictionary's order.
    /// </summary>
    public class Set<T> : System.Collections.Generic.ICollection<T>, System.Collections.ICollection
    {
        private readonly System.Collections.Generic.Dictionary<T, T> items = new System.Collections.Generic.Dictionary<T, T>();

        #region ICollection<T> Members

        /// <summary>
        /// Adds an object to the <see cref="ICollection{T}"/>.
        /// </summary>
        /// <param name="item">The object to add to the <see cref="ICollection{T}"/>.</param>
        /// <exception cref="System.NotSupportedException">The <see cref="ICollection{T}"/> is read-only.</exception>
        public void Add(T item)
        {
            // Indexer assignment instead of Dictionary.Add makes adding a duplicate a silent no-op
            // rather than an exception.
            this.items[item] = item;
        }

        /// <summary>
        /// Removes all items from the <see cref="ICollection{T}"/>.
        /// </summary>
        /// <exception cref="System.NotSupportedException">The <see cref="ICollection{T}"/> is read-only. </exception>
        public void Clear()
        {
            this.items.Clear();
        }

        /// <summary>
        /// Determines whether the <see cref="ICollection{T}"/> contains a specific value.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="ICollection{T}"/>.</param>
        /// <returns>
        /// true if <paramref name="item"/> is found in the <see cref="ICollection{T}"/>; otherwise, false.
        /// </returns>
        public bool Contains(T item)
        {
            return this.items.ContainsKey(item);
        }

        /// <summary>
        /// Copies the elements of the <see cref="ICollection{T}"/> to an <see cref="System.Array"/>, starting at a particular <see cref="System.Array"/> index.
        /// </summary>
        /// <param name="array">The one-dimensional <see cref="System.Array"/> that is the destination of the elements copied from <see cref="ICollection{T}"/>. 
        /// The <see cref="System.Array"/> must have zero-based indexing.</param>
        /// <param name="arrayIndex">The zero-based index in <paramref name="array"/> at which copying begins.</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            this.items.Values.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the <see cref="ICollection{T}"/>.
        /// </summary>
        /// <param name="item">The object to remove from the <see cref="ICollection{T}"/>.</param>
        /// <returns>
        /// true if <paramref name="item"/> was successfully removed from the <see cref="ICollection{T}"/>; otherwise, false. 
        /// This method also returns false if <paramref name="item"/> is not found in the original <see cref="ICollection{T}"/>.
        /// </returns>
        /// <exception cref="System.NotSupportedException">The <see cref="ICollection{T}"/> is read-only.</exception>
        public bool Remove(T item)
        {
            return this.items.Remove(item);
        }

        #endregion

        #region ICollection Members

        /// <summary>
        /// Copies the elements of the <see cref="System.Collections.ICollection"/> to an <see cref="System.Array"/>, starting at a particular <see cref="System.Array"/> index.
        /// </summary>
        /// <param name="array">
        /// The one-dimensional <see cref="System.Array"/> that is the destination of the elements copied from 
        /// the <see cref="System.Collections.ICollection"/>. The <see cref="System.Array"/> must have zero-based indexing.
        /// </param>
        /// <param name="index">The zero-based index in the <paramref name="array"/> at which copying begins.</param>
        /// <exception cref="System.ArgumentNullException">The <paramref name="array"/> is null.</exception>
        /// <exception cref="System.ArgumentException">The <paramref name="array"/> is multidimensional.<para>-or-</para><para>The number of elements in the source <see cref="System.Collections.ICollection"/> is greater than the available space from the <paramref name="index"/> to the end of the destination <paramref name="array"/>.</para></exception>
        /// <exception cref="System.ArgumentOutOfRangeException">The <paramref name="index"/> is out of range.</exception>
        /// <exception cref="System.ArgumentException"/>
        public void CopyTo(System.Array array, int index)
        {
            // The checks run in this order: negative index, null array, then too little room; for
            // example, 3 items need array.Length - index to be at least 3.
            if (index < 0)
                throw new System.ArgumentOutOfRangeException("index", index, @"Cannot be less than zero");
            if (array == null)
                throw new System.ArgumentNullException("array");
            //we don't need to check the multidimensional case here since multidimensional array's don't 'insinuate' that they are 
            //IList since their GetValue method accepts a params int[] array - therefore you cannot cast a multidimensional array
            //to an IList.
            if (array.Length - index < this.items.Values.Count)
                throw new System.ArgumentException(@"Index out of range");

            foreach (T item in this.items.Values)
            {
                // SetValue checks the element type at run time, so an array of an incompatible
                // type throws here.
                array.SetValue(item, index);
                index++;
            }
        }

        /// <summary>
        /// Gets the number of elements contained in the <see cref="ICollection{T}"/>.
        /// </summary>
        public int Count
        {
            get { return this.items.Keys.Count; }
        }

        /// <summary>
        /// Gets an object that can be used to synchronize access to the <strong>ICollection</strong>.
        /// </summary>

        public object SyncRoot
        {
            get
            {
                // Returning null leaves callers nothing to lock on through SyncRoot.
                return null;
            }
        }

        /// <summary>
        /// Gets a value that indicates whether access to the <strong>ICollection</strong> is synchronized (thread safe).
        /// </summary>

        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region ICollection<T> Members

        /// <summary>
        /// Gets a value indicating whether the <see cref="ICollection{T}"/> is read-only.
        /// </summary>

        public bool IsReadOnly
        {
            get { return false; }
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="System.Collections.Generic.IEnumerator{T}"/> object that can be used to iterate through the collection.
        /// </returns>
        public System.Collections.Generic.IEnumerator<T> GetEnumerator()
        {
            // Enumerating the keys yields each distinct item exactly once.
            return this.items.Keys.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.items.Keys.GetEnumerator();
        }

        #endregion
    }
}
