/*
 * Turns a document material into a MaterialImplInfo, which holds a shader graph naming an MDL
 * module and material, the attribute values for that graph, and the parameter names that texture
 * lookups bind to. ConstructMiaMaterial is the entry point: it handles the camera toon override
 * and null materials, then picks a converter by the material's runtime type. Most converters get a
 * graph from NewMaterial, which uses AssignMdl to choose the module and possibly its
 * no-displacement variant, set their attributes, and end with Finish. The PBR, DS PBR, generic MDL
 * and Look2 paths skip Finish and set their own parameters. The static log and the supported-type
 * list are only read here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    /// <summary>
    /// Converts the document's materials (from the .common assembly) into renderer shader graphs: one MDL
    /// material per material type, with the names of the parameters that texture lookups link to.
    /// </summary>
    public static class MaterialConverter
    {
        /// <summary>
        /// Only AssignMdl writes to this log, with debug messages about which module variant it
        /// chose.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger();

        /// <summary>
        /// How materials of older projects are defined; the shared application settings keep it as a number.
        /// </summary>
        public enum LegacyMaterialDefinition
        {
        }

        /// <summary>
        /// Set from the shared application settings at start.
        /// </summary>
        public static LegacyMaterialDefinition LegacyMaterialMode { get; set; }

        /// <summary>
        /// The parameter types a generic material hands on to the renderer.
        /// </summary>
        private static readonly List<Type> supportedGenericTypes = new List<Type>
        {
            typeof(float),
            typeof(int),
            typeof(double),
            typeof(bool),
            typeof(Float2),
            typeof(Float3),
            typeof(Color3F),
            typeof(MdlEnum)
        };

        /// <summary>
        /// Picks a converter by the runtime type of mat. A camera with toon shading and its colour override
        /// checked replaces the material by a matte one of the override colour. A type not listed here
        /// returns null.
        /// </summary>
        public static MaterialImplInfo ConstructMiaMaterial(IPartInstanceDataModel partDataModel, IInventoryMaterialDataModel matDM,
            UserMaterial mat, bool enableDisplacement, bool forIesThumb = false, ICameraDataModel camera = null)
        {
            // This check runs before the null-material and type checks, so when it applies the
            // material and its textures are ignored completely. The result is still a full matte
            // graph and follows enableDisplacement.
            if (camera != null && camera.ToonEnabled && camera.ToonShadingColorOverrideChecked)
            {
                var overridden = ConvertMatteToMaterial(new MatteMaterial { DiffuseColor = camera.ToonShadingOverrideColor }, enableDisplacement);
                // Marks the result so its holder can tell the camera replaced the material.
                // Nothing in this class reads the flag.
                overridden.MaterialOverriden = true;
                return overridden;
            }

            // These flags come from the inventory data model, not from mat, and are false when
            // matDM is null. Only the Look2 branch below reads them.
            var hasDiffTexture = matDM?.DiffuseMap != null;
            var hasSpecTexture = matDM?.SpecularMap != null;

            // A null material still renders: IES thumbnails get a neutral mid-grey matte, everything else a
            // bluish-grey glossy plastic.
            if (mat == null)
            {
                // forIesThumb only matters here. A non-null material converts the same way
                // whatever its value.
                if (forIesThumb)
                {
                    mat = new MatteMaterial { DiffuseColor = new Color3F(0.5f, 0.5f, 0.5f) };
                }
                else
                {
                    // This default goes through ConvertPlasticToMaterial like any other plastic,
                    // so it gets weighted colour inputs and the Finish parameters.
                    mat = new PlasticMaterial
                    {
                        DiffuseColor = new Color3F(0.7098f, 0.7254f, 0.7804f),
                        SpecularColor = new Color3F(1.0f, 1.0f, 1.0f),
                        Roughness = 0.05f
                    };
                }
            }

            // The first matching type wins, so a subclass is tested before its base class.
            if (mat is MatteMaterial)
                return ConvertMatteToMaterial(mat as MatteMaterial, enableDisplacement);
            // Each branch uses `is` and then `as`, so the cast cannot give null inside its branch.
            if (mat is MetalMaterial)
                return ConvertMetalToMaterial(mat as MetalMaterial, enableDisplacement);
            if (mat is PlasticMaterial)
                return ConvertPlasticToMaterial(mat as PlasticMaterial, enableDisplacement);
            if (mat is PaintMaterial)
                return ConvertPaintToMaterial(mat as PaintMaterial, enableDisplacement);
            if (mat is MetallicPaintMaterial)
                return ConvertMetallicPaintToMaterial(mat as MetallicPaintMaterial, enableDisplacement);
            if (mat is GlassMaterial)
                return ConvertGlassToMaterial(mat as GlassMaterial, enableDisplacement);
            if (mat is AnisotropicMaterial)
                return ConvertAnisoToMaterial(mat as AnisotropicMaterial, enableDisplacement);
            if (mat is ColorMaterial)
                return ConvertEmissiveToMaterial(mat as ColorMaterial, enableDisplacement);
            if (mat is GenericMaterial)
                return ConvertGenericToMaterial(mat as GenericMaterial, enableDisplacement);
            if (mat is ThinFilmMaterial)
                return ConvertThinFilmToMaterial(mat as ThinFilmMaterial, enableDisplacement);
            if (mat is BackscatterMaterial)
                return ConvertBackscatterToMaterial(mat as BackscatterMaterial, enableDisplacement);
            if (mat is SubsurfaceMaterial)
                return ConvertSubsurfaceToMaterial(mat as SubsurfaceMaterial, enableDisplacement);
            // Look2 is the only converter that uses the texture flags. It takes no displacement
            // flag and builds its own graph, so it never goes through Finish.
            if (mat is Look2Material look2)
                return Look2Converter.ConvertLook2(look2, hasDiffTexture, hasSpecTexture);
            // Generic MDL materials ignore enableDisplacement. The AxF case is told apart inside
            // the converter, not by a separate branch here.
            if (mat is GenericMdlMaterial)
                return ConvertGenericMdlToMaterial(mat as GenericMdlMaterial);
            if (mat is DsPbrMaterial)
                return ConvertDsPbrToMaterial(mat as DsPbrMaterial, enableDisplacement);
            // DsPbrMaterial is tested first. A material that matches both tests therefore takes
            // the DS PBR path.
            if (mat is PbrMaterial)
                return ConvertPbrToMaterial(mat as PbrMaterial, enableDisplacement);

            // A material matching no test above gives null, and so does a null material whose
            // default does not match any test. Callers must allow for a null result.
            return null;
        }

        /// <summary>
        /// Sets the MDL module and material name on the graph. With displacement off, it uses the "_nd"
        /// variant if one exists in msl_shaders next to the executing assembly.
        /// </summary>
        private static void AssignMdl(this ShaderGraph graph, string file, string name, bool enableDisplacement)
        {
            // GetDirectoryName can return null, for example for a root path, so "." is used in its
            // place. The same folder is used for the existence check and for SetSourceFile.
            var go = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? ".";
            // With displacement on, the module given by the caller is always used and no file
            // check runs.
            if (!enableDisplacement)
            {
                // The variant is looked for in the msl_shaders subfolder, while SetSourceFile
                // below gets the assembly folder itself and only the file name.
                if (File.Exists(Path.Combine(go, "msl_shaders", file + "_nd.mdl")))
                {
                    log.DebugFormat("Optimization: Substituting non-displacement MDL for {0}.", file);
                    // Both the module and the material name get the suffix. For example, bs_metal
                    // with bs_MetalMaterial becomes module bs_metal_nd and material
                    // bs_MetalMaterial_nd.
                    file += "_nd";
                    name += "_nd";
                }
                else
                {
                    log.DebugFormat("Using displacement mapped MDL {0} even though displacement mapping disabled.", file);
                }
            }

            // The declaration has the form mdl::module::material, for example
            // "mdl::bs_matte::bs_MatteMaterial", or "mdl::bs_matte_nd::bs_MatteMaterial_nd" after
            // substitution.
            graph.ShaderGraphDecl = $"mdl::{file}::{name}";
            graph.SetSourceFile(go, $"{file}.mdl");
        }

        private static MaterialImplInfo NewMaterial(string file, string name, bool enableDisplacement)
        {
            // A new info starts with no texture parameter names. Each converter sets the ones its
            // MDL material accepts, and Finish adds the common ones.
            var miaMaterial = new MaterialImplInfo { shaderGraph = new ShaderGraph() };
            miaMaterial.shaderGraph.AssignMdl(file, name, enableDisplacement);
            return miaMaterial;
        }

        /// <summary>
        /// Every converted material has a cutout opacity, which the transparency lookup links to, and a
        /// bump input; with displacement on also a displacement input, starting at 0.
        /// </summary>
        private static MaterialImplInfo Finish(MaterialImplInfo miaMaterial, bool enableDisplacement)
        {
            // cutout_opacity starts at 1 so the surface is fully opaque until a transparency
            // texture is linked to this parameter.
            miaMaterial.shaderGraph.AssignAttribute("cutout_opacity", 1.0f);
            miaMaterial.TransparencyTextureParameter = "cutout_opacity";
            // The bump input only gets a parameter name, not a default value. Displacement gets
            // both, and only when enabled, so a graph built without displacement has no displace
            // attribute.
            miaMaterial.BumpTextureParameter = "bump";
            if (enableDisplacement)
            {
                miaMaterial.shaderGraph.AssignAttribute("displace", 0.0f);
                miaMaterial.DisplacementTextureParameter = "displace";
            }

            return miaMaterial;
        }

        private static MaterialImplInfo ConvertSubsurfaceToMaterial(SubsurfaceMaterial material, bool enableDisplacement)
        {
            // The subsurface material sets no diffuse texture parameter. Its only texture slot
            // besides the Finish ones is the reflection colour.
            var miaMaterial = NewMaterial("bs_subsurface", "bs_SubsurfaceMaterial", enableDisplacement);
            miaMaterial.shaderGraph.AssignAttribute("ior", material.IndexOfRefraction);
            miaMaterial.shaderGraph.AssignAttribute("roughness", material.Roughness);
            // The reflection colour is passed as given, while the absorption colour below is
            // linearised with InvGamma and clamped.
            miaMaterial.shaderGraph.AssignAttribute("reflectioncolor", material.ReflectionColor);
            miaMaterial.SpecularTextureParameter = "reflectioncolor";
            miaMaterial.shaderGraph.AssignAttribute("absorptioncolor", ClampColorSat(material.AbsorptionColor.InvGamma()));
            miaMaterial.shaderGraph.AssignAttribute("scatteringcoefficient", material.ScatteringCoefficient);
            // ColorDensity is passed unchanged as the absorption distance.
            miaMaterial.shaderGraph.AssignAttribute("absorbdistance", material.ColorDensity);
            return Finish(miaMaterial, enableDisplacement);
        }

        private static MaterialImplInfo ConvertBackscatterToMaterial(BackscatterMaterial material, bool enableDisplacement)
        {
            // Apart from the module and material name, this converter is identical to
            // ConvertAnisoToMaterial below.
            var miaMaterial = NewMaterial("bs_retro", "bs_BackscatterMaterial", enableDisplacement);
            miaMaterial.shaderGraph.AssignAttribute("diffuse", material.DiffuseColor.InvGamma());
            // AssignWithWeight writes both "specular" and "specular_weight". The specular texture
            // links to the normalised colour, not to the weight.
            AssignWithWeight(miaMaterial, "specular", material.SpecularColor.InvGamma());
            miaMaterial.shaderGraph.AssignAttribute("ior", material.IndexOfRefraction);
            AssignAnisotropy(miaMaterial, material.Roughness, material.Eccentricity, material.AnisotropyRotation);
            miaMaterial.DiffuseTextureParameter = "diffuse";
            miaMaterial.SpecularTextureParameter = "specular";
            return Finish(miaMaterial, enableDisplacement);
        }

        private static MaterialImplInfo ConvertAnisoToMaterial(AnisotropicMaterial material, bool enableDisplacement)
        {
            // The anisotropic material uses the same inputs as the backscatter one: weighted
            // specular, raw IOR and the shared anisotropy mapping.
            var miaMaterial = NewMaterial("bs_aniso", "bs_AnisotropicMaterial", enableDisplacement);
            miaMaterial.shaderGraph.AssignAttribute("diffuse", material.DiffuseColor.InvGamma());
            AssignWithWeight(miaMaterial, "specular", material.SpecularColor.InvGamma());
            miaMaterial.shaderGraph.AssignAttribute("ior", material.IndexOfRefraction);
            AssignAnisotropy(miaMaterial, material.Roughness, material.Eccentricity, material.AnisotropyRotation);
            miaMaterial.DiffuseTextureParameter = "diffuse";
            miaMaterial.SpecularTextureParameter = "specular";
            return Finish(miaMaterial, enableDisplacement);
        }

        /// <summary>
        /// Roughness is divided by the eccentricity (which must be nonzero). The squared eccentricity is folded
        /// to at least 1, an eccentricity above 1 turning the direction a quarter turn; the rotation in radians
        /// becomes a fraction of a full turn counted the other way round, of which the fractional part is kept.
        /// </summary>
        private static void AssignAnisotropy(MaterialImplInfo miaMaterial, float roughness, float eccentricity, float anisotropyRotation)
        {
            // Worked example: roughness 0.4, eccentricity 2, rotation π/2. Roughness becomes 0.2,
            // the turn fraction is 1 - 0.25 = 0.75, and anisoinv is 4. Because 4 > 1, the fraction
            // becomes 1.0, so the rotation is 0. The anisotropy is (4 - 1) / 4 = 0.75.
            miaMaterial.shaderGraph.AssignAttribute("roughness", roughness / eccentricity);
            var anisotropy = 1f - (anisotropyRotation / (2.0f * (float)Math.PI));
            var anisoinv = eccentricity * eccentricity;
            // Eccentricity 0.5 gives 0.25, which is inverted to 4. That yields the same 0.75
            // strength as eccentricity 2 but keeps the 0.75 turn. Eccentricity 1 gives strength 0,
            // an isotropic highlight.
            if (anisoinv > 1f)
            {
                anisotropy += 0.25f;
            }
            else
            {
                anisoinv = 1f / anisoinv;
            }

            miaMaterial.shaderGraph.AssignAttribute("anisotropy", (anisoinv - 1.0f) / anisoinv);
            // The cast to int truncates toward zero. The kept part therefore lies in [0, 1) for
            // non-negative values, but stays negative when the rotation is above 2π.
            miaMaterial.shaderGraph.AssignAttribute("anisotropy_rotation", anisotropy - (int)anisotropy);
            miaMaterial.AnisoTextureParameter = "anisotropy_rotation";
        }

        private static MaterialImplInfo ConvertPlasticToMaterial(PlasticMaterial material, bool enableDisplacement)
        {
            // TwoSidedRendering true chooses the solid bs_plastic module, and false the thin
            // bs_thinplastic one. Both take the same inputs.
            var miaMaterial = material.TwoSidedRendering
                ? NewMaterial("bs_plastic", "bs_PlasticMaterial", enableDisplacement)
                : NewMaterial("bs_thinplastic", "bs_ThinPlasticMaterial", enableDisplacement);
            // Each of the four colour inputs gets a normalised colour and a matching "_weight"
            // attribute from AssignWithWeight.
            AssignWithWeight(miaMaterial, "diffuse", material.DiffuseColor.InvGamma());
            AssignWithWeight(miaMaterial, "specular", material.SpecularColor.InvGamma());
            AssignWithWeight(miaMaterial, "diffusion", material.DiffuseTransmission.InvGamma());
            // Only the solid plastic clamps the transmission colour.
            AssignWithWeight(miaMaterial, "transmission", material.TwoSidedRendering ? ClampColorSat(material.Transmission.InvGamma()) : material.Transmission.InvGamma());
            miaMaterial.shaderGraph.AssignAttribute("ior", material.IndexOfRefraction);
            miaMaterial.shaderGraph.AssignAttribute("roughness", material.Roughness);
            // Unlike the generic material, plastic passes the absorption distance for both the
            // solid and the thin variant.
            miaMaterial.shaderGraph.AssignAttribute("absorbdistance", material.ColorDensity);
            miaMaterial.DiffuseTextureParameter = "diffuse";
            miaMaterial.SpecularTextureParameter = "specular";
            return Finish(miaMaterial, enableDisplacement);
        }

        private static MaterialImplInfo ConvertMetallicPaintToMaterial(MetallicPaintMaterial material, bool enableDisplacement)
        {
            MaterialImplInfo miaMaterial;
            // The flaked and plain variants are different MDL materials. The texture parameter
            // names set below, basecolor and metalcolor, are shared by both.
            if (material.EnableFlakes)
            {
                miaMaterial = NewMaterial("bs_metallicpaintflaked", "bs_MetallicPaintMaterialFlaked", enableDisplacement);
                // MetalDistribution is scaled by 0.01, so a value of 50 becomes a flake size of
                // 0.5.
                miaMaterial.shaderGraph.AssignAttribute("metalflakesize", material.MetalDistribution * 0.01f);
                miaMaterial.shaderGraph.AssignAttribute("metalflakeangledistribution", material.MetalFlakeAngleDistribution);
                miaMaterial.shaderGraph.AssignAttribute("metalflakecoverage", material.MetalCoverage);
                // With flakes the base, edge and metal colours are tinted by the clearcoat colour.
                miaMaterial.shaderGraph.AssignAttribute("basecolor", (material.BaseColor * material.ClearCoatColor).InvGamma());
                miaMaterial.shaderGraph.AssignAttribute("baseedgecolor", (material.BaseEdgeColor * material.ClearCoatColor).InvGamma());
                // In the flaked path metalcolor is assigned directly, so that material has no
                // metalcolor_weight input. The plain path assigns it through AssignWithWeight.
                miaMaterial.shaderGraph.AssignAttribute("metalcolor", (material.MetalColor * material.ClearCoatColor).InvGamma());
            }
            else
            {
                miaMaterial = NewMaterial("bs_metallicpaint", "bs_MetallicPaintMaterial", enableDisplacement);
                miaMaterial.shaderGraph.AssignAttribute("basecolor", material.DiffuseColor.InvGamma());
                miaMaterial.shaderGraph.AssignAttribute("baseedgecolor", material.DiffuseEdgeColor.InvGamma());
                AssignWithWeight(miaMaterial, "metalcolor", material.SpecularColor.InvGamma());
            }

            miaMaterial.shaderGraph.AssignAttribute("baseedgebias", material.BaseEdgeBias);
            miaMaterial.shaderGraph.AssignAttribute("metalroughness", material.MetalRoughness);
            miaMaterial.shaderGraph.AssignAttribute("clearcoatroughness", material.ClearcoatRoughness);
            miaMaterial.shaderGraph.AssignAttribute("clearcoatior", material.IndexOfRefraction);
            // The clear-coat colour attribute comes from ReflectionColor. ClearCoatColor is used
            // only to tint the flaked colours above.
            miaMaterial.shaderGraph.AssignAttribute("clearcoatcolor", material.ReflectionColor.InvGamma());
            miaMaterial.DiffuseTextureParameter = "basecolor";
            miaMaterial.SpecularTextureParameter = "metalcolor";
            return Finish(miaMaterial, enableDisplacement);
        }

        private static MaterialImplInfo ConvertGenericToMaterial(GenericMaterial material, bool enableDisplacement)
        {
            // Same pattern as plastic, but transmission is never clamped here and the absorption
            // distance goes only to the solid variant.
            var miaMaterial = material.TwoSidedRendering
                ? NewMaterial("bs_generic", "bs_GenericMaterial", enableDisplacement)
                : NewMaterial("bs_thingeneric", "bs_ThinGenericMaterial", enableDisplacement);
            AssignWithWeight(miaMaterial, "diffuse", material.DiffuseColor.InvGamma());
            AssignWithWeight(miaMaterial, "specular", material.SpecularColor.InvGamma());
            AssignWithWeight(miaMaterial, "diffusion", material.DiffuseTransmission.InvGamma());
            // The transmission input takes TransparencyColor, weighted like the other colours.
            AssignWithWeight(miaMaterial, "transmission", material.TransparencyColor.InvGamma());
            miaMaterial.shaderGraph.AssignAttribute("ior", material.IndexOfRefraction);
            miaMaterial.shaderGraph.AssignAttribute("insideroughness", material.InsideRoughness);
            miaMaterial.shaderGraph.AssignAttribute("roughness", material.Roughness);
            if (material.TwoSidedRendering)
            {
                miaMaterial.shaderGraph.AssignAttribute("absorbdistance", material.ColorDensity);
            }

            // The emissive colour is linearized and multiplied by π.
            miaMaterial.shaderGraph.AssignAttribute("emissive", material.EmissiveColor.ToColor3F().InvGamma() * (float)Math.PI);
            miaMaterial.DiffuseTextureParameter = "diffuse";
            miaMaterial.SpecularTextureParameter = "specular";
            return Finish(miaMaterial, enableDisplacement);
        }

        private static MaterialImplInfo ConvertPbrToMaterial(PbrMaterial uiMaterial, bool enableDisplacement)
        {
            // PBR does not call Finish, so it gets no bump or displacement parameter.
            // enableDisplacement only affects which module AssignMdl picks.
            var miaMaterial = NewMaterial("evisupbr_1_1_1", "evisu_pbr", enableDisplacement);
            // Only albedo and specular tint are linearised. The attenuation and emission colours
            // below are passed as stored.
            miaMaterial.shaderGraph.AssignAttribute("albedo", uiMaterial.BaseColor.InvGamma());
            miaMaterial.shaderGraph.AssignAttribute("specularTint", uiMaterial.PbrSpecularColor.InvGamma());
            miaMaterial.shaderGraph.AssignAttribute("metallic", uiMaterial.PbrMetallic);
            miaMaterial.shaderGraph.AssignAttribute("roughness", uiMaterial.PbrRoughness);
            miaMaterial.shaderGraph.AssignAttribute("transparency", uiMaterial.PbrTransparency);
            miaMaterial.shaderGraph.AssignAttribute("clearcoat", uiMaterial.PbrClearcoatAmount);
            miaMaterial.shaderGraph.AssignAttribute("clearcoatRoughness", uiMaterial.PbrClearcoatRoughness);
            miaMaterial.shaderGraph.AssignAttribute("thinWalled", uiMaterial.PbrTwoSidedRendering);
            miaMaterial.shaderGraph.AssignAttribute("ior", uiMaterial.PbrIor);
            miaMaterial.shaderGraph.AssignAttribute("attenuationColor", uiMaterial.TransparencyColor);
            miaMaterial.shaderGraph.AssignAttribute("attenuationDistance", uiMaterial.PbrColorDensity);
            miaMaterial.shaderGraph.AssignAttribute("emissionColor", uiMaterial.EmissiveColor.ToColor3F());
            miaMaterial.shaderGraph.AssignAttribute("emissionValue", uiMaterial.PbrIntensity);
            // Set here directly because Finish is not called on this path. It has the same opaque
            // default and the same texture name as the other converters.
            miaMaterial.shaderGraph.AssignAttribute("cutout_opacity", 1.0f);
            miaMaterial.DiffuseTextureParameter = "albedo";
            // Roughness and metallic texture names are set only by the PBR and DS PBR converters.
            // The other converters leave them unset.
            miaMaterial.RoughnessTextureParameter = "roughness";
            miaMaterial.TransparencyTextureParameter = "cutout_opacity";
            miaMaterial.MetallicTextureParameter = "metallic";
            miaMaterial.SpecularTextureParameter = "specularTint";
            return miaMaterial;
        }

        /// <summary>
        /// A DS PBR material hands its parameters on as they are, under the DS PBR parameter names, which the
        /// texture lookups link to as well.
        /// </summary>
        private static MaterialImplInfo ConvertDsPbrToMaterial(DsPbrMaterial material, bool enableDisplacement)
        {
            // No source file is set and AssignMdl is not used, so no "_nd" substitution happens.
            // enableDisplacement only decides whether the displacement texture name is set.
            var miaMaterial = new MaterialImplInfo { shaderGraph = new ShaderGraph { ShaderGraphDecl = "dspbr::" + material.MaterialSubType } };
            foreach (var parameter in material.MaterialParameterItemList)
            {
                // Contains compares Type objects exactly. A value is passed on only when its
                // runtime type is one of the listed types; a long, a subclass or a null value is
                // skipped without an error.
                if (parameter.ParameterValue != null && supportedGenericTypes.Contains(parameter.ParameterValue.GetType()))
                    miaMaterial.shaderGraph.AssignAttribute(parameter.ParameterName, parameter.ParameterValue);
            }

            miaMaterial.DiffuseTextureParameter = DsPbrMaterial.DiffuseMapParameterName;
            miaMaterial.SpecularTextureParameter = DsPbrMaterial.SpecularMapParameterName;
            miaMaterial.MetallicTextureParameter = DsPbrMaterial.MetallicMapParameterName;
            miaMaterial.RoughnessTextureParameter = DsPbrMaterial.RoughnessMapParameterName;
            miaMaterial.TransparencyTextureParameter = DsPbrMaterial.TransparencyMapParameterName;
            miaMaterial.AnisoTextureParameter = DsPbrMaterial.AnisotropicMapParameterName;
            miaMaterial.BumpTextureParameter = DsPbrMaterial.BumpMapParameterName;
            if (enableDisplacement)
                miaMaterial.DisplacementTextureParameter = DsPbrMaterial.DisplacementMapParameterName;
            return miaMaterial;
        }

        private static MaterialImplInfo ConvertPaintToMaterial(PaintMaterial material, bool enableDisplacement)
        {
            // Paint takes its roughness attribute from ClearcoatRoughness. There is no separate
            // base roughness input.
            var miaMaterial = NewMaterial("bs_paint", "bs_PaintMaterial", enableDisplacement);
            miaMaterial.shaderGraph.AssignAttribute("diffuse", material.DiffuseColor.InvGamma());
            miaMaterial.shaderGraph.AssignAttribute("roughness", material.ClearcoatRoughness);
            miaMaterial.shaderGraph.AssignAttribute("ior", material.IndexOfRefraction);
            // Unlike the other colours here, the specular colour is weighted without InvGamma.
            AssignWithWeight(miaMaterial, "specular", material.SpecularColor);
            miaMaterial.DiffuseTextureParameter = "diffuse";
            miaMaterial.SpecularTextureParameter = "specular";
            return Finish(miaMaterial, enableDisplacement);
        }

        private static MaterialImplInfo ConvertGlassToMaterial(GlassMaterial material, bool enableDisplacement)
        {
            MaterialImplInfo miaMaterial;
            if (material.TwoSidedRendering)
            {
                // The solid glass clamps its colour away from exactly 0 and 1 and adds absorption
                // distance and Abbe number. The thin variant below passes the linearised colour
                // unclamped and has neither input.
                miaMaterial = NewMaterial("bs_glass", "bs_GlassMaterial", enableDisplacement);
                miaMaterial.shaderGraph.AssignAttribute("glass", ClampColorSat(material.GlassColor.InvGamma()));
                miaMaterial.shaderGraph.AssignAttribute("absorbdistance", material.ColorDensity);
                // Dispersion is used only for gems.
                miaMaterial.shaderGraph.AssignAttribute("abbe", material.IsGem ? material.AbbeNumber : 0f);
            }
            else
            {
                miaMaterial = NewMaterial("bs_thinglass", "bs_ThinGlassMaterial", enableDisplacement);
                miaMaterial.shaderGraph.AssignAttribute("glass", material.GlassColor.InvGamma());
            }

            miaMaterial.shaderGraph.AssignAttribute("ior", material.IndexOfRefraction);
            miaMaterial.shaderGraph.AssignAttribute("roughness", material.Roughness);
            // The reflection tint is always white; the specular texture slot drives it.
            miaMaterial.shaderGraph.AssignAttribute("reflection", Color3F.White);
            // Glass sets no diffuse texture parameter, so a diffuse map has nowhere to link on
            // this material.
            miaMaterial.SpecularTextureParameter = "reflection";
            return Finish(miaMaterial, enableDisplacement);
        }

        private static MaterialImplInfo ConvertThinFilmToMaterial(ThinFilmMaterial material, bool enableDisplacement)
        {
            // Thin film follows the solid-glass pattern: a clamped glass colour, an absorption
            // distance and a white reflection linked to the specular texture, plus the film
            // inputs.
            var miaMaterial = NewMaterial("bs_thinfilm", "bs_ThinFilmMaterial", enableDisplacement);
            miaMaterial.shaderGraph.AssignAttribute("ior", material.IndexOfRefraction);
            miaMaterial.shaderGraph.AssignAttribute("roughness", material.Roughness);
            miaMaterial.shaderGraph.AssignAttribute("reflection", Color3F.White);
            miaMaterial.SpecularTextureParameter = "reflection";
            miaMaterial.shaderGraph.AssignAttribute("glass", ClampColorSat(material.GlassColor.InvGamma()));
            miaMaterial.shaderGraph.AssignAttribute("absorbdistance", material.ColorDensity);
            miaMaterial.shaderGraph.AssignAttribute("filmthickness", material.FilmThickness);
            miaMaterial.shaderGraph.AssignAttribute("filmthicknessminmultiplier", material.FilmThicknessMinMultiplier);
            miaMaterial.shaderGraph.AssignAttribute("filmthicknessnoisescale", material.FilmThicknessNoiseScale);
            miaMaterial.shaderGraph.AssignAttribute("filmior", material.FilmIndexOfRefraction);
            return Finish(miaMaterial, enableDisplacement);
        }

        private static MaterialImplInfo ConvertMatteToMaterial(MatteMaterial material, bool enableDisplacement)
        {
            // Matte is the smallest converter: one linearised diffuse colour that the diffuse
            // texture links to, plus the Finish inputs.
            var miaMaterial = NewMaterial("bs_matte", "bs_MatteMaterial", enableDisplacement);
            miaMaterial.shaderGraph.AssignAttribute("diffuse", material.DiffuseColor.InvGamma());
            miaMaterial.DiffuseTextureParameter = "diffuse";
            return Finish(miaMaterial, enableDisplacement);
        }

        private static MaterialImplInfo ConvertEmissiveToMaterial(ColorMaterial material, bool enableDisplacement)
        {
            var miaMaterial = NewMaterial("bs_emissive", "bs_EmissiveMaterial", enableDisplacement);
            // The intensity is multiplied by π, so an intensity of 2 becomes about 6.283. The
            // colour is linearised separately, and the diffuse texture links to that colour.
            miaMaterial.shaderGraph.AssignAttribute("intensity", material.Intensity * (float)Math.PI);
            miaMaterial.shaderGraph.AssignAttribute("intensityfront", material.Color.InvGamma());
            // The back face emits only when facing is Both.
            miaMaterial.shaderGraph.AssignAttribute("backmultiplier", material.EmissiveFacing == EmissiveFacingEnum.Both ? 1.0f : 0.0f);
            miaMaterial.DiffuseTextureParameter = "intensityfront";
            return Finish(miaMaterial, enableDisplacement);
        }

        private static MaterialImplInfo ConvertMetalToMaterial(MetalMaterial material, bool enableDisplacement)
        {
            // Metal assigns its specular colour directly, without a weight input, so the specular
            // texture replaces the whole colour.
            var miaMaterial = NewMaterial("bs_metal", "bs_MetalMaterial", enableDisplacement);
            miaMaterial.shaderGraph.AssignAttribute("specular", material.SpecularColor.InvGamma());
            miaMaterial.shaderGraph.AssignAttribute("roughness", material.Roughness);
            miaMaterial.shaderGraph.AssignAttribute("ior", material.IndexOfRefraction);
            miaMaterial.SpecularTextureParameter = "specular";
            return Finish(miaMaterial, enableDisplacement);
        }

        /// <summary>
        /// Builds the declaration from the MDL file name and the material database name; for AxF hyphens in
        /// the file name become underscores. The source file is resolved under ${shader}.
        /// </summary>
        private static MaterialImplInfo ConvertGenericMdlToMaterial(GenericMdlMaterial material)
        {
            // For AxF, hyphens are replaced in the whole path before the file name is taken. For
            // example, "car-paint.mdl" gives module car_paint and the declaration
            // "mdl::axf::car_paint::" plus the database name without extension.
            var module = Path.GetFileNameWithoutExtension(material is GenericAxfMaterial ? material.MdlFilePath.Replace("-", "_") : material.MdlFilePath);
            var miaMaterial = new MaterialImplInfo
            {
                shaderGraph = new ShaderGraph
                {
                    ShaderGraphDecl = (material is GenericAxfMaterial ? "mdl::axf::" : "mdl::") + module + "::" + Path.GetFileNameWithoutExtension(material.MdlMaterialDataBaseName),
                    DeclSourceFile = "${shader}/" + Path.GetFileName(material.MdlFilePath)
                }
            };

            // GetType is called on every value directly, so each parameter value here must be
            // non-null. Only exact matches of the supported types are passed on.
            foreach (var parameterValue in material.MaterialParameterItemList)
            {
                if (supportedGenericTypes.Contains(parameterValue.ParameterValue.GetType()))
                    miaMaterial.shaderGraph.AssignAttribute(parameterValue.ParameterName, parameterValue.ParameterValue);
            }

            // No texture parameter names are set for generic MDL materials, so texture lookups
            // have no target parameters on them.
            return miaMaterial;
        }

        /// <summary>
        /// Clamps each component into [0.000001, 0.999999], so an absorption or glass colour is never exactly
        /// 0 or 1.
        /// </summary>
        private static Color3F ClampColorSat(Color3F color)
        {
            // For example, (0, 0.5, 1.2) becomes (0.000001, 0.5, 0.999999).
            return new Color3F(MathHelpers.Clamp(color.R, 0.000001f, 0.999999f),
                MathHelpers.Clamp(color.G, 0.000001f, 0.999999f),
                MathHelpers.Clamp(color.B, 0.000001f, 0.999999f));
        }

        /// <summary>
        /// Assigns a colour scaled so its largest component is 1, and that component as its weight; a near
        /// black colour gets black with weight 0.
        /// </summary>
        private static void AssignWithWeight(MaterialImplInfo m, string param, Color3F color)
        {
            // The 1e-6 threshold avoids dividing by a maximum that is almost zero. Such colours
            // get an explicit black colour with zero weight.
            if (color.Max() < 1e-6f)
            {
                m.shaderGraph.AssignAttribute(param, Color3F.Black);
                m.shaderGraph.AssignAttribute(param + "_weight", 0.0f);
                return;
            }

            // For example, (0.2, 0.4, 0.8) gives the colour (0.25, 0.5, 1) with weight 0.8. A
            // colour above 1, such as (2, 1, 0), gives (1, 0.5, 0) with weight 2, so the weight
            // can exceed 1.
            m.shaderGraph.AssignAttribute(param, color * (1.0f / color.Max()));
            m.shaderGraph.AssignAttribute(param + "_weight", color.Max());
        }

        /// <summary>
        /// Clamps roughness to [0, 0.5], doubles it, takes the fourth root and inverts the result; under 0.001
        /// gives 1.
        /// </summary>
        public static float ConvertRoughnessToReflGloss(float roughness)
        {
            // Negative values also fall under this test, so any roughness below 0.001 becomes 0
            // and gives gloss 1.
            if (roughness < 0.001f)
            {
                roughness = 0f;
            }

            if (roughness > 0.5f)
            {
                roughness = 0.5f;
            }

            // For example, roughness 0.125 gives 0.25 to the power 0.25, which is about 0.707, so
            // the gloss is about 0.293. Roughness 0.5 or more gives gloss 0.
            return 1 - (float)Math.Pow(roughness * 2, 0.25f);
        }

        /// <summary>
        /// A multi-layer material is reduced to its top (last) layer; any other material, or one without
        /// layers, is returned unchanged.
        /// </summary>
        public static UserMaterial ConvertMultiLayerMaterialToUserMaterial(UserMaterial targetMaterial)
        {
            // The Count test keeps an empty multi-layer material from indexing at -1. Such a
            // material is returned as it is.
            if (targetMaterial is MultiLayerRuntimeMaterial multiLayer && multiLayer.MaterialSequence.Count > 0)
            {
                return multiLayer.MaterialSequence[multiLayer.MaterialSequence.Count - 1].Material;
            }

            return targetMaterial;
        }
    }
}
