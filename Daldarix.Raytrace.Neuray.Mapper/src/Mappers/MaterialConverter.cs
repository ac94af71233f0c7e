/*
 * Turns the application's material objects into MaterialImplInfo records that name an MDL shader
 * and carry its parameter values. ConstructMiaMaterial is the entry point: it builds a default
 * material when none is given, then picks a converter by runtime type. Most converters create a
 * ShaderGraph, select the MDL module with AssignMdl (which may switch to a non-displacement file
 * variant), assign attributes, record which attribute names the texture fields refer to, and add a
 * zero 'displace' attribute when displacement is on. Colors are split into a normalized color plus
 * weight by AssignWithWeight, or held strictly inside (0,1) by ClampColorSat. Two public helpers
 * map roughness to glossiness and reduce a multi-layer material to its top layer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Daldarix.Common.Asset;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    /// <summary>
    /// Provides functions on how to convert our Material classes (from the .common assembly) to
    /// mray materials. Used for setting exchange materials into mia materials
    /// </summary>
    public static class MaterialConverter
    {
        /// <summary>
        /// Used only by AssignMdl, to report which MDL file variant was chosen.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger();

        /// <summary>
        /// The generic MDL material supports a special set of allowed parameter types
        /// This list manages that.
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
        /// Picks the converter for the runtime type of mat and returns its result, or null when no
        /// check below matches. matDM is read only to see whether diffuse and specular maps exist;
        /// a null matDM counts as having neither, and those flags reach only the Look2 path.
        /// </summary>
        public static MaterialImplInfo ConstructMiaMaterial(IInventoryMaterialDataModel matDM,
            UserMaterial mat, bool enableDisplacement, bool forIesThumb = false)
        {
            var hasDiffTexture = matDM?.DiffuseMap != null;
            var hasSpecTexture = matDM?.SpecularMap != null;

            // With no material, a default is built and then sent through the normal dispatch
            // below: a mid-gray matte (0.5 per channel) for IES thumbnails, otherwise a
            // bluish-gray plastic with white specular and roughness 0.05.
            if (mat == null)
            {
                if (forIesThumb)
                {
                    mat = new MatteMaterial
                    {
                        DiffuseColor = new Color3F(0.5f, 0.5f, 0.5f)
                    };
                }
                else
                {
                    mat = new PlasticMaterial
                    {
                        DiffuseColor = new Color3F(0.7098f, 0.7254f, 0.7804f),
                        SpecularColor = new Color3F(1.0f, 1.0f, 1.0f),
                        Roughness = 0.05f
                    };
                }
            }

            // Checks run in this order and the first match wins, so if any listed type derives
            // from another, the earlier check decides which converter runs.
            if (mat is MatteMaterial)
                return ConvertMatteToMaterial(mat as MatteMaterial, enableDisplacement);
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
            // Look2 conversion ignores enableDisplacement and instead receives the
            // texture-presence flags computed above.
            if (mat is Look2Material look2)
                return Look2Converter.ConvertLook2(look2, hasDiffTexture, hasSpecTexture);
            // The generic MDL path takes no displacement flag, and the PBR call relies on its
            // default of true, so AssignMdl never swaps in an _nd file for PBR.
            if (mat is GenericMdlMaterial)
                return ConvertGenericMdlToMaterial(mat as GenericMdlMaterial);
            if (mat is PbrMaterial)
                return ConvertPbrToMaterial(mat as PbrMaterial);

            return null;
        }

        /// <summary>
        /// Extension on ShaderGraph that sets the MDL declaration "mdl::file::name" and the source
        /// file. When displacement is off and msl_shaders holds file + "_nd.mdl", both names gain
        /// "_nd": "bs_matte", "bs_MatteMaterial" becomes "mdl::bs_matte_nd::bs_MatteMaterial_nd"
        /// with source "bs_matte_nd.mdl". When the _nd file is missing, the plain file is used and
        /// a debug message is logged.
        /// </summary>
        private static void AssignMdl(this ShaderGraph graph, string file, string name, bool enableDisplacement)
        {
            // Shader files are looked up next to the executing assembly; when GetDirectoryName
            // returns null, "." is used instead.
            var assemblyDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? ".";
            if (!enableDisplacement)
            {
                if (File.Exists(Path.Combine(assemblyDirectory, "msl_shaders", file + "_nd.mdl")))
                {
                    log.DebugFormat("Optimization: Substituting non-displacement MDL for {0}.", file);
                    file += "_nd";
                    name += "_nd";
                }
                else
                {
                    log.DebugFormat("Using displacement mapped MDL {0} even though displacement mapping disabled.",
                        file);
                }
            }

            // Built after any suffix was added, so the declaration and the file passed to
            // SetSourceFile always name the same module.
            graph.ShaderGraphDecl = $"mdl::{file}::{name}";
            graph.SetSourceFile(assemblyDirectory, $"{file}.mdl");
        }

        /// <summary>
        /// Maps a subsurface material onto the bs_subsurface module: refraction, roughness and
        /// reflection color pass through, and the absorption color is adjusted and clamped before
        /// use.
        /// </summary>
        private static MaterialImplInfo ConvertSubsurfaceToMaterial(SubsurfaceMaterial material, bool enableDisplacement)
        {
            var miaMaterial = new MaterialImplInfo();
            miaMaterial.shaderGraph = new ShaderGraph();
            miaMaterial.shaderGraph.AssignMdl("bs_subsurface", "bs_SubsurfaceMaterial", enableDisplacement);

            miaMaterial.shaderGraph.AssignAttribute("ior", material.IndexOfRefraction);
            miaMaterial.shaderGraph.AssignAttribute("roughness", material.Roughness);
            miaMaterial.shaderGraph.AssignAttribute("reflectioncolor", material.ReflectionColor);
            // Every *TextureParameter field set in this file names an attribute that the same
            // converter assigns, so renaming an attribute means renaming it in the matching field
            // too.
            miaMaterial.specularTextureParameter = "reflectioncolor";
            // Absorption color goes through InvGamma and then ClampColorSat, so no channel reaches
            // exactly 0 or 1.
            var adjustedColor = material.AbsorptionColor.InvGamma();
            var absorbcolor = ClampColorSat(adjustedColor);
            miaMaterial.shaderGraph.AssignAttribute("absorptioncolor", absorbcolor);
            miaMaterial.shaderGraph.AssignAttribute("scatteringcoefficient", material.ScatteringCoefficient);
            miaMaterial.shaderGraph.AssignAttribute("absorbdistance", material.ColorDensity);
            // cutout_opacity starts at 1.0 in every converter here except the generic MDL one, and
            // transparencyTextureParameter points at it.
            miaMaterial.shaderGraph.AssignAttribute("cutout_opacity", 1.0f);
            miaMaterial.transparencyTextureParameter = "cutout_opacity";


            // With displacement on, a 'displace' attribute of 0 is added; with it off, the graph
            // has no such attribute.
            if (enableDisplacement)
                ModifyForDisplacability(miaMaterial);

            return miaMaterial;
        }

        /// <summary>
        /// Maps a backscatter material onto the bs_retro module, using the same roughness and
        /// anisotropy mapping as ConvertAnisoToMaterial; specular is split into color and weight.
        /// </summary>
        private static MaterialImplInfo ConvertBackscatterToMaterial(BackscatterMaterial material, bool enableDisplacement)
        {
            var miaMaterial = new MaterialImplInfo();
            miaMaterial.shaderGraph = new ShaderGraph();
            miaMaterial.shaderGraph.AssignMdl("bs_retro", "bs_BackscatterMaterial", enableDisplacement);

            miaMaterial.shaderGraph.AssignAttribute("diffuse", material.DiffuseColor.InvGamma());
            AssignWithWeight(miaMaterial, "specular", material.SpecularColor.InvGamma());
            miaMaterial.shaderGraph.AssignAttribute("ior", material.IndexOfRefraction);
            // Roughness is divided by Eccentricity: roughness 0.2 with eccentricity 2 sends 0.1.
            miaMaterial.shaderGraph.AssignAttribute("roughness", material.Roughness / material.Eccentricity);
            var rotation = 0f;
            // Treats AnisotropyRotation as radians and turns it into a reversed fraction of a full
            // turn: π/2 gives 1 - 0.25 = 0.75.
            var anisotropy = 1f - (material.AnisotropyRotation / (2.0f * (float) Math.PI));
            // Eccentricity squared, folded so it is at least 1. Above 1 it stays and the rotation
            // gains a quarter turn; otherwise it is inverted. Eccentricity 2 and 0.5 both end at 4
            // and differ only by that 0.25 turn.
            var anisoinv = material.Eccentricity * material.Eccentricity;
            if (anisoinv > 1f)
            {
                anisotropy += 0.25f;
            }
            else
            {
                anisoinv = 1f / anisoinv;
            }

            // Despite its name, rotation holds the anisotropy strength 1 - 1/anisoinv: anisoinv 4
            // gives 0.75, and eccentricity 1 gives 0.
            rotation = (anisoinv - 1.0f) / anisoinv;
            miaMaterial.shaderGraph.AssignAttribute("anisotropy", rotation);
            // Only the fractional part is kept: 0.75 + 0.25 = 1.0 becomes 0. The int cast
            // truncates toward zero, so a negative value keeps its sign.
            miaMaterial.shaderGraph.AssignAttribute("anisotropy_rotation", anisotropy - (int) anisotropy);
            miaMaterial.diffuseTextureParameter = "diffuse";
            miaMaterial.specularTextureParameter = "specular";
            miaMaterial.anisoTextureParameter = "anisotropy_rotation";
            miaMaterial.shaderGraph.AssignAttribute("cutout_opacity", 1.0f);
            miaMaterial.transparencyTextureParameter = "cutout_opacity";


            if (enableDisplacement)
                ModifyForDisplacability(miaMaterial);

            return miaMaterial;
        }

        /// <summary>
        /// Diffuse, specular, diffuse transmission and transmission each go through
        /// AssignWithWeight, so each becomes a normalized color plus a matching '_weight'
        /// attribute.
        /// </summary>
        private static MaterialImplInfo ConvertPlasticToMaterial(PlasticMaterial material, bool enableDisplacement)
        {
            MaterialImplInfo miaMaterial = new MaterialImplInfo();
            miaMaterial.shaderGraph = new ShaderGraph();
            AssignWithWeight(miaMaterial, "diffuse", material.DiffuseColor.InvGamma());
            AssignWithWeight(miaMaterial, "specular", material.SpecularColor.InvGamma());
            AssignWithWeight(miaMaterial, "diffusion", material.DiffuseTransmission.InvGamma());
            miaMaterial.shaderGraph.AssignAttribute("ior", material.IndexOfRefraction);
            miaMaterial.shaderGraph.AssignAttribute("roughness", material.Roughness);
            miaMaterial.shaderGraph.AssignAttribute("absorbdistance", material.ColorDensity);
            miaMaterial.diffuseTextureParameter = "diffuse";
            miaMaterial.specularTextureParameter = "specular";

            // TwoSidedRendering selects the bs_plastic module, whose transmission color is clamped
            // into (0,1) first; otherwise bs_thinplastic takes it unclamped. absorbdistance is
            // assigned in both cases.
            if (material.TwoSidedRendering)
            {
                miaMaterial.shaderGraph.AssignMdl("bs_plastic", "bs_PlasticMaterial", enableDisplacement);
                var absorbcolor = ClampColorSat(material.Transmission.InvGamma());
                AssignWithWeight(miaMaterial, "transmission", absorbcolor);
            }
            else
            {
                miaMaterial.shaderGraph.AssignMdl("bs_thinplastic", "bs_ThinPlasticMaterial", enableDisplacement);
                AssignWithWeight(miaMaterial, "transmission", material.Transmission.InvGamma());
            }


            miaMaterial.shaderGraph.AssignAttribute("cutout_opacity", 1.0f);
            miaMaterial.transparencyTextureParameter = "cutout_opacity";

            if (enableDisplacement)
                ModifyForDisplacability(miaMaterial);

            return miaMaterial;
        }

        /// <summary>
        /// Flakes select a separate module with flake attributes and colors tinted by the clear
        /// coat; without flakes the diffuse and specular colors feed base and metal color. The
        /// remaining clear-coat and roughness attributes are shared.
        /// </summary>
        private static MaterialImplInfo ConvertMetallicPaintToMaterial(MetallicPaintMaterial material, bool enableDisplacement)
        {
            MaterialImplInfo miaMaterial = new MaterialImplInfo();
            miaMaterial.shaderGraph = new ShaderGraph();
            if (material.EnableFlakes)
            {
                miaMaterial.shaderGraph.AssignMdl("bs_metallicpaintflaked", "bs_MetallicPaintMaterialFlaked", enableDisplacement);
                // MetalDistribution is scaled by 0.01, so 50 becomes a flake size of 0.5.
                miaMaterial.shaderGraph.AssignAttribute("metalflakesize", material.MetalDistribution * 0.01f);
                miaMaterial.shaderGraph.AssignAttribute("metalflakeangledistribution", material.MetalFlakeAngleDistribution);
                miaMaterial.shaderGraph.AssignAttribute("metalflakecoverage", material.MetalCoverage);
                // Each flaked color is multiplied by ClearCoatColor before InvGamma.
                miaMaterial.shaderGraph.AssignAttribute("basecolor", (material.BaseColor * material.ClearCoatColor).InvGamma());
                miaMaterial.shaderGraph.AssignAttribute("baseedgecolor", (material.BaseEdgeColor * material.ClearCoatColor).InvGamma());
                miaMaterial.shaderGraph.AssignAttribute("metalcolor", (material.MetalColor * material.ClearCoatColor).InvGamma());
            }
            else
            {
                miaMaterial.shaderGraph.AssignMdl("bs_metallicpaint", "bs_MetallicPaintMaterial", enableDisplacement);
                miaMaterial.shaderGraph.AssignAttribute("basecolor", material.DiffuseColor.InvGamma());
                miaMaterial.shaderGraph.AssignAttribute("baseedgecolor", material.DiffuseEdgeColor.InvGamma());
                // Only this branch splits metalcolor into a color and metalcolor_weight; the
                // flaked branch assigns the tinted color with no weight.
                AssignWithWeight(miaMaterial, "metalcolor", material.SpecularColor.InvGamma());
            }

            miaMaterial.shaderGraph.AssignAttribute("baseedgebias", material.BaseEdgeBias);
            miaMaterial.shaderGraph.AssignAttribute("metalroughness", material.MetalRoughness);
            miaMaterial.shaderGraph.AssignAttribute("clearcoatroughness", material.ClearcoatRoughness);
            miaMaterial.shaderGraph.AssignAttribute("clearcoatior", material.IndexOfRefraction);
            miaMaterial.shaderGraph.AssignAttribute("clearcoatcolor", material.ReflectionColor.InvGamma());
            miaMaterial.diffuseTextureParameter = "basecolor";
            miaMaterial.specularTextureParameter = "metalcolor";
            miaMaterial.shaderGraph.AssignAttribute("cutout_opacity", 1.0f);
            miaMaterial.transparencyTextureParameter = "cutout_opacity";

            if (enableDisplacement)
                ModifyForDisplacability(miaMaterial);

            return miaMaterial;
        }

        /// <summary>
        /// Like the plastic converter, four colors are split into color and weight, and
        /// TwoSidedRendering picks the thick or thin module; this one also has inside roughness and
        /// an emissive term.
        /// </summary>
        private static MaterialImplInfo ConvertGenericToMaterial(GenericMaterial material, bool enableDisplacement)
        {
            MaterialImplInfo miaMaterial = new MaterialImplInfo();
            miaMaterial.shaderGraph = new ShaderGraph();
            AssignWithWeight(miaMaterial, "diffuse", material.DiffuseColor.InvGamma());
            AssignWithWeight(miaMaterial, "specular", material.SpecularColor.InvGamma());
            AssignWithWeight(miaMaterial, "diffusion", material.DiffuseTransmission.InvGamma());
            AssignWithWeight(miaMaterial, "transmission", material.TransparencyColor.InvGamma());
            miaMaterial.shaderGraph.AssignAttribute("ior", material.IndexOfRefraction);
            miaMaterial.shaderGraph.AssignAttribute("insideroughness", material.InsideRoughness);
            miaMaterial.shaderGraph.AssignAttribute("roughness", material.Roughness);
            miaMaterial.diffuseTextureParameter = "diffuse";
            miaMaterial.specularTextureParameter = "specular";

            // absorbdistance is set only for the two-sided bs_generic module; the thin module gets
            // none.
            if (material.TwoSidedRendering)
            {
                miaMaterial.shaderGraph.AssignMdl("bs_generic", "bs_GenericMaterial", enableDisplacement);
                miaMaterial.shaderGraph.AssignAttribute("absorbdistance", material.ColorDensity);
            }
            else
            {
                miaMaterial.shaderGraph.AssignMdl("bs_thingeneric", "bs_ThinGenericMaterial", enableDisplacement);
            }

            // Emissive color is multiplied by π after InvGamma, so a channel of 0.5 after InvGamma
            // becomes about 1.571.
            miaMaterial.shaderGraph.AssignAttribute("emissive", material.EmissiveColor.ToColor3F().InvGamma() * (float) Math.PI);
            miaMaterial.shaderGraph.AssignAttribute("cutout_opacity", 1.0f);
            miaMaterial.transparencyTextureParameter = "cutout_opacity";

            if (enableDisplacement)
                ModifyForDisplacability(miaMaterial);

            return miaMaterial;
        }

        /// <summary>
        /// Converts a PbrMaterial to the bs_pbr MDL shader.
        /// </summary>
        /// <param name="uiMaterial">The PBR material to be converted.</param>
        /// <param name="enableDisplacement">Whether to enable displacement.</param>
        /// <returns>The converted <see cref="MaterialImplInfo"/> instance.</returns>
        private static MaterialImplInfo ConvertPbrToMaterial(PbrMaterial uiMaterial, bool enableDisplacement = true)
        {
            // Differs from the other converters: AssignMdl comes after all attributes,
            // TransparencyColor is passed without InvGamma, emission color is not scaled by π, and
            // PbrIntensity goes separately into emissionValue.
            var miaMaterial = new MaterialImplInfo {shaderGraph = new ShaderGraph()};
            miaMaterial.shaderGraph.AssignAttribute("albedo", uiMaterial.BaseColor.InvGamma());
            miaMaterial.shaderGraph.AssignAttribute("specularTint", uiMaterial.PbrSpecularColor.InvGamma());
            miaMaterial.shaderGraph.AssignAttribute("emissionColor", uiMaterial.EmissiveColor.ToColor3F().InvGamma());
            miaMaterial.shaderGraph.AssignAttribute("metallic", uiMaterial.PbrMetallic);
            miaMaterial.shaderGraph.AssignAttribute("roughness", uiMaterial.PbrRoughness);
            miaMaterial.shaderGraph.AssignAttribute("transparency", uiMaterial.PbrTransparency);
            miaMaterial.shaderGraph.AssignAttribute("clearcoat", uiMaterial.PbrClearcoatAmount);
            miaMaterial.shaderGraph.AssignAttribute("clearcoatRoughness", uiMaterial.PbrClearcoatRoughness);
            miaMaterial.shaderGraph.AssignAttribute("thinWalled", uiMaterial.PbrTwoSidedRendering);
            miaMaterial.shaderGraph.AssignAttribute("ior", uiMaterial.PbrIor);
            miaMaterial.shaderGraph.AssignAttribute("attenuationColor", uiMaterial.TransparencyColor);
            miaMaterial.shaderGraph.AssignAttribute("attenuationDistance", uiMaterial.PbrColorDensity);
            miaMaterial.shaderGraph.AssignAttribute("emissionValue", uiMaterial.PbrIntensity);
            miaMaterial.shaderGraph.AssignAttribute("cutout_opacity", 1.0f);
            miaMaterial.diffuseTextureParameter = "albedo";
            miaMaterial.roughnessTextureParameter = "roughness";
            miaMaterial.transparencyTextureParameter = "cutout_opacity";
            miaMaterial.metallicTextureParameter = "metallic";
            miaMaterial.specularTextureParameter = "specularTint";
            // ConstructMiaMaterial calls this without the flag, so the default true keeps the
            // evisupbr_1_1_1 file name; no 'displace' attribute is added here in either case.
            miaMaterial.shaderGraph.AssignMdl("evisupbr_1_1_1", "evisu_pbr", enableDisplacement);
            return miaMaterial;
        }

        /// <summary>
        /// Maps a paint material onto bs_paint; the clear-coat roughness becomes the module's
        /// roughness.
        /// </summary>
        private static MaterialImplInfo ConvertPaintToMaterial(PaintMaterial material, bool enableDisplacement)
        {
            MaterialImplInfo miaMaterial = new MaterialImplInfo();
            miaMaterial.shaderGraph = new ShaderGraph();
            miaMaterial.shaderGraph.AssignMdl("bs_paint", "bs_PaintMaterial", enableDisplacement);
            miaMaterial.shaderGraph.AssignAttribute("diffuse", material.DiffuseColor.InvGamma());
            miaMaterial.shaderGraph.AssignAttribute("roughness", material.ClearcoatRoughness);
            miaMaterial.shaderGraph.AssignAttribute("ior", material.IndexOfRefraction);
            // SpecularColor is split into color and weight without InvGamma, unlike DiffuseColor
            // above.
            AssignWithWeight(miaMaterial, "specular", material.SpecularColor);
            miaMaterial.diffuseTextureParameter = "diffuse";
            miaMaterial.specularTextureParameter = "specular";


            miaMaterial.shaderGraph.AssignAttribute("cutout_opacity", 1.0f);
            miaMaterial.transparencyTextureParameter = "cutout_opacity";

            if (enableDisplacement)
                ModifyForDisplacability(miaMaterial);

            return miaMaterial;
        }

        /// <summary>
        /// Same roughness and anisotropy mapping as ConvertBackscatterToMaterial, on the bs_aniso
        /// module; see the worked numbers there.
        /// </summary>
        private static MaterialImplInfo ConvertAnisoToMaterial(AnisotropicMaterial material, bool enableDisplacement)
        {
            MaterialImplInfo miaMaterial = new MaterialImplInfo();
            miaMaterial.shaderGraph = new ShaderGraph();
            miaMaterial.shaderGraph.AssignMdl("bs_aniso", "bs_AnisotropicMaterial", enableDisplacement);
            miaMaterial.shaderGraph.AssignAttribute("diffuse", material.DiffuseColor.InvGamma());
            AssignWithWeight(miaMaterial, "specular", material.SpecularColor.InvGamma());
            miaMaterial.shaderGraph.AssignAttribute("ior", material.IndexOfRefraction);
            miaMaterial.shaderGraph.AssignAttribute("roughness", material.Roughness / material.Eccentricity);

            var rotation = 0f;
            var anisotropy = 1f - (material.AnisotropyRotation / (2.0f * (float) Math.PI));
            var anisoinv = material.Eccentricity * material.Eccentricity;
            if (anisoinv > 1f)
            {
                anisotropy += 0.25f;
            }
            else
            {
                anisoinv = 1f / anisoinv;
            }

            rotation = (anisoinv - 1.0f) / anisoinv;
            miaMaterial.shaderGraph.AssignAttribute("anisotropy", rotation);
            miaMaterial.shaderGraph.AssignAttribute("anisotropy_rotation", anisotropy - (int) anisotropy);
            miaMaterial.diffuseTextureParameter = "diffuse";
            miaMaterial.specularTextureParameter = "specular";
            miaMaterial.anisoTextureParameter = "anisotropy_rotation";
            miaMaterial.shaderGraph.AssignAttribute("cutout_opacity", 1.0f);
            miaMaterial.transparencyTextureParameter = "cutout_opacity";

            if (enableDisplacement)
                ModifyForDisplacability(miaMaterial);

            return miaMaterial;
        }

        /// <summary>
        /// Maps glass onto bs_glass or bs_thinglass, chosen by TwoSidedRendering.
        /// </summary>
        private static MaterialImplInfo ConvertGlassToMaterial(GlassMaterial material, bool enableDisplacement)
        {
            MaterialImplInfo miaMaterial = new MaterialImplInfo();
            miaMaterial.shaderGraph = new ShaderGraph();
            miaMaterial.shaderGraph.AssignAttribute("ior", material.IndexOfRefraction);
            miaMaterial.shaderGraph.AssignAttribute("roughness", material.Roughness);
            // reflection is fixed at white instead of being taken from the material;
            // specularTextureParameter still names it.
            miaMaterial.shaderGraph.AssignAttribute("reflection", Color3F.White);

            // Uses whitecolor for reflective component instead of this
            miaMaterial.specularTextureParameter = "reflection";

            // Only the two-sided module clamps the glass color and receives absorbdistance and
            // abbe.
            if (material.TwoSidedRendering)
            {
                miaMaterial.shaderGraph.AssignMdl("bs_glass", "bs_GlassMaterial", enableDisplacement);
                var glass = ClampColorSat(material.GlassColor.InvGamma());
                miaMaterial.shaderGraph.AssignAttribute("glass", glass);
                miaMaterial.shaderGraph.AssignAttribute("absorbdistance", material.ColorDensity);
                // Glass that is not a gem sends an Abbe number of 0.
                miaMaterial.shaderGraph.AssignAttribute("abbe", material.IsGem ? material.AbbeNumber : 0f);
            }
            else
            {
                miaMaterial.shaderGraph.AssignMdl("bs_thinglass", "bs_ThinGlassMaterial", enableDisplacement);
                miaMaterial.shaderGraph.AssignAttribute("glass", material.GlassColor.InvGamma());
            }

            miaMaterial.shaderGraph.AssignAttribute("cutout_opacity", 1.0f);
            miaMaterial.transparencyTextureParameter = "cutout_opacity";

            if (enableDisplacement)
                ModifyForDisplacability(miaMaterial);

            return miaMaterial;
        }

        /// <summary>
        /// Always uses bs_thinfilm, with the glass color clamped as in two-sided glass, plus film
        /// thickness, thickness variation and film refraction attributes.
        /// </summary>
        private static MaterialImplInfo ConvertThinFilmToMaterial(ThinFilmMaterial material, bool enableDisplacement)
        {
            MaterialImplInfo miaMaterial = new MaterialImplInfo();
            miaMaterial.shaderGraph = new ShaderGraph();
            miaMaterial.shaderGraph.AssignAttribute("ior", material.IndexOfRefraction);
            miaMaterial.shaderGraph.AssignAttribute("roughness", material.Roughness);
            miaMaterial.shaderGraph.AssignAttribute("reflection", Color3F.White);

            // Uses whitecolor for reflective component instead of this
            miaMaterial.specularTextureParameter = "reflection";

            miaMaterial.shaderGraph.AssignMdl("bs_thinfilm", "bs_ThinFilmMaterial", enableDisplacement);
            var glasscolor = ClampColorSat(material.GlassColor.InvGamma());
            miaMaterial.shaderGraph.AssignAttribute("glass", glasscolor);
            miaMaterial.shaderGraph.AssignAttribute("absorbdistance", material.ColorDensity);
            miaMaterial.shaderGraph.AssignAttribute("filmthickness", material.FilmThickness);
            miaMaterial.shaderGraph.AssignAttribute("filmthicknessminmultiplier", material.FilmThicknessMinMultiplier);
            miaMaterial.shaderGraph.AssignAttribute("filmthicknessnoisescale", material.FilmThicknessNoiseScale);
            miaMaterial.shaderGraph.AssignAttribute("filmior", material.FilmIndexOfRefraction);
            miaMaterial.shaderGraph.AssignAttribute("cutout_opacity", 1.0f);
            miaMaterial.transparencyTextureParameter = "cutout_opacity";

            if (enableDisplacement)
                ModifyForDisplacability(miaMaterial);

            return miaMaterial;
        }

        /// <summary>
        /// Clamps each channel to [0.000001, 0.999999], so (1.2, 0, 0.5) becomes (0.999999,
        /// 0.000001, 0.5).
        /// </summary>
        private static Color3F ClampColorSat(Color3F falloffcolor)
        {
            return new Color3F(MathHelpers.Clamp(falloffcolor.R, 0.000001f, 0.999999f),
                MathHelpers.Clamp(falloffcolor.G, 0.000001f, 0.999999f),
                MathHelpers.Clamp(falloffcolor.B, 0.000001f, 0.999999f));
        }

        /// <summary>
        /// Only a diffuse color is mapped; it also serves as the diffuse texture target.
        /// </summary>
        private static MaterialImplInfo ConvertMatteToMaterial(MatteMaterial material, bool enableDisplacement)
        {
            MaterialImplInfo miaMaterial = new MaterialImplInfo();
            miaMaterial.shaderGraph = new ShaderGraph();
            miaMaterial.shaderGraph.AssignMdl("bs_matte", "bs_MatteMaterial", enableDisplacement);
            miaMaterial.shaderGraph.AssignAttribute("diffuse", material.DiffuseColor.InvGamma());
            miaMaterial.diffuseTextureParameter = "diffuse";
            miaMaterial.shaderGraph.AssignAttribute("cutout_opacity", 1.0f);
            miaMaterial.transparencyTextureParameter = "cutout_opacity";

            if (enableDisplacement)
                ModifyForDisplacability(miaMaterial);

            return miaMaterial;
        }

        /// <summary>
        /// Maps a ColorMaterial onto bs_emissive with a π-scaled intensity and a front color.
        /// </summary>
        private static MaterialImplInfo ConvertEmissiveToMaterial(ColorMaterial material, bool enableDisplacement)
        {
            MaterialImplInfo miaMaterial = new MaterialImplInfo();

            miaMaterial.shaderGraph = new ShaderGraph();
            miaMaterial.shaderGraph.AssignMdl("bs_emissive", "bs_EmissiveMaterial", enableDisplacement);
            // Intensity 2 becomes about 6.283.
            var intensity = material.Intensity * (float) Math.PI;
            miaMaterial.shaderGraph.AssignAttribute("intensity", intensity);
            miaMaterial.shaderGraph.AssignAttribute("intensityfront", material.Color.InvGamma());
            // Only EmissiveFacing.Both gives back faces a multiplier of 1; any other value sends
            // 0.
            if (material.EmissiveFacing == EmissiveFacingEnum.Both)
            {
                miaMaterial.shaderGraph.AssignAttribute("backmultiplier", 1.0f);
            }
            else
            {
                miaMaterial.shaderGraph.AssignAttribute("backmultiplier", 0.0f);
            }

            miaMaterial.diffuseTextureParameter = "intensityfront";

            miaMaterial.shaderGraph.AssignAttribute("cutout_opacity", 1.0f);
            miaMaterial.transparencyTextureParameter = "cutout_opacity";


            if (enableDisplacement)
                ModifyForDisplacability(miaMaterial);

            return miaMaterial;
        }

        /// <summary>
        /// Maps a metal material onto bs_metal; specular is assigned directly, not split into color
        /// and weight.
        /// </summary>
        private static MaterialImplInfo ConvertMetalToMaterial(MetalMaterial material, bool enableDisplacement)
        {
            MaterialImplInfo miaMaterial = new MaterialImplInfo();
            miaMaterial.shaderGraph = new ShaderGraph();
            miaMaterial.shaderGraph.AssignMdl("bs_metal", "bs_MetalMaterial", enableDisplacement);
            miaMaterial.shaderGraph.AssignAttribute("specular", material.SpecularColor.InvGamma());
            miaMaterial.shaderGraph.AssignAttribute("roughness", material.Roughness);
            miaMaterial.shaderGraph.AssignAttribute("ior", material.IndexOfRefraction);
            miaMaterial.specularTextureParameter = "specular";
            miaMaterial.shaderGraph.AssignAttribute("cutout_opacity", 1.0f);
            miaMaterial.transparencyTextureParameter = "cutout_opacity";

            if (enableDisplacement)
                ModifyForDisplacability(miaMaterial);

            return miaMaterial;
        }

        /// <summary>
        /// Builds the declaration from the material's file names instead of AssignMdl. Example:
        /// MdlFilePath "dir/car-paint.mdl" with MdlMaterialDataBaseName "Red.x" on the AXF branch
        /// gives "mdl::axf::car_paint::Red", while the source stays "${shader}/car-paint.mdl" with
        /// its hyphen.
        /// </summary>
        private static MaterialImplInfo ConvertGenericMdlToMaterial(GenericMdlMaterial material)
        {
            MaterialImplInfo miaMaterial = new MaterialImplInfo();

            if (material is GenericAxfMaterial)
            {
                miaMaterial.shaderGraph = new ShaderGraph
                {
                    ShaderGraphDecl =
                         "mdl::axf::" +
                         Path.GetFileNameWithoutExtension(material.MdlFilePath.Replace("-", "_")) +
                         "::" +
                         Path.GetFileNameWithoutExtension(material.MdlMaterialDataBaseName),
                    DeclSourceFile = "${shader}/" + Path.GetFileName(material.MdlFilePath)
                };
            }
            else
            {
                miaMaterial.shaderGraph = new ShaderGraph
                {
                    ShaderGraphDecl =
                         "mdl::" +
                         Path.GetFileNameWithoutExtension(material.MdlFilePath) +
                         "::" +
                         Path.GetFileNameWithoutExtension(material.MdlMaterialDataBaseName),
                    DeclSourceFile = "${shader}/" + Path.GetFileName(material.MdlFilePath)
                };
            }


            // Copies only parameters whose value type is in supportedGenericTypes. GetType is
            // called on each value, so a null ParameterValue throws.
            foreach (var parameterValue in material.MaterialParameterItemList)
            {
                if (supportedGenericTypes.Contains(parameterValue.ParameterValue.GetType()))
                    miaMaterial.shaderGraph.AssignAttribute(parameterValue.ParameterName,
                        parameterValue.ParameterValue);
            }

            // No 'displace' attribute and no texture parameter fields are set for generic MDL
            // materials.
            return miaMaterial;
        }

        // Assign a color scaled where parameter is the maximum of the components
        // Assign the corresponding weight
        private static void AssignWithWeight(MaterialImplInfo m, string param, Color3F color)
        {
            // Colors whose largest channel is under 1e-6 become black with weight 0, which also
            // avoids dividing by zero below.
            if (color.Max() < 1e-6f)
            {
                m.shaderGraph.AssignAttribute(param, Color3F.Black);
                m.shaderGraph.AssignAttribute(param + "_weight", 0.0f);
                return;
            }

            // Example: (0.4, 0.2, 0.1) is sent as (1, 0.5, 0.25) with weight 0.4. Values above 1
            // are scaled down the same way: (2, 1, 0) becomes (1, 0.5, 0) with weight 2.
            m.shaderGraph.AssignAttribute(param, color * (1.0f / color.Max()));
            m.shaderGraph.AssignAttribute(param + "_weight", color.Max());
        }

        /// <summary>
        /// Adds only the 'displace' attribute, set to 0; nothing else about displacement is set
        /// here.
        /// </summary>
        private static void ModifyForDisplacability(MaterialImplInfo materialImplInfo)
        {
            materialImplInfo.shaderGraph.AssignAttribute("displace", 0.0f);
        }

        /// <summary>
        /// Clamps roughness to [0, 0.5], with anything under 0.001 (including negatives) taken as
        /// 0, then returns 1 - (2r)^0.25. For example, 0.08 gives 0.16, whose fourth root is about
        /// 0.632, so the result is about 0.368; 0 gives 1 and 0.5 or more gives 0.
        /// </summary>
        public static float ConvertRoughnessToReflGloss(float roughness)
        {
            if (roughness < 0.001f)
            {
                roughness = 0f;
            }

            if (roughness > 0.5f)
            {
                roughness = 0.5f;
            }

            roughness *= 2;
            roughness = (float) Math.Pow(roughness, 0.25f);
            return 1 - roughness;
        }

        /// <summary>
        /// For a MultiLayerRuntimeMaterial with at least one layer, returns the Material of the
        /// last entry in MaterialSequence. An empty sequence, or any other material type, returns
        /// the input unchanged.
        /// </summary>
        public static UserMaterial ConvertMultiLayerMaterialToUserMaterial(UserMaterial targetMaterial)
        {
            if (targetMaterial is MultiLayerRuntimeMaterial)
            {
                var targetMultilayerRuntimeMaterial = (MultiLayerRuntimeMaterial) targetMaterial;

                //The top layer will be the sequence maximum.
                //If there are no layers skip
                if (targetMultilayerRuntimeMaterial.MaterialSequence.Count > 0)
                    return targetMultilayerRuntimeMaterial.MaterialSequence[
                            targetMultilayerRuntimeMaterial.MaterialSequence.Count - 1]
                        .Material;
            }

            return targetMaterial;
        }
    }
}
