/*
 * Abstract physically based material that leaves its parameters to subclasses and derives values
 * from them: emission scaled in linear space, Fresnel reflectance from the index of refraction,
 * and glossiness as the inverse of roughness. The workflow decides which texture maps apply.
 * IsTransparent feeds both ModifyDrawState and GenerateMaterialHash, so the blend state and the
 * shader transparency flags always agree.
 */
using System;
using System.Linq;
using System.Reflection;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Graphics.Material
{
    [Serializable()]
    [Obfuscation(Exclude = true)]
    public abstract class BasePbrMaterial : UserMaterial
    {
        /// <summary>
        /// Selects which parameter set drives the material; CanUseMetallicMap answers true only for
        /// MetallicRoughness, and CanUseSpecularSurfaceMap only for SpecularGlossiness.
        /// </summary>
        public enum WorkflowEnum
        {
            MetallicRoughness,
            SpecularGlossiness
        }

        // PBR
        public abstract BasePbrMaterial.WorkflowEnum Workflow { get; set; }

        public abstract Color3F ReflectionColor { get; }
        public abstract Color3F ClearCoatColor { get; set; }
        public abstract Color3F BaseColor { get; set; }
        public abstract float CutoutOpacity { get; set; }
        public abstract Color3F PbrSpecularColor { get; set; }
        public abstract float PbrMetallic { get; set; }
        public abstract float PbrSpecular { get; set; }
        public abstract float PbrRoughness { get; set; }
        public abstract float PbrTransparency { get; set; }
        public abstract float SheenIntensity { get; set; }
        public abstract Color3F SheenColor { get; set; }
        public abstract float SheenRoughness { get; set; }
        public abstract float PbrClearcoatAmount { get; set; }
        public abstract float PbrClearcoatRoughness { get; set; }
        public abstract float Anisotropy { get; set; }
        public abstract float AnisotropyRotation { get; set; }
        public abstract bool PbrTwoSidedRendering { get; set; }
        public abstract float PbrIor { get; set; }
        public abstract Color3F TransparencyColor { get; set; }
        public abstract float PbrColorDensity { get; set; }
        public abstract Color4F EmissiveColor
        {
            get;
            set;
        }
        public abstract float PbrIntensity { get; set; }
        public abstract bool IsEmissionNormalized { get; set; }
        /// <summary>
        /// Exposes the bool as 1 or 0 through Convert.ToInt32. DoRefract below does the same,
        /// reading PbrTwoSidedRendering rather than a field of its own.
        /// </summary>
        public int IsEmissionEnergyNormalized { get => Convert.ToInt32(this.IsEmissionNormalized); }
        public int DoRefract { get => Convert.ToInt32(this.PbrTwoSidedRendering); }

        
        public abstract bool EnableFlakes { get; set; }
        public abstract float MetalRoughness { get; set; }
        public abstract float MetalDistribution { get; set; }
        public abstract float MetalFlakeAngleDistribution { get; set; }
        public abstract float MetalCoverage { get; set; }
        public abstract Color3F MetalFlakeColor { get; set; }

        /// <summary>
        /// Scales emission in linear space. The color is taken out of gamma with InvGamma,
        /// multiplied by PbrIntensity, then re-encoded with Gamma, so intensity scales light energy
        /// rather than encoded values.
        /// </summary>
        public Color4F PbrEmissiveColor
        {
            get
            {
                Color4F result = this.EmissiveColor;
                result = result.InvGamma() * this.PbrIntensity;
                return result.Gamma();
            }
        }

        

        public float CookTorranceFresnel0 { get => Fresnel0; }

        public float SpecularExponent { get => UserMaterial.ConvertFromRoughnessToSpecularExponent(this.PbrRoughness); }

        public Color3F Transmission { get => this.BaseColor; }

        public abstract Color3F SpecularColor { get; set; }

        /// <summary>
        /// Reflectance at normal incidence from the index of refraction, ((n - 1) / (n + 1))^2. For
        /// PbrIor 1.5 that is (0.5 / 2.5)^2 = 0.04, and for PbrIor 1 it is 0.
        /// </summary>
        public float Fresnel0
        {
            get
            {
                float fresnel = (this.PbrIor - 1f) / (this.PbrIor + 1f);
                return fresnel * fresnel;
            }
        }

        /// <summary>
        /// Stored as roughness, so glossiness is always 1 - PbrRoughness. The setter clamps only
        /// the lower end: glossiness -0.3 stores roughness 1, while glossiness 1.2 stores roughness
        /// -0.2.
        /// </summary>
        public float PbrGlossiness
        {
            get
            {
                return 1 - this.PbrRoughness;
            }

            set
            {
                this.PbrRoughness = 1.0f - Math.Max(value, 0.0f);
            }
        }

        public Color3F DiffuseColor { get => this.BaseColor; }
        public abstract Color3F FlipFlopColor { get; set; }
        public abstract float FlipFlopAmount { get; set; }
        public abstract float AbbeNumber { get; set; }

        public override Color4F GetPrimaryColoring()
        {
            return this.BaseColor.ToColor4F();
        }

        public override bool CanUseDiffuseSurfaceMap()
        {
            return true;
        }

        public override bool CanUseMetallicMap()
        {
            return Workflow.Equals(WorkflowEnum.MetallicRoughness);
        }

        public override bool CanUseRoughnessMap()
        {
            return true;
        }

        public override bool CanUseSpecularSurfaceMap()
        {
            return Workflow.Equals(WorkflowEnum.SpecularGlossiness);
        }

        public override bool CanUseBumpMap()
        {
            return true;
        }

        public override bool CanUseTransparencyMap()
        {
            return true;
        }

        /// <summary>
        /// Blends BaseColor toward a fixed 0.75 gray with weight 1 - PbrTransparency, then applies
        /// InvGamma. PbrTransparency 1 keeps BaseColor, 0 gives the gray, and 0.25 moves three
        /// quarters of the way to gray.
        /// </summary>
        public override Color3F GetColoredTransparency()
        {
            return Color3F.Lerp(this.BaseColor, new Color3F(0.75f, 0.75f, 0.75f), 1.0f - this.PbrTransparency).InvGamma();
        }

        /// <summary>
        /// Both conditions are required, and the comparison is strict: a PbrTransparency of exactly
        /// 0.5 counts as opaque even with PbrTwoSidedRendering set.
        /// </summary>
        public override bool IsTransparent()
        {
            return this.PbrTwoSidedRendering && this.PbrTransparency > 0.5f;
        }

        /// <summary>
        /// Alpha blending is set exactly when GenerateMaterialHash adds its transparency flags;
        /// opaque materials leave drawState untouched.
        /// </summary>
        public override void ModifyDrawState(DrawState drawState)
        {
            if (IsTransparent())
            {
                drawState.DestinationBlend = Daldarix.Common.Interfaces.Draw.Blend.InvSourceAlpha;
                drawState.SourceBlend = Daldarix.Common.Interfaces.Draw.Blend.SourceAlpha;
            }
        }

        /// <summary>
        /// Every PBR material gets the diffuse, specular, image-based lighting and Fresnel flags;
        /// flakes and transparency only add flags and never clear these.
        /// </summary>
        public override MaterialDescription GenerateMaterialHash()
        {
            MaterialDescription hash = new MaterialDescription
            {
                EnableDiffuse = true,
                EnableIBLDiffuse = true,
                EnableSpecular = true,
                EnableIBLSpecular = true,
                EnableCombinedFresnelSpecular = true,
                EnablePBR = true,                
                LightingModel = MaterialDescription.LightingModelEnum.PBR
            };

            if (EnableFlakes)
            {
                hash.EnablePBRMetallicFlakes = true;
            }

            if (IsTransparent())
            {
                hash.EnableConstantBlendTransparency = true;
                hash.EnableFresnelTransparency = true;
            }

            return hash;
        }

        public override String ToString()
        {
            return "PBR Material";
        }
    };
}
