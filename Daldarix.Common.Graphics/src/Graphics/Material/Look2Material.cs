/*
 * Describes a Phong-lit material whose settings switch reflection, Fresnel, transparency,
 * anisotropy and flakes. It turns them into a shader description and draw-state changes. Several
 * outputs are derived rather than stored. ReflectionColor, also served as SpecularColor, mixes the
 * specular colour with reflectivity. EmissiveColor adds ambient to scaled emission. Fresnel0
 * depends on whether Fresnel is active. GenerateMaterialHash, ModifyDrawState and
 * GetColoredTransparency all rely on the same transparency fields through IsTransparent, so a
 * change to those rules affects each of them. Absorption is stored as a distance and exposed as a
 * density through a reciprocal pair of methods.
 */
using System;
using System.Linq;
using Daldarix.Common.Base;
using Daldarix.Common.Graphics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Graphics.Material;
using System.ComponentModel;
using System.Xml.Serialization;
using Daldarix.Common.Graphics.Direct3DWrapper;

namespace Daldarix.Common.Graphics.Material
{
	[SerializableAttribute]
	[System.Reflection.Obfuscation(Exclude = true)]
	public class Look2Material : UserMaterial
	{
		public Look2Material() { }

		#region Material Settings

		private Color3F ambientColor = new Color3F(0.0f, 0.0f, 0.0f);
		public Color3F AmbientColor { get { return this.ambientColor; } set { this.ambientColor = value; } }

		private Color3F emissiveBaseColor = new Color3F(0.0f, 0.0f, 0.0f);
		public Color3F EmissiveBaseColor { get { return this.emissiveBaseColor; } set { this.emissiveBaseColor = value; } }

		private float emissionIntensity = 1.0f;
		public float EmissionIntensity { get { return this.emissionIntensity; } set { this.emissionIntensity = value; } }

		private Color3F diffuseColor = new Color3F(0.825f, 0.825f, 0.825f);
		public Color3F DiffuseColor { get { return this.diffuseColor; } set { this.diffuseColor = value; } }

		private Color3F specularColor = new Color3F(0.8f, 0.8f, 0.8f);
		[XmlElement("SpecularColor")]
		public Color3F SpecularBaseColor { get { return this.specularColor; } set { this.specularColor = value; } }

		private float specularExponent = 30;
		public float SpecularExponent { get { return this.specularExponent; } set { this.specularExponent = value; } }

		private float transparency = 0.0f;
		public float Transparency { get { return this.transparency; } set { this.transparency = value; } }

		/// <summary>
		/// Black transparency colour built from byte channels. IsTransparent and
		/// GetColoredTransparency treat a zero intensity as no tint.
		/// </summary>
		private Color3 transparencyColor = new Daldarix.Common.Base.Types.Color3((byte)0, (byte)0, (byte)0);
		public Color3 TransparencyColor { get { return this.transparencyColor; } set { this.transparencyColor = value; } }

		private bool enableBlendAttributes;
		public bool EnableBlendAttributes { get { return this.enableBlendAttributes; } set { this.enableBlendAttributes = value; } }

		private Blend sourceBlend = Blend.One;
		public Blend SourceBlend { get { return this.sourceBlend; } set { this.sourceBlend = value; } }

		private Blend destinationBlend = Blend.Zero;
		public Blend DestinationBlend { get { return this.destinationBlend; } set { this.destinationBlend = value; } }

		private bool reflectionIsActive = false;
		public bool ReflectionIsActive { get { return this.reflectionIsActive; } set { this.reflectionIsActive = value; } }

		private float reflectivity = 0.5f;
		public float Reflectivity { get { return this.reflectivity; } set { this.reflectivity = value; } }

		private bool reflectionDistortedByBump = true;
		public bool ReflectionDistortedByBump { get{ return this.reflectionDistortedByBump; } set { this.reflectionDistortedByBump = value; } }

		private bool reflectionIsColored = false;
		public bool ReflectionIsColored { get { return this.reflectionIsColored; } set { this.reflectionIsColored = value; } }

		private bool fresnelIsActive = false;
		public bool FresnelIsActive { get{ return this.fresnelIsActive; } set { this.fresnelIsActive = value; } }

		/// <summary>
		/// Defaults to (0.04, 0.96, 5). Of these, only x is read in this class, through Fresnel0.
		/// </summary>
		private Float3 fresnelParameters = new Float3(0.04f, 0.96f, 5.0f);
		public Float3 FresnelParameters { get{ return this.fresnelParameters; } set { this.fresnelParameters = value; } }

