/*
 * A physically based material lit with Cook-Torrance, described by colours, roughness and index of
 * refraction. Reflectivity is not stored on its own. ReflectivityMin and Fresnel0 compute it from
 * the index of refraction, and setting either rewrites that index. GenerateMaterialHash turns the
 * current settings into feature flags. A diffuse, specular or emissive term is enabled only when
 * its colour is non-black. IsTransparent drives both the transparency flags and the additive blend
 * that ModifyDrawState applies.
 */
using System;
using System.Linq;
using Daldarix.Common.Base;
using Daldarix.Common.Graphics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Draw;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using SharpDX;

namespace Daldarix.Common.Graphics.Material
{
	[SerializableAttribute]
	[System.Reflection.Obfuscation(Exclude = true)]
	public class GenericMaterial : UserMaterial
	{
		public GenericMaterial()
		{
		}

		#region Material Settings

		private Color4F emissiveColor = new Color4F(0.0f, 0.0f, 0.0f, 1.0f);
		public Color4F EmissiveColor { get { return this.emissiveColor; } set { this.emissiveColor = value; } }

        private Color3F diffuseColor = new Color3F(0.5f, 0.5f, 0.5f);
		public Color3F DiffuseColor { get { return this.diffuseColor; } set { this.diffuseColor = value; } }

		private Color3F transparencyColor = new Color3F(0, 0, 0);
		/// <summary>
		/// XML stores transparency as one float. The getter writes the colour's intensity, and the
		/// setter rebuilds a grey colour with all three channels equal to it, so a tinted
		/// transparency colour loses its tint through a save and load.
		/// </summary>
		[XmlElement("Transparency")]
		public float _TransparencySerialization
		{
			get
			{
				return transparencyColor.Intensity();
			}
			set
			{
				this.transparencyColor = new Color3F(value, value, value);
			}
		}

		public Color3F TransparencyColor { get { return this.transparencyColor; } set { this.transparencyColor = value; } }


		private bool useFresnelTransparency = false;
		public bool UseFresnelTransparency { get { return this.useFresnelTransparency; } set { this.useFresnelTransparency = value; } }

		private Color3F specularColor = new Color3F(0.9f, 0.9f, 0.9f);
		public Color3F SpecularColor { get { return this.specularColor; } set { this.specularColor = value; } }

		private float roughness = 0.05f;
		/// <summary>
		/// Negative input becomes 0. A roughness of 0.000001 or less turns off EnableSpecular in
		/// GenerateMaterialHash.
		/// </summary>
		public float Roughness { get { return this.roughness; } set { this.roughness = Math.Max(value, 0); } }

		public float SpecularExponent { get { return UserMaterial.ConvertFromRoughnessToSpecularExponent(this.Roughness); } }

		private float insideRoughness = 0.05f;
		/// <summary>
		/// Floor of 0.001, unlike Roughness, which may reach 0.
		/// </summary>
		public float InsideRoughness { get { return this.insideRoughness; } set { this.insideRoughness = Math.Max(value, 0.001f); } }

		private float indexOfRefraction = 1.5f;
		public float IndexOfRefraction { get { return this.indexOfRefraction; } set { this.indexOfRefraction = value; } }

		/// <summary>
		/// Alias for Fresnel0. Writing it changes indexOfRefraction, since reflectivity has no
		/// field of its own.
		/// </summary>
		public float ReflectivityMin { get { return this.Fresnel0; } set { this.Fresnel0 = value; } }

		private Color3F diffusion = new Color3F(0, 0, 0); // subsurface scattering
		public Color3F DiffuseTransmission { get { return this.diffusion; } set { this.diffusion = value; } }

		private bool twoSidedRendering = false;
		public override bool TwoSidedRendering { get { return this.twoSidedRendering; } set { this.twoSidedRendering = value; } }
			
		private float colorDensity = 0.25f; //  the number of medium particles per cubic centimeter
		public float ColorDensity { get { return this.colorDensity; } set { this.colorDensity = value; } }

		#endregion //Material Settings

		public override string MaterialType { get { return "Generic"; } }

		#region UserMaterial implementation

		[XmlIgnore()]
		[Browsable(false)]
		public float Fresnel0
		{
			get
			{
				// r = (n-1)/(n+1), squared. The default n = 1.5 gives 0.5/2.5 = 0.2 and 0.04, and
				// n = 1 gives 0.
				float r = (this.IndexOfRefraction - 1) / (this.IndexOfRefraction + 1);
				return r * r;
			}
			set
			{
				// Clamping to [0, 0.995] keeps 1 - r above zero. The largest input gives r ≈
				// 0.9975 and n ≈ 798, while 0.04 gives r = 0.2 and n = 1.2/0.8 = 1.5.
				const float maxVal = 0.995f;
				float valLocal = value;
				if (valLocal >= maxVal)
					valLocal = maxVal;

				if (valLocal < 0)
					valLocal = 0;

				float r = (float)Math.Sqrt(valLocal);
				this.indexOfRefraction = (1 + r) / (1 - r);
			}
		}

