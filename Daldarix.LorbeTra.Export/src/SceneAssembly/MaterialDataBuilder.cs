/*
 * Turns an inventory material model into an exchange MaterialData object for scene export.
 * BuildMaterial picks a converter from the runtime type of the material. Most converters create
 * one MaterialData subtype and copy each color or float through ConvertColor or ConvertFloat.
 * Those helpers set the static default value and then ask the shared AnimationDataBuilder to add
 * animation for a named channel. BuildMaterial then sets the name and adds textures. For DsPbr
 * materials it looks each texture up by parameter name in GetDSPBRTextureData; for all other
 * materials it passes fixed map slots to the TextureDataBuilder. The two builders come in through
 * the constructor and are this class's only state.
 */
using System.Collections.Generic;
using System.Linq;

using Daldarix.Exchange.Common.Types.Animatable;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;

using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Import.Utility;



namespace Daldarix.LorbeTra.Export.SceneAssembly
{
    /// <summary>
    /// Holds only the two injected builders and no per-material state, so every conversion reads
    /// its inputs from the arguments and writes into a MaterialData it creates itself.
    /// </summary>
    public class MaterialDataBuilder
    {
        #region Constructor

        /// <summary>
        /// The builders are stored without null checks, so a missing builder goes unnoticed until
        /// the first BuildMaterial call reaches code that uses it.
        /// </summary>
        public MaterialDataBuilder(TextureDataBuilder textureDataBuilder, AnimationDataBuilder animationDataBuilder)
        {
            this.textureDataBuilder = textureDataBuilder;
            this.animationDataBuilder = animationDataBuilder;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gets a material-specific data object from the type dispatch below, falls back to Phong
        /// when nothing matches, sets the name, then adds texture data. The animation list goes to
        /// every color and float conversion so that animated channels can be attached to the
        /// matching properties.
        /// </summary>
        internal MaterialData BuildMaterial
        (
            IInventoryMaterialDataModel materialDataModel,
            IEnumerable<IAnimationDataModel> materialAnimationNodes
        )
        {
            // Null means no branch of the type chain matched; the fallback further down relies on
            // this.
            MaterialData materialData = null;

            // An `is` test also matches derived types, so the first matching branch in this chain
            // wins. If a new material class derives from one listed here, put its check before the
            // base class check, or the base converter will handle it. A null Material fails every
            // test and ends in the Phong fallback.
            if (materialDataModel.Material is AnisotropicMaterial)
            {
                materialData = this.ConvertAnisotropicMaterial((AnisotropicMaterial)materialDataModel.Material, materialAnimationNodes);
            }
            else if (materialDataModel.Material is EmissiveMaterial)
            {
                materialData = this.ConvertEmissiveMaterial((EmissiveMaterial)materialDataModel.Material, materialAnimationNodes);
            }
            else if (materialDataModel.Material is ColorMaterial)
            {
                materialData = this.ConvertColorMaterial((ColorMaterial)materialDataModel.Material, materialAnimationNodes);
            }
            else if (materialDataModel.Material is GenericMaterial)
            {
                materialData = this.ConvertGenericMaterial((GenericMaterial)materialDataModel.Material, materialAnimationNodes);
            }
            else if (materialDataModel.Material is GlassMaterial)
            {
                materialData = this.ConvertGlassMaterial((GlassMaterial)materialDataModel.Material, materialAnimationNodes);
            }
            else if (materialDataModel.Material is MatteMaterial)
            {
                materialData = this.ConvertMatteMaterial((MatteMaterial)materialDataModel.Material, materialAnimationNodes);
            }
            else if (materialDataModel.Material is MetallicPaintMaterial)
            {
                materialData = this.ConvertMetallicPaintMaterial((MetallicPaintMaterial)materialDataModel.Material, materialAnimationNodes);
            }
            else if (materialDataModel.Material is MetalMaterial)
            {
                materialData = this.ConvertMetalMaterial((MetalMaterial)materialDataModel.Material, materialAnimationNodes);
            }
            else if (materialDataModel.Material is PaintMaterial)
            {
                materialData = this.ConvertPaintMaterial((PaintMaterial)materialDataModel.Material, materialAnimationNodes);
            }
            else if (materialDataModel.Material is PlasticMaterial)
            {
                materialData = this.ConvertPlasticMaterial((PlasticMaterial)materialDataModel.Material, materialAnimationNodes);
            }
            else if (materialDataModel.Material is XrayMaterial)
            {
                materialData = this.ConvertXrayMaterial((XrayMaterial)materialDataModel.Material, materialAnimationNodes);
            }
            else if (materialDataModel.Material is GenericMdlMaterial)
            {
                materialData = this.ConvertGenericMdlMaterial((GenericMdlMaterial)materialDataModel.Material, materialAnimationNodes);
            }
            else if (materialDataModel.Material is PbrMaterial)
            {
                // The cast picks the ConvertGenericMdlMaterial overload that takes a PbrMaterial
                // and returns PbrMaterialData, not the one that copies MDL file paths. Overload
                // resolution uses the static type of the cast expression.
                materialData = this.ConvertGenericMdlMaterial((PbrMaterial)materialDataModel.Material, materialAnimationNodes);
            }
            else if (materialDataModel.Material is ThinFilmMaterial)
            {
                materialData = this.ConvertThinFilmMaterial((ThinFilmMaterial)materialDataModel.Material, materialAnimationNodes);
            }
            else if (materialDataModel.Material is SubsurfaceMaterial)
            {
                materialData = this.ConvertSubsurfaceMaterial((SubsurfaceMaterial)materialDataModel.Material, materialAnimationNodes);
            }
            else if (materialDataModel.Material is DsPbrMaterial)
            {
                // DsPbr is the only type whose textures are later resolved by parameter name, so
                // it is handled on the separate texture path below as well.
                materialData = this.ConvertDsPBRMaterial((DsPbrMaterial)materialDataModel.Material, materialAnimationNodes);
            }

            // A material type that none of the branches handle is exported as a default
            // PhongMaterialData. None of its colors or values are copied; it still gets the name
            // and the fixed-slot textures below.
            if (materialData == null)
            {
                materialData = new PhongMaterialData();
            }

            // The name is set after dispatch so that the Phong fallback also gets it.
            materialData.Name = materialDataModel.Name;

            // DsPbr materials keep their texture assignments as named parameters, so each of these
            // sixteen slots is found by parameter name. A slot stays null unless a texture
            // operation, a parameter item and a texture with the matching Guid are all found.
            if (materialDataModel.Material is DsPbrMaterial)
            {
                materialData.DiffuseTextureData = GetDSPBRTextureData(DsPbrMaterial.DiffuseMapParameterName, materialDataModel, materialData);
                materialData.BumpTextureData = GetDSPBRTextureData(DsPbrMaterial.BumpMapParameterName, materialDataModel, materialData);
                materialData.TransparencyTextureData = GetDSPBRTextureData(DsPbrMaterial.TransparencyMapParameterName, materialDataModel, materialData);
                materialData.MetallicTextureData = GetDSPBRTextureData(DsPbrMaterial.MetallicMapParameterName, materialDataModel, materialData);
                materialData.RoughnessTextureData = GetDSPBRTextureData(DsPbrMaterial.RoughnessMapParameterName, materialDataModel, materialData);
                materialData.SpecularTextureData = GetDSPBRTextureData(DsPbrMaterial.SpecularMapParameterName, materialDataModel, materialData);
                materialData.SpecularAmountTextureData = GetDSPBRTextureData(DsPbrMaterial.SpecularFactorMapParameterName, materialDataModel, materialData);
                materialData.ClearCoatAmountTextureData = GetDSPBRTextureData(DsPbrMaterial.ClearCoatMapParameterName, materialDataModel, materialData);
                materialData.ClearCoatRoughnessAmountTextureData = GetDSPBRTextureData(DsPbrMaterial.ClearCoatRoughnessMapParameterName, materialDataModel, materialData);
                materialData.ClearCoatNormalTextureData = GetDSPBRTextureData(DsPbrMaterial.ClearCoatNormalMapParameterName, materialDataModel, materialData);
                materialData.AnisotropicTextureData = GetDSPBRTextureData(DsPbrMaterial.AnisotropicMapParameterName, materialDataModel, materialData);
                materialData.AnisotropicRotationTextureData = GetDSPBRTextureData(DsPbrMaterial.AnisotropicRotationMapParameterName, materialDataModel, materialData);
                materialData.SheenColorTextureData = GetDSPBRTextureData(DsPbrMaterial.SheenColorMapParameterName, materialDataModel, materialData);
                materialData.SheenRoughnessTextureData = GetDSPBRTextureData(DsPbrMaterial.SheenRoughnessMapParameterName, materialDataModel, materialData);
                materialData.EmissionTextureData = GetDSPBRTextureData(DsPbrMaterial.EmissiveMapParameterName, materialDataModel, materialData);
                materialData.DisplacementTextureData = GetDSPBRTextureData(DsPbrMaterial.DisplacementMapParameterName, materialDataModel, materialData);
            }
            else
            {
                // The other material types expose fixed map and texture-operation pairs on the
                // model, so the eight slots here go straight to the texture builder. How a missing
                // map is handled is up to TextureDataBuilder.BuildTextureData.
                materialData.DiffuseTextureData = this.textureDataBuilder.BuildTextureData(materialDataModel.DiffuseMap, materialDataModel.DiffuseTextureOperations);
                materialData.AnisotropicTextureData = this.textureDataBuilder.BuildTextureData(materialDataModel.AnisotropicMap, materialDataModel.AnisotropicTextureOperations);
                materialData.BumpTextureData = this.textureDataBuilder.BuildTextureData(materialDataModel.BumpMap, materialDataModel.BumpTextureOperations);
                materialData.SpecularTextureData = this.textureDataBuilder.BuildTextureData(materialDataModel.SpecularMap, materialDataModel.SpecularTextureOperations);
                materialData.TransparencyTextureData = this.textureDataBuilder.BuildTextureData(materialDataModel.TransparencyMap, materialDataModel.TransparencyTextureOperations);
                materialData.MetallicTextureData = this.textureDataBuilder.BuildTextureData(materialDataModel.MetallicMap, materialDataModel.MetallicTextureOperations);
                materialData.RoughnessTextureData = this.textureDataBuilder.BuildTextureData(materialDataModel.RoughnessMap, materialDataModel.RoughnessTextureOperations);
                materialData.EmissionTextureData = this.textureDataBuilder.BuildTextureData(materialDataModel.EmissiveMap, materialDataModel.EmissiveMapTextureOperations);
            }
            // The result is never null: either a converter produced it or the Phong fallback did.
            return materialData;
        }

        /// <summary>
        /// Copies two colors and four floats, each passed with scalar 1.0. The target object is
        /// created here and filled in place, because ConvertColor and ConvertFloat write into the
        /// animatable properties instead of returning values.
        /// </summary>
        private AnisotropicMaterialData ConvertAnisotropicMaterial(AnisotropicMaterial material, IEnumerable<IAnimationDataModel> animations)
        {
            AnisotropicMaterialData anisoMat = new AnisotropicMaterialData();

            // The string is the channel identifier passed to the animation builder together with
            // the animation list, so changing it changes which animation data this property
            // receives.
            this.ConvertColor(anisoMat.DiffuseColor, material.DiffuseColor, "Material-DiffuseColor", animations);
            this.ConvertColor(anisoMat.SpecularColor, material.SpecularColor, "Material-SpecularColor", animations);
            this.ConvertFloat(anisoMat.RoughnessX, material.RoughnessX, "Material-RoughnessX", 1.0f, animations);
            this.ConvertFloat(anisoMat.RoughnessY, material.RoughnessY, "Material-RoughnessY", 1.0f, animations);
            this.ConvertFloat(anisoMat.IndexOfRefraction, material.IndexOfRefraction, "Material-IndexOfRefraction", 1.0f, animations);

            this.ConvertFloat(anisoMat.AnisotropyRotation, material.AnisotropyRotation, "Material-AnisotropyRotation", 1.0f, animations);

            return anisoMat;
        }

        /// <summary>
        /// A color material whose intensity is above 1 is exported as emissive so that the
        /// brightness is kept. Example: intensity 2.5 gives EmissiveMaterialData with Intensity
        /// default 2.5. Intensity 1.0 or 0.4 gives ColorMaterialData, which carries no intensity at
        /// all.
        /// </summary>
        private MaterialData ConvertColorMaterial(ColorMaterial material, IEnumerable<IAnimationDataModel> animations)
        {
            MaterialData exMat = null;

            // The comparison is strict, so exactly 1 takes the plain color branch.
            if (material.Intensity > 1)
            {
                exMat = new EmissiveMaterialData();
                // The `as` cast always succeeds here because the object was created on the line
                // above; it only gives typed access to Color and Intensity.
                EmissiveMaterialData cMat = exMat as EmissiveMaterialData;
                this.ConvertColor(cMat.Color, material.Color, "Material-Color", animations);
                this.ConvertFloat(cMat.Intensity, material.Intensity, "Material-Intensity", 1.0f, animations);
            }
            else
            {
                // Only the color is carried over; the intensity, which is at most 1 on this
                // branch, is not exported.
                exMat = new ColorMaterialData();
                ColorMaterialData cMat = exMat as ColorMaterialData;
                this.ConvertColor(cMat.Color, material.Color, "Material-Color", animations);
            }

            return exMat;
        }

        /// <summary>
        /// Color and intensity can be animated; UseVertexColor is a plain flag copied as is, with
        /// no animation channel.
        /// </summary>
        private EmissiveMaterialData ConvertEmissiveMaterial(EmissiveMaterial material, IEnumerable<IAnimationDataModel> animations)
        {
            EmissiveMaterialData eMat = new EmissiveMaterialData();

            this.ConvertColor(eMat.Color, material.Color, "Material-Color", animations);
            this.ConvertFloat(eMat.Intensity, material.Intensity, "Material-Intensity", 1.0f, animations);
            eMat.UseVertexColor = material.UseVertexColor;

            return eMat;
        }

        /// <summary>
        /// Six animatable values are copied, each with scalar 1.0, plus two flags. Some targets
        /// take a differently named source or channel: TransparencyColor uses the channel prefix
        /// "Material-TranslucencyColor", and DiffusionColor is filled from DiffuseTransmission.
        /// </summary>
        private GenericMaterialData ConvertGenericMaterial(GenericMaterial material, IEnumerable<IAnimationDataModel> animations)
        {
            GenericMaterialData genMat = new GenericMaterialData();

            this.ConvertColor(genMat.DiffuseColor, material.DiffuseColor, "Material-DiffuseColor", animations);
            this.ConvertColor(genMat.SpecularColor, material.SpecularColor, "Material-SpecularColor", animations);
            this.ConvertColor(genMat.EmissiveColor, material.EmissiveColor, "Material-EmissiveColor", animations);
            this.ConvertFloat(genMat.IndexOfRefraction, material.IndexOfRefraction, "Material-IndexOfRefraction", 1.0f, animations);
            this.ConvertFloat(genMat.Roughness, material.Roughness, "Material-Roughness", 1.0f, animations);
            this.ConvertColor(genMat.TransparencyColor, material.TransparencyColor, "Material-TranslucencyColor", animations);
            this.ConvertColor(genMat.DiffusionColor, material.DiffuseTransmission, "Material-DiffusionColor", animations);
            this.ConvertFloat(genMat.ColorDensity, material.ColorDensity, "Material-ColorDensity", 1.0f, animations);

            // These booleans are copied directly and cannot be animated.
            genMat.UseFresnelTransparency = material.UseFresnelTransparency;
            genMat.TwoSidedRendering = material.TwoSidedRendering;

            return genMat;
        }

        /// <summary>
        /// The model's single IndexOfRefraction fills IndexOfRefractionIn, and IndexOfRefractionOut
        /// comes from its own property and channel. TwoSidedRendering is copied as a plain flag.
        /// </summary>
        private GlassMaterialData ConvertGlassMaterial(GlassMaterial material, IEnumerable<IAnimationDataModel> animations)
        {
            GlassMaterialData glassMat = new GlassMaterialData();

            this.ConvertColor(glassMat.GlassColor, material.GlassColor, "Material-GlassColor", animations);
            this.ConvertFloat(glassMat.Roughness, material.Roughness, "Material-Roughness", 1.0f, animations);
            this.ConvertFloat(glassMat.IndexOfRefractionIn, material.IndexOfRefraction, "Material-IndexOfRefraction", 1.0f, animations);
            this.ConvertFloat(glassMat.IndexOfRefractionOut, material.IndexOfRefractionOut, "Material-IndexOfRefractionOut", 1.0f, animations);
            this.ConvertFloat(glassMat.ColorDensity, material.ColorDensity, "Material-ColorDensity", 1.0f, animations);
            this.ConvertFloat(glassMat.AbbeNumber, material.AbbeNumber, "Material-AbbeNumber", 1.0f, animations);
            glassMat.TwoSidedRendering = material.TwoSidedRendering;


            return glassMat;
        }

        /// <summary>
        /// Only the diffuse color is exported for matte materials.
        /// </summary>
        private MatteMaterialData ConvertMatteMaterial(MatteMaterial material, IEnumerable<IAnimationDataModel> animations)
        {
            MatteMaterialData matteMat = new MatteMaterialData();

            this.ConvertColor(matteMat.DiffuseColor, material.DiffuseColor, "Material-DiffuseColor", animations);

            return matteMat;
        }

        /// <summary>
        /// Source properties written as Clearcoat (ClearcoatRoughness, ShowClearcoatHighlight) map
        /// onto the target's ClearCoat-named properties. The channel id keeps the source spelling
        /// "Material-ClearcoatRoughness". EnableFlakes and the highlight switch are copied as plain
        /// flags.
        /// </summary>
        private MetallicPaintMaterialData ConvertMetallicPaintMaterial(MetallicPaintMaterial material, IEnumerable<IAnimationDataModel> animations)
        {
            MetallicPaintMaterialData metallicPaintMat = new MetallicPaintMaterialData();

            this.ConvertColor(metallicPaintMat.BaseColor, material.BaseColor, "Material-BaseColor", animations);
            this.ConvertColor(metallicPaintMat.MetalColor, material.MetalColor, "Material-MetalColor", animations);
            this.ConvertFloat(metallicPaintMat.ClearCoat, material.ClearCoat, "Material-ClearCoat", 1.0f, animations);
            this.ConvertFloat(metallicPaintMat.ClearCoatRoughness, material.ClearcoatRoughness, "Material-ClearcoatRoughness", 1.0f, animations);
            this.ConvertColor(metallicPaintMat.ClearCoatColor, material.ClearCoatColor, "Material-ClearCoatColor", animations);
            this.ConvertFloat(metallicPaintMat.MetalRoughness, material.MetalRoughness, "Material-MetalRoughness", 1.0f, animations);
            this.ConvertFloat(metallicPaintMat.MetalCoverage, material.MetalCoverage, "Material-MetalCoverage", 1.0f, animations);
            this.ConvertFloat(metallicPaintMat.MetalDistribution, material.MetalDistribution, "Material-MetalDistribution", 1.0f, animations);
            this.ConvertFloat(metallicPaintMat.MetalFlakeAngleDistribution, material.MetalFlakeAngleDistribution, "Material-MetalFlakeAngleDistribution", 1.0f, animations);
            metallicPaintMat.EnableFlakes = material.EnableFlakes;
            metallicPaintMat.ShowClearCoatHighlight = material.ShowClearcoatHighlight;

            return metallicPaintMat;
        }

        /// <summary>
        /// Metal exports specular color, index of refraction and roughness, each float with scalar
        /// 1.0.
        /// </summary>
        private MetalMaterialData ConvertMetalMaterial(MetalMaterial material, IEnumerable<IAnimationDataModel> animations)
        {
            MetalMaterialData metalMat = new MetalMaterialData();

            this.ConvertColor(metalMat.SpecularColor, material.SpecularColor, "Material-SpecularColor", animations);
            this.ConvertFloat(metalMat.IndexOfRefraction, material.IndexOfRefraction, "Material-IndexOfRefraction", 1.0f, animations);
            this.ConvertFloat(metalMat.Roughness, material.Roughness, "Material-Roughness", 1.0f, animations);

            return metalMat;
        }

        /// <summary>
        /// Paint exports diffuse color and the two clear-coat floats.
        /// </summary>
        private PaintMaterialData ConvertPaintMaterial(PaintMaterial material, IEnumerable<IAnimationDataModel> animations)
        {
            PaintMaterialData paintMat = new PaintMaterialData();

            this.ConvertColor(paintMat.DiffuseColor, material.DiffuseColor, "Material-DiffuseColor", animations);
            this.ConvertFloat(paintMat.ClearCoat, material.ClearCoat, "Material-ClearCoat", 1.0f, animations);
            this.ConvertFloat(paintMat.ClearCoatRoughness, material.ClearcoatRoughness, "Material-ClearcoatRoughness", 1.0f, animations);

            return paintMat;
        }

        /// <summary>
        /// Three colors and two floats can be animated; TwoSidedRendering is copied as a plain
        /// flag.
        /// </summary>
        private PlasticMaterialData ConvertPlasticMaterial(PlasticMaterial material, IEnumerable<IAnimationDataModel> animations)
        {
            PlasticMaterialData plasticMat = new PlasticMaterialData();

            this.ConvertColor(plasticMat.DiffuseColor, material.DiffuseColor, "Material-DiffuseColor", animations);
            this.ConvertColor(plasticMat.Transmission, material.Transmission, "Material-Transmission", animations);
            this.ConvertColor(plasticMat.DiffuseTransmission, material.DiffuseTransmission, "Material-DiffuseTransmission", animations);
            this.ConvertFloat(plasticMat.IndexOfRefraction, material.IndexOfRefraction, "Material-IndexOfRefraction", 1.0f, animations);
            this.ConvertFloat(plasticMat.Roughness, material.Roughness, "Material-Roughness", 1.0f, animations);
            plasticMat.TwoSidedRendering = material.TwoSidedRendering;

            return plasticMat;
        }

        /// <summary>
        /// Only the color is exported for X-ray materials.
        /// </summary>
        private XRayMaterialData ConvertXrayMaterial(XrayMaterial material, IEnumerable<IAnimationDataModel> animations)
        {
            XRayMaterialData xRayMaterial = new XRayMaterialData();

            this.ConvertColor(xRayMaterial.Color, material.Color, "Material-Color", animations);

            return xRayMaterial;
        }

        /// <summary>
        /// Only the MDL file name and path strings are copied. No colors or floats are converted,
        /// so no animation channels are built for this type.
        /// </summary>
        private GenericMdlMaterialData ConvertGenericMdlMaterial(GenericMdlMaterial material, IEnumerable<IAnimationDataModel> animations)
        {
            GenericMdlMaterialData genMdlMat = new GenericMdlMaterialData()
            {
                MdlFileName = material.MdlMaterialDataBaseName,
                MdlFilePath = material.MdlFilePath
            };

            return genMdlMat;
        }

        /// <summary>
        /// Every float here uses scalar 1.0 except FilmThickness, which passes 500 to the animation
        /// builder.
        /// </summary>
        private ThinFilmMaterialData ConvertThinFilmMaterial(ThinFilmMaterial material, IEnumerable<IAnimationDataModel> animations)
        {
            ThinFilmMaterialData thinFilmMat = new ThinFilmMaterialData();

            this.ConvertColor(thinFilmMat.GlassColor, material.GlassColor, "Material-GlassColor", animations);
            this.ConvertFloat(thinFilmMat.IndexOfRefraction, material.IndexOfRefraction, "Material-IndexOfRefraction", 1.0f, animations);
            this.ConvertFloat(thinFilmMat.FilmIndexOfRefraction, material.FilmIndexOfRefraction, "Material-FilmIndexOfRefraction", 1.0f, animations);
            this.ConvertFloat(thinFilmMat.FilmThickness, material.FilmThickness, "Material-FilmThickness", 500f, animations);
            this.ConvertFloat(thinFilmMat.FilmThicknessNoiseScale, material.FilmThicknessNoiseScale, "Material-FilmThicknessNoiseScale", 1.0f, animations);
            this.ConvertFloat(thinFilmMat.Roughness, material.Roughness, "Material-Roughness", 1.0f, animations);

            return thinFilmMat;
        }

        /// <summary>
        /// Converts about thirty properties. Most floats pass scalar 0, the index of refraction
        /// passes 1.5, color density and metal roughness pass 0.25, and cutout opacity passes 1.
        /// Several channel ids differ from the property names: BaseColor reads
        /// "Material-DiffuseColor", EmissiveColor reads "Material-DiffuseTransmission",
        /// TranslucencyColor reads "Material-AttenuationColor", and the flip-flop pair reads
        /// "Material-BaseEdgeColor" and "Material-BaseEdge".
        /// </summary>
        private DsPBRMaterialData ConvertDsPBRMaterial(DsPbrMaterial material, IEnumerable<IAnimationDataModel> animations)
        {
            DsPBRMaterialData dsPBRMaterial = new DsPBRMaterialData();
            this.ConvertColor(dsPBRMaterial.BaseColor, material.BaseColor, "Material-DiffuseColor", animations);
            this.ConvertColor(dsPBRMaterial.PbrSpecularColor, material.PbrSpecularColor, "Material-PbrSpecularColor", animations);
            this.ConvertFloat(dsPBRMaterial.PbrSpecular, material.PbrSpecular, "Material-PbrSpecular", 1.0f, animations);
            this.ConvertFloat(dsPBRMaterial.PbrMetallic, material.PbrMetallic, "Material-PbrMetallic", 0f, animations);
            this.ConvertFloat(dsPBRMaterial.PbrRoughness, material.PbrRoughness, "Material-PbrRoughness", 0f, animations);
            this.ConvertFloat(dsPBRMaterial.EmissionValue, material.PbrIntensity, "Material-EmissionIntensity", 0f, animations);
            this.ConvertColor(dsPBRMaterial.EmissiveColor, material.PbrEmissiveColor, "Material-DiffuseTransmission", animations);
            this.ConvertColor(dsPBRMaterial.MetalFlakeColor, material.MetalFlakeColor, "Material-MetalFlakeColor", animations);
            this.ConvertFloat(dsPBRMaterial.MetalCoverage, material.MetalCoverage, "Material-MetalCoverage", 0f, animations);
            this.ConvertFloat(dsPBRMaterial.MetalDistribution, material.MetalDistribution, "Material-MetalDistribution", 0f, animations);
            this.ConvertFloat(dsPBRMaterial.PbrClearcoatAmount, material.PbrClearcoatAmount, "Material-PbrClearcoatAmount", 0f, animations);
            this.ConvertFloat(dsPBRMaterial.PbrClearcoatRoughness, material.PbrClearcoatRoughness, "Material-PbrClearcoatRoughness", 0f, animations);
            this.ConvertFloat(dsPBRMaterial.PbrTransparency, material.PbrTransparency, "Material-Transparency", 0f, animations);
            this.ConvertColor(dsPBRMaterial.SheenColor, material.SheenColor, "Material-SheenColor", animations);
            this.ConvertFloat(dsPBRMaterial.SheenRoughness, material.SheenRoughness, "Material-Roughness", 0f, animations);
            this.ConvertFloat(dsPBRMaterial.Anisotropy, material.Anisotropy, "Material-Anisotropy", 0f, animations);
            this.ConvertFloat(dsPBRMaterial.AnisotropyRotation, material.AnisotropyRotation, "Material-AnisotropyRotation", 0f, animations);
            // The boolean becomes an animatable float: true gives 1, false gives 0. This lets the
            // two-sided setting go through the same animation path as the other values, unlike
            // PbrMaterial, where it is copied as a flag.
            this.ConvertFloat(dsPBRMaterial.PbrTwoSidedRendering, material.TwoSidedRendering ? 1f : 0, "Material-PbrTwoSidedRendering", 0f, animations);
            this.ConvertFloat(dsPBRMaterial.PbrIor, material.PbrIor, "Material-IndexOfRefraction", 1.5f, animations);
            this.ConvertColor(dsPBRMaterial.TranslucencyColor, material.TransparencyColor, "Material-AttenuationColor", animations);
            this.ConvertFloat(dsPBRMaterial.PbrColorDensity, material.PbrColorDensity, "Material-PbrColorDensity", 0.25f, animations);
            this.ConvertFloat(dsPBRMaterial.MetalRoughness, material.MetalRoughness, "Material-MetalRoughness", 0.25f, animations);
            this.ConvertFloat(dsPBRMaterial.MetalFlakeAngleDistribution, material.MetalFlakeAngleDistribution, "Material-MetalFlakeAngleDistribution", 0f, animations);
            this.ConvertColor(dsPBRMaterial.FlipFlopColor, material.FlipFlopColor, "Material-BaseEdgeColor", animations);
            this.ConvertFloat(dsPBRMaterial.FlipFlopAmount, material.FlipFlopAmount, "Material-BaseEdge", 0f, animations);
            this.ConvertFloat(dsPBRMaterial.AbbeNumber, material.AbbeNumber, "Material-AbbeNumber", 0f, animations);
            // Cutout opacity shares the channel id "Material-Transparency" with PbrTransparency
            // above, so both targets are built from the same named channel.
            this.ConvertFloat(dsPBRMaterial.CutOutOpacity, material.CutoutOpacity, "Material-Transparency", 1f, animations);

            return dsPBRMaterial;
        }

        /// <summary>
        /// The absorption color is written into DiffuseColor. The other five values map by matching
        /// names, each float with scalar 1.0.
        /// </summary>
        private SubsurfaceMaterialData ConvertSubsurfaceMaterial(SubsurfaceMaterial material, IEnumerable<IAnimationDataModel> animations)
        {
            SubsurfaceMaterialData sssMat = new SubsurfaceMaterialData();

            this.ConvertColor(sssMat.DiffuseColor, material.AbsorptionColor, "Material-AbsorptionColor", animations);
            this.ConvertColor(sssMat.SpecularColor, material.SpecularColor, "Material-SpecularColor", animations);
            this.ConvertFloat(sssMat.ScatteringCoefficient, material.ScatteringCoefficient, "Material-ScatteringCoefficient", 1.0f, animations);
            this.ConvertFloat(sssMat.Roughness, material.Roughness, "Material-Roughness", 1.0f, animations);
            this.ConvertFloat(sssMat.IndexOfRefraction, material.IndexOfRefraction, "Material-IndexOfRefraction", 1.0f, animations);
            this.ConvertFloat(sssMat.ColorDensity, material.ColorDensity, "Material-ColorDensity", 1.0f, animations);

            return sssMat;
        }

        /// <summary>
        /// Handles PbrMaterial, despite the name it shares with the MDL overload. It uses the same
        /// scalars as the DsPbr converter for the shared properties: 0 for most floats, 1.5 for
        /// index of refraction and 0.25 for color density.
        /// </summary>
        private PbrMaterialData ConvertGenericMdlMaterial(PbrMaterial material, IEnumerable<IAnimationDataModel> animations)
        {
            PbrMaterialData pbrMat = new PbrMaterialData();

            this.ConvertColor(pbrMat.BaseColor, material.BaseColor, "Material-DiffuseColor", animations);
            this.ConvertColor(pbrMat.EmissiveColor, material.EmissiveColor, "Material-DiffuseTransmission", animations);
            this.ConvertFloat(pbrMat.PbrMetallic, material.PbrMetallic, "Material-PbrMetallic", 0f, animations);
            this.ConvertFloat(pbrMat.PbrRoughness, material.PbrRoughness, "Material-PbrRoughness", 0f, animations);
            this.ConvertFloat(pbrMat.PbrTransparency, material.PbrTransparency, "Material-PbrTransparency", 0f, animations);
            this.ConvertFloat(pbrMat.PbrClearcoatAmount, material.PbrClearcoatAmount, "Material-PbrClearcoatAmount", 0f, animations);
            this.ConvertFloat(pbrMat.PbrClearcoatRoughness, material.PbrClearcoatRoughness, "Material-PbrClearcoatRoughness", 0f, animations);
            this.ConvertFloat(pbrMat.PbrIor, material.PbrIor, "Material-PbrIor", 1.5f, animations);
            this.ConvertFloat(pbrMat.PbrColorDensity, material.PbrColorDensity, "Material-PbrColorDensity", 0.25f, animations);
            this.ConvertFloat(pbrMat.PbrIntensity, material.PbrIntensity, "Material-PbrIntensity", 0f, animations);
            this.ConvertColor(pbrMat.TransparencyColor, material.TransparencyColor, "Material-TranslucencyColor", animations);
            this.ConvertColor(pbrMat.PbrSpecularColor, material.PbrSpecularColor, "Material-PbrSpecularColor", animations);
            // The two-sided setting is copied as a plain value here and cannot be animated.
            pbrMat.PbrTwoSidedRendering = material.PbrTwoSidedRendering;
            // An enum-to-enum cast converts by the underlying numeric value, so the members of the
            // two Workflow enums must keep matching numbers. A source value with no counterpart
            // still casts, and gives an unnamed target value.
            pbrMat.Workflow = (PbrMaterialData.WorkflowEnum)material.Workflow;

            return pbrMat;
        }

        /// <summary>
        /// Converts the RGBA color to the exchange type as the static default, then has the
        /// animation builder attach any HSVA color animation for the channel prefix, always with
        /// scalar 1.0. The animatable is changed in place.
        /// </summary>
        private void ConvertColor(AnimatableFloat4 animatableFloat4, Color4F color, string channelIdPrefix, IEnumerable<IAnimationDataModel> animations)
        {
            animatableFloat4.DefaultValue = ExchangeBasicTypesConverter.Convert(color);

            this.animationDataBuilder.BuildHsvaColorAnimationData(animatableFloat4, channelIdPrefix, 1.0f, animations);
        }

        /// <summary>
        /// Same steps as the four-component overload, for three-component colors. How the missing
        /// alpha is filled is decided by ExchangeBasicTypesConverter.Convert.
        /// </summary>
        private void ConvertColor(AnimatableFloat4 animatableFloat4, Color3F color, string channelIdPrefix, IEnumerable<IAnimationDataModel> animations)
        {
            animatableFloat4.DefaultValue = ExchangeBasicTypesConverter.Convert(color);

            this.animationDataBuilder.BuildHsvaColorAnimationData(animatableFloat4, channelIdPrefix, 1.0f, animations);
        }

        /// <summary>
        /// Convert float 
        /// </summary>
        void ConvertFloat(AnimatableFloat animatableFloat, float value, string channelId, float scalar, IEnumerable<IAnimationDataModel> animations)
        {
            // The static value is stored first, and the animation builder then works on the same
            // object. The caller's property is filled in place, and nothing is returned.
            animatableFloat.DefaultValue = value;

            // The scalar is passed through unchanged; the per-property values given at each call
            // site, such as 500 for film thickness, go to the animation builder from here.
            this.animationDataBuilder.BuildAnimationData(animatableFloat, channelId, scalar, animations);
        }

        /// <summary>
        /// Needs three lookups to succeed in turn: a texture operation with the parameter name, a
        /// parameter item with the same name on the material, and a texture whose Guid equals the
        /// item's texture reference. If any lookup finds nothing, the result is null and the slot
        /// stays empty.
        /// </summary>
        TextureData GetDSPBRTextureData(string param, IInventoryMaterialDataModel materialDataModel, MaterialData materialData)
        {
            TextureData texData = null;
            // String.Equals(string) compares ordinally and is case-sensitive. If several
            // operations share a name, FirstOrDefault takes the first one in list order.
            Daldarix.Common.Graphics.Direct3DWrapper.TextureOperations textOp = materialDataModel.TextureOperationsList.FirstOrDefault(t => t.ParameterName.Equals(param));
            // `as` gives null when the material does not implement IGenericUserMaterial; `?.` then
            // makes paramItem null and no texture is built. List.Find returns null when no item
            // matches.
            MaterialParameterItem paramItem = (materialDataModel.Material as IGenericUserMaterial)?.MaterialParameterItemList.Find(p => p.ParameterName.Equals(param));

            if (textOp != null && paramItem != null)
            {
                // The texture is matched by Guid against the parameter item's
                // TextureReferenceGuid; if several match, the first in the model's texture order
                // is used.
                IInventoryTextureDataModel diffuseMap = materialDataModel.Textures.FirstOrDefault(t => t.Guid == paramItem.TextureReferenceGuid);
                if (diffuseMap != null)
                {
                    // The texture builder receives the texture together with the operation found
                    // by parameter name, so the operations for each slot follow that slot's
                    // parameter rather than any fixed map.
                    texData = textureDataBuilder.BuildTextureData(diffuseMap, textOp);
                }
            }

            return texData;
        }
        #endregion

        #region Fields

        /// <summary>
        /// Builds texture data for both the fixed-slot path and the DsPbr lookup path.
        /// </summary>
        private readonly TextureDataBuilder textureDataBuilder;
        /// <summary>
        /// Attaches animation channels to every animatable color and float written by the
        /// converters.
        /// </summary>
        private readonly AnimationDataBuilder animationDataBuilder;

        #endregion
    }
}