		[XmlIgnore()]
		[Browsable(false)]
		public float Fresnel0 { get{ return fresnelIsActive ? fresnelParameters.x : 1.0f; } }
		
		[XmlIgnore()]
		[Browsable(false)]
		public Color3F ReflectionColor { 
			// Adds white when reflection is on but uncoloured, then scales by reflectivity. With
			// the default 0.8 grey and reflectivity 0.5, inactive reflection gives 0.4 and active
			// uncoloured reflection gives (0.8 + 1) × 0.5 = 0.9.
			get{
				Color3F retVal = this.specularColor;
				if (reflectionIsActive && !reflectionIsColored) retVal += Color3F.White;
				retVal *= this.reflectivity;
				return retVal;
			}
		}
		[XmlIgnore()]
		[Browsable(false)]
		public Color3F SpecularColor { get { return ReflectionColor; } }

		private bool transparencyIsActive = false;
		public bool TransparencyIsActive { get { return this.transparencyIsActive; } set { this.transparencyIsActive = value; } }

		private float indexOfRefraction = 1.0f;
		public float IndexOfRefraction { get { return this.indexOfRefraction; } set { this.indexOfRefraction = value; } }

		private bool transparencySingleSided = false;
		public bool TransparencySingleSided { get { return this.transparencySingleSided; } set { this.transparencySingleSided = value; } }

		private float transparencySurfaceThickness = 5.0f;
		public float TransparencySurfaceThickness { get { return this.transparencySurfaceThickness; } set{ this.transparencySurfaceThickness = value; } }

		private float transparencyAbsorptionDistance = 1.0f; // the distance at which lightbeams of full intensity get absorbed into its transparency color
		public float TransparencyAbsorptionDistance { get { return this.transparencyAbsorptionDistance; } set { this.transparencyAbsorptionDistance = value; } }

		private bool anisotropyIsActive = false;
		public bool AnisotropyIsActive { get { return this.anisotropyIsActive; } set { this.anisotropyIsActive = value; } }

		private float anisotropy = 1.0f; // [0, 1]
		public float Anisotropy { get { return this.anisotropy; } set { this.anisotropy = value; } }

		private float anisotropyRotationDegrees = 0.0f;
		public float AnisotropyRotationDegrees { get { return this.anisotropyRotationDegrees; } set { this.anisotropyRotationDegrees = value; } }

		private bool enableFlakes = false;
		public bool EnableFlakes { get { return this.enableFlakes; } set { this.enableFlakes = value; } }

		private float flakeSize = 50.0f; // in micrometers
		public float FlakeSize { get {return this.flakeSize; } set { this.flakeSize = value; } }

		#endregion //Material Settings

		public override string MaterialType { get { return "Look2"; } }

		#region UserMaterial implementation

		[XmlIgnore()]
		[Browsable(false)]
		public float ClearcoatRoughness { get { return 0.001f; } }

		[XmlIgnore()]
		[Browsable(false)]
		public Color3F EmissiveColor { get { return this.emissiveBaseColor * EmissionIntensity + ambientColor; } }

        /// <summary>
        /// IBL specular additionally needs reflectivity above 0. Transparency always adds
        /// constant-blend transparency, and adds Fresnel transparency only when Fresnel is active.
        /// Emission is on when any channel of the scaled emissive colour plus ambient exceeds 0.
        /// </summary>
        public override MaterialDescription GenerateMaterialHash()
        {
            MaterialDescription description = new MaterialDescription();
            description.EnableDiffuse = diffuseColor != Color3F.Black;
            description.EnableIBLDiffuse = description.EnableDiffuse;
            description.EnableSpecular = this.SpecularColor != Color3F.Black;
            description.EnableIBLSpecular = description.EnableSpecular && reflectivity > 0;
            if (IsTransparent())
            {
                if (this.fresnelIsActive)
                    description.EnableFresnelTransparency = true;
                description.EnableConstantBlendTransparency = true;
            }
            description.EnableEmissive = (this.emissionIntensity * this.emissiveBaseColor + this.ambientColor).Max() > 0;
            description.LightingModel = MaterialDescription.LightingModelEnum.Phong;
            return description;
        }

		/// <summary>
		/// With transparency active, a black colour with transparency above 0 counts as
		/// transparent, as does any product of intensity and transparency above 0. Intensity 0 with
		/// transparency 0.3 is true, while intensity 0.5 with transparency 0 is false. Without it,
		/// only transparency above 0 matters.
		/// </summary>
		public override bool IsTransparent()
		{
			return this.transparencyIsActive
                ? (TransparencyColor.Intensity() <= 0 && this.transparency > 0) || TransparencyColor.Intensity() * this.transparency > 0
                : this.transparency > 0;
		}

