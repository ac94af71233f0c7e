/*
 * Describes a see-through glass surface for the renderer. It stores the tint, roughness,
 * refractive indices, Abbe number and gem flag, and turns them into a MaterialDescription of
 * shader features plus alpha-blend draw state. Normal-incidence reflectance is not stored:
 * Fresnel0 and its alias ReflectivityMin compute it from indexOfRefraction and write back into
 * that field, so setting either one changes IndexOfRefraction. Several read-only properties, such
 * as Transmission, ClearcoatRoughness and CookTorranceFresnel0, just re-expose stored values or
 * fixed constants.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;

namespace Daldarix.Common.Graphics.Material
{
	[global::System.Serializable]
	[Obfuscation(Exclude=true)]
	public class GlassMaterial : UserMaterial
	{
		/// <summary>
		/// The tint is shared by Transmission, GetColoredTransparency and GetPrimaryColoring, and
		/// its intensity decides whether the transparency shader features are switched on.
		/// </summary>
		private Color3F glassColor = Color3F.White;

		private float roughness;

		/// <summary>
		/// The default of 1.5 gives a Fresnel0 of 0.04.
		/// </summary>
		private float indexOfRefraction = 1.5f;

		private float indexOfRefractionOut = 1f;

		private float abbeNumber;

		private bool twoSidedRendering = true;

		private float colorDensity = 0.25f;

		private bool isGem;

		[Category("Behavior")]
		public float Roughness
		{
			get
			{
				return roughness;
			}
			set
			{
				// Negative input is stored as 0, so roughness never goes below zero.
				roughness = Math.Max(value, 0f);
			}
		}

		public float SpecularExponent => ConvertFromRoughnessToSpecularExponent(Roughness);

		public override string MaterialType => "Glass";

		[Category("Behavior")]
		public Color3F GlassColor
		{
			get
			{
				return glassColor;
			}
			set
			{
				glassColor = value;
			}
		}

		[Category("Behavior")]
		public float IndexOfRefraction
		{
			get
			{
				return indexOfRefraction;
			}
			set
			{
				indexOfRefraction = value;
			}
		}

		[Category("Behavior")]
		public float IndexOfRefractionOut
		{
			get
			{
				return indexOfRefractionOut;
			}
			set
			{
				indexOfRefractionOut = value;
			}
		}

		/// <summary>
		/// This is the same value as Fresnel0 under another name, and it is left out of XML. It is
		/// rebuilt from the serialized IndexOfRefraction.
		/// </summary>
		[Category("Behavior Alias")]
		[XmlIgnore]
		public float ReflectivityMin
		{
			get
			{
				return Fresnel0;
			}
			set
			{
				Fresnel0 = value;
			}
		}

		public Color3F Transmission => glassColor;

		public override bool TwoSidedRendering
		{
			get
			{
				return twoSidedRendering;
			}
			set
			{
				twoSidedRendering = value;
			}
		}

		public float ColorDensity
		{
			get
			{
				return colorDensity;
			}
			set
			{
				colorDensity = value;
			}
		}

		public float AbbeNumber
		{
			get
			{
				return abbeNumber;
			}
			set
			{
				abbeNumber = value;
			}
		}

		public bool IsGem
		{
			get
			{
				return isGem;
			}
			set
			{
				isGem = value;
			}
		}

		[Browsable(false)]
		[XmlIgnore]
		public float Fresnel0
		{
			get
			{
				// Normal-incidence Fresnel reflectance ((n-1)/(n+1))^2; for the default n = 1.5 it
				// is (0.5/2.5)^2 = 0.04.
				float ratio = (indexOfRefraction - 1f) / (indexOfRefraction + 1f);
				return ratio * ratio;
			}
			set
			{
				float reflectance = value;
				// Capping below 1 keeps 1 - root above zero. At the cap, root is about 0.9975 and
				// the index comes out near 800.
				if (reflectance >= 0.995f)
				{
					reflectance = 0.995f;
				}
				if (reflectance < 0f)
				{
					reflectance = 0f;
				}
				// This inverts the getter: 0.04 gives root 0.2 and index 1.2 / 0.8 = 1.5.
				float root = (float)Math.Sqrt(reflectance);
				indexOfRefraction = (1f + root) / (1f - root);
			}
		}

		public float CookTorranceFresnel0 => Fresnel0;

		public Color3F ReflectionColor => Color3F.White;

		public Color3F SpecularColor => Color3F.White;

		public float ClearcoatRoughness => roughness;

		public GlassMaterial()
		{
		}

		public override MaterialDescription GenerateMaterialHash()
		{
			// Specular is on only when roughness exceeds 0.0001, so the default roughness of 0
			// leaves it off. Both transparency paths turn on together once the tint has more than
			// negligible intensity. IBL specular with Cook-Torrance lighting is always requested.
			return new MaterialDescription
			{
				EnableSpecular = (roughness > 0.0001f),
				EnableFresnelTransparency = (glassColor.Intensity() > 1E-06f),
				EnableConstantBlendTransparency = (glassColor.Intensity() > 1E-06f),
				EnableIBLSpecular = true,
				LightingModel = MaterialDescription.LightingModelEnum.CookTorrance
			};
		}

		public override bool IsTransparent()
		{
			return true;
		}

		public override float GetIBLSpecularRoughness()
		{
			return roughness;
		}

		public override Color3F GetColoredTransparency()
		{
			return glassColor.InvGamma();
		}

		public override Color4F GetPrimaryColoring()
		{
			return glassColor.ToColor4F();
		}

		public override void ModifyDrawState(DrawState drawState)
		{
			// Standard alpha blending: result = source * alpha + destination * (1 - alpha).
			drawState.DestinationBlend = Daldarix.Common.Interfaces.Draw.Blend.InvSourceAlpha;
			drawState.SourceBlend = Daldarix.Common.Interfaces.Draw.Blend.SourceAlpha;
		}

		public override string ToString()
		{
			return "Glass Material";
		}

		/// <summary>
		/// Diffuse maps are refused, while specular, bump and transparency maps are accepted.
		/// </summary>
		public override bool CanUseDiffuseSurfaceMap()
		{
			return false;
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

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (!(obj is GlassMaterial))
			{
				return false;
			}
			GlassMaterial glassMaterial = (GlassMaterial)obj;
			// Compares the eight fields declared in this class by value; float fields use exact
			// equality.
			return glassMaterial.glassColor == glassColor && glassMaterial.roughness == roughness && glassMaterial.indexOfRefraction == indexOfRefraction && glassMaterial.indexOfRefractionOut == indexOfRefractionOut && glassMaterial.twoSidedRendering == twoSidedRendering && glassMaterial.colorDensity == colorDensity && glassMaterial.abbeNumber == abbeNumber && glassMaterial.isGem == isGem;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
