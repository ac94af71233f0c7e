/*
 * Converts an inventory material into a new InventoryMaterialDataModel that carries a
 * DsPbrMaterial. CreateConvertedDsPbrMaterial checks the concrete type of the source material and
 * picks a predefined subtype through GetDsPbrSubtype. It then writes scalar and color parameters
 * with SetValue. Each texture map is first resolved through GetCorrectTextureDataModel and then
 * passed to AssignTextureToDsPbrParam, together with the new data model and the material being
 * built. The DsPbrMaterial is attached to the data model only after all of its parameters and
 * textures have been assigned.
 */
using System.Linq;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data.DsPbr;

namespace Daldarix.Common.DataModel.Project
{
    public static partial class ConvertMaterialDataModelToDsPbr
    {                
        /// <summary>
        /// Resolves the texture to use for a conversion step. When the provider implements
        /// IAnimationDataProvider, the texture is replaced by whatever
        /// GetMappedDataModelAnimationToDocument returns for it. Otherwise the input comes back
        /// unchanged. A null provider fails the `is` test, so the original texture is returned. The
        /// lookup runs once per map at the moment of each call.
        /// </summary>
        static IInventoryTextureDataModel GetCorrectTextureDataModel(IInventoryTextureDataModel textureDataModel, IDataProvider dataProvider)
        {
            // The `is` check followed by an `as` cast performs the type test twice. The cast
            // cannot yield null here because the check has already passed.
            if (dataProvider is IAnimationDataProvider)
            {               
                textureDataModel = (dataProvider as IAnimationDataProvider).GetMappedDataModelAnimationToDocument<IInventoryTextureDataModel>(textureDataModel);
            }

            return textureDataModel;
        }
        
        /// <summary>
        /// Builds a predefined DsPbrMaterial whose subtype and definition info both come from the
        /// same id, and then fills its parameters with defaults. Every branch that uses this helper
        /// calls SetValue and AssignTextureToDsPbrParam only after it returns. That order means the
        /// defaults step runs first and the branch-specific values are written on top of it.
        /// </summary>
        static DsPbrMaterial GetDsPbrSubtype(string materialId)
        {
            DsPbrMaterial converted = new DsPbrMaterial { IsPredefined = true, MaterialSubType = materialId, MaterialDefinitionInfo = DsPbrMaterialDefinitionParser.GetMaterialDefinitionInfo(materialId) };
            // The defaults are copied after MaterialDefinitionInfo has been set in the initializer
            // above. Changing this order would run the copy before the definition info is present
            // on the object.
            converted.CopyDefaultsToMaterialParameters(null);
            return converted;
        }
      
        /// <summary>
        /// A private extension used only by the thin-film branch. It scales each channel by one
        /// half, so (1, 0.5, 0) becomes (0.5, 0.25, 0). Color3F.White.HalfColor() yields (0.5, 0.5,
        /// 0.5) on the assumption that White has all channels at 1.
        /// </summary>
        static Color3F HalfColor(this Color3F color)
        {
            return new Color3F(color.R * 0.5f, color.G * 0.5f, color.B * 0.5f);
        }

