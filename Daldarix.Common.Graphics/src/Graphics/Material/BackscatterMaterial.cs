/*
 * Holds a backscatter surface's diffuse and specular colors, roughness along two axes, index of
 * refraction and rotation, and describes it for a Ward lighting model. Setters floor each axis at
 * 0.001. Derived properties combine the axes into a center roughness, an eccentricity and a
 * distortion, and compute normal-incidence reflectance from the index. GenerateMaterialHash reads
 * the fields to decide which lighting terms are enabled.
 */
using System;
using System.ComponentModel;
using System.Reflection;

using Daldarix.Common.Base.Types;
using GraphicsMaterial = Daldarix.Common.Graphics.Material;

namespace Daldarix.Common.Graphics.Material
{
	[Serializable, Obfuscation(Exclude=true)]
	public class BackscatterMaterial : UserMaterial
	{
		public override string MaterialType
		{
			get
			{
				return "Backscatter";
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
				// Values below 0.001 become 0.001, so neither axis reaches zero through the
				// setters.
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
				// This works out to sqrt(roughnessX * roughnessY). With X at 0.8 and Y at 0.2,
				// Eccentricity is 2 and the result is 0.4.
				return roughnessY * Eccentricity;
			}
		}
		public float Eccentricity
		{
			get
			{
				return (float)Math.Sqrt(roughnessX / roughnessY);
			}
		}
		public float Distortion
		{
			get
			{
				// Equal axes give 0, and an X that is 100 times Y gives Eccentricity 10 and a
				// result of 0.5.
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
				// With the default index of 10, this is 81/121, about 0.669.
				float nm1 = (IndexOfRefraction - 1);
				float np1 = (IndexOfRefraction + 1);
				float num = (nm1 * nm1);
				float den = (np1 * np1);
				return (num / den);
			}
		}

		#endregion

		#region Constructors

		public BackscatterMaterial()
		{
		}

		#endregion

		#region Methods

		public override MaterialDescription GenerateMaterialHash()
		{
			MaterialDescription desc = new MaterialDescription();
			// The 0.2 gray default keeps diffuse enabled on a new instance, and only pure black
			// turns it off.
			desc.EnableDiffuse = (diffuseColor != Color3F.Black);
			desc.EnableIBLDiffuse = (diffuseColor != Color3F.Black);
			// Direct specular needs a non-black color and both axes above 0.0001, while the
			// image-based term checks only the color.
			desc.EnableSpecular = ((specularColor != Color3F.Black) && (roughnessX > 0.0001) && (roughnessY > 0.0001));
			desc.EnableIBLSpecular = (specularColor != Color3F.Black);
			desc.LightingModel = MaterialDescription.LightingModelEnum.Ward;
			return desc;
		}

		public override float GetIBLSpecularRoughness()
		{
			// The image-based specular term gets one value, the geometric mean of the two axes.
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
			return "Backscatter Material";
		}

		#region Map Restrictions

		/// <summary>
		/// Transparency maps are accepted here, while anisotropic maps are refused.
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
			return true;
		}

		public override bool CanUseAnisotropicMap()
		{
			return false;
		}

		#endregion

		public override bool Equals(object obj)
		{
			if(obj==null)
			{
				return false;
			}
			else if(!(obj is BackscatterMaterial))
			{
				return false;
			}
			BackscatterMaterial mat = (BackscatterMaterial)obj;
			// Equality is exact field-by-field comparison on all six stored values, with no
			// tolerance.
			return
				(mat.diffuseColor		== diffuseColor)					&&
				(mat.specularColor		== specularColor)					&&
				(mat.roughnessX		== roughnessX)					&&
				(mat.roughnessY		== roughnessY)					&&
				(mat.indexOfRefraction	== indexOfRefraction)				&&
				(mat.anisotropyRotation	== anisotropyRotation);					
		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		public void SetFromRoughnessAndDistortion(float roughness, float distortion)
		{
			// This floors only the center value. The axes below go straight to the fields without
			// the setters' per-axis floor.
			roughness = Math.Max(roughness, 0.001f);
			// Y = r / 10^(2d) and X = r^2 / Y, so CenterRoughness reads back r and Distortion
			// reads back d. For r = 0.2 and d = 0.5, Y is 0.02 and X is 2.
			roughnessY = (float)(roughness / Math.Pow(10, (distortion * 2)));
			// A Y that underflows to zero leaves X at its previous value.
			if(roughnessY > 0)
			{
				roughnessX = (roughness*roughness) / roughnessY;
			}
		}
		
		#region Private Members
		/// <summary>
		/// The equal 0.2 axes start Eccentricity at 1 and Distortion at 0.
		/// </summary>
		private Color3F diffuseColor = new Color3F(0.2f, 0.2f, 0.2f);
		private Color3F specularColor = new Color3F(0.8f, 0.8f, 0.8f);
		private float roughnessX = 0.2f;
		private float roughnessY = 0.2f;
		private float indexOfRefraction = 10;
		/// <summary>
		/// It is returned unchanged as WardRotationConstant, and no range is enforced.
		/// </summary>
		float anisotropyRotation = 0;		
		#endregion
	}
}
