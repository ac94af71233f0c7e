/*
 * Imports a zipped PBR material package into the project inventory. ReadPbrMaterials extracts the
 * archive to a temporary folder, parses its manifest.json as dynamic JSON, and builds one
 * inventory material per entry under materials from its EXT_Material_PBR extension. Texture
 * references are indices into the manifest's textures array, whose image index picks a name and
 * format in images; CreateTextureFromJson turns these into a file path inside the extracted folder
 * and passes it to the project helpers. Each material is added to the inventory through the UI
 * changer and also returned.
 */
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Project.Nodes;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Color = Daldarix.Common.Base.Types.Color3F;

namespace Daldarix.LorbeTra.Manipulate.Materials
{
    public class Reader3Dx
    {
        private readonly IUiChanger uiChanger;
        private readonly IDataProvider dataProvider;
        private readonly IProjectDocumentHelpers projectDocumentHelpers;

        public Reader3Dx(IUiChanger uiChanger, IDataProvider dataProvider, IProjectDocumentHelpers projectDocumentHelpers)
        {
            this.uiChanger = uiChanger;
            this.dataProvider = dataProvider;
            this.projectDocumentHelpers = projectDocumentHelpers;
        }
        /// <summary>
        /// Returns the materials in manifest order; an archive whose manifest lists no materials
        /// yields an empty list.
        /// </summary>
        public IList<IInventoryMaterialDataModel> ReadPbrMaterials(string materialFilePath)
        {
            IList<IInventoryMaterialDataModel> createdMaterials = new List<IInventoryMaterialDataModel>();
            var tempFolderManager = new TempDirectoryManagerSelfCleaning();
            var tempFolderPath = tempFolderManager.GenerateTempPath();
            // Textures are later resolved from this extraction folder, so the whole archive is
            // unpacked before the manifest is read.
            ZipFile.ExtractToDirectory(materialFilePath, tempFolderPath);
            var jsonFile1 = tempFolderPath + Path.DirectorySeparatorChar + "manifest.json";

            // The manifest is read as untyped dynamic JSON, so a missing property only fails when
            // it is accessed or cast.
            dynamic packageRoot = JsonConvert.DeserializeObject(File.ReadAllText(jsonFile1));
            foreach (var material in packageRoot.materials)
            {
                var mat = new InventoryMaterialDataModel { Name = material.extensions.EXT_Material_PBR.name };

                var pbr3Extensions = material.extensions.EXT_Material_PBR;
                // Read outside any try block, so a material without an albedo value makes the
                // whole read throw.
                var albedoValue = pbr3Extensions.albedo.value;
                // Each map is optional: any exception, such as an absent texture index or a path
                // rejected below, is swallowed and leaves only that map unassigned.
                try
                {
                    mat.DiffuseMap = CreateTextureFromJson((int)pbr3Extensions.albedo.texture, packageRoot, tempFolderPath);
                }
                catch { }

                try
                {
                    mat.RoughnessMap = CreateTextureFromJson((int)pbr3Extensions.roughness.texture, packageRoot, tempFolderPath);
                }
                catch { }

                try
                {
                    mat.MetallicMap = CreateTextureFromJson(
                        (int)pbr3Extensions.metallic.texture,
                        packageRoot,
                        tempFolderPath,
                        TextureUsage.Metallic);
                }
                catch { }

                try
                {
                    mat.BumpMap = CreateTextureFromJson(
                        (int)pbr3Extensions.normal.texture,
                        packageRoot,
                        tempFolderPath,
                        TextureUsage.Bump);
                }
                catch { }

                try
                {
                    mat.TransparencyMap = CreateTextureFromJson(
                        (int)pbr3Extensions.cutoutOpacity.texture,
                        packageRoot,
                        tempFolderPath,
                        TextureUsage.Color);
                }
                catch { }

                // Unlike the maps, these scalar values are required; a missing albedo component,
                // roughness, metallic, transparency or ior value throws out of the method.
                var pbrMaterial = new PbrMaterial()
                {
                    BaseColor = new Color(
                        (float)albedoValue[0],
                        (float)albedoValue[1],
                        (float)albedoValue[2]),
                    PbrRoughness = (float)pbr3Extensions.roughness.value,
                    PbrMetallic = (float)pbr3Extensions.metallic.value,
                    PbrTransparency = (float)pbr3Extensions.transparency.value,
                    PbrIor = (float)pbr3Extensions.ior
                };

                mat.Material = pbrMaterial;
                mat.LinkTiling = true;

                // Registers the material under the project inventory's "Materials" reference
                // before it is added to the returned list.
                uiChanger.AddReference(dataProvider.Project.Inventory, "Materials", mat);

                createdMaterials.Add(mat);
            }

            return createdMaterials;
        }

        /// <summary>
        /// Example: texture index 2 whose image entry has name "wood" and format "png" resolves to
        /// the temp folder joined with "wood.png".
        /// </summary>
        private IInventoryTextureDataModel CreateTextureFromJson(int textureIndex, dynamic root, string tempFolderPath, TextureUsage textureUsage = TextureUsage.Color)
        {
            var texture = root.textures[textureIndex];
            var pathToTexture = tempFolderPath
                                    + Path.DirectorySeparatorChar
                                    + (string)root.images[(int)texture.image].name + "."
                                    + (string)root.images[(int)texture.image].format;

            var baseFolder = Path.GetFullPath(tempFolderPath);
            // The trailing separator keeps a sibling folder such as "tmp123abc" from passing the
            // prefix test for "tmp123".
            if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                baseFolder += Path.DirectorySeparatorChar;
            }

            // GetFullPath resolves ".." segments, so an image name that climbs out of the
            // extraction folder fails this prefix check and throws.
            if (!Path.GetFullPath(pathToTexture).StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Texture path lies outside the package folder.");
            }

            // The lookup-or-create decision for an existing texture with this path is left to the
            // project helpers.
            return projectDocumentHelpers.FindOrBuildTexture(
                pathToTexture,
                true,
                textureUsage);
        }
    }
}