		public float CookTorranceFresnel0 { get { return this.Fresnel0; } }

		public Color3F ReflectionColor { get { return this.specularColor; } }

		public float ClearcoatRoughness { get { return this.roughness; } }

		public Color3F Transmission { get { return this.TransparencyColor; } }

        /// <summary>
        /// IBL diffuse follows diffuse. Specular needs a non-black specular colour and roughness
        /// above 0.000001. IBL specular needs a non-black specular colour and ReflectivityMin above
        /// 0, which fails only when the index of refraction gives r = 0, as at n = 1.
        /// </summary>
        public override MaterialDescription GenerateMaterialHash()
		{
            MaterialDescription description = new MaterialDescription();
			description.EnableDiffuse = this.DiffuseColor != Color3F.Black;
			description.EnableIBLDiffuse = description.EnableDiffuse;
			description.EnableSpecular = (this.specularColor != Color3F.Black && this.roughness > 0.000001f);
            description.EnableIBLSpecular = (this.specularColor != Color3F.Black && this.ReflectivityMin > 0);
				// Fresnel transparency is only ever switched on here, so it keeps the
				// description's default when the option is off.
				if (this.useFresnelTransparency)
					description.EnableFresnelTransparency = true;
				description.EnableConstantBlendTransparency = this.transparencyColor.Intensity() > 0;
			// Only RGB decides emission, so a black emissive colour with any alpha stays off.
			description.EnableEmissive = (this.emissiveColor.r > 0 || this.emissiveColor.g > 0 || this.emissiveColor.b > 0);
			description.LightingModel = MaterialDescription.LightingModelEnum.CookTorrance;
			return description;
		}

		public override bool IsTransparent()
		{
			return this.transparencyColor.Intensity() > 0 || this.useFresnelTransparency;
		}

        /// <summary>
        /// Returns the stored colour passed through InvGamma, not the raw value.
        /// </summary>
        public override Color3F GetColoredTransparency()
        {
            return this.transparencyColor.InvGamma();
        }

		public override Color4F GetPrimaryColoring()
		{
			return this.diffuseColor.ToColor4F();
		}

		/// <summary>
		/// A transparent material blends source times its alpha onto the destination kept at full
		/// weight. Opaque materials leave the draw state unchanged.
		/// </summary>
		public override void ModifyDrawState(DrawState drawState)
		{
            if (this.IsTransparent())
            {
                drawState.DestinationBlend = Blend.One;
                drawState.SourceBlend = Blend.SourceAlpha;
            }
		}

		public override float GetIBLSpecularRoughness()
		{
			return this.roughness;
		}

		#endregion //UserMaterial implementation

		public override string ToString()
		{
			return "Generic Material";
		}

		#region Support Methods
        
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

		public override bool CanUseTransparencyMap()
		{
			return true;
		}

		#endregion //Support Methods

		#region Boilerplate

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			if (!(obj is GenericMaterial))
				return false;
			GenericMaterial other = (GenericMaterial)obj;
            // Compares all eleven stored settings, colours included.
            return
                other.emissiveColor == this.emissiveColor &&
                other.diffuseColor == this.diffuseColor &&
                other.specularColor == this.specularColor &&
                other.roughness == this.roughness &&
                other.insideRoughness == this.insideRoughness &&
                other.transparencyColor == this.transparencyColor &&
                other.useFresnelTransparency == this.useFresnelTransparency &&
                other.indexOfRefraction == this.indexOfRefraction &&
                other.twoSidedRendering == this.twoSidedRendering &&
                other.colorDensity == this.colorDensity &&
                other.diffusion == this.diffusion;
		}

		/// <summary>
		/// Combines only the six scalar and boolean fields in a 17/31 running product. Colours are
		/// left out, so materials that differ only in colour share a hash.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				int hash = 17;
				hash = hash * 31 + this.roughness.GetHashCode();
				hash = hash * 31 + this.insideRoughness.GetHashCode();
				hash = hash * 31 + this.indexOfRefraction.GetHashCode();
				hash = hash * 31 + this.colorDensity.GetHashCode();
				hash = hash * 31 + this.useFresnelTransparency.GetHashCode();
				hash = hash * 31 + this.twoSidedRendering.GetHashCode();
				return hash;
			}
		}

		#endregion //Boilerplate
	}
}