        /// <summary>
        /// Maps one source material onto a DsPbr material. legacyMaterial must not be null, because
        /// its Name is read before any type test. The chain of `is` tests is evaluated top to
        /// bottom and the first match wins, so the order would matter if one of these material
        /// types derived from another. A null or unrecognised Material falls through to the final
        /// else, which produces a default "basic" material. Every branch ends with the same
        /// assignment of Material and LinkTiling below.
        /// </summary>
        public static InventoryMaterialDataModel CreateConvertedDsPbrMaterial(IInventoryMaterialDataModel legacyMaterial)
        {
            // This stays null until a branch assigns it. Every branch, including the else, assigns
            // it, so it is never null at the point where it is attached to materialDM.
            DsPbrMaterial converted = null;

            // Only the name is copied up front. Textures are attached to this object by the
            // AssignTextureToDsPbrParam calls, which receive it as an argument.
            var materialDM = new InventoryMaterialDataModel { Name = legacyMaterial.Name };

            //this needs to be done because we can apply animations in between loading textures.
            //while building up the converted material we need to be able to get latest refactored and migrated textures
            if (legacyMaterial.Material is MetalMaterial)
            {
                var metalMaterial = legacyMaterial.Material as MetalMaterial;

                // In the metal branch the albedo below comes from the specular map and its
                // operations, not from the diffuse map.
                converted = GetDsPbrSubtype("metal");

                // The source roughness is scaled up by 20 percent, so 0.5 becomes 0.6.
                converted.SetValue("roughness", metalMaterial.Roughness * 1.2f);

                AssignTextureToDsPbrParam("albedo", GetCorrectTextureDataModel(legacyMaterial.SpecularMap, legacyMaterial.DataProvider), legacyMaterial.SpecularTextureOperations, metalMaterial.GetPrimaryColoring().ToColor3F(), materialDM, converted);
                // The type argument float? is spelled out because a bare null literal gives the
                // compiler no type from which to infer the generic parameter. The same pattern is
                // repeated wherever null is passed as the value.
                AssignTextureToDsPbrParam<float?>("cutoutOpacity", GetCorrectTextureDataModel(legacyMaterial.TransparencyMap, legacyMaterial.DataProvider), legacyMaterial.TransparencyTextureOperations, null, materialDM, converted);
                
                // Only one of "displacement" or "normal" receives the bump map. The
                // BumpAsDisplacement flag selects which one. Every branch except the color and
                // fallback branches repeats this choice.
                if (legacyMaterial.BumpAsDisplacement)
                    AssignTextureToDsPbrParam<float?>("displacement", GetCorrectTextureDataModel(legacyMaterial.BumpMap, legacyMaterial.DataProvider), legacyMaterial.BumpTextureOperations, null, materialDM, converted);
                else
                    AssignTextureToDsPbrParam<float?>("normal", GetCorrectTextureDataModel(legacyMaterial.BumpMap, legacyMaterial.DataProvider), legacyMaterial.BumpTextureOperations, null, materialDM, converted);
            }
            else if (legacyMaterial.Material is ColorMaterial)
            {
                var colorMaterial = legacyMaterial.Material as ColorMaterial;

                // Flat color materials become emissive. The diffuse map feeds "emissionColor"
                // instead of "albedo", and the emission strength is fixed at 7.
                converted = GetDsPbrSubtype("emissive");
                converted.SetValue("emissionValue", 7f);

                AssignTextureToDsPbrParam("emissionColor", GetCorrectTextureDataModel(legacyMaterial.DiffuseMap, legacyMaterial.DataProvider), legacyMaterial.DiffuseTextureOperations, colorMaterial.GetPrimaryColoring().ToColor3F(), materialDM, converted);
                AssignTextureToDsPbrParam<float?>("cutoutOpacity", GetCorrectTextureDataModel(legacyMaterial.TransparencyMap, legacyMaterial.DataProvider), legacyMaterial.TransparencyTextureOperations, null, materialDM, converted);
            }
            else if (legacyMaterial.Material is MatteMaterial)
            {
                var matte = legacyMaterial.Material as MatteMaterial;

                // Matte maps to the "basic" subtype with roughness pinned at 1, whatever the
                // source would otherwise suggest.
                converted = GetDsPbrSubtype("basic");
                converted.SetValue("roughness", 1f);

                AssignTextureToDsPbrParam("albedo", GetCorrectTextureDataModel(legacyMaterial.DiffuseMap, legacyMaterial.DataProvider), legacyMaterial.DiffuseTextureOperations, matte.GetPrimaryColoring().ToColor3F(), materialDM, converted);
                AssignTextureToDsPbrParam<float?>("cutoutOpacity", GetCorrectTextureDataModel(legacyMaterial.TransparencyMap, legacyMaterial.DataProvider), legacyMaterial.TransparencyTextureOperations, null, materialDM, converted);

                if (legacyMaterial.BumpAsDisplacement)
                    AssignTextureToDsPbrParam<float?>("displacement", GetCorrectTextureDataModel(legacyMaterial.BumpMap, legacyMaterial.DataProvider), legacyMaterial.BumpTextureOperations, null, materialDM, converted);
                else
                    AssignTextureToDsPbrParam<float?>("normal", GetCorrectTextureDataModel(legacyMaterial.BumpMap, legacyMaterial.DataProvider), legacyMaterial.BumpTextureOperations, null, materialDM, converted);
            }
            else if (legacyMaterial.Material is PaintMaterial)
            {
                var paint = legacyMaterial.Material as PaintMaterial;

                // Paint becomes a "generic" material with fixed roughness 0.85 and metallic 1. The
                // coat and flake parameters below are derived from the paint's clear-coat values.
                converted = GetDsPbrSubtype("generic");
                converted.SetValue("roughness", 0.85f);
                converted.SetValue("metallic", 1f);
                // Clearcoat is binary here. Any positive ClearCoat, for example 0.3, gives 1,
                // while zero or a negative value gives 0.
                converted.SetValue("clearcoat", paint.ClearCoat > 0 ? 1f : 0);
                converted.SetValue("clearcoatRoughness", 0f);


                // Flake coverage is half the clear-coat amount, so a ClearCoat of 0.3 gives a
                // coverage of 0.15.
                converted.SetValue("flakeCoverage", paint.ClearCoat * 0.5f);
                converted.SetValue("flakeRoughness", paint.ClearcoatRoughness * 2f);
                converted.SetValue("flakeSize", 0f);
                converted.SetValue("flipFlop", 1f);

                // The same diffuse map, operations and inverse-gamma color go to both "albedo" and
                // "flipFlopColor". Because flipFlop is set to 1 above, the flip-flop layer is
                // enabled with the same tint as the base.
                AssignTextureToDsPbrParam("albedo", GetCorrectTextureDataModel(legacyMaterial.DiffuseMap, legacyMaterial.DataProvider), legacyMaterial.DiffuseTextureOperations, paint.GetPrimaryColoring().ToColor3F().InvGamma(), materialDM, converted);
                AssignTextureToDsPbrParam("flipFlopColor", GetCorrectTextureDataModel(legacyMaterial.DiffuseMap, legacyMaterial.DataProvider), legacyMaterial.DiffuseTextureOperations, paint.GetPrimaryColoring().ToColor3F().InvGamma(), materialDM, converted);
                // Flakes take their texture from the specular map, with white as the value passed
                // alongside it.
                AssignTextureToDsPbrParam("flakeColor", GetCorrectTextureDataModel(legacyMaterial.SpecularMap, legacyMaterial.DataProvider), legacyMaterial.SpecularTextureOperations, Color3F.White, materialDM, converted);
                AssignTextureToDsPbrParam<float?>("cutoutOpacity", GetCorrectTextureDataModel(legacyMaterial.TransparencyMap, legacyMaterial.DataProvider), legacyMaterial.TransparencyTextureOperations, null, materialDM, converted);

                if (legacyMaterial.BumpAsDisplacement)
                    AssignTextureToDsPbrParam<float?>("displacement", GetCorrectTextureDataModel(legacyMaterial.BumpMap, legacyMaterial.DataProvider), legacyMaterial.BumpTextureOperations, null, materialDM, converted);
                else
                    AssignTextureToDsPbrParam<float?>("normal", GetCorrectTextureDataModel(legacyMaterial.BumpMap, legacyMaterial.DataProvider), legacyMaterial.BumpTextureOperations, null, materialDM, converted);
            }
            else if (legacyMaterial.Material is MetallicPaintMaterial)
            {
                var pearl = legacyMaterial.Material as MetallicPaintMaterial;

                converted = GetDsPbrSubtype("generic");
                // The albedo color interpolates between the edge color and the base color with a
                // weight of BaseEdgeBias × 0.2. For example, a bias of 1 gives a weight of 0.2.
                // The result is then passed through InvGamma before use.
                var albedoColor = Color3F.Lerp(pearl.BaseEdgeColor, pearl.BaseColor, pearl.BaseEdgeBias * 0.2f).InvGamma();               

                converted.SetValue("roughness", 0.85f);
                converted.SetValue("ior", pearl.IndexOfRefraction);
                converted.SetValue("metallic", 1f);
                // Unlike the paint branch, clearcoat is passed through as the source value rather
                // than being reduced to 0 or 1.
                converted.SetValue("clearcoat", pearl.ClearCoat);
                converted.SetValue("clearcoatRoughness", pearl.ClearcoatRoughness * 2f);
                converted.SetValue("flakeCoverage", pearl.MetalCoverage);
                converted.SetValue("flakeRoughness", pearl.MetalRoughness * 2);
                converted.SetValue("flakeSize", 0f);
                converted.SetValue("flipFlop", 0f);

                // albedoColor is computed once and reused for both "albedo" and "flipFlopColor".
                // flipFlop is set to 0 above for this material type.
                AssignTextureToDsPbrParam("albedo", GetCorrectTextureDataModel(legacyMaterial.DiffuseMap, legacyMaterial.DataProvider), legacyMaterial.DiffuseTextureOperations, albedoColor, materialDM, converted);
                AssignTextureToDsPbrParam("flipFlopColor", GetCorrectTextureDataModel(legacyMaterial.DiffuseMap, legacyMaterial.DataProvider), legacyMaterial.DiffuseTextureOperations, albedoColor, materialDM, converted);
                AssignTextureToDsPbrParam("flakeColor", GetCorrectTextureDataModel(legacyMaterial.SpecularMap, legacyMaterial.DataProvider), legacyMaterial.SpecularTextureOperations, pearl.MetalColor.InvGamma(), materialDM, converted);

                if (legacyMaterial.BumpAsDisplacement)
                    AssignTextureToDsPbrParam<float?>("displacement", GetCorrectTextureDataModel(legacyMaterial.BumpMap, legacyMaterial.DataProvider), legacyMaterial.BumpTextureOperations, null, materialDM, converted);
                else
                    AssignTextureToDsPbrParam<float?>("normal", GetCorrectTextureDataModel(legacyMaterial.BumpMap, legacyMaterial.DataProvider), legacyMaterial.BumpTextureOperations, null, materialDM, converted);

            }
            else if (legacyMaterial.Material is PbrMaterial)
            {
                var pbr = legacyMaterial.Material as PbrMaterial;
                // This is the same construction GetDsPbrSubtype("generic") performs, written out
                // inline.
                converted = new DsPbrMaterial { IsPredefined = true, MaterialSubType = "generic", MaterialDefinitionInfo = DsPbrMaterialDefinitionParser.GetMaterialDefinitionInfo("generic") };
                converted.CopyDefaultsToMaterialParameters(null);

                // Clearcoat and emission values are copied directly from the source's PBR fields
                // without any scaling.
                converted.SetValue("clearcoat", pbr.PbrClearcoatAmount);
                converted.SetValue("clearcoatRoughness", pbr.PbrClearcoatRoughness);
                converted.SetValue("emissionColor", pbr.PbrEmissiveColor.ToColor3F());
                converted.SetValue("emissionValue", pbr.PbrIntensity);
                
                AssignTextureToDsPbrParam("albedo", GetCorrectTextureDataModel(legacyMaterial.DiffuseMap, legacyMaterial.DataProvider), legacyMaterial.DiffuseTextureOperations, pbr.GetPrimaryColoring().ToColor3F(), materialDM, converted);
                // Metallic and roughness go through AssignTextureToDsPbrParam rather than
                // SetValue, so their dedicated maps are passed together with the scalar values.
                AssignTextureToDsPbrParam("metallic", GetCorrectTextureDataModel(legacyMaterial.MetallicMap, legacyMaterial.DataProvider), legacyMaterial.MetallicTextureOperations, pbr.PbrMetallic, materialDM, converted);
                AssignTextureToDsPbrParam("roughness", GetCorrectTextureDataModel(legacyMaterial.RoughnessMap, legacyMaterial.DataProvider), legacyMaterial.RoughnessTextureOperations, pbr.PbrRoughness, materialDM, converted);
                AssignTextureToDsPbrParam<float?>("cutoutOpacity", GetCorrectTextureDataModel(legacyMaterial.TransparencyMap, legacyMaterial.DataProvider), legacyMaterial.TransparencyTextureOperations, null, materialDM, converted);

                if (legacyMaterial.BumpAsDisplacement)
                    AssignTextureToDsPbrParam<float?>("displacement", GetCorrectTextureDataModel(legacyMaterial.BumpMap, legacyMaterial.DataProvider), legacyMaterial.BumpTextureOperations, null, materialDM, converted);
                else
                    AssignTextureToDsPbrParam<float?>("normal", GetCorrectTextureDataModel(legacyMaterial.BumpMap, legacyMaterial.DataProvider), legacyMaterial.BumpTextureOperations, null, materialDM, converted);

            }
            else if (legacyMaterial.Material is GenericMaterial)
            {
                var generic = legacyMaterial.Material as GenericMaterial;
                converted = GetDsPbrSubtype("generic");

                // Here attenuationColor is set from TransparencyColor, and transparency below is
                // set from the largest channel of that same color.
                converted.SetValue("ior", generic.IndexOfRefraction);
                converted.SetValue("attenuationColor", generic.TransparencyColor);

                converted.SetValue("roughness", generic.Roughness * 2f);                
                // Translucency is half the largest channel of DiffuseTransmission. For example,
                // (0.2, 0.6, 0.4) gives 0.3, while the full color becomes "translucencyColor".
                converted.SetValue("translucency", generic.DiffuseTransmission.Max() * 0.5f);
                converted.SetValue("translucencyColor", generic.DiffuseTransmission);

                converted.SetValue("transparency", generic.TransparencyColor.Max());

                // thinWalled is the inverse of TwoSidedRendering, so a two-sided source material
                // ends up with thinWalled false.
                converted.SetValue("thinWalled", !generic.TwoSidedRendering);

                converted.SetValue("emissionColor", generic.EmissiveColor.ToColor3F());
                // Emission is switched fully on or off. A brightest channel above 0.001 gives 1,
                // so (0.0005, 0, 0) gives 0 and (0.2, 0, 0) gives 1.
                converted.SetValue("emissionValue", generic.EmissiveColor.ToColor3F().Max() > 0.001f ? 1f : 0f);

                var finalAlbedo = generic.GetPrimaryColoring().ToColor3F();
                // The blend is applied only when some channel of TransparencyColor is positive.
                // What gets mixed in is Transmission, with a factor of 0.75. For an opaque
                // material the primary color is used as is.
                if (generic.TransparencyColor.Max() > 0)
                    finalAlbedo = Color3F.Blend(finalAlbedo, generic.Transmission, 0.75f);

                AssignTextureToDsPbrParam("albedo", GetCorrectTextureDataModel(legacyMaterial.DiffuseMap, legacyMaterial.DataProvider), legacyMaterial.DiffuseTextureOperations, finalAlbedo, materialDM, converted);
                // The specular map drives "specularTint", with SpecularColor passed as the value.
                AssignTextureToDsPbrParam("specularTint", GetCorrectTextureDataModel(legacyMaterial.SpecularMap, legacyMaterial.DataProvider), legacyMaterial.SpecularTextureOperations, generic.SpecularColor, materialDM, converted);
                AssignTextureToDsPbrParam<float?>("cutoutOpacity", GetCorrectTextureDataModel(legacyMaterial.TransparencyMap, legacyMaterial.DataProvider), legacyMaterial.TransparencyTextureOperations, null, materialDM, converted);
                if (legacyMaterial.BumpAsDisplacement)
                    AssignTextureToDsPbrParam<float?>("displacement", GetCorrectTextureDataModel(legacyMaterial.BumpMap, legacyMaterial.DataProvider), legacyMaterial.BumpTextureOperations, null, materialDM, converted);
                else
                    AssignTextureToDsPbrParam<float?>("normal", GetCorrectTextureDataModel(legacyMaterial.BumpMap, legacyMaterial.DataProvider), legacyMaterial.BumpTextureOperations, null, materialDM, converted);
            }
            else if (legacyMaterial.Material is GlassMaterial)
            {
                var glass = legacyMaterial.Material as GlassMaterial;
                // Glass sets albedo and attenuationColor directly from the same primary color. No
                // diffuse or specular texture is passed in this branch, only transparency and
                // bump.
                converted = GetDsPbrSubtype("glass");

                converted.SetValue("albedo", glass.GetPrimaryColoring().ToColor3F());
                // Roughness is doubled, as in most of the later branches, so 0.3 becomes 0.6.
                converted.SetValue("roughness", glass.Roughness * 2f);
                converted.SetValue("thinWalled", !glass.TwoSidedRendering);
                converted.SetValue("attenuationColor", glass.GetPrimaryColoring().ToColor3F());
                // The attenuation distance is fixed at 1 regardless of the source material.
                converted.SetValue("attenuationDistance", 1f);

                AssignTextureToDsPbrParam<float?>("cutoutOpacity", GetCorrectTextureDataModel(legacyMaterial.TransparencyMap, legacyMaterial.DataProvider), legacyMaterial.TransparencyTextureOperations, null, materialDM, converted);                
                if (legacyMaterial.BumpAsDisplacement)
                    AssignTextureToDsPbrParam<float?>("displacement", GetCorrectTextureDataModel(legacyMaterial.BumpMap, legacyMaterial.DataProvider), legacyMaterial.BumpTextureOperations, null, materialDM, converted);
                else
                    AssignTextureToDsPbrParam<float?>("normal", GetCorrectTextureDataModel(legacyMaterial.BumpMap, legacyMaterial.DataProvider), legacyMaterial.BumpTextureOperations, null, materialDM, converted);
            }
            else if (legacyMaterial.Material is AnisotropicMaterial)
            {
                var aniso = legacyMaterial.Material as AnisotropicMaterial;
                converted = GetDsPbrSubtype("generic");
                
                // The anisotropic material becomes a non-metallic, fully rough base. The specular
                // response is carried by the flake parameters instead.
                converted.SetValue("metallic", 0f);
                converted.SetValue("roughness", 1f);                      
                // Coverage is 0.8 times the average specular channel. For example, (0.5, 0.5, 0.2)
                // averages to 0.4 and gives 0.32.
                converted.SetValue("flakeCoverage", aniso.SpecularColor.Average() * 0.8f);
                converted.SetValue("flakeRoughness", aniso.Roughness * 2f);
                // The rotation is divided by MathHelpers.M_TWO_PI_F, so a rotation equal to that
                // constant maps to 1 and half of it maps to 0.5.
                converted.SetValue("anisotropyRotation", (float)(aniso.AnisotropyRotation) / MathHelpers.M_TWO_PI_F);               

                AssignTextureToDsPbrParam("albedo", GetCorrectTextureDataModel(legacyMaterial.DiffuseMap, legacyMaterial.DataProvider), legacyMaterial.DiffuseTextureOperations, aniso.GetPrimaryColoring().ToColor3F(), materialDM, converted);
                AssignTextureToDsPbrParam("flakeColor", GetCorrectTextureDataModel(legacyMaterial.SpecularMap, legacyMaterial.DataProvider), legacyMaterial.SpecularTextureOperations, aniso.SpecularColor, materialDM, converted);

                // The anisotropic map and its operations drive "anisotropy", with Distortion
                // passed as the value.
                AssignTextureToDsPbrParam("anisotropy", GetCorrectTextureDataModel(legacyMaterial.AnisotropicMap, legacyMaterial.DataProvider), legacyMaterial.AnisotropicTextureOperations, aniso.Distortion, materialDM, converted);
                
                if (legacyMaterial.BumpAsDisplacement)
                    AssignTextureToDsPbrParam<float?>("displacement", GetCorrectTextureDataModel(legacyMaterial.BumpMap, legacyMaterial.DataProvider), legacyMaterial.BumpTextureOperations, null, materialDM, converted);
                else
                    AssignTextureToDsPbrParam<float?>("normal", GetCorrectTextureDataModel(legacyMaterial.BumpMap, legacyMaterial.DataProvider), legacyMaterial.BumpTextureOperations, null, materialDM, converted);
            }
            else if (legacyMaterial.Material is PlasticMaterial)
            {
                var plastic = legacyMaterial.Material as PlasticMaterial;
                // Plastic is the only branch here that uses the "plastic" subtype.
                converted = GetDsPbrSubtype("plastic");

                converted.SetValue("roughness", plastic.Roughness * 2f);                
                // Transparency is the largest channel of Transmission. The same test on
                // Transmission decides below whether the albedo is blended.
                converted.SetValue("transparency", plastic.Transmission.Max());    
                converted.SetValue("translucency", plastic.DiffuseTransmission.Max() * 0.5f);
                converted.SetValue("translucencyColor", plastic.DiffuseTransmission);

                converted.SetValue("ior", plastic.IndexOfRefraction);
                converted.SetValue("thinWalled", !plastic.TwoSidedRendering);
                
                var finalAlbedo = plastic.GetPrimaryColoring().ToColor3F();
                // The blend condition and the blended color both come from Transmission. For
                // example, Transmission (0, 0, 0) leaves the primary color untouched.
                if (plastic.Transmission.Max() > 0)
                    finalAlbedo = Color3F.Blend(finalAlbedo, plastic.Transmission, 0.75f);

                AssignTextureToDsPbrParam("albedo", GetCorrectTextureDataModel(legacyMaterial.DiffuseMap, legacyMaterial.DataProvider), legacyMaterial.DiffuseTextureOperations, finalAlbedo, materialDM, converted);
                AssignTextureToDsPbrParam<float?>("cutoutOpacity", GetCorrectTextureDataModel(legacyMaterial.TransparencyMap, legacyMaterial.DataProvider), legacyMaterial.TransparencyTextureOperations, null, materialDM, converted);
                if (legacyMaterial.BumpAsDisplacement)
                    AssignTextureToDsPbrParam<float?>("displacement", GetCorrectTextureDataModel(legacyMaterial.BumpMap, legacyMaterial.DataProvider), legacyMaterial.BumpTextureOperations, null, materialDM, converted);
                else
                    AssignTextureToDsPbrParam<float?>("normal", GetCorrectTextureDataModel(legacyMaterial.BumpMap, legacyMaterial.DataProvider), legacyMaterial.BumpTextureOperations, null, materialDM, converted);
            }
            else if (legacyMaterial.Material is ThinFilmMaterial)
            {
                var thinfilm = legacyMaterial.Material as ThinFilmMaterial;
                // Thin film becomes a "generic" material that is always thin-walled and fully
                // transparent. Its albedo is half the primary color, and its attenuation and
                // subsurface colors are forced to black.
                converted = GetDsPbrSubtype("generic");

                converted.SetValue("ior", thinfilm.IndexOfRefraction);
                // The abbe number is fixed at 3.33 regardless of the source material.
                converted.SetValue("abbeNumber", 3.33f);
                
                converted.SetValue("roughness", thinfilm.Roughness * 2f);

                converted.SetValue("attenuationDistance", 1.0f);
                converted.SetValue("transparency", 1f);
                // HalfColor scales each channel by one half, so a primary color of (0.8, 0.4, 0.2)
                // becomes (0.4, 0.2, 0.1).
                converted.SetValue("albedo", thinfilm.GetPrimaryColoring().ToColor3F().HalfColor()); 
                converted.SetValue("thinWalled", true);
                converted.SetValue("attenuationColor", Color3F.Black);
                converted.SetValue("subsurfaceColor", Color3F.Black);
                converted.SetValue("thinFilm", 1f);
                converted.SetValue("thinFilmThickness", 1f);

                // The value passed with the specular map is half-intensity white.
                AssignTextureToDsPbrParam("specularTint", GetCorrectTextureDataModel(legacyMaterial.SpecularMap, legacyMaterial.DataProvider), legacyMaterial.SpecularTextureOperations, Color3F.White.HalfColor(), materialDM, converted);
                AssignTextureToDsPbrParam<float?>("cutoutOpacity", GetCorrectTextureDataModel(legacyMaterial.TransparencyMap, legacyMaterial.DataProvider), legacyMaterial.TransparencyTextureOperations, null, materialDM, converted);
                if (legacyMaterial.BumpAsDisplacement)
                    AssignTextureToDsPbrParam<float?>("displacement", GetCorrectTextureDataModel(legacyMaterial.BumpMap, legacyMaterial.DataProvider), legacyMaterial.BumpTextureOperations, null, materialDM, converted);
                else
                    AssignTextureToDsPbrParam<float?>("normal", GetCorrectTextureDataModel(legacyMaterial.BumpMap, legacyMaterial.DataProvider), legacyMaterial.BumpTextureOperations, null, materialDM, converted);
            }
            else if (legacyMaterial.Material is BackscatterMaterial)
            {
                var backscatter = legacyMaterial.Material as BackscatterMaterial;
                // Backscatter becomes a non-metallic, opaque, fully rough material with specular 0
                // and a fixed ior of 1.5. Its look comes from translucency and anisotropy.
                converted = GetDsPbrSubtype("generic");

                converted.SetValue("metallic", 0f);
                converted.SetValue("roughness", 1f);
                converted.SetValue("transparency", 0f);
                // Translucency is twice the roughness, clamped to the range 0.5 to 1. A roughness
                // of 0.1 gives 0.2, which is raised to 0.5. A roughness of 0.4 gives 0.8. A
                // roughness of 0.7 gives 1.4, which is cut to 1.
                converted.SetValue("translucency", MathHelpers.Clamp(backscatter.Roughness * 2f, 0.5f, 1f));
                // Here SpecularColor feeds "translucencyColor", while specularTint below is given
                // white.
                converted.SetValue("translucencyColor", backscatter.SpecularColor);
                converted.SetValue("thinWalled", false);
                converted.SetValue("ior", 1.5f);
                converted.SetValue("specular", 0f);

                // Distortion is clamped to the range 0 to 1, so -0.2 becomes 0 and 1.3 becomes 1.
                converted.SetValue("anisotropy", MathHelpers.Clamp(backscatter.Distortion, 0f, 1f));
                // The rotation is scaled exactly as in the anisotropic branch.
                converted.SetValue("anisotropyRotation", (float)(backscatter.AnisotropyRotation) / MathHelpers.M_TWO_PI_F);                

                AssignTextureToDsPbrParam("albedo", GetCorrectTextureDataModel(legacyMaterial.DiffuseMap, legacyMaterial.DataProvider), legacyMaterial.DiffuseTextureOperations, backscatter.GetPrimaryColoring().ToColor3F(), materialDM, converted);
                AssignTextureToDsPbrParam("specularTint", GetCorrectTextureDataModel(legacyMaterial.SpecularMap, legacyMaterial.DataProvider), legacyMaterial.SpecularTextureOperations, Color3F.White, materialDM, converted);
                AssignTextureToDsPbrParam<float?>("cutoutOpacity", GetCorrectTextureDataModel(legacyMaterial.TransparencyMap, legacyMaterial.DataProvider), legacyMaterial.TransparencyTextureOperations, null, materialDM, converted);
                if (legacyMaterial.BumpAsDisplacement)
                    AssignTextureToDsPbrParam<float?>("displacement", GetCorrectTextureDataModel(legacyMaterial.BumpMap, legacyMaterial.DataProvider), legacyMaterial.BumpTextureOperations, null, materialDM, converted);
                else
                    AssignTextureToDsPbrParam<float?>("normal", GetCorrectTextureDataModel(legacyMaterial.BumpMap, legacyMaterial.DataProvider), legacyMaterial.BumpTextureOperations, null, materialDM, converted);
            }
            else if (legacyMaterial.Material is SubsurfaceMaterial)
            {
                var subsurface = legacyMaterial.Material as SubsurfaceMaterial;
                converted = GetDsPbrSubtype("generic");

                // The abbe number is set to 0 here, unlike the 3.33 used for thin film.
                converted.SetValue("ior", subsurface.IndexOfRefraction);
                converted.SetValue("abbeNumber", 0f);
                converted.SetValue("roughness", subsurface.Roughness * 2f);
                // The attenuation distance is five times ColorDensity, so a density of 0.4 gives
                // 2.
                converted.SetValue("attenuationDistance", subsurface.ColorDensity * 5);
                converted.SetValue("translucency", 1.0f);
                converted.SetValue("transparency", 0.25f);
                // AbsorptionColor serves as both albedo and attenuation color. The source
                // material's primary coloring is not used in this branch.
                converted.SetValue("albedo", subsurface.AbsorptionColor);                
                converted.SetValue("attenuationColor", subsurface.AbsorptionColor);
                converted.SetValue("thinWalled", !subsurface.TwoSidedRendering);

                // Only the specular map is passed in this branch, besides the transparency and
                // bump maps.
                AssignTextureToDsPbrParam("specularTint", GetCorrectTextureDataModel(legacyMaterial.SpecularMap, legacyMaterial.DataProvider), legacyMaterial.SpecularTextureOperations, subsurface.SpecularColor, materialDM, converted);
                AssignTextureToDsPbrParam<float?>("cutoutOpacity", GetCorrectTextureDataModel(legacyMaterial.TransparencyMap, legacyMaterial.DataProvider), legacyMaterial.TransparencyTextureOperations, null, materialDM, converted);
                if (legacyMaterial.BumpAsDisplacement)
                    AssignTextureToDsPbrParam<float?>("displacement", GetCorrectTextureDataModel(legacyMaterial.BumpMap, legacyMaterial.DataProvider), legacyMaterial.BumpTextureOperations, null, materialDM, converted);
                else
                    AssignTextureToDsPbrParam<float?>("normal", GetCorrectTextureDataModel(legacyMaterial.BumpMap, legacyMaterial.DataProvider), legacyMaterial.BumpTextureOperations, null, materialDM, converted);
            }
            else
            {
                // This is reached for a null Material or any type not tested above. It produces a
                // default "basic" material with no textures, built the same way
                // GetDsPbrSubtype("basic") would build it.
                converted = new DsPbrMaterial { IsPredefined = true, MaterialSubType = "basic", MaterialDefinitionInfo = DsPbrMaterialDefinitionParser.GetMaterialDefinitionInfo("basic") };
                converted.CopyDefaultsToMaterialParameters(null);
            }

            // The material is attached only after all branch-specific values and textures have
            // been written to it.
            materialDM.Material = converted;
            // LinkTiling is set to true for every converted material, whatever branch produced it.
            materialDM.LinkTiling = true;

            return materialDM;
        }
    }
}
