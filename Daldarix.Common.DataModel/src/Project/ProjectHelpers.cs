/*
 * Builds a TextureSet from one inventory material by filling its per-channel map and info
 * properties. GetTexturesFromMaterial picks one of three paths by the material's runtime type. A
 * GenericMdlMaterial copies entries straight from its DistTextures dictionary. A DsPbrMaterial
 * resolves each channel by parameter name through SetGenericTexture. Any other material reads the
 * data model's dedicated map and operations properties. The last two paths end in the public
 * Set*Texturing methods, which write only their own map and info pair, keep no state of their own
 * and can also be called directly on an existing set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces.Texture;
using Daldarix.Common.Interfaces.Asset;

namespace Daldarix.Common.DataModel.Project
{
    /// <summary>
    /// This class Provides helper methods for the DataModels portion of the application.  This class should contain
    /// any helper methods that make sense to be utilized between the View/App and the BusinessLogic.  It has been
    /// structured in this manner beacuse similar operations need to be performed and instead of duplicating code, 
    /// it is much more appropriate to create these abstract shared methods.
    /// </summary>
    public class ProjectHelpers : IProjectHelpers
    {
        /// <summary>
        /// Shared by every Set*Texturing method to turn a texture data model into the asset object
        /// stored on the set; the simple-material path in GetTexturesFromMaterial never uses it.
        /// </summary>
        private readonly IAnimationAssetAccessor animationAssetAccessor;

        /// <summary>
        /// The accessor is stored without a null check, so a null one only fails later, the first
        /// time a setter's enable checks pass and it calls GetAsset.
        /// </summary>
        public ProjectHelpers(IAnimationAssetAccessor animationAssetAccessor)
        {
            this.animationAssetAccessor = animationAssetAccessor;
        }


        /// <summary>
        /// Create a Texture Set from the supplied Material in this project.  This is really used by both the Material and Geometry Operations tabs.
        /// The reason for having both tabs affect the Texture Set is so that during Geometry Operations, the user can visualize the results of 
        /// Displacement maps as well as Normal maps being applied 'globally' to the current object.
        /// </summary>
        /// <param name="inventoryMaterial">The material to create the texture set from.</param>
        /// <returns>The Texture Set containing all of the texturing information and operations to apply to this material.</returns>
        public TextureSet GetTexturesFromMaterial(IInventoryMaterialDataModel inventoryMaterial)
        {
            // A fresh set is created on every call and filled channel by channel; any channel no
            // branch assigns keeps whatever default TextureSet gives it.
            TextureSet texSet = new TextureSet();
            // A null material is not an error here: the caller still gets a usable, empty set.
            if (null == inventoryMaterial)
            {
                return texSet;
            }
            else if (inventoryMaterial.Material is GenericMdlMaterial)
            {
                // For simple materials, all of the textures are in the Textures Dictionary...
                if (inventoryMaterial.DistTextures.ContainsKey(TextureLookupType.Color))
                {
                    // In this simple-material path the dictionary value is stored as-is. No
                    // GetAsset call, no enable checks and no DiffuseInfo or other Info object is
                    // built, unlike the other two paths.
                    texSet.DiffuseSurfaceMap = inventoryMaterial.DistTextures[TextureLookupType.Color];
                }
                // Each key is tested before indexing, so a channel missing from DistTextures is
                // skipped instead of throwing KeyNotFoundException.
                if (inventoryMaterial.DistTextures.ContainsKey(TextureLookupType.Specular))
                {
                    texSet.SpecularSurfaceMap = inventoryMaterial.DistTextures[TextureLookupType.Specular];
                }
                // Only seven lookup types are read here. Displacement, clear coat, flake,
                // flip-flop, emissive, sheen and specular-amount maps are never set for a simple
                // material.
                if (inventoryMaterial.DistTextures.ContainsKey(TextureLookupType.Metallic))
                {
                    texSet.MetallicMap = inventoryMaterial.DistTextures[TextureLookupType.Metallic];
                    // Metallic and roughness are the only channels on this path whose operations
                    // are changed: texture modulation is switched off once the map is assigned.
                    texSet.MetallicOperations.EnableTextureModulation = false;
                }
                if (inventoryMaterial.DistTextures.ContainsKey(TextureLookupType.Roughness))
                {
                    texSet.RoughnessMap = inventoryMaterial.DistTextures[TextureLookupType.Roughness];
                    // Same rule as metallic: a roughness map from the dictionary is used without
                    // modulation, and the flag stays at its default when no map exists.
                    texSet.RoughnessOperations.EnableTextureModulation = false;
                }
                if (inventoryMaterial.DistTextures.ContainsKey(TextureLookupType.Alpha))
                {
                    // The Alpha lookup type feeds the transparency slot; there is no separate
                    // alpha property on the set.
                    texSet.TransparencyMap = inventoryMaterial.DistTextures[TextureLookupType.Alpha];
                }
                if (inventoryMaterial.DistTextures.ContainsKey(TextureLookupType.Bump))
                {
                    // Bump gets no extra operation changes here, unlike metallic and roughness.
                    texSet.BumpMap = inventoryMaterial.DistTextures[TextureLookupType.Bump];
                }
                if (inventoryMaterial.DistTextures.ContainsKey(TextureLookupType.Anisotropy))
                {
                    texSet.AnisotropicMap = inventoryMaterial.DistTextures[TextureLookupType.Anisotropy];
                }
            }
            else if (inventoryMaterial.Material is DsPbrMaterial)
            {
                // Each call names one DsPbrMaterial parameter and passes a lambda that forwards
                // the found texture and operations to the matching public setter. Example: a
                // material whose diffuse parameter item references a texture GUID present in
                // Textures, with an operations entry of the same name, ends up in
                // SetDiffuseTexturing. Missing either piece leaves that channel untouched.
                SetGenericTexture(DsPbrMaterial.DiffuseMapParameterName, inventoryMaterial, (tex, ops) => SetDiffuseTexturing(texSet, tex, ops));
                // Every lambda closes over the same texSet and each setter writes a different
                // property pair, so the order of these calls does not change the result.
                SetGenericTexture(DsPbrMaterial.SpecularMapParameterName, inventoryMaterial, (tex, ops) => SetSpecularTexturing(texSet, tex, ops));
                SetGenericTexture(DsPbrMaterial.MetallicMapParameterName, inventoryMaterial, (tex, ops) => SetMetallicTexturing(texSet, tex, ops));
                SetGenericTexture(DsPbrMaterial.RoughnessMapParameterName, inventoryMaterial, (tex, ops) => SetRoughnessTexturing(texSet, tex, ops));
                SetGenericTexture(DsPbrMaterial.BumpMapParameterName, inventoryMaterial, (tex, ops) => SetBumpTexturing(texSet, tex, ops));
                // Unlike the simple path, the PBR path also fills displacement, which lets
                // displacement maps show on the object too.
                SetGenericTexture(DsPbrMaterial.DisplacementMapParameterName, inventoryMaterial, (tex, ops) => SetDisplacementTexturing(texSet, tex, ops));
                SetGenericTexture(DsPbrMaterial.AnisotropicMapParameterName, inventoryMaterial, (tex, ops) => SetAnisoTexturing(texSet, tex, ops));
                // Anisotropic rotation is a separate parameter and slot from the anisotropic map
                // above; both are looked up independently.
                SetGenericTexture(DsPbrMaterial.AnisotropicRotationMapParameterName, inventoryMaterial, (tex, ops) => SetAnisoRotationTexturing(texSet, tex, ops));
                SetGenericTexture(DsPbrMaterial.ClearCoatMapParameterName, inventoryMaterial, (tex, ops) => SetClearCoatTexturing(texSet, tex, ops));
                SetGenericTexture(DsPbrMaterial.ClearCoatRoughnessMapParameterName, inventoryMaterial, (tex, ops) => SetClearCoatRoughnessTexturing(texSet, tex, ops));
                SetGenericTexture(DsPbrMaterial.ClearCoatNormalMapParameterName, inventoryMaterial, (tex, ops) => SetClearCoatNormalTexturing(texSet, tex, ops));
                // Transparency comes from its own parameter name here, while the simple path reads
                // it from the Alpha key.
                SetGenericTexture(DsPbrMaterial.TransparencyMapParameterName, inventoryMaterial, (tex, ops) => SetTransparencyTexturing(texSet, tex, ops));
                SetGenericTexture(DsPbrMaterial.FlakeColorMapParameterName, inventoryMaterial, (tex, ops) => SetFlakeColorTexturing(texSet, tex, ops));
                SetGenericTexture(DsPbrMaterial.FlakeCoverageMapParameterName, inventoryMaterial, (tex, ops) => SetFlakeCoverageTexturing(texSet, tex, ops));
                SetGenericTexture(DsPbrMaterial.FlakeRoughnessMapParameterName, inventoryMaterial, (tex, ops) => SetFlakeRoughnessTexturing(texSet, tex, ops));
                SetGenericTexture(DsPbrMaterial.FlakeSizeMapParameterName, inventoryMaterial, (tex, ops) => SetFlakeSizeTexturing(texSet, tex, ops));
                SetGenericTexture(DsPbrMaterial.FlipFlopAmountMapParameterName, inventoryMaterial, (tex, ops) => SetFlipFlopAmountTexturing(texSet, tex, ops));
                SetGenericTexture(DsPbrMaterial.FlipFlopColorMapParameterName, inventoryMaterial, (tex, ops) => SetFlipFlopColorTexturing(texSet, tex, ops));
                SetGenericTexture(DsPbrMaterial.EmissiveMapParameterName, inventoryMaterial, (tex, ops) => SetEmissiveMapTexturing(texSet, tex, ops));
                // The sheen colour parameter is routed to SetSheenMapTexturing, which fills
                // SheenMap and SheenMapInfo.
                SetGenericTexture(DsPbrMaterial.SheenColorMapParameterName, inventoryMaterial, (tex, ops) => SetSheenMapTexturing(texSet, tex, ops));
                SetGenericTexture(DsPbrMaterial.SheenRoughnessMapParameterName, inventoryMaterial, (tex, ops) => SetSheenRoughnessMapTexturing(texSet, tex, ops));
                // The specular factor parameter feeds the specular-amount slot, separate from the
                // specular map set from SpecularMapParameterName.
                SetGenericTexture(DsPbrMaterial.SpecularFactorMapParameterName, inventoryMaterial, (tex, ops) => SetSpecularAmountTexturing(texSet, tex, ops));
            }
            else
            {
                // For Enhanced materials, the textures are spread out amongst the material
                SetDiffuseTexturing(texSet, inventoryMaterial.DiffuseMap, inventoryMaterial.DiffuseTextureOperations);
                // Each line pairs one map property of the data model with its own operations
                // property; the setter decides from both whether the channel is used.
                SetSpecularTexturing(texSet, inventoryMaterial.SpecularMap, inventoryMaterial.SpecularTextureOperations);
                SetMetallicTexturing(texSet, inventoryMaterial.MetallicMap, inventoryMaterial.MetallicTextureOperations);
                SetRoughnessTexturing(texSet, inventoryMaterial.RoughnessMap, inventoryMaterial.RoughnessTextureOperations);
                // Bump and displacement are filled for any material that is neither a simple nor a
                // PBR type, so they cover the geometry-side maps too.
                SetBumpTexturing(texSet, inventoryMaterial.BumpMap, inventoryMaterial.BumpTextureOperations);
                SetDisplacementTexturing(texSet, inventoryMaterial.DisplacementMap, inventoryMaterial.DisplacementTextureOperations);
                SetAnisoTexturing(texSet, inventoryMaterial.AnisotropicMap, inventoryMaterial.AnisotropicTextureOperations);
                SetAnisoRotationTexturing(texSet, inventoryMaterial.AnisotropicRotationMap, inventoryMaterial.AnisotropicRotationTextureOperations);
                // The four flake channels are handled one by one, each with its own map and
                // operations property, and none depends on another being set.
                SetFlakeColorTexturing(texSet, inventoryMaterial.FlakeColorMap, inventoryMaterial.FlakeColorTextureOperations);
                SetFlakeCoverageTexturing(texSet, inventoryMaterial.FlakeCoverageMap, inventoryMaterial.FlakeCoverageTextureOperations);
                SetFlakeRoughnessTexturing(texSet, inventoryMaterial.FlakeRoughnessMap, inventoryMaterial.FlakeRoughnessTextureOperations);
                SetFlakeSizeTexturing(texSet, inventoryMaterial.FlakeSizeMap, inventoryMaterial.FlakeSizeTextureOperations);
                SetFlipFlopAmountTexturing(texSet, inventoryMaterial.FlipFlopAmountMap, inventoryMaterial.FlipFlopAmountTextureOperations);
                SetFlipFlopColorTexturing(texSet, inventoryMaterial.FlipFlopColorMap, inventoryMaterial.FlipFlopColorTextureOperations);
                // Transparency here comes from TransparencyMap; the Alpha dictionary key is only
                // read in the simple-material path.
                SetTransparencyTexturing(texSet, inventoryMaterial.TransparencyMap, inventoryMaterial.TransparencyTextureOperations);
                SetClearCoatTexturing(texSet, inventoryMaterial.ClearCoatMap, inventoryMaterial.ClearCoatTextureOperations);
                SetClearCoatRoughnessTexturing(texSet, inventoryMaterial.ClearCoatRoughnessMap, inventoryMaterial.ClearCoatRoughnessTextureOperations);
                SetClearCoatNormalTexturing(texSet, inventoryMaterial.ClearCoatNormalMap, inventoryMaterial.ClearCoatNormalTextureOperations);
                // Emissive, sheen, sheen roughness and specular amount close the list. Their
                // data-model properties carry "Map" in the operations name as well, e.g.
                // EmissiveMapTextureOperations.
                SetEmissiveMapTexturing(texSet, inventoryMaterial.EmissiveMap, inventoryMaterial.EmissiveMapTextureOperations);
                SetSheenMapTexturing(texSet, inventoryMaterial.SheenMap, inventoryMaterial.SheenMapTextureOperations);
                SetSheenRoughnessMapTexturing(texSet, inventoryMaterial.SheenRoughnessMap, inventoryMaterial.SheenRoughnessMapTextureOperations);
                // SpecularAmountMap maps to the specular-amount slot, matching the PBR path's
                // specular factor parameter.
                SetSpecularAmountTexturing(texSet, inventoryMaterial.SpecularAmountMap, inventoryMaterial.SpecularAmountMapTextureOperations);
            }
            // The set is returned even if no channel was filled, e.g. for a material with no
            // textures at all.
            return texSet;
        }

        /// <summary>
        /// Resolves one named channel of a PBR material and hands it to setTexture, or does nothing
        /// when any lookup fails.
        /// </summary>
        private void SetGenericTexture(string pName, IInventoryMaterialDataModel inventoryMaterial, Action<IInventoryTextureDataModel, TextureOperations> setTexture)
        {
            // FindIndex returns -1 when no operations entry has this parameter name. With
            // duplicate names the first match wins.
            var operationsIndex = inventoryMaterial.TextureOperationsList.FindIndex(t => t.ParameterName.Equals(pName));
            // The as-cast yields null when the material does not implement IGenericUserMaterial,
            // and Find yields null when no parameter item matches. In both cases the channel is
            // skipped below.
            var paramItem = (inventoryMaterial.Material as IGenericUserMaterial)?.MaterialParameterItemList.Find(p => p.ParameterName.Equals(pName));
            // Both the operations entry and the parameter item must exist; having only one of them
            // is treated the same as having neither.
            if (operationsIndex != -1 && paramItem != null)
            {
                // The parameter item only holds a texture GUID, so the actual texture data model
                // is found in the material's Textures list. The first texture with that GUID is
                // used.
                var tex = inventoryMaterial.Textures.FirstOrDefault(t => t.Guid == paramItem.TextureReferenceGuid);
                // A GUID that matches no texture in the list, for example a stale reference,
                // silently skips the channel.
                if (tex != null)
                {
                    // The operations are read by the index found earlier, so they belong to the
                    // same parameter name as the texture.
                    var operations = inventoryMaterial.TextureOperationsList[operationsIndex];
                    // The null-conditional call makes a null callback a no-op.
                    setTexture?.Invoke(tex, operations);
                }
            }
        }

        /// <summary>
        /// Fills the specular slot only when the texture exists and texturing is enabled both on
        /// the texture itself and in the operations passed for this channel. specOps is
        /// dereferenced whenever spec is non-null, so callers must supply it then. When the checks
        /// fail, SpecularSurfaceMap and SpecularInfo keep their previous values rather than being
        /// cleared.
        /// </summary>
        public void SetSpecularTexturing(TextureSet textureSet, IInventoryTextureDataModel spec, TextureOperations specOps)
        {
            if (null != spec && specOps.EnableTexturing && spec.TextureOperations.EnableTexturing)
            {
                // The as-cast stores null instead of throwing when the accessor returns something
                // that is not an ITextureWrapper; SpecularInfo is still built in that case.
                textureSet.SpecularSurfaceMap = animationAssetAccessor.GetAsset(spec) as ITextureWrapper;
                // The settings are cloned so the set does not share the texture's TextureSettings
                // instance. The operations are the texture's own combined with the channel's, in
                // that argument order.
                textureSet.SpecularInfo = new TextureConstructionInfo()
                {
                    TextureSettings = (TextureSettings)spec.TextureSettings.Clone(),
                    TextureOperations = TextureOperations.CombineTextureOperations(spec.TextureOperations, specOps)
                };
            }
        }

        /// <summary>
        /// Same gate and pattern as the specular map, but it writes SpecularAmountMap and
        /// SpecularAmountMapInfo, the slot fed by the specular factor or specular amount map.
        /// </summary>
        public void SetSpecularAmountTexturing(TextureSet textureSet, IInventoryTextureDataModel specAmount, TextureOperations specAmountOps)
        {
            if (null != specAmount && specAmountOps.EnableTexturing && specAmount.TextureOperations.EnableTexturing)
            {
                textureSet.SpecularAmountMap = animationAssetAccessor.GetAsset(specAmount) as ITextureWrapper;
                textureSet.SpecularAmountMapInfo = new TextureConstructionInfo()
                {
                    TextureSettings = (TextureSettings)specAmount.TextureSettings.Clone(),
                    TextureOperations = TextureOperations.CombineTextureOperations(specAmount.TextureOperations, specAmountOps)
                };
            }
        }

        /// <summary>
        /// Unlike the simple-material path, this setter does not touch EnableTextureModulation;
        /// modulation comes only from the combined operations.
        /// </summary>
        public void SetMetallicTexturing(TextureSet textureSet, IInventoryTextureDataModel metallic, TextureOperations metallicOps)
        {
            if (null != metallic && metallicOps.EnableTexturing && metallic.TextureOperations.EnableTexturing)
            {
                // Map and info are assigned together, so after a successful call MetallicInfo
                // always describes the same texture as MetallicMap.
                textureSet.MetallicMap = animationAssetAccessor.GetAsset(metallic) as ITextureWrapper;
                textureSet.MetallicInfo = new TextureConstructionInfo()
                {
                    TextureSettings = (TextureSettings)metallic.TextureSettings.Clone(),
                    TextureOperations = TextureOperations.CombineTextureOperations(metallic.TextureOperations, metallicOps)
                };
            }
        }

        /// <summary>
        /// A roughness texture disabled on either side leaves the slot as it was. A set first
        /// filled through this path and then passed again keeps the old map in that case.
        /// </summary>
        public void SetRoughnessTexturing(TextureSet textureSet, IInventoryTextureDataModel roughness, TextureOperations roughnessOps)
        {
            if (null != roughness && roughnessOps.EnableTexturing && roughness.TextureOperations.EnableTexturing)
            {
                textureSet.RoughnessMap = animationAssetAccessor.GetAsset(roughness) as ITextureWrapper;
                textureSet.RoughnessInfo = new TextureConstructionInfo()
                {
                    TextureSettings = (TextureSettings)roughness.TextureSettings.Clone(),
                    TextureOperations = TextureOperations.CombineTextureOperations(roughness.TextureOperations, roughnessOps)
                };
            }
        }

        /// <summary>
        /// Fills DiffuseSurfaceMap and DiffuseInfo. The diffuse channel is gated by the same two
        /// enable flags as every other channel.
        /// </summary>
        public void SetDiffuseTexturing(TextureSet textureSet, IInventoryTextureDataModel diff, TextureOperations diffOps)
        {
            if (null != diff && diffOps.EnableTexturing && diff.TextureOperations.EnableTexturing)
            {
                textureSet.DiffuseSurfaceMap = animationAssetAccessor.GetAsset(diff) as ITextureWrapper;
                textureSet.DiffuseInfo = new TextureConstructionInfo()
                {
                    TextureSettings = (TextureSettings)diff.TextureSettings.Clone(),
                    TextureOperations = TextureOperations.CombineTextureOperations(diff.TextureOperations, diffOps)
                };
            }
        }

        /// <summary>
        /// Bump-map variant of the shared pattern; it writes BumpMap and BumpInfo only.
        /// </summary>
        public void SetBumpTexturing(TextureSet textureSet, IInventoryTextureDataModel bump, TextureOperations bumpOps)
        {
            if (null != bump && bumpOps.EnableTexturing && bump.TextureOperations.EnableTexturing)
            {
                textureSet.BumpMap = animationAssetAccessor.GetAsset(bump) as ITextureWrapper;
                textureSet.BumpInfo = new TextureConstructionInfo()
                {
                    TextureSettings = (TextureSettings)bump.TextureSettings.Clone(),
                    TextureOperations = TextureOperations.CombineTextureOperations(bump.TextureOperations, bumpOps)
                };
            }
        }

        /// <summary>
        /// Writes DisplacementMap and DisplacementInfo. Both the PBR path and the data-model path
        /// call it, but the simple-material path does not.
        /// </summary>
        public void SetDisplacementTexturing(TextureSet textureSet, IInventoryTextureDataModel displace, TextureOperations displaceOps)
        {
            if (null != displace && displaceOps.EnableTexturing && displace.TextureOperations.EnableTexturing)
            {
                textureSet.DisplacementMap = animationAssetAccessor.GetAsset(displace) as ITextureWrapper;
                textureSet.DisplacementInfo = new TextureConstructionInfo()
                {
                    TextureSettings = (TextureSettings)displace.TextureSettings.Clone(),
                    TextureOperations = TextureOperations.CombineTextureOperations(displace.TextureOperations, displaceOps)
                };
            }
        }

        /// <summary>
        /// Writes TransparencyMap and TransparencyInfo. In the simple path TransparencyMap comes
        /// from the Alpha key with no info, while this setter always builds the info alongside the
        /// map.
        /// </summary>
        public void SetTransparencyTexturing(TextureSet textureSet, IInventoryTextureDataModel trans, TextureOperations transOps)
        {
            if (null != trans && transOps.EnableTexturing && trans.TextureOperations.EnableTexturing)
            {
                textureSet.TransparencyMap = animationAssetAccessor.GetAsset(trans) as ITextureWrapper;
                textureSet.TransparencyInfo = new TextureConstructionInfo()
                {
                    TextureSettings = (TextureSettings)trans.TextureSettings.Clone(),
                    TextureOperations = TextureOperations.CombineTextureOperations(trans.TextureOperations, transOps)
                };
            }
        }

        /// <summary>
        /// Writes AnisotropicMap and AnisotropicInfo; the rotation map is handled separately by
        /// SetAnisoRotationTexturing.
        /// </summary>
        public void SetAnisoTexturing(TextureSet textureSet, IInventoryTextureDataModel aniso, TextureOperations anisoOps)
        {
            if (null != aniso && anisoOps.EnableTexturing && aniso.TextureOperations.EnableTexturing)
            {
                textureSet.AnisotropicMap = animationAssetAccessor.GetAsset(aniso) as ITextureWrapper;
                textureSet.AnisotropicInfo = new TextureConstructionInfo()
                {
                    TextureSettings = (TextureSettings)aniso.TextureSettings.Clone(),
                    TextureOperations = TextureOperations.CombineTextureOperations(aniso.TextureOperations, anisoOps)
                };
            }
        }

        /// <summary>
        /// Writes AnisotropicRotationMap and AnisotropicRotationInfo, independent of whether the
        /// anisotropic map itself was set.
        /// </summary>
        public void SetAnisoRotationTexturing(TextureSet textureSet, IInventoryTextureDataModel anisorotation, TextureOperations anisoRotationOps)
        {
            if (null != anisorotation && anisoRotationOps.EnableTexturing && anisorotation.TextureOperations.EnableTexturing)
            {
                textureSet.AnisotropicRotationMap = animationAssetAccessor.GetAsset(anisorotation) as ITextureWrapper;
                textureSet.AnisotropicRotationInfo = new TextureConstructionInfo()
                {
                    TextureSettings = (TextureSettings)anisorotation.TextureSettings.Clone(),
                    TextureOperations = TextureOperations.CombineTextureOperations(anisorotation.TextureOperations, anisoRotationOps)
                };
            }
        }

        /// <summary>
        /// First of four flake setters; this one writes FlakeColorMap and FlakeColorInfo.
        /// </summary>
        public void SetFlakeColorTexturing(TextureSet textureSet, IInventoryTextureDataModel flakeColor, TextureOperations flakeColorOps)
        {
            if (null != flakeColor && flakeColorOps.EnableTexturing && flakeColor.TextureOperations.EnableTexturing)
            {
                textureSet.FlakeColorMap = animationAssetAccessor.GetAsset(flakeColor) as ITextureWrapper;
                textureSet.FlakeColorInfo = new TextureConstructionInfo()
                {
                    TextureSettings = (TextureSettings)flakeColor.TextureSettings.Clone(),
                    TextureOperations = TextureOperations.CombineTextureOperations(flakeColor.TextureOperations, flakeColorOps)
                };
            }
        }

        /// <summary>
        /// Writes FlakeCoverageMap and FlakeCoverageInfo under the same two-flag gate.
        /// </summary>
        public void SetFlakeCoverageTexturing(TextureSet textureSet, IInventoryTextureDataModel flakeCoverage, TextureOperations flakeCoverageOps)
        {
            if (null != flakeCoverage && flakeCoverageOps.EnableTexturing && flakeCoverage.TextureOperations.EnableTexturing)
            {
                textureSet.FlakeCoverageMap = animationAssetAccessor.GetAsset(flakeCoverage) as ITextureWrapper;
                textureSet.FlakeCoverageInfo = new TextureConstructionInfo()
                {
                    TextureSettings = (TextureSettings)flakeCoverage.TextureSettings.Clone(),
                    TextureOperations = TextureOperations.CombineTextureOperations(flakeCoverage.TextureOperations, flakeCoverageOps)
                };
            }
        }

        /// <summary>
        /// Writes FlakeRoughnessMap and FlakeRoughnessInfo; it is unrelated to the base
        /// RoughnessMap slot.
        /// </summary>
        public void SetFlakeRoughnessTexturing(TextureSet textureSet, IInventoryTextureDataModel flakeRoughness, TextureOperations flakeRoughnessOps)
        {
            if (null != flakeRoughness && flakeRoughnessOps.EnableTexturing && flakeRoughness.TextureOperations.EnableTexturing)
            {
                textureSet.FlakeRoughnessMap = animationAssetAccessor.GetAsset(flakeRoughness) as ITextureWrapper;
                textureSet.FlakeRoughnessInfo = new TextureConstructionInfo()
                {
                    TextureSettings = (TextureSettings)flakeRoughness.TextureSettings.Clone(),
                    TextureOperations = TextureOperations.CombineTextureOperations(flakeRoughness.TextureOperations, flakeRoughnessOps)
                };
            }
        }

        /// <summary>
        /// Writes FlakeSizeMap and FlakeSizeInfo; the cloned settings keep later edits to the
        /// source texture from reaching the set.
        /// </summary>
        public void SetFlakeSizeTexturing(TextureSet textureSet, IInventoryTextureDataModel flakeSize, TextureOperations flakeSizeOps)
        {
            if (null != flakeSize && flakeSizeOps.EnableTexturing && flakeSize.TextureOperations.EnableTexturing)
            {
                textureSet.FlakeSizeMap = animationAssetAccessor.GetAsset(flakeSize) as ITextureWrapper;
                textureSet.FlakeSizeInfo = new TextureConstructionInfo()
                {
                    TextureSettings = (TextureSettings)flakeSize.TextureSettings.Clone(),
                    TextureOperations = TextureOperations.CombineTextureOperations(flakeSize.TextureOperations, flakeSizeOps)
                };
            }
        }

        /// <summary>
        /// Writes FlipFlopAmountMap and FlipFlopAmountInfo.
        /// </summary>
        public void SetFlipFlopAmountTexturing(TextureSet textureSet, IInventoryTextureDataModel flipFlopAmount, TextureOperations flipFlopAmountOps)
        {
            if (null != flipFlopAmount && flipFlopAmountOps.EnableTexturing && flipFlopAmount.TextureOperations.EnableTexturing)
            {
                textureSet.FlipFlopAmountMap = animationAssetAccessor.GetAsset(flipFlopAmount) as ITextureWrapper;
                textureSet.FlipFlopAmountInfo = new TextureConstructionInfo()
                {
                    TextureSettings = (TextureSettings)flipFlopAmount.TextureSettings.Clone(),
                    TextureOperations = TextureOperations.CombineTextureOperations(flipFlopAmount.TextureOperations, flipFlopAmountOps)
                };
            }
        }

        /// <summary>
        /// Writes FlipFlopColorMap and FlipFlopColorInfo, separate from the flip-flop amount slot.
        /// </summary>
        public void SetFlipFlopColorTexturing(TextureSet textureSet, IInventoryTextureDataModel flipFlopColor, TextureOperations flipFlopColorOps)
        {
            if (null != flipFlopColor && flipFlopColorOps.EnableTexturing && flipFlopColor.TextureOperations.EnableTexturing)
            {
                textureSet.FlipFlopColorMap = animationAssetAccessor.GetAsset(flipFlopColor) as ITextureWrapper;
                textureSet.FlipFlopColorInfo = new TextureConstructionInfo()
                {
                    TextureSettings = (TextureSettings)flipFlopColor.TextureSettings.Clone(),
                    TextureOperations = TextureOperations.CombineTextureOperations(flipFlopColor.TextureOperations, flipFlopColorOps)
                };
            }
        }

        /// <summary>
        /// Writes ClearCoatMap and ClearCoatInfo; the clear-coat roughness and normal maps have
        /// their own setters.
        /// </summary>
        public void SetClearCoatTexturing(TextureSet textureSet, IInventoryTextureDataModel clearcoat, TextureOperations clearcoatOps)
        {
            if (null != clearcoat && clearcoatOps.EnableTexturing && clearcoat.TextureOperations.EnableTexturing)
            {
                textureSet.ClearCoatMap = animationAssetAccessor.GetAsset(clearcoat) as ITextureWrapper;
                textureSet.ClearCoatInfo = new TextureConstructionInfo()
                {
                    TextureSettings = (TextureSettings)clearcoat.TextureSettings.Clone(),
                    TextureOperations = TextureOperations.CombineTextureOperations(clearcoat.TextureOperations, clearcoatOps)
                };
            }
        }

        /// <summary>
        /// Writes ClearCoatRoughnessMap and ClearCoatRoughnessInfo, distinct from both base
        /// roughness and flake roughness.
        /// </summary>
        public void SetClearCoatRoughnessTexturing(TextureSet textureSet, IInventoryTextureDataModel clearcoatroughness, TextureOperations clearcoatroughnessOps)
        {
            if (null != clearcoatroughness && clearcoatroughnessOps.EnableTexturing && clearcoatroughness.TextureOperations.EnableTexturing)
            {
                textureSet.ClearCoatRoughnessMap = animationAssetAccessor.GetAsset(clearcoatroughness) as ITextureWrapper;
                textureSet.ClearCoatRoughnessInfo = new TextureConstructionInfo()
                {
                    TextureSettings = (TextureSettings)clearcoatroughness.TextureSettings.Clone(),
                    TextureOperations = TextureOperations.CombineTextureOperations(clearcoatroughness.TextureOperations, clearcoatroughnessOps)
                };
            }
        }

        /// <summary>
        /// Writes ClearCoatNormalMap and ClearCoatNormalInfo; the base bump slot is left alone.
        /// </summary>
        public void SetClearCoatNormalTexturing(TextureSet textureSet, IInventoryTextureDataModel clearcoatnormal, TextureOperations clearcoatnormalOps)
        {
            if (null != clearcoatnormal && clearcoatnormalOps.EnableTexturing && clearcoatnormal.TextureOperations.EnableTexturing)
            {
                textureSet.ClearCoatNormalMap = animationAssetAccessor.GetAsset(clearcoatnormal) as ITextureWrapper;
                textureSet.ClearCoatNormalInfo = new TextureConstructionInfo()
                {
                    TextureSettings = (TextureSettings)clearcoatnormal.TextureSettings.Clone(),
                    TextureOperations = TextureOperations.CombineTextureOperations(clearcoatnormal.TextureOperations, clearcoatnormalOps)
                };
            }
        }

        /// <summary>
        /// Writes EmissiveMap and EmissiveMapInfo; the info property name carries the "Map" suffix,
        /// unlike most channels.
        /// </summary>
        public void SetEmissiveMapTexturing(TextureSet textureSet, IInventoryTextureDataModel emissivemap, TextureOperations emissivemapOps)
        {
            if (null != emissivemap && emissivemapOps.EnableTexturing && emissivemap.TextureOperations.EnableTexturing)
            {
                textureSet.EmissiveMap = animationAssetAccessor.GetAsset(emissivemap) as ITextureWrapper;
                textureSet.EmissiveMapInfo = new TextureConstructionInfo()
                {
                    TextureSettings = (TextureSettings)emissivemap.TextureSettings.Clone(),
                    TextureOperations = TextureOperations.CombineTextureOperations(emissivemap.TextureOperations, emissivemapOps)
                };
            }
        }

        /// <summary>
        /// Writes SheenMap and SheenMapInfo; the PBR path reaches it through the sheen colour
        /// parameter.
        /// </summary>
        public void SetSheenMapTexturing(TextureSet textureSet, IInventoryTextureDataModel sheenmap, TextureOperations sheenmapOps)
        {
            if (null != sheenmap && sheenmapOps.EnableTexturing && sheenmap.TextureOperations.EnableTexturing)
            {
                textureSet.SheenMap = animationAssetAccessor.GetAsset(sheenmap) as ITextureWrapper;
                textureSet.SheenMapInfo = new TextureConstructionInfo()
                {
                    TextureSettings = (TextureSettings)sheenmap.TextureSettings.Clone(),
                    TextureOperations = TextureOperations.CombineTextureOperations(sheenmap.TextureOperations, sheenmapOps)
                };
            }
        }

        /// <summary>
        /// Writes SheenRoughnessMap and SheenRoughnessMapInfo and is the last channel filled by
        /// both non-simple paths.
        /// </summary>
        public void SetSheenRoughnessMapTexturing(TextureSet textureSet, IInventoryTextureDataModel sheenRoughnessmap, TextureOperations sheenRoughnessmapOps)
        {
            if (null != sheenRoughnessmap && sheenRoughnessmapOps.EnableTexturing && sheenRoughnessmap.TextureOperations.EnableTexturing)
            {
                textureSet.SheenRoughnessMap = animationAssetAccessor.GetAsset(sheenRoughnessmap) as ITextureWrapper;
                textureSet.SheenRoughnessMapInfo = new TextureConstructionInfo()
                {
                    TextureSettings = (TextureSettings)sheenRoughnessmap.TextureSettings.Clone(),
                    TextureOperations = TextureOperations.CombineTextureOperations(sheenRoughnessmap.TextureOperations, sheenRoughnessmapOps)
                };
            }
        }
    }
}
