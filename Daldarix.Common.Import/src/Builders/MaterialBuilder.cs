/*
 * Converts imported scene material records into inventory material data models, ready for later
 * animation building. BuildMaterialWithAnimations picks one conversion per concrete record type.
 * Most conversions create a predefined DsPbrMaterial of a fixed subtype, register the record's
 * animatable properties, attach its active image textures through AssignTexturetoMaterial, and set
 * LinkTiling from whether every attached texture shares one tiling. Texture data models come from
 * a cache held on the shared TextureBuilder, keyed by source Uri and TextureUsage, so a repeated
 * source and usage reuse one model. Animation sets are built from the registered properties at the
 * end, but only when a scene node id and both import settings objects are supplied.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Asset.Import;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Import.PropertyRegistrars;
using Daldarix.Common.Interfaces.Raytrace.Data.DsPbr;
using Daldarix.Common.Project.Nodes;
using Daldarix.Exchange.Common.Types.Animatable;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;

namespace Daldarix.Common.Import.Builders
{
    /// <summary>
    /// Stateless apart from its two builders, so one instance can convert many materials in turn.
    /// Every call creates a fresh data model, material and property dictionaries; the only thing
    /// carried between calls is the texture cache owned by textureBuilder.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class MaterialBuilder
    {
        /// <summary>
        /// Used only at the end of BuildMaterialWithAnimations, where it turns the property
        /// dictionaries filled during conversion into named animation sets.
        /// </summary>
        private readonly AnimationBuilder animationBuilder;
        /// <summary>
        /// Used in two ways: it creates new texture data models, and it owns TextureSourceCache.
        /// Because the cache lives on this object and not here, every MaterialBuilder given the
        /// same TextureBuilder shares cached textures.
        /// </summary>
        private readonly TextureBuilder textureBuilder;

        /// <summary>
        /// Both builders are stored as given, with no null check. animationBuilder is reached only
        /// when all animation inputs are non-null. textureBuilder is reached whenever a conversion
        /// attaches a texture or the public cache helpers are called.
        /// </summary>
        public MaterialBuilder(AnimationBuilder animationBuilder, TextureBuilder textureBuilder)
        {
            this.animationBuilder = animationBuilder;
            this.textureBuilder = textureBuilder;
        }

        /// <summary>
        /// Passes null for the scene node id and both settings objects, so the animation step in
        /// BuildMaterialWithAnimations is skipped. Only the data model is returned; the empty
        /// animation dictionary built alongside it is dropped.
        /// </summary>
        public InventoryMaterialDataModel BuildMaterial(MaterialData materialData, DataModelSet dataModelSet, bool ignoreTextures)
        {
            return BuildMaterialWithAnimations(materialData, null, null, null, dataModelSet, ignoreTextures).DataModel;
        }

        /// <summary>
        /// Builds one material in three stages: create a named data model, run the single
        /// conversion that matches the record's runtime type, then optionally build animation sets
        /// from the properties that conversion registered. The conversion fills the model's
        /// Material, texture lists and LinkTiling. The animation step reads the same
        /// propertyDictionaries instance, so it must run after the switch.
        /// </summary>
        public DataModelWithAnimations<InventoryMaterialDataModel> BuildMaterialWithAnimations(MaterialData materialData, SceneNodeId sceneNodeId, ImportSettings importSettings, IImportSettingsViewModel importSettingsViewModel, DataModelSet dataModelSet, bool ignoreTextures)
        {
            var dataModelWithAnimation = new DataModelWithAnimations<InventoryMaterialDataModel>();
            // Only the name is copied here; every other material value is written by the
            // conversion chosen below.
            dataModelWithAnimation.DataModel = new InventoryMaterialDataModel
            {
                Name = materialData.Name
            };

            // Set for every result, whatever the material type and even when no conversion
            // matches.
            dataModelWithAnimation.DataModel.CanBeLiveUpdated = true;

            // Starts empty, so callers always get a non-null dictionary even when the animation
            // step below is skipped.
            dataModelWithAnimation.AnimationSetNameDictionary = new Dictionary<string, IAnimationDataModel>();

            // Created per call and filled by MaterialDataRegistrar inside the chosen conversion.
            // It is read afterwards by animationBuilder, so the registrations of one material
            // never mix with another's.
            var propertyDictionaries = new AnimatablePropertyDictionaries();
            // Cases are tested top to bottom and the first type pattern that matches wins. A
            // record of a type listed nowhere runs no conversion, so it comes back with only its
            // name and CanBeLiveUpdated set: no Material, no textures and no LinkTiling value
            // written here.
            switch (materialData)
            {
                // Anisotropic records reuse the "metal" subtype; see
                // ConvertAnisotropicMaterialData for which texture slots they fill.
                case AnisotropicMaterialData m:
                    ConvertAnisotropicMaterialData(propertyDictionaries, dataModelWithAnimation, m, dataModelSet, ignoreTextures);
                    break;
                // Color and Emissive records both become an "emissive" material, with the diffuse
                // map driving emissionColor.
                case ColorMaterialData m:
                    ConvertColorMaterialData(propertyDictionaries, dataModelWithAnimation, m, dataModelSet, ignoreTextures);
                    break;
                case EmissiveMaterialData m:
                    ConvertEmissiveMaterialData(propertyDictionaries, dataModelWithAnimation, m, dataModelSet, ignoreTextures);
                    break;
                case GenericMaterialData m:
                    ConvertGenericMaterialData(propertyDictionaries, dataModelWithAnimation, m, dataModelSet, ignoreTextures);
                    break;
                case GlassMaterialData m:
                    ConvertGlassMaterialData(propertyDictionaries, dataModelWithAnimation, m, dataModelSet, ignoreTextures);
                    break;
                case LambertMaterialData m:
                    ConvertLambertMaterialData(propertyDictionaries, dataModelWithAnimation, m, dataModelSet, ignoreTextures);
                    break;
                case MatteMaterialData m:
                    ConvertMatteMaterialData(propertyDictionaries, dataModelWithAnimation, m, dataModelSet, ignoreTextures);
                    break;
                case MetallicPaintMaterialData m:
                    ConvertMetallicPaintMaterialData(propertyDictionaries, dataModelWithAnimation, m, dataModelSet, ignoreTextures);
                    break;
                case MetalMaterialData m:
                    ConvertMetalMaterialData(propertyDictionaries, dataModelWithAnimation, m, dataModelSet, ignoreTextures);
                    break;
                case PaintMaterialData m:
                    ConvertPaintMaterialData(propertyDictionaries, dataModelWithAnimation, m, dataModelSet, ignoreTextures);
                    break;
                case PhongMaterialData m:
                    ConvertPhongMaterialData(propertyDictionaries, dataModelWithAnimation, m, dataModelSet, ignoreTextures);
                    break;
                case PlasticMaterialData m:
                    ConvertPlasticMaterialData(propertyDictionaries, dataModelWithAnimation, m, dataModelSet, ignoreTextures);
                    break;
                case XRayMaterialData m:
                    ConvertXRayMaterialData(propertyDictionaries, dataModelWithAnimation, m, dataModelSet, ignoreTextures);
                    break;
                // The only case that does not produce a DsPbrMaterial and that attaches no
                // textures.
                case GenericMdlMaterialData m:
                    ConvertGenericMdlMaterialData(propertyDictionaries, dataModelWithAnimation, m, dataModelSet, ignoreTextures);
                    break;
                case SubsurfaceMaterialData m:
                    ConvertSubsurfaceMaterialData(propertyDictionaries, dataModelWithAnimation, m, dataModelSet, ignoreTextures);
                    break;
                case ThinFilmMaterialData m:
                    ConvertThinFilmMaterialData(propertyDictionaries, dataModelWithAnimation, m, dataModelSet, ignoreTextures);
                    break;
                // The only case whose subtype is taken from the record itself and not fixed in
                // code.
                case DsPBRMaterialData m:
                    ConvertDsPBRMaterialData(propertyDictionaries, dataModelWithAnimation, m, dataModelSet, ignoreTextures);
                    break;
            }

            // All three must be non-null for animation sets to be built; importSettings is only
            // checked here and is not passed on. With any of them null, the empty dictionary from
            // above is returned unchanged.
            if (sceneNodeId != null && importSettings != null && importSettingsViewModel != null)
            {
                // The label wraps the material name in quotes, so a material named Steel gives the
                // name Appearance 'Steel' for its animation sets.
                var name = string.Format("Appearance '{0}'", dataModelWithAnimation.DataModel.Name);
                // Replaces the empty dictionary created earlier with the one built from this
                // material's registered properties.
                dataModelWithAnimation.AnimationSetNameDictionary = animationBuilder.BuildAnimationSetNameDictionary(propertyDictionaries, name, sceneNodeId, importSettingsViewModel);
            }

            return dataModelWithAnimation;
        }

        /// <summary>
        /// Attaches one texture to one DsPbr parameter slot. It runs only when the record's texture
        /// data is present, active, has a Source, and the source's string form does not end in
        /// "rgb" in any letter case. When it runs, it fetches or creates the shared texture data
        /// model, fills a TextureOperations from the texture data, mirrors T for a flipped V axis,
        /// and hands both to ApplyTextureToMaterial. Any input failing the gate is skipped
        /// entirely: no texture model is created, nothing is cached, and nothing is added to the
        /// DataModelSet or material.
        /// </summary>
        private void AssignTexturetoMaterial(string paramName, TextureOperations texOps, MaterialData matData, IInventoryMaterialDataModel dsPbrMatData, DsPbrMaterial dsPbrMat, DataModelSet dataModelSet, TextureData texData, TextureUsage texUsage)
        {
            // The "rgb" suffix test is done on the lower-cased string, so the Source is compared
            // case-insensitively. A null Source is rejected before ToString is reached, thanks to
            // short-circuit evaluation.
            if (texData != null && texData.IsActive && texData.Source != null && !texData.Source.ToString().ToLowerInvariant().EndsWith("rgb"))
            {
                // The same object as texData, passed to the copy step below.
                var curTextureData = texData;
                // Called before the operations are built. On the first sight of a source and usage
                // pair, this call also creates the model and adds it to the cache and the
                // DataModelSet, even though the operations are still to be prepared.
                var textureDataModel = RetrieveOrCreateTextureDataModel(dataModelSet, texData, texUsage);

                // The conversions pass one of the data model's per-slot operation properties. When
                // that property is null, a fresh instance is used for this call only; the property
                // itself stays null, because only the local parameter is reassigned.
                if (texOps == null)
                {
                    texOps = new TextureOperations();
                }

                //Copy the TextureData into the texture operations.
                TextureBuilder.CopyFromTextureDataToMaterialTextureOperations(curTextureData, texOps);

                // A flipped V axis is handled by mirroring T: TileT is negated and ShiftT set to
                // 1, so a T coordinate of 0.25 with TileT 1 maps to 1 - 0.25 = 0.75. This writes
                // to this material's own operations, so the cached texture data model is left as
                // it is.
                if (texData.FlipSourceVCoordinates)
                {
                    // Both writes come after CopyFromTextureDataToMaterialTextureOperations.
                    // ShiftT therefore overrides whatever shift the copy set, and TileT negates
                    // the copied tiling; for example, a copied TileT of 3 becomes -3 with ShiftT
                    // 1.
                    texOps.ShiftT = 1.0f;
                    texOps.TileT = -texOps.TileT;
                }

                //Apply texture data to the material.
                ApplyTextureToMaterial(paramName, textureDataModel, texOps, dsPbrMatData, dsPbrMat);
            }
        }

        /// <summary>
        /// Writes a texture into the material in three places. It clears the slot's plain value,
        /// records the texture's Guid as the slot's reference, and adds both the texture model and
        /// a per-slot copy of the operations to the data model's lists. A null texture model makes
        /// it do nothing, so the material keeps the plain value for that slot.
        /// </summary>
        private static void ApplyTextureToMaterial(string paramName, IInventoryTextureDataModel textureData, TextureOperations texureOps, IInventoryMaterialDataModel dsPbrMatData, DsPbrMaterial dsPbrMat)
        {
            if (textureData != null)
            {
                // Remove the value, which overloads the texture
                dsPbrMat.SetValueToClear(paramName);

                //Create a copy of the texture operations to assign to the material.
                var newTexOps = (TextureOperations)texureOps.Clone();
                // The parameter name is set on the clone only. Every list entry therefore carries
                // its own slot name, while the operations object passed in, which may be the data
                // model's own property, keeps its previous name.
                newTexOps.ParameterName = paramName;

                //Assign the texture reference id to the material
                dsPbrMatData.Textures.Add(textureData);
                // Textures receives one entry per attached slot. A cached model used for two
                // slots, such as the same file used as both roughness and metallic, therefore
                // appears in Textures twice, once per slot, while each slot gets its own reference
                // to the same Guid.
                dsPbrMat.SetTextureRefId(newTexOps.ParameterName, textureData.Guid);
                // Each entry added here is one of the values CompareTextureOperationsList later
                // checks when setting LinkTiling.
                dsPbrMatData.TextureOperationsList.Add(newTexOps);
            }
        }

        /// <summary>
        /// Returns true when the list is null or empty, or when every entry has the same tiling,
        /// shift and rotation as the first entry. For example, two maps tiled 2 by 2 give true. If
        /// one of them was flipped, its TileT became -2 with ShiftT 1, so the result is false.
        /// Since each entry is checked against the same first entry, the order in which slots were
        /// added does not change the result.
        /// </summary>
        private bool CompareTextureOperationsList(IInventoryMaterialDataModel inventoryDataModel)
        {
            if (inventoryDataModel.TextureOperationsList == null || inventoryDataModel.TextureOperationsList.Count == 0)
            {
                return true;
            }

            var firstItem = inventoryDataModel.TextureOperationsList[0];

            // The first entry is compared with itself too, which always passes, so a single-entry
            // list gives true.
            foreach (var item in inventoryDataModel.TextureOperationsList)
            {
                if (!AreTextureOperationsEqual(firstItem, item))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compares exactly five fields with ==, so values must match exactly: a TileS of 1 and one
        /// of 1.0001 count as different. ParameterName is not compared, which is why entries for
        /// different slots can still count as equal.
        /// </summary>
        private bool AreTextureOperationsEqual(TextureOperations a, TextureOperations b)
        {
            return a.TileS == b.TileS &&
                   a.TileT == b.TileT &&
                   a.ShiftS == b.ShiftS &&
                   a.ShiftT == b.ShiftT &&
                   a.Rotation == b.Rotation;
        }

        /// <summary>
        /// Looks up the cache on textureBuilder using a key built from the texture's Source Uri and
        /// the requested usage. The key holds only these two values, so two TextureData objects
        /// with the same Source share one entry even if their other settings differ. Returns null
        /// on a miss.
        /// </summary>
        public InventoryTextureDataModel GetCachedTextureSource(TextureData textureData, TextureUsage textureUsage)
        {
            if (!textureBuilder.TextureSourceCache.TryGetValue(new Tuple<Uri, TextureUsage>(textureData.Source, textureUsage), out var cachedTexture))
            {
                return null;
            }

            return cachedTexture;
        }

        /// <summary>
        /// Uses the same Source and usage key as GetCachedTextureSource.
        /// RetrieveOrCreateTextureDataModel calls it only after a lookup has missed.
        /// </summary>
        public void AddToTextureSourceCache(TextureData textureData, TextureUsage textureUsage, InventoryTextureDataModel texture)
        {
            textureBuilder.TextureSourceCache.Add(new Tuple<Uri, TextureUsage>(textureData.Source, textureUsage), texture);
        }

        /// <summary>
        /// Returns one texture data model per Source and TextureUsage pair, creating it on first
        /// request. For example, one file used as Color for albedo and as Bump for normal yields
        /// two distinct models, while the same file used as Color in two materials yields one
        /// shared model. Returns null when there is no texture data or no Source.
        /// </summary>
        public IInventoryTextureDataModel RetrieveOrCreateTextureDataModel(DataModelSet dataModelSet, TextureData textureData, TextureUsage textureUsage)
        {
            if (textureData == null || textureData.Source == null)
            {
                return null;
            }

            var cachedTexture = GetCachedTextureSource(textureData, textureUsage);

            // A cache hit returns early. A texture is therefore added to a DataModelSet only on
            // the call that created it, not on later calls that reuse it, even when those calls
            // pass a different set.
            if (cachedTexture != null)
            {
                return cachedTexture;
            }

            //Create the new TextureDataModel.
            var newTextureDataModel = textureBuilder.BuildTexture(textureData, textureUsage);

            // Add to map for faster lookup
            AddToTextureSourceCache(textureData, textureUsage, newTextureDataModel);

            //Add the new TextureDataModel to the DataModelSet.
            dataModelSet?.InventoryTextures.Add(newTextureDataModel);

            return newTextureDataModel;
        }

        /// <summary>
        /// Anisotropic records become a "metal" material. Four slots can be filled: diffuse to
        /// albedo, roughness (with Metallic usage), transparency to cutoutOpacity, and bump to
        /// normal. The Material is assigned after the texture step, and LinkTiling last, so that it
        /// sees every operations entry added above.
        /// </summary>
        private void ConvertAnisotropicMaterialData(AnimatablePropertyDictionaries propertyDictionaries, DataModelWithAnimations<InventoryMaterialDataModel> dataModelWithAnimation, AnisotropicMaterialData materialData, DataModelSet dataModelSet, bool ignoreTextures)
        {
            // Created with its defaults already copied into the parameters, so registration and
            // textures below overwrite values and do not fill an empty material.
            var dsPbrMat = GetDsPbrMaterial("metal");

            //Store the properties in a dictionary for processing later.
            MaterialDataRegistrar.RegisterProperties(propertyDictionaries, materialData, dsPbrMat);

            if (!ignoreTextures)
            {
                //Assign the Diffuse texture to the DsPbrMaterial
                AssignTexturetoMaterial("albedo", dataModelWithAnimation.DataModel.DiffuseTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.DiffuseTextureData, TextureUsage.Color);

                //Assign the Roughness texture to the DsPbrMaterial.
                AssignTexturetoMaterial("roughness", dataModelWithAnimation.DataModel.RoughnessTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.RoughnessTextureData, TextureUsage.Metallic);

                //Assign the Transparency texture to the DsPbrMaterial.
                AssignTexturetoMaterial("cutoutOpacity", dataModelWithAnimation.DataModel.TransparencyTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.TransparencyTextureData, TextureUsage.Color);

                //Assign the Bump texture to the DsPbrMaterial.
                AssignTexturetoMaterial("normal", dataModelWithAnimation.DataModel.BumpTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.BumpTextureData, TextureUsage.Bump);
            }

            //Assign the DsPbrMaterial to the DataModel.
            dataModelWithAnimation.DataModel.Material = dsPbrMat;

            // Computed only after every texture has been attached. Moving it above the texture
            // block would compare an incomplete list. With ignoreTextures true, this method adds
            // no entries to the list.
            var linkTiling = CompareTextureOperationsList(dataModelWithAnimation.DataModel);
            dataModelWithAnimation.DataModel.LinkTiling = linkTiling;
        }

        /// <summary>
        /// Color records become an "emissive" material. The diffuse map feeds emissionColor and not
        /// albedo, and there are no roughness or metallic slots, so at most three textures are
        /// attached.
        /// </summary>
        private void ConvertColorMaterialData(AnimatablePropertyDictionaries propertyDictionaries, DataModelWithAnimations<InventoryMaterialDataModel> dataModelWithAnimation, ColorMaterialData materialData, DataModelSet dataModelSet, bool ignoreTextures)
        {
            var dsPbrMat = GetDsPbrMaterial("emissive");

            //Store the properties in a dictionary for processing later.
            MaterialDataRegistrar.RegisterProperties(propertyDictionaries, materialData, dsPbrMat);

            if (!ignoreTextures)
            {
                //Assign the Diffuse texture to the DsPbrMaterial
                AssignTexturetoMaterial("emissionColor", dataModelWithAnimation.DataModel.DiffuseTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.DiffuseTextureData, TextureUsage.Color);

                //Assign the Transparency texture to the DsPbrMaterial.
                AssignTexturetoMaterial("cutoutOpacity", dataModelWithAnimation.DataModel.TransparencyTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.TransparencyTextureData, TextureUsage.Color);

                //Assign the Bump texture to the DsPbrMaterial.
                AssignTexturetoMaterial("normal", dataModelWithAnimation.DataModel.BumpTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.BumpTextureData, TextureUsage.Bump);
            }

            //Assign the DsPbrMaterial to the DataModel.
            dataModelWithAnimation.DataModel.Material = dsPbrMat;

            // Like all DsPbr conversions, LinkTiling reflects only the entries this call added,
            // since the data model was created fresh in BuildMaterialWithAnimations.
            var linkTiling = CompareTextureOperationsList(dataModelWithAnimation.DataModel);
            dataModelWithAnimation.DataModel.LinkTiling = linkTiling;
        }

        /// <summary>
        /// Built exactly like a Color record: an "emissive" subtype with diffuse to emissionColor,
        /// plus cutoutOpacity and normal. Only the property registration differs, through the
        /// overload picked for EmissiveMaterialData.
        /// </summary>
        private void ConvertEmissiveMaterialData(AnimatablePropertyDictionaries propertyDictionaries, DataModelWithAnimations<InventoryMaterialDataModel> dataModelWithAnimation, EmissiveMaterialData materialData, DataModelSet dataModelSet, bool ignoreTextures)
        {
            // The subtype string selects both MaterialSubType and the definition info looked up in
            // GetDsPbrMaterial.
            var dsPbrMat = GetDsPbrMaterial("emissive");

            //Store the properties in a dictionary for processing later.
            MaterialDataRegistrar.RegisterProperties(propertyDictionaries, materialData, dsPbrMat);

            if (!ignoreTextures)
            {
                //Assign the Diffuse texture to the DsPbrMaterial
                AssignTexturetoMaterial("emissionColor", dataModelWithAnimation.DataModel.DiffuseTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.DiffuseTextureData, TextureUsage.Color);

                //Assign the Transparency texture to the DsPbrMaterial.
                AssignTexturetoMaterial("cutoutOpacity", dataModelWithAnimation.DataModel.TransparencyTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.TransparencyTextureData, TextureUsage.Color);

                //Assign the Bump texture to the DsPbrMaterial.
                AssignTexturetoMaterial("normal", dataModelWithAnimation.DataModel.BumpTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.BumpTextureData, TextureUsage.Bump);
            }
            
            //Assign the DsPbrMaterial to the DataModel.
            dataModelWithAnimation.DataModel.Material = dsPbrMat;

            var linkTiling = CompareTextureOperationsList(dataModelWithAnimation.DataModel);
            dataModelWithAnimation.DataModel.LinkTiling = linkTiling;
        }

        /// <summary>
        /// Generic records become a "generic" material and fill the most fixed slots of the
        /// hard-coded types: albedo, specularTint, roughness, metallic, cutoutOpacity and normal.
        /// </summary>
        private void ConvertGenericMaterialData(AnimatablePropertyDictionaries propertyDictionaries, DataModelWithAnimations<InventoryMaterialDataModel> dataModelWithAnimation, GenericMaterialData materialData, DataModelSet dataModelSet, bool ignoreTextures)
        {
            var dsPbrMat = GetDsPbrMaterial("generic");

            //Store the properties in a dictionary for processing later.
            MaterialDataRegistrar.RegisterProperties(propertyDictionaries, materialData, dsPbrMat);

            if (!ignoreTextures)
            {
                //Assign the Diffuse texture to the DsPbrMaterial
                AssignTexturetoMaterial("albedo", dataModelWithAnimation.DataModel.DiffuseTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.DiffuseTextureData, TextureUsage.Color);
                // The specular map goes to specularTint with Color usage, unlike the DsPBR
                // conversion, which uses the "specular" slot.
                AssignTexturetoMaterial("specularTint", dataModelWithAnimation.DataModel.SpecularTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.SpecularTextureData, TextureUsage.Color);
                // Roughness and metallic both use Metallic usage, so one file used for both shares
                // one cached texture model.
                AssignTexturetoMaterial("roughness", dataModelWithAnimation.DataModel.RoughnessTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.RoughnessTextureData, TextureUsage.Metallic);
                AssignTexturetoMaterial("metallic", dataModelWithAnimation.DataModel.MetallicTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.MetallicTextureData, TextureUsage.Metallic);
                AssignTexturetoMaterial("cutoutOpacity", dataModelWithAnimation.DataModel.TransparencyTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.TransparencyTextureData, TextureUsage.Color);

                //Assign the Bump texture to the DsPbrMaterial.
                AssignTexturetoMaterial("normal", dataModelWithAnimation.DataModel.BumpTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.BumpTextureData, TextureUsage.Bump);
            }

            //Assign the DsPbrMaterial to the DataModel.
            dataModelWithAnimation.DataModel.Material = dsPbrMat;

            // Six possible entries make a mismatch more likely here; any one entry that is flipped
            // or tiled differently sets LinkTiling to false.
            var linkTiling = CompareTextureOperationsList(dataModelWithAnimation.DataModel);
            dataModelWithAnimation.DataModel.LinkTiling = linkTiling;
        }

        /// <summary>
        /// Glass records become a "glass" material with up to four textures: albedo, roughness,
        /// cutoutOpacity and normal.
        /// </summary>
        private void ConvertGlassMaterialData(AnimatablePropertyDictionaries propertyDictionaries, DataModelWithAnimations<InventoryMaterialDataModel> dataModelWithAnimation, GlassMaterialData materialData, DataModelSet dataModelSet, bool ignoreTextures)
        {
            // The same subtype is used for thin-film records, so the two share one material
            // definition.
            var dsPbrMat = GetDsPbrMaterial("glass");

            //Store the properties in a dictionary for processing later.
            MaterialDataRegistrar.RegisterProperties(propertyDictionaries, materialData, dsPbrMat);

            if (!ignoreTextures)
            {
                //Assign the Diffuse texture to the DsPbrMaterial
                AssignTexturetoMaterial("albedo", dataModelWithAnimation.DataModel.DiffuseTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.DiffuseTextureData, TextureUsage.Color);

                //Assign the Roughness texture to the DsPbrMaterial.
                AssignTexturetoMaterial("roughness", dataModelWithAnimation.DataModel.RoughnessTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.RoughnessTextureData, TextureUsage.Metallic);

                //Assign the Transparency texture to the DsPbrMaterial.
                AssignTexturetoMaterial("cutoutOpacity", dataModelWithAnimation.DataModel.TransparencyTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.TransparencyTextureData, TextureUsage.Color);

                //Assign the Bump texture to the DsPbrMaterial.
                AssignTexturetoMaterial("normal", dataModelWithAnimation.DataModel.BumpTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.BumpTextureData, TextureUsage.Bump);
            }

            //Assign the DsPbrMaterial to the DataModel.
            dataModelWithAnimation.DataModel.Material = dsPbrMat;

            var linkTiling = CompareTextureOperationsList(dataModelWithAnimation.DataModel);
            dataModelWithAnimation.DataModel.LinkTiling = linkTiling;
        }

        /// <summary>
        /// Lambert records become a "basic" material. Five slots can be filled: albedo, metallic,
        /// roughness, cutoutOpacity and normal. The same layout is shared by the Matte, Phong and
        /// XRay conversions.
        /// </summary>
        private void ConvertLambertMaterialData(AnimatablePropertyDictionaries propertyDictionaries, DataModelWithAnimations<InventoryMaterialDataModel> dataModelWithAnimation, LambertMaterialData materialData, DataModelSet dataModelSet, bool ignoreTextures)
        {
            var dsPbrMat = GetDsPbrMaterial("basic");

            //Store the properties in a dictionary for processing later.
            MaterialDataRegistrar.RegisterProperties(propertyDictionaries, materialData, dsPbrMat);

            if (!ignoreTextures)
            {
                //Assign the Diffuse texture to the DsPbrMaterial
                AssignTexturetoMaterial("albedo", dataModelWithAnimation.DataModel.DiffuseTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.DiffuseTextureData, TextureUsage.Color);

                //Assign the Metallic texture to the DsPbrMaterial.
                AssignTexturetoMaterial("metallic", dataModelWithAnimation.DataModel.MetallicTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.MetallicTextureData, TextureUsage.Metallic);

                //Assign the Roughness texture to the DsPbrMaterial.
                AssignTexturetoMaterial("roughness", dataModelWithAnimation.DataModel.RoughnessTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.RoughnessTextureData, TextureUsage.Metallic);

                //Assign the Transparency texture to the DsPbrMaterial.
                AssignTexturetoMaterial("cutoutOpacity", dataModelWithAnimation.DataModel.TransparencyTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.TransparencyTextureData, TextureUsage.Color);

                //Assign the Bump texture to the DsPbrMaterial.
                AssignTexturetoMaterial("normal", dataModelWithAnimation.DataModel.BumpTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.BumpTextureData, TextureUsage.Bump);
            }

            //Assign the DsPbrMaterial to the DataModel.
            dataModelWithAnimation.DataModel.Material = dsPbrMat;

            var linkTiling = CompareTextureOperationsList(dataModelWithAnimation.DataModel);
            dataModelWithAnimation.DataModel.LinkTiling = linkTiling;
        }

        /// <summary>
        /// Same "basic" layout as the Lambert conversion; only the record type, and so the
        /// registration overload, differs.
        /// </summary>
        private void ConvertMatteMaterialData(AnimatablePropertyDictionaries propertyDictionaries, DataModelWithAnimations<InventoryMaterialDataModel> dataModelWithAnimation, MatteMaterialData materialData, DataModelSet dataModelSet, bool ignoreTextures)
        {
            var dsPbrMat = GetDsPbrMaterial("basic");

            //Store the properties in a dictionary for processing later.
            MaterialDataRegistrar.RegisterProperties(propertyDictionaries, materialData, dsPbrMat);

            if (!ignoreTextures)
            {
                //Assign the Diffuse texture to the DsPbrMaterial
                AssignTexturetoMaterial("albedo", dataModelWithAnimation.DataModel.DiffuseTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.DiffuseTextureData, TextureUsage.Color);

                //Assign the Metallic texture to the DsPbrMaterial.
                AssignTexturetoMaterial("metallic", dataModelWithAnimation.DataModel.MetallicTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.MetallicTextureData, TextureUsage.Metallic);

                //Assign the Roughness texture to the DsPbrMaterial.
                AssignTexturetoMaterial("roughness", dataModelWithAnimation.DataModel.RoughnessTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.RoughnessTextureData, TextureUsage.Metallic);

                //Assign the Transparency texture to the DsPbrMaterial.
                AssignTexturetoMaterial("cutoutOpacity", dataModelWithAnimation.DataModel.TransparencyTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.TransparencyTextureData, TextureUsage.Color);

                //Assign the Bump texture to the DsPbrMaterial.
                AssignTexturetoMaterial("normal", dataModelWithAnimation.DataModel.BumpTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.BumpTextureData, TextureUsage.Bump);
            }

            //Assign the DsPbrMaterial to the DataModel.
            dataModelWithAnimation.DataModel.Material = dsPbrMat;

            var linkTiling = CompareTextureOperationsList(dataModelWithAnimation.DataModel);
            dataModelWithAnimation.DataModel.LinkTiling = linkTiling;
        }

        /// <summary>
        /// Metallic paint records become a "carpaint" material. The bump map goes to
        /// clearcoatNormal, not normal, so it shapes the clear-coat layer. Albedo, roughness and
        /// cutoutOpacity are filled as in the other types.
        /// </summary>
        private void ConvertMetallicPaintMaterialData(AnimatablePropertyDictionaries propertyDictionaries, DataModelWithAnimations<InventoryMaterialDataModel> dataModelWithAnimation, MetallicPaintMaterialData materialData, DataModelSet dataModelSet, bool ignoreTextures)
        {
            var dsPbrMat = GetDsPbrMaterial("carpaint");

            //Store the properties in a dictionary for processing later.
            MaterialDataRegistrar.RegisterProperties(propertyDictionaries, materialData, dsPbrMat);

            if (!ignoreTextures)
            {
                //Assign the Diffuse texture to the DsPbrMaterial
                AssignTexturetoMaterial("albedo", dataModelWithAnimation.DataModel.DiffuseTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.DiffuseTextureData, TextureUsage.Color);

                //Assign the Roughness texture to the DsPbrMaterial.
                AssignTexturetoMaterial("roughness", dataModelWithAnimation.DataModel.RoughnessTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.RoughnessTextureData, TextureUsage.Metallic);

                //Assign the Transparency texture to the DsPbrMaterial.
                AssignTexturetoMaterial("cutoutOpacity", dataModelWithAnimation.DataModel.TransparencyTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.TransparencyTextureData, TextureUsage.Color);

                //Assign the Bump texture to the DsPbrMaterial.
                AssignTexturetoMaterial("clearcoatNormal", dataModelWithAnimation.DataModel.BumpTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.BumpTextureData, TextureUsage.Bump);
            }

            //Assign the DsPbrMaterial to the DataModel.
            dataModelWithAnimation.DataModel.Material = dsPbrMat;

            // As elsewhere, the clearcoatNormal entry takes part in the tiling comparison like any
            // other slot.
            var linkTiling = CompareTextureOperationsList(dataModelWithAnimation.DataModel);
            dataModelWithAnimation.DataModel.LinkTiling = linkTiling;
        }

        /// <summary>
        /// Metal records become a "metal" material with albedo, roughness, cutoutOpacity and
        /// normal. There is no metallic map slot even though the subtype is metal.
        /// </summary>
        private void ConvertMetalMaterialData(AnimatablePropertyDictionaries propertyDictionaries, DataModelWithAnimations<InventoryMaterialDataModel> dataModelWithAnimation, MetalMaterialData materialData, DataModelSet dataModelSet, bool ignoreTextures)
        {
            var dsPbrMat = GetDsPbrMaterial("metal");

            //Store the properties in a dictionary for processing later.
            MaterialDataRegistrar.RegisterProperties(propertyDictionaries, materialData, dsPbrMat);

            if (!ignoreTextures)
            {
                //Assign the Diffuse texture to the DsPbrMaterial
                AssignTexturetoMaterial("albedo", dataModelWithAnimation.DataModel.DiffuseTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.DiffuseTextureData, TextureUsage.Color);

                //Assign the Roughness texture to the DsPbrMaterial.
                AssignTexturetoMaterial("roughness", dataModelWithAnimation.DataModel.RoughnessTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.RoughnessTextureData, TextureUsage.Metallic);

                //Assign the Transparency texture to the DsPbrMaterial.
                AssignTexturetoMaterial("cutoutOpacity", dataModelWithAnimation.DataModel.TransparencyTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.TransparencyTextureData, TextureUsage.Color);

                //Assign the bump texture to the DsPbrMaterial.
                AssignTexturetoMaterial("normal", dataModelWithAnimation.DataModel.BumpTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.BumpTextureData, TextureUsage.Bump);
            }

            //Assign the DsPbrMaterial to the DataModel.
            dataModelWithAnimation.DataModel.Material = dsPbrMat;

            var linkTiling = CompareTextureOperationsList(dataModelWithAnimation.DataModel);
            dataModelWithAnimation.DataModel.LinkTiling = linkTiling;
        }

        /// <summary>
        /// Paint records share the "carpaint" layout of metallic paint, including the bump map
        /// going to clearcoatNormal.
        /// </summary>
        private void ConvertPaintMaterialData(AnimatablePropertyDictionaries propertyDictionaries, DataModelWithAnimations<InventoryMaterialDataModel> dataModelWithAnimation, PaintMaterialData materialData, DataModelSet dataModelSet, bool ignoreTextures)
        {
            var dsPbrMat = GetDsPbrMaterial("carpaint");

            //Store the properties in a dictionary for processing later.
            MaterialDataRegistrar.RegisterProperties(propertyDictionaries, materialData, dsPbrMat);

            if (!ignoreTextures)
            {
                //Assign the Diffuse texture to the DsPbrMaterial
                AssignTexturetoMaterial("albedo", dataModelWithAnimation.DataModel.DiffuseTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.DiffuseTextureData, TextureUsage.Color);

                //Assign the Roughness texture to the DsPbrMaterial.
                AssignTexturetoMaterial("roughness", dataModelWithAnimation.DataModel.RoughnessTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.RoughnessTextureData, TextureUsage.Metallic);

                //Assign the Transparency texture to the DsPbrMaterial.
                AssignTexturetoMaterial("cutoutOpacity", dataModelWithAnimation.DataModel.TransparencyTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.TransparencyTextureData, TextureUsage.Color);

                //Assign the Bump texture to the DsPbrMaterial.
                AssignTexturetoMaterial("clearcoatNormal", dataModelWithAnimation.DataModel.BumpTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.BumpTextureData, TextureUsage.Bump);
            }

            //Assign the DsPbrMaterial to the DataModel.
            dataModelWithAnimation.DataModel.Material = dsPbrMat;

            var linkTiling = CompareTextureOperationsList(dataModelWithAnimation.DataModel);
            dataModelWithAnimation.DataModel.LinkTiling = linkTiling;
        }

        /// <summary>
        /// Phong records use the same five-slot "basic" layout as Lambert and Matte, with the
        /// specular data not attached to any slot.
        /// </summary>
        private void ConvertPhongMaterialData(AnimatablePropertyDictionaries propertyDictionaries, DataModelWithAnimations<InventoryMaterialDataModel> dataModelWithAnimation, PhongMaterialData materialData, DataModelSet dataModelSet, bool ignoreTextures)
        {
            var dsPbrMat = GetDsPbrMaterial("basic");

            //Store the properties in a dictionary for processing later.
            MaterialDataRegistrar.RegisterProperties(propertyDictionaries, materialData, dsPbrMat);

            if (!ignoreTextures)
            {
                //Assign the Diffuse texture to the DsPbrMaterial
                AssignTexturetoMaterial("albedo", dataModelWithAnimation.DataModel.DiffuseTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.DiffuseTextureData, TextureUsage.Color);

                //Assign the Metallic texture to the DsPbrMaterial.
                AssignTexturetoMaterial("metallic", dataModelWithAnimation.DataModel.MetallicTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.MetallicTextureData, TextureUsage.Metallic);

                //Assign the Roughness texture to the DsPbrMaterial.
                AssignTexturetoMaterial("roughness", dataModelWithAnimation.DataModel.RoughnessTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.RoughnessTextureData, TextureUsage.Metallic);

                //Assign the Transparency texture to the DsPbrMaterial.
                AssignTexturetoMaterial("cutoutOpacity", dataModelWithAnimation.DataModel.TransparencyTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.TransparencyTextureData, TextureUsage.Color);

                //Assign the Bump texture to the DsPbrMaterial.
                AssignTexturetoMaterial("normal", dataModelWithAnimation.DataModel.BumpTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.BumpTextureData, TextureUsage.Bump);
            }

            //Assign the DsPbrMaterial to the DataModel.
            dataModelWithAnimation.DataModel.Material = dsPbrMat;

            var linkTiling = CompareTextureOperationsList(dataModelWithAnimation.DataModel);
            dataModelWithAnimation.DataModel.LinkTiling = linkTiling;
        }

        /// <summary>
        /// Plastic records become a "plastic" material with albedo, roughness, cutoutOpacity and
        /// normal.
        /// </summary>
        private void ConvertPlasticMaterialData(AnimatablePropertyDictionaries propertyDictionaries, DataModelWithAnimations<InventoryMaterialDataModel> dataModelWithAnimation, PlasticMaterialData materialData, DataModelSet dataModelSet, bool ignoreTextures)
        {
            var dsPbrMat = GetDsPbrMaterial("plastic");

            //Store the properties in a dictionary for processing later.
            MaterialDataRegistrar.RegisterProperties(propertyDictionaries, materialData, dsPbrMat);

            if (!ignoreTextures)
            {
                //Assign the Diffuse texture to the DsPbrMaterial
                AssignTexturetoMaterial("albedo", dataModelWithAnimation.DataModel.DiffuseTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.DiffuseTextureData, TextureUsage.Color);

                //Assign the Roughness texture to the DsPbrMaterial.
                AssignTexturetoMaterial("roughness", dataModelWithAnimation.DataModel.RoughnessTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.RoughnessTextureData, TextureUsage.Metallic);

                //Assign the Transparency texture to the DsPbrMaterial.
                AssignTexturetoMaterial("cutoutOpacity", dataModelWithAnimation.DataModel.TransparencyTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.TransparencyTextureData, TextureUsage.Color);

                //Assign the Bump texture to the DsPbrMaterial.
                AssignTexturetoMaterial("normal", dataModelWithAnimation.DataModel.BumpTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.BumpTextureData, TextureUsage.Bump);
            }

            //Assign the DsPbrMaterial to the DataModel.
            dataModelWithAnimation.DataModel.Material = dsPbrMat;

            var linkTiling = CompareTextureOperationsList(dataModelWithAnimation.DataModel);
            dataModelWithAnimation.DataModel.LinkTiling = linkTiling;
        }

        /// <summary>
        /// XRay records also map to the five-slot "basic" layout: albedo, metallic, roughness,
        /// cutoutOpacity and normal.
        /// </summary>
        private void ConvertXRayMaterialData(AnimatablePropertyDictionaries propertyDictionaries, DataModelWithAnimations<InventoryMaterialDataModel> dataModelWithAnimation, XRayMaterialData materialData, DataModelSet dataModelSet, bool ignoreTextures)
        {
            var dsPbrMat = GetDsPbrMaterial("basic");

            //Store the properties in a dictionary for processing later.
            MaterialDataRegistrar.RegisterProperties(propertyDictionaries, materialData, dsPbrMat);

            if (!ignoreTextures)
            {
                //Assign the Diffuse texture to the DsPbrMaterial
                AssignTexturetoMaterial("albedo", dataModelWithAnimation.DataModel.DiffuseTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.DiffuseTextureData, TextureUsage.Color);

                //Assign the Metallic texture to the DsPbrMaterial.
                AssignTexturetoMaterial("metallic", dataModelWithAnimation.DataModel.MetallicTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.MetallicTextureData, TextureUsage.Metallic);

                //Assign the Roughness texture to the DsPbrMaterial.
                AssignTexturetoMaterial("roughness", dataModelWithAnimation.DataModel.RoughnessTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.RoughnessTextureData, TextureUsage.Metallic);

                //Assign the Transparency texture to the DsPbrMaterial.
                AssignTexturetoMaterial("cutoutOpacity", dataModelWithAnimation.DataModel.TransparencyTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.TransparencyTextureData, TextureUsage.Color);

                //Assign the Bump texture to the DsPbrMaterial.
                AssignTexturetoMaterial("normal", dataModelWithAnimation.DataModel.BumpTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.BumpTextureData, TextureUsage.Bump);
            }

            //Assign the DsPbrMaterial to the DataModel.
            dataModelWithAnimation.DataModel.Material = dsPbrMat;

            var linkTiling = CompareTextureOperationsList(dataModelWithAnimation.DataModel);
            dataModelWithAnimation.DataModel.LinkTiling = linkTiling;
        }

        /// <summary>
        /// Builds a GenericMdlMaterial instead of a DsPbrMaterial and registers its properties
        /// against that material. No texture step runs, so ignoreTextures and dataModelSet have no
        /// effect here, no texture operations are added, and LinkTiling is not written by this
        /// conversion.
        /// </summary>
        private void ConvertGenericMdlMaterialData(AnimatablePropertyDictionaries propertyDictionaries, DataModelWithAnimations<InventoryMaterialDataModel> dataModelWithAnimation, GenericMdlMaterialData materialData, DataModelSet dataModelSet, bool ignoreTextures)
        {
            //Create a new GenericMdlMaterial.
            var genericMdlMat = new GenericMdlMaterial();

            //Store the properties in a dictionary for processing later.
            MaterialDataRegistrar.RegisterProperties(propertyDictionaries, materialData, genericMdlMat);

            //Assign the GenericMdlMaterial to the DataModel.
            dataModelWithAnimation.DataModel.Material = genericMdlMat;
        }

        /// <summary>
        /// Subsurface records become a "plastic" material, with the same four slots as plastic:
        /// albedo, roughness, cutoutOpacity and normal.
        /// </summary>
        private void ConvertSubsurfaceMaterialData(AnimatablePropertyDictionaries propertyDictionaries, DataModelWithAnimations<InventoryMaterialDataModel> dataModelWithAnimation, SubsurfaceMaterialData materialData, DataModelSet dataModelSet, bool ignoreTextures)
        {
            var dsPbrMat = GetDsPbrMaterial("plastic");

            //Store the properties in a dictionary for processing later.
            MaterialDataRegistrar.RegisterProperties(propertyDictionaries, materialData, dsPbrMat);

            if (!ignoreTextures)
            {
                //Assign the Diffuse texture to the DsPbrMaterial
                AssignTexturetoMaterial("albedo", dataModelWithAnimation.DataModel.DiffuseTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.DiffuseTextureData, TextureUsage.Color);

                //Assign the Roughness texture to the DsPbrMaterial.
                AssignTexturetoMaterial("roughness", dataModelWithAnimation.DataModel.RoughnessTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.RoughnessTextureData, TextureUsage.Metallic);

                //Assign the Transparency texture to the DsPbrMaterial.
                AssignTexturetoMaterial("cutoutOpacity", dataModelWithAnimation.DataModel.TransparencyTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.TransparencyTextureData, TextureUsage.Color);

                //Assign the Bump texture to the DsPbrMaterial.
                AssignTexturetoMaterial("normal", dataModelWithAnimation.DataModel.BumpTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.BumpTextureData, TextureUsage.Bump);
            }

            //Assign the DsPbrMaterial to the DataModel.
            dataModelWithAnimation.DataModel.Material = dsPbrMat;

            var linkTiling = CompareTextureOperationsList(dataModelWithAnimation.DataModel);
            dataModelWithAnimation.DataModel.LinkTiling = linkTiling;
        }

        /// <summary>
        /// Thin-film records become a "glass" material. Normal is attached before cutoutOpacity
        /// here, which only changes list order; as CompareTextureOperationsList compares each entry
        /// with the first, LinkTiling is unaffected.
        /// </summary>
        private void ConvertThinFilmMaterialData(AnimatablePropertyDictionaries propertyDictionaries, DataModelWithAnimations<InventoryMaterialDataModel> dataModelWithAnimation, ThinFilmMaterialData materialData, DataModelSet dataModelSet, bool ignoreTextures)
        {
            var dsPbrMat = GetDsPbrMaterial("glass");

            //Store the properties in a dictionary for processing later.
            MaterialDataRegistrar.RegisterProperties(propertyDictionaries, materialData, dsPbrMat);

            if (!ignoreTextures)
            {
                //Assign the Diffuse texture to the DsPbrMaterial
                AssignTexturetoMaterial("albedo", dataModelWithAnimation.DataModel.DiffuseTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.DiffuseTextureData, TextureUsage.Color);

                //Assign the Roughness texture to the DsPbrMaterial.
                AssignTexturetoMaterial("roughness", dataModelWithAnimation.DataModel.RoughnessTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.RoughnessTextureData, TextureUsage.Metallic);

                //Assign the Bump texture to the DsPbrMaterial.
                AssignTexturetoMaterial("normal", dataModelWithAnimation.DataModel.BumpTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.BumpTextureData, TextureUsage.Bump);

                //Assign the Transparency texture to the DsPbrMaterial.
                AssignTexturetoMaterial("cutoutOpacity", dataModelWithAnimation.DataModel.TransparencyTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.TransparencyTextureData, TextureUsage.Color);
            }

            //Assign the DsPbrMaterial to the DataModel.
            dataModelWithAnimation.DataModel.Material = dsPbrMat;

            var linkTiling = CompareTextureOperationsList(dataModelWithAnimation.DataModel);
            dataModelWithAnimation.DataModel.LinkTiling = linkTiling;
        }

        /// <summary>
        /// The only DsPbr conversion whose subtype comes from the record. It fills up to ten slots:
        /// albedo, specular, metallic, roughness, normal, displacement, clearcoatNormal,
        /// cutoutOpacity, anisotropic, emissionColor and thinFilmThickness, minus any the gate in
        /// AssignTexturetoMaterial rejects. Displacement and clear-coat normals use Bump usage. The
        /// anisotropic, emission and thin-film thickness maps use Color usage.
        /// </summary>
        private void ConvertDsPBRMaterialData(AnimatablePropertyDictionaries propertyDictionaries, DataModelWithAnimations<InventoryMaterialDataModel> dataModelWithAnimation, DsPBRMaterialData materialData, DataModelSet dataModelSet, bool ignoreTextures)
        {
            // The record's MaterialSubType is passed straight through, so the definition info and
            // defaults follow whatever subtype string the importer supplied.
            var dsPbrMat = GetDsPbrMaterial(materialData.MaterialSubType);

            //Store the properties in a dictionary for processing later.
            MaterialDataRegistrar.RegisterProperties(propertyDictionaries, materialData, dsPbrMat);

            if (!ignoreTextures)
            {
                //Assign the Diffuse texture to the DsPbrMaterial
                AssignTexturetoMaterial("albedo", dataModelWithAnimation.DataModel.DiffuseTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.DiffuseTextureData, TextureUsage.Color);

                //Assign the Specular texture to the DsPbrMaterial
                AssignTexturetoMaterial("specular", dataModelWithAnimation.DataModel.SpecularTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.SpecularTextureData, TextureUsage.Color);

                //Assign the Metallic texture to the DsPbrMaterial.
                AssignTexturetoMaterial("metallic", dataModelWithAnimation.DataModel.MetallicTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.MetallicTextureData, TextureUsage.Metallic);

                //Assign the Roughness texture to the DsPbrMaterial.
                AssignTexturetoMaterial("roughness", dataModelWithAnimation.DataModel.RoughnessTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.RoughnessTextureData, TextureUsage.Metallic);

                //Assign the Bump texture to the DsPbrMaterial.
                AssignTexturetoMaterial("normal", dataModelWithAnimation.DataModel.BumpTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.BumpTextureData, TextureUsage.Bump);

                //Assign the Displacement/Height texture to the DsPbrMaterial.
                AssignTexturetoMaterial("displacement", dataModelWithAnimation.DataModel.DisplacementTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.DisplacementTextureData, TextureUsage.Bump);

                //Assign the ClearCoatBump texture to the DsPbrMaterial.
                AssignTexturetoMaterial("clearcoatNormal", dataModelWithAnimation.DataModel.ClearCoatNormalTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.ClearCoatNormalTextureData, TextureUsage.Bump);

                //Assign the Transparency texture to the DsPbrMaterial.
                AssignTexturetoMaterial("cutoutOpacity", dataModelWithAnimation.DataModel.TransparencyTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.TransparencyTextureData, TextureUsage.Color);

                //Assign the Anisotropic texture to the DsPbrMaterial.
                AssignTexturetoMaterial("anisotropic", dataModelWithAnimation.DataModel.AnisotropicTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.AnisotropicTextureData, TextureUsage.Color);

                //Assign the Emission texture to the DsPbrMaterial.
                AssignTexturetoMaterial("emissionColor", dataModelWithAnimation.DataModel.EmissiveMapTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.EmissionTextureData, TextureUsage.Color);

                //Assign the ThinFilmThickness texture to the DsPbrMaterial.
                AssignTexturetoMaterial("thinFilmThickness", dataModelWithAnimation.DataModel.ThinFilmThicknessTextureOperations, materialData, dataModelWithAnimation.DataModel, dsPbrMat, dataModelSet, materialData.ThinFilmThicknessTextureData, TextureUsage.Color);
            }

            //Assign the DsPbrMaterial to the DataModel.
            dataModelWithAnimation.DataModel.Material = dsPbrMat;

            // With up to ten entries, every attached map must share one tiling, shift and rotation
            // for LinkTiling to be true.
            var linkTiling = CompareTextureOperationsList(dataModelWithAnimation.DataModel);
            dataModelWithAnimation.DataModel.LinkTiling = linkTiling;
        }

        /// <summary>
        /// Creates a predefined DsPbrMaterial for the subtype, looks up its definition info, and
        /// seeds its parameters from that definition's defaults. Every DsPbr conversion starts from
        /// this, so each material is a fresh instance and never shared between calls.
        /// </summary>
        private static DsPbrMaterial GetDsPbrMaterial(string subtype)
        {
            var dsPbrMat = new DsPbrMaterial
            {
                IsPredefined = true,
                MaterialSubType = subtype,
                MaterialDefinitionInfo = DsPbrMaterialDefinitionParser.GetMaterialDefinitionInfo(subtype)
            };
            // Runs after the definition info is set, since the defaults come from that definition.
            // It runs before the material is returned, so registration and texture assignment in
            // the conversions always overwrite seeded values.
            dsPbrMat.CopyDefaultsToMaterialParameters(null);
            return dsPbrMat;
        }
    }
}