        /// <summary>
        /// Tints only when transparency is active and the colour is non-black. Every other case
        /// gives grey, for example transparency 0.3 gives (0.3, 0.3, 0.3).
        /// </summary>
        public override Color3F GetColoredTransparency()
        {
            return this.transparencyIsActive
                ? this.transparencyColor.Intensity() > 0
                    ? new Color3F(this.transparencyColor) * this.transparency
                    : Color3F.White * this.transparency
                : Color3F.White * this.transparency;
        }

		public override Color4F GetPrimaryColoring()
		{
			return this.diffuseColor.ToColor4F();
		}

		/// <summary>
		/// Explicit blend attributes take precedence and also force Add. Otherwise transparent
		/// materials get SourceAlpha onto One as in GenericMaterial, and opaque ones leave the
		/// state untouched.
		/// </summary>
		public override void ModifyDrawState(DrawState drawState)
		{
            if (this.enableBlendAttributes)
            {
                drawState.SourceBlend = this.sourceBlend;
                drawState.DestinationBlend = this.destinationBlend;
                drawState.BlendOperation = BlendOperation.Add;
            }
            else if (IsTransparent())
            {
                drawState.DestinationBlend = Blend.One;
                drawState.SourceBlend = Blend.SourceAlpha;
            }
		}

		public override float GetIBLSpecularRoughness()
		{
			// Roughness is derived from the stored exponent, the reverse of GenericMaterial, which
			// stores roughness.
			return UserMaterial.ConvertFromSpecularExponentToRoughness(this.SpecularExponent);
		}

		#endregion //UserMaterial implementation

		public override string ToString()
		{
			return "Look2 Material";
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

		public override bool CanUseAnisotropicMap()
		{
			return false;
		}

		/// <summary>
		/// Density = 0.0004 / distance, so the default distance of 1 gives 0.0004. A distance of 0
		/// yields float infinity rather than an exception.
		/// </summary>
		public float CalculateTransparencyColorDensity()
		{
			return 0.0004f / this.TransparencyAbsorptionDistance;
		}

		/// <summary>
		/// Inverse of CalculateTransparencyColorDensity. A density of 0.0008 stores a distance of
		/// 0.5.
		/// </summary>
		public void SetTransparencyColorDensity(float v)
		{
			this.TransparencyAbsorptionDistance = 0.0004f / v;
		}

		#endregion //Support Methods

		#region Boilerplate

		/// <summary>
		/// Two materials are equal only when every stored setting matches.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			if (!(obj is Look2Material))
				return false;
			Look2Material other = (Look2Material)obj;
            return
				other.ambientColor == this.ambientColor &&
				other.emissiveBaseColor == this.emissiveBaseColor &&
				other.emissionIntensity == this.emissionIntensity &&
				other.diffuseColor == this.diffuseColor &&
                other.specularColor == this.specularColor &&
				other.specularExponent == this.specularExponent &&
                other.transparency == this.transparency &&
                other.indexOfRefraction == this.indexOfRefraction &&
                other.transparencyColor == this.transparencyColor &&
                other.enableBlendAttributes == this.enableBlendAttributes &&
                other.sourceBlend == this.sourceBlend &&
                other.destinationBlend == this.destinationBlend &&
				other.reflectionIsActive == this.reflectionIsActive &&
                other.reflectivity == this.reflectivity &&
				other.reflectionDistortedByBump == this.reflectionDistortedByBump &&
				other.reflectionIsColored == this.reflectionIsColored &&
				other.fresnelIsActive == this.fresnelIsActive &&
				other.fresnelParameters == this.fresnelParameters &&
				other.transparencyIsActive == this.transparencyIsActive &&
				other.indexOfRefraction == this.indexOfRefraction &&
				other.transparencySingleSided == this.transparencySingleSided &&
				other.transparencySurfaceThickness == this.transparencySurfaceThickness &&
				other.transparencyAbsorptionDistance == this.transparencyAbsorptionDistance &&
				other.anisotropyIsActive == this.anisotropyIsActive &&
				other.anisotropy == this.anisotropy &&
				other.anisotropyRotationDegrees == this.anisotropyRotationDegrees &&
				other.enableFlakes == this.enableFlakes &&
				other.flakeSize == this.flakeSize;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#endregion //Boilerplate
	}

}
