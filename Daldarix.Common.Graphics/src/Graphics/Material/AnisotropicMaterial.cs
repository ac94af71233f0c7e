/*
 * Holds an anisotropic surface's diffuse and specular colors, roughness along two axes, index of
 * refraction and rotation, and derives from them the values that a Ward lighting model reads. The
 * per-axis roughness combines into one center roughness, an eccentricity and a distortion.
 * SetFromRoughnessAndDistortion rebuilds both axes from a center roughness and a distortion, and
 * those two properties read the inputs back.
 */
using System;
using System.ComponentModel;
using System.Reflection;

using Daldarix.Common.Base.Types;
using GraphicsMaterial = Daldarix.Common.Graphics.Material;

namespace Daldarix.Common.Graphics.Material
{
	[Serializable, Obfuscation(Exclude=true)]
	public class AnisotropicMaterial : UserMaterial
	{
		public override string MaterialType
		{
			get
			{
				return "Anisotropic";
			}
		}

		#region Public Members

		[Category("Behavior")]
		public Color3F DiffuseColor
		{
			get
			{
				return diffuseColor;
			}
			set
			{
				diffuseColor = value;
			}
		}

		[Category("Behavior")]
		public Color3F SpecularColor
		{
			get
			{
				return specularColor;
			}
			set
			{
				specularColor = value;
			}
		}

		[Category("Behavior")]
		public float RoughnessX
		{
			get
			{
				return roughnessX;
			}
			set
			{
				// Values below 0.001 are raised to 0.001, which keeps the divisor in Eccentricity
				// nonzero.
				roughnessX = Math.Max(value, 0.001f);
			}
		}
		
		[Category("Behavior")]
		public float RoughnessY
		{
			get
			{
				return roughnessY;
			}
			set
			{
				roughnessY = Math.Max(value, 0.001f);
			}
		}

		public float CenterRoughness
		{
			get
			{
				// This equals sqrt(RoughnessX * RoughnessY), the geometric mean of the two axes.
				// With X at 0.2 and Y at 0.05, Eccentricity is 2 and this returns 0.1.
				return RoughnessY * Eccentricity;
			}
		}

		public float Eccentricity
		{
			get
			{
				return (float)Math.Sqrt(RoughnessX / RoughnessY);
			}
		}

		public float Distortion
		{
			get
			{
				// Equal axes give 0, an Eccentricity of 10 gives 0.5, and an X smaller than Y
				// gives a negative value.
				return (float)Math.Log10(Eccentricity) / 2.0f;
			}
		}

		public float AnisotropyRotation
		{
			get
			{
				return anisotropyRotation;
			}
			set
			{
				anisotropyRotation = value;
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

		[Browsable(false)]
		[System.Xml.Serialization.XmlIgnore()]
		public float Fresnel0
		{
			get
			{
				// ((n-1)/(n+1))^2: for n = 3 this is 4/16 = 0.25.
				float nm1 = (IndexOfRefraction - 1);
				float np1 = (IndexOfRefraction + 1);
				float num = (nm1 * nm1);
				float den = (np1 * np1);
				return (num / den);
			}
		}



		#endregion

		#region Constructors

		public AnisotropicMaterial()
		{
		}

		#endregion

		#region Methods

		public override MaterialDescription GenerateMaterialHash()
		{
			MaterialDescription desc = new MaterialDescription();
			// With the black default diffuse color, a new instance reports both diffuse terms off.
			desc.EnableDiffuse = (diffuseColor != Color3F.Black);
			desc.EnableIBLDiffuse = (diffuseColor != Color3F.Black);
			// Direct specular also needs both axes above 0.0001, while image-based specular checks
			// only the color.
			desc.EnableSpecular = ((specularColor != Color3F.Black) && (roughnessX > 0.0001) && (roughnessY > 0.0001));
			desc.EnableIBLSpecular = (specularColor != Color3F.Black);
			desc.LightingModel = MaterialDescription.LightingModelEnum.Ward;
			return desc;
		}

		public override float GetIBLSpecularRoughness()
		{
			return CenterRoughness;
		}

		public override Color4F GetPrimaryColoring()
		{
			return diffuseColor.ToColor4F();
		}

		#endregion

		#region ReadOnly MaterialInterface Properties

		public float CookTorranceFresnel0
		{
			get
			{
				return Fresnel0;
			}
		}

		public Color3F ReflectionColor
		{
			get
			{
				return specularColor;
			}
		}

		public float WardRotationConstant
		{
			get
			{
				return anisotropyRotation;
			}
		}

		public float Roughness
		{
			get
			{
				return CenterRoughness;
			}
		}

		public float SpecularExponent
		{
			get
			{
				return ConvertFromRoughnessToSpecularExponent(Roughness);
			}
		}
		#endregion

		public override string ToString()
		{
			return "Anisotropic Material";
		}

		#region Map Restrictions

		/// <summary>
		/// Diffuse, specular, bump and anisotropic maps are accepted, and transparency maps are
		/// refused.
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

		public override bool CanUseTransparencyMap()
		{
			return false;
		}

		public override bool CanUseAnisotropicMap()
		{
			return true;
		}

		#endregion

		public override bool Equals(object obj)
		{
			if(obj==null)
			{
				return false;
			}
			else if(!(obj is AnisotropicMaterial))
			{
				return false;
			}
			AnisotropicMaterial mat = (AnisotropicMaterial)obj;
			// All six stored fields must match exactly, so roughness values that differ only by
			// float rounding make two materials unequal.
			return
				(mat.diffuseColor == diffuseColor)									&&
				(mat.specularColor == specularColor)								&&
				(mat.roughnessX == roughnessX)										&&
				(mat.roughnessY == roughnessY)										&&
				(mat.indexOfRefraction == indexOfRefraction)						&&
				(mat.anisotropyRotation == anisotropyRotation);						
		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		public void SetFromRoughnessAndDistortion(float roughness, float distortion)
		{
			// The floor applies only to the incoming center roughness. The axes below are written
			// straight to the fields, so the per-axis floor in the setters is not applied.
			if (roughness < 0.001f)
			{
				roughness = 0.001f;
			}

			// Y = r / 10^(2d) and X = r^2 / Y, so Eccentricity becomes 10^(2d). For r = 0.1 and d
			// = 0.15, Y is about 0.0501 and X about 0.1995.
			roughnessY = (float)(roughness / Math.Pow(10, (distortion * 2)));

			// If Y underflows to zero for a very large distortion, the division is skipped and X
			// keeps its previous value.
			if(roughnessY > 0)
			{
				roughnessX = (roughness*roughness) / roughnessY;
			}
		}
		
		#region Private Members
		/// <summary>
		/// With both axes at 0.05, Eccentricity starts at 1, Distortion at 0 and CenterRoughness at
		/// 0.05.
		/// </summary>
		private Color3F diffuseColor = new Color3F(0, 0, 0);
		private Color3F specularColor = new Color3F(0.8f, 0.8f, 0.8f);
		private float roughnessX = 0.05f;
		private float roughnessY = 0.05f;
		private float indexOfRefraction = 17.94427f;
		float anisotropyRotation = 0;		
		#endregion
	}
}
