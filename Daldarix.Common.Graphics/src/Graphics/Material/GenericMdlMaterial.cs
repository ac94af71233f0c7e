/*
 * Describes a material loaded from an MDL source, with PBR values kept in fields. Most scalar
 * setters clamp negatives to 0. Renderer-facing properties such as PbrRoughness, PbrIor and
 * ReflectionColor are derived from those fields. Transparency above 0.5 switches the material to
 * alpha blending in ModifyDrawState and adds transparency flags in GenerateMaterialHash. Named MDL
 * parameters are kept in a separate MaterialParameterItem list, and that list and the database
 * name are the only things Equals compares. GenericAxfMaterial reuses all of it and changes only
 * the type name and the primary color.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace Daldarix.Common.Graphics.Material
{
	[Serializable]
	[Obfuscation(Exclude = true)]
	public class GenericMdlMaterial : UserMaterial, IGenericUserMaterial
	{
        /// <summary>
        /// Magenta color exposed as a static, shared, read-only value.
        /// </summary>
        public static readonly Color4F Fallback = Color4F.Magenta;

        public string MdlFilePath { get; set; }

        public override string MaterialType => "GenericMdlMaterial";

        public string MdlMaterialDataBaseName { get; set; }

        #region PBR
        private float metallic;
        /// <summary>
        /// Negative input is clamped to 0, so -0.2 is stored as 0. There is no upper bound, and the
        /// same holds for the other clamped scalars below.
        /// </summary>
        public float PbrMetallic
        {
            get => metallic;
            set => metallic = Math.Max(0f, value);
        }

        private float specular = 1f;
        public float PbrSpecular
        {
            get => specular;
            set => specular = Math.Max(0f, value);
        }

        private Color3F diffuseColor = new Color3F(1f, 1f, 1f);
        public Color3F DiffuseColor
        {
            get => diffuseColor;
            set => diffuseColor = value;
        }

        private float roughness;
        public float Roughness
        {
            get => roughness;
            set => roughness = Math.Max(value, 0f);
        }

        private Color3F specularColor = new Color3F(1f, 1f, 1f);
        public Color3F SpecularColor
        {
            get => specularColor;
            set => specularColor = value;
        }

        private float specularRoughness;
        public float SpecularRoughness
        {
            get => specularRoughness;
            set => specularRoughness = Math.Max(value, 0f);
        }

        /// <summary>
        /// The renderer-facing IOR is the same value as IndexOfRefraction.
        /// </summary>
        public float PbrIor => IndexOfRefraction;

        public int IsEmissionEnergyNormalized => 0;

        /// <summary>
        /// Gives 1 when two-sided rendering is on and 0 otherwise.
        /// </summary>
        public int DoRefract => Convert.ToInt32(TwoSidedRendering);

        public float AbbeNumber => 0f;

        /// <summary>
        /// The renderer roughness comes from specularRoughness, not from the Roughness property.
        /// </summary>
        public float PbrRoughness => specularRoughness;

        private float anisotropy;
        public float Anisotropy
        {
            get => anisotropy;
            set => anisotropy = Math.Max(value, 0f);
        }

        private float anisotropyrotation;
        public float AnisotropyRotation
        {
            get => anisotropyrotation;
            set => anisotropyrotation = Math.Max(value, 0f);
        }

        private float specularExponent;
        public float SpecularExponent
        {
            get => specularExponent;
            set => specularExponent = value;
        }

        /// <summary>
        /// Default index of refraction. Setting IndexOfRefraction is not clamped.
        /// </summary>
        private float indexOfRefraction = 17.944270f;
        public float IndexOfRefraction
        {
            get => indexOfRefraction;
            set => indexOfRefraction = value;
        }

        [XmlIgnore]
        [Browsable(false)]
        public float Fresnel0
        {
            get
            {
                // Normal-incidence reflectance ((n-1)/(n+1))^2. For n = 1.5 this is (0.5/2.5)^2 =
                // 0.04, and for n = 1 it is 0.
                float F0 = (IndexOfRefraction - 1) / (IndexOfRefraction + 1);
                return F0 * F0;
            }
        }

        public float CookTorranceFresnel0 => Fresnel0;

        public Color3F ReflectionColor => specularColor;

        private float pbrClearcoatAmount;
        public float PbrClearcoatAmount
        {
            get => pbrClearcoatAmount;
            set => pbrClearcoatAmount = Math.Max(value, 0f);
        }

        private float pbrClearcoatRoughness;
        /// <summary>
        /// Read-only view of the clearcoat roughness. It is written only through
        /// ClearcoatRoughness, which clamps to 0.
        /// </summary>
        public float PbrClearcoatRoughness => pbrClearcoatRoughness;

        public float ClearcoatRoughness
        {
            get => pbrClearcoatRoughness;
            set => pbrClearcoatRoughness = Math.Max(0f, value);
        }

        private Color3F clearcoatColor = new Color3F(1f, 1f, 1f);
        public Color3F ClearCoatColor
        {
            get => clearcoatColor;
            set => clearcoatColor = value;
        }

        private float pbrIntensity;
        public float PbrIntensity
        {
            get => pbrIntensity;
            set => pbrIntensity = Math.Max(value, 0f);
        }

        /// <summary>
        /// Backing field for Alpha. It is unclamped and separate from PbrTransparency, which is
        /// what decides IsTransparent.
        /// </summary>
        private float opacity = 1f;

        private float pbrTransparency;
        /// <summary>
        /// Used to Tell the UFE that there is a transparency node hooked up and need those properties!
        /// </summary>
        public float PbrTransparency
        {
            get => pbrTransparency;
            set => pbrTransparency = Math.Max(0.0f, value);
        }

        private Color4F emissiveColor = Color4F.Black;

        private Color3F transparencyColor = Color3F.White;
        public Color3F TransparencyColor
        {
            get => transparencyColor;
            set => transparencyColor = value;
        }

        public float Alpha
        {
            get => opacity;
            set => opacity = value;
        }

        private float colordensity;
        /// <summary>
        /// Serialized under the element name "ColorDensity" rather than the property name.
        /// </summary>
        [XmlElement("ColorDensity")]
        public float PbrColorDensity
        {
            get => colordensity;
            set => colordensity = value;
        }

        private Color3F attenuationColor = Color3F.White;
        public Color3F AttenuationColor
        {
            get => attenuationColor;
            set => attenuationColor = value;
        }

        private Color3F subsurfaceColor = Color3F.White;
        public Color3F SubSurfaceColor
        {
            get => subsurfaceColor;
            set => subsurfaceColor = value;
        }
        #endregion
        public Color4F EmissiveColor
        {
            get => emissiveColor;
            set => emissiveColor = value;
        }

        /// <summary>
        /// Primary coloring is the diffuse color widened to Color4F.
        /// </summary>
        public override Color4F GetPrimaryColoring()
        {
            return diffuseColor.ToColor4F();
        }

        /// <summary>
        /// IBL uses the same specularRoughness as PbrRoughness.
        /// </summary>
        public override float GetIBLSpecularRoughness()
        {
            return specularRoughness;
        }

        public override bool IsTransparent()
        {
            // The cutoff is strict, so 0.5 stays opaque and 0.6 is transparent.
            if (PbrTransparency > 0.5f)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Transparent materials get standard alpha blending, where the source is weighted by alpha
        /// and the destination by 1 - alpha. Opaque materials leave the draw state as it came in.
        /// </summary>
        public override void ModifyDrawState(DrawState drawState)
        {
            if (IsTransparent())
            {
                drawState.DestinationBlend = Blend.InvSourceAlpha;
                drawState.SourceBlend = Blend.SourceAlpha;
            }
        }

        /// <summary>
        /// Builds a fresh description on each call with PBR lighting and diffuse, specular and IBL
        /// always enabled. Only the transparency flags depend on the material's state.
        /// </summary>
        public override MaterialDescription GenerateMaterialHash()
        {
            MaterialDescription md = new MaterialDescription();

            md.EnableDiffuse = true;
            md.EnableIBLDiffuse = true;
            md.EnableSpecular = true;
            md.EnableIBLSpecular = true;

            md.LightingModel = MaterialDescription.LightingModelEnum.PBR;

            md.EnablePBR = true;
            md.EnableCombinedFresnelSpecular = true;
            md.IsGenericMDL = true;

            if (IsTransparent())
            {
                md.EnableConstantBlendTransparency = true;
                md.EnableFresnelTransparency = true;
            }

            return md;
        }

        #region UserMaterial Overrides
        /// <summary>
        /// The four map-capability checks below all report true unconditionally.
        /// </summary>
        public override bool CanUseDiffuseSurfaceMap()
        {
            return true;
        }

        public override bool CanUseSpecularSurfaceMap()
        {
            return true;
        }

        public override bool CanUseBumpMap()
        {
            return true;
        }

        public override bool CanUseRoughnessMap()
        {
            return true;
        }
        #endregion
        /// <summary>
        /// Backing field for TwoSidedRendering, which also drives DoRefract.
        /// </summary>
        private bool twoSidedRendering;
        public override bool TwoSidedRendering
        {
            get => twoSidedRendering;
            set => twoSidedRendering = value;
        }


        /// <summary>
        /// MDL parameters by name. This list and MdlMaterialDataBaseName are the only state Equals
        /// compares, so PBR fields and MdlFilePath do not affect equality.
        /// </summary>
        public List<MaterialParameterItem> MaterialParameterItemList { get; set; } = new List<MaterialParameterItem>();

        public override object Clone()
        {
            // The list is rebuilt with new items, and ICloneable values are cloned, so the clone
            // can edit parameters without changing this material.
            var GenericMdlMat = (GenericMdlMaterial)base.Clone();
            GenericMdlMat.MaterialParameterItemList = MaterialParameterItemList.ConvertAll(item =>
            {
                var value = item.ParameterValue;
                if (value is ICloneable cloneable)
                {
                    value = cloneable.Clone();
                }

               var paramItem = new MaterialParameterItem(item.ParameterName, value, item.TextureReferenceGuid);
               
               return paramItem;
            });
            return GenericMdlMat;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is GenericMdlMaterial))
                return false;
            var acobj = (GenericMdlMaterial)obj;
            // Materials from different database names are never equal, whatever their parameters
            // hold.
            if (MdlMaterialDataBaseName != acobj.MdlMaterialDataBaseName)
                return false;

            // Set differences in both directions ignore order and collapse duplicates. For
            // example, [a, a, b] and [b, a] count as equal because each difference is empty.
            int difference1 = MaterialParameterItemList.Except(acobj.MaterialParameterItemList, new MatParaComparer()).ToList().Count;
            int difference2 = acobj.MaterialParameterItemList.Except(MaterialParameterItemList, new MatParaComparer()).ToList().Count;

            return difference1 + difference2 == 0;
        }

        /// <summary>
        /// Lets Except match items by value. Items that are equal must also give the same ToString,
        /// or Except's hashing will keep them apart.
        /// </summary>
        internal class MatParaComparer : IEqualityComparer<MaterialParameterItem>
        {
            public bool Equals(MaterialParameterItem x, MaterialParameterItem y)
            {
                return x.Equals(y);
            }

            public int GetHashCode(MaterialParameterItem obj)
            {
                return obj.ToString().GetHashCode();
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Vector and color parameters both accept a color gain. First throws when the name is
        /// absent.
        /// </summary>
        public bool CanTextureParameterUseColorGain(string parameter)
        {
            var param = MaterialParameterItemList.First(param => param.ParameterName == parameter);
            return param.ParameterValue is Float3 || param.ParameterValue is Color3F;
        }

        /// <summary>
        /// Brightness extends to scalar float parameters as well.
        /// </summary>
        public bool CanTextureParameterUseBrightness(string parameter)
        {
            var param = MaterialParameterItemList.First(param => param.ParameterName == parameter);
            return param.ParameterValue is Float3 || param.ParameterValue is Color3F || param.ParameterValue is float;
        }

        /// <summary>
        /// Uses Find, so an unknown name returns false instead of throwing. A parameter is a bump
        /// texture only when its value is a SimpleFunction whose declaration mentions
        /// "state::normal".
        /// </summary>
        public bool IsTextureParameterBumpTexture(string parameter)
        {
            var materialParameterItem = MaterialParameterItemList.Find(param => param.ParameterName == parameter);
            if (materialParameterItem is not null && materialParameterItem.ParameterValue is SimpleFunction f)
            {
                if (f.FunctionDecl.Contains("state::normal"))
                    return true;
            }
            return false;
        }
    }

	/// <summary>
	/// Shares all MDL behavior and differs only in its type name and a black primary coloring.
	/// </summary>
	[Serializable]
	[Obfuscation(Exclude = true)]
	public class GenericAxfMaterial : GenericMdlMaterial
	{
        public override string MaterialType => "GenericAxfMaterial";

        public override Color4F GetPrimaryColoring()
        {
            return Color4F.Black;
        }
    }
}
