/*
 * Imports a DSPBR material from a text properties file into the project inventory.
 * ReadDspbrMaterial reads the file into a key-to-value table, finds the nearest textures folder at
 * or above the file, and picks the material subtype. It then builds a DsPbrMaterial from that
 * subtype's definition and passes each recognised key to SetDspbrValue. SetDspbrValue either links
 * a quoted value as a texture or parses the value by the type listed in DspbrParameterTypes;
 * values that fail to parse are skipped. The finished inventory material is added under the
 * inventory's Materials reference and returned.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.Raytrace.Data.DsPbr;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Daldarix.LorbeTra.Manipulate.Materials
{
    public class ReaderDspbr
    {
        /// <summary>
        /// Kept for the object's life: uiChanger and dataProvider add the imported material to the
        /// project inventory, and projectDocumentHelpers finds or builds texture entries.
        /// </summary>
        private readonly IUiChanger uiChanger;
        private readonly IDataProvider dataProvider;
        private readonly IProjectDocumentHelpers projectDocumentHelpers;

        public ReaderDspbr(IUiChanger uiChanger, IDataProvider dataProvider, IProjectDocumentHelpers projectDocumentHelpers)
        {
            this.uiChanger = uiChanger;
            this.dataProvider = dataProvider;
            this.projectDocumentHelpers = projectDocumentHelpers;
        }
        /// <summary>
        /// Used when the file has no materialSubType entry or that entry's value is not wrapped in
        /// quotes.
        /// </summary>
        private static string GenericSubTypeIdentifier = "generic";
        private static string SubTypeIdentifier = "materialSubType";
        /// <summary>
        /// FindTexturesDirectory compares this exactly and case-sensitively against folder names.
        /// </summary>
        private static string TexturesDirectoryIdentifier = "textures";


        /// <summary>
        /// Only keys listed here are applied to the material, so the parameter loop ignores any
        /// other key in the file, including materialSubType. The type picks the parse branch in
        /// SetDspbrValue. Entries typed string have no branch of their own, so they take effect
        /// only as quoted texture file names.
        /// </summary>
        private static Dictionary<string, Type> DspbrParameterTypes = new Dictionary<string, Type>()
        {
            { "albedo", typeof(Color3F) },
            { "metallic", typeof(float) },
            { "roughness", typeof(float) },
            { "anisotropy", typeof(float) },
            { "anisotropyRotation", typeof(float) },
            { "normal", typeof(string) },
            { "displacement", typeof(string) },
            { "translucency", typeof(float) },
            { "translucencyColor", typeof(Color3F) },
            { "transparency", typeof(float) },
            { "cutoutOpacity", typeof(float) },
            { "specular", typeof(float) },
            { "specularTint", typeof(Color3F) },
            { "thinFilm", typeof(float) },
            { "thinFilmThickness", typeof(float) },
            { "thinFilmIOR", typeof(float) },
            { "sheenColor", typeof(Color3F) },
            { "sheenRoughness", typeof(float) },
            { "flakeCoverage", typeof(float) },
            { "flakeColor", typeof(Color3F) },
            { "flakeSize", typeof(float) },
            { "flakeRoughness", typeof(float) },
            { "flipFlop", typeof(float) },
            { "flipFlopColor", typeof(Color3F) },
            { "clearcoat", typeof(float) },
            { "clearcoatRoughness", typeof(float) },
            { "clearcoatNormal", typeof(string) },
            { "emissionColor", typeof(Color3F) },
            { "emissionValue", typeof(float) },
            { "emissionMode", typeof(DsPbrEnum) },
            { "emissionEnergyNormalization", typeof(bool) },
            { "thinWalled", typeof(bool) },
            { "ior", typeof(float) },
            { "abbeNumber", typeof(float) },
            { "attenuationColor", typeof(Color3F) },
            { "attenuationDistance", typeof(float) },
            { "subsurfaceColor", typeof(Color3F) },
            { "subsurfaceAnisotropy", typeof(float) },
        };

        public IInventoryMaterialDataModel ReadDspbrMaterial(string materialFilePath)
        {
            // Read MTL properties file in to a key-value store.
            // Spaces are replaced with a single space to clean up variations.
            var r = new Dictionary<string, string>();
            // File.OpenRead throws if the file is missing or unreadable, and in that case nothing
            // is added to the inventory.
            using (var fileStream = File.OpenRead(materialFilePath))
            using (var streamReader = new StreamReader(fileStream, System.Text.Encoding.UTF8, true))
            {
                string line;
                while ((line = streamReader.ReadLine()) != null)
                {
                    // Collapsing whitespace first lets tabs or repeated spaces separate key and
                    // value. Leading whitespace still survives as one space, so an indented line
                    // yields a key that no parameter matches.
                    line = line.ReplaceWhiteSpaces();
                    var split = line.Split(new[] { ' ' }, 2);
                    // Quotes are stripped from the key only; the value keeps them so quoted
                    // texture names can be told apart later. Lines without a space are dropped. A
                    // key that appears twice makes Dictionary.Add throw, which ends the import.
                    // Example: 'albedo 0.8 0.5 0.2' stores key albedo with value '0.8 0.5 0.2'.
                    if (split.Length == 2) r.Add(split[0].Replace("\"",""), split[1]);
                }
            }

            // Found before any values are parsed, so each texture file name is resolved against
            // this one folder.
            var texturesPath = FindTexturesDirectory(materialFilePath);

            // Check if there is a specific subtype to use
            var materialSubType = GenericSubTypeIdentifier;
            // Example: a value of "metal" in quotes selects the subtype metal, while an unquoted
            // metal leaves the generic subtype.
            if (r.TryGetValue(SubTypeIdentifier, out var subtype))
            {
                // Only replace if parsable
                if (TryParseString(subtype, out var str))
                    materialSubType = str;
            }

            // Create the material and inventory material in prep for adding parameters
            var inventoryMaterialDataModel = new InventoryMaterialDataModel()
            {
                Name = GetNameFromMaterialPath(materialFilePath)
            };
            
            // IsHiddenInSubtype also reads this definition info later, to skip parameters the
            // subtype hides.
            var dsmMat = new DsPbrMaterial()
            {
                IsPredefined = true,
                MaterialSubType = materialSubType,
                MaterialDefinitionInfo = DsPbrMaterialDefinitionParser.GetMaterialDefinitionInfo(materialSubType)
            };
            // Defaults are copied before the parameter loop, so every value read from the file is
            // applied after them.
            dsmMat.CopyDefaultsToMaterialParameters(null);

            inventoryMaterialDataModel.Material = dsmMat;
            inventoryMaterialDataModel.LinkTiling = true;

            // Iterate through all discoverable MTL parameters and add them to the dspbr material and inventory material data model
            foreach (var entry in r)
            {
                var paramName = entry.Key;

                // Keys are compared case-sensitively, so Albedo does not match albedo.
                if (DspbrParameterTypes.TryGetValue(paramName, out var type))
                    SetDspbrValue(paramName, type, entry.Value, texturesPath, inventoryMaterialDataModel, dsmMat);
            }

            // Add to inventory
            uiChanger.AddReference(dataProvider.Project.Inventory, "Materials", inventoryMaterialDataModel);
            return inventoryMaterialDataModel;
        }
        /// <summary>
        /// Example: 'brushed_steel.mtl' becomes 'Brushed Steel'. A fixed en-US culture keeps the
        /// casing the same on any machine. ToTitleCase leaves words that are fully uppercase
        /// unchanged.
        /// </summary>
        private string GetNameFromMaterialPath(string materialPath)
        {
            // Remove file extension and replace underscores with spaces
            string materialName = Path.GetFileNameWithoutExtension(materialPath);
            materialName = materialName.Replace('_', ' ');

            // Titlecase for readability
            TextInfo textInfo = new CultureInfo("en-US", false).TextInfo;
            return textInfo.ToTitleCase(materialName);
        }

        /// <summary>
        /// Adds the textures as inventory textures and texture operations, and assigns values
        /// to the dspbr material.
        /// </summary>
        private void SetDspbrValue(string paramName, Type paramType, string value, string texturesDir, InventoryMaterialDataModel inventoryMaterialDataModel, DsPbrMaterial mat)
        {
            // Material-specific parameters that should not be set at the time of import (e.g calculated outputs)
            if (IsHiddenInSubtype(mat, paramName))
                return;

            // Except for color, all texture paths are wrapped in "".
            // First check if this is a texture
            if (TryParseString(value, out var mapName))
            {
                // A quoted value is always treated as a texture, whatever type the parameter has.
                // When no textures folder was found, the combined path is just the file name,
                // which File.Exists then resolves against the current working directory.
                var fullPath = Path.Combine(texturesDir, mapName);

                // Texture was not found in material directory - we will default to material's value
                if (!File.Exists(fullPath))
                    return;
                
                // First build to inventory texture, and then add a new texture operation
                // The texture operation is what is used to reference the texture (not safe to use inventory texture)
                var texDataModel = projectDocumentHelpers.FindOrBuildTexture(fullPath, true);
                // SetValueToClear is called for the parameter before the texture is linked. The
                // texture is registered on the inventory material both in Textures and as a
                // TextureOperations entry with the same parameter name. The material then refers
                // to the texture by its Guid.
                mat.SetValueToClear(paramName);
                inventoryMaterialDataModel.Textures.Add(texDataModel);
                inventoryMaterialDataModel.TextureOperationsList.Add(new TextureOperations()
                {
                    ParameterName = paramName,
                    EnableTextureModulation = false
                });
                mat.SetTextureRefId(paramName, texDataModel.Guid);
            }
            else if (paramType == typeof(float))
            {
                // A value that fails to parse is ignored, leaving the default copied earlier.
                // Parsing uses the invariant culture, so '0.5' is accepted and '0,5' is not.
                if (TryParseFloat(value, out var flo))
                    mat.SetValue<float>(paramName, flo);
            }
            else if (paramType == typeof(Color3F))
            {
                // Example: '1 0.5 0' gives R=1, G=0.5, B=0.
                if (TryParseColor3F(value, out var c))
                    mat.SetValue<Color3F>(paramName, c);
            }
            else if (paramType == typeof(bool))
            {
                // Example: '1' gives true, while '0' and '-1' give false. 'true' is not an
                // integer, so it is ignored.
                if (TryParseBool(value, out var b))
                    mat.SetValue<bool>(paramName, b);
            }
            else if (paramType == typeof(DsPbrEnum))
            {
                if (TryParseDsPbrEnum(value, out var enm))
                    mat.SetValue<DsPbrEnum>(paramName, enm);
            }
        }

        #region Utils
        private bool TryParseBool(string value, out bool result)
        {
            result = false;
            if (int.TryParse(value, out var output))
            {
                // Any positive integer counts as true.
                result = output > 0;
                return true;
            }
            return false;
        }

        private bool TryParseFloat(string value, out float result)
        {
            result = 0;
            // NumberStyles.Float accepts surrounding whitespace, a sign, a decimal point and an
            // exponent such as '1e-3'.
            if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var output))
            {
                result = output;
                return true;
            }
            return false;
        }

        private bool TryParseColor3F(string value, out Color3F result)
        {
            result = new Color3F();
            // The value must hold exactly three space-separated numbers. A trailing space yields a
            // fourth, empty part, and the color is then rejected.
            var split = value.Split(' ');

            if (split.Length != 3) return false;
            var floats = Enumerable.Repeat(0f, 3).ToArray();

            for (int i = 0; i < split.Length; i++)
            {
                // One bad component rejects the whole color, leaving result as a default Color3F.
                if (!TryParseFloat(split[i], out var flo))
                    return false;

                floats[i] = flo;
            }

            result.R = floats[0];
            result.G = floats[1];
            result.B = floats[2];
            return true;
        }

        /// <summary>
        /// Strings in MTL are wrapped in ""
        /// </summary>
        private bool TryParseString(string value, out string result)
        {
            result = ""; 
            // Both ends must be quotes. Every quote is then removed, including any inside, so
            // "wood_albedo.png" in quotes gives wood_albedo.png.
            if (!value.StartsWith("\"") || !value.EndsWith("\"")) return false;

            result = value.Replace("\"", "");
            return true;
        }

        private bool TryParseDsPbrEnum(string value, out DsPbrEnum result)
        {
            result = new DsPbrEnum();
            return false;
        }

        private bool IsHiddenInSubtype(DsPbrMaterial mat, string paramName)
        {
            // The lookup uses the generic attribute set of the chosen subtype's definition. A name
            // that the set does not list counts as not hidden.
            return mat.MaterialDefinitionInfo.GenericMaterialAttributeSet.Attributes.TryGetValue(paramName, out var entry) && entry.IsHidden;
        }

        private string FindTexturesDirectory(string materialFilePath)
        {
            // Any exception while reading folders, such as denied access, is swallowed and treated
            // as having no textures folder.
            try
            {
                var info = new FileInfo(materialFilePath);
                if (info.Exists)
                {
                    DirectoryInfo current = info.Directory;
                    // The search starts at the material file's folder and moves up one parent at a
                    // time. The first folder with a child named exactly textures wins, so a nearer
                    // one beats one higher up. Example: for a file at a/b/m.mtl, b/textures is
                    // checked before a/textures.
                    while (current != null)
                    {
                        var textureDir = current.GetDirectories()
                            .FirstOrDefault(x => string.Equals(x.Name, TexturesDirectoryIdentifier));
                        if (textureDir != null)
                            return textureDir.FullName;

                        current = current.Parent;
                    }
                }
            }
            catch { }
            // Returned when the file does not exist, no folder in the chain has a textures child,
            // or an error occurred.
            return string.Empty;
        }

        #endregion
    }
}
