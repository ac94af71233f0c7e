/*
 * Describes a ground surface that catches shadows, optionally with a clear-coat reflection, and
 * maps its three settings onto renderer features and blending. GenerateMaterialHash always
 * requests ground shadows and vertex color, and adds clear-coat reflection only when
 * EnableReflection is set. Fresnel0 passes Reflectivity through unchanged, and ClearcoatRoughness
 * is fixed at 0.001. The material reports itself as transparent and changes only the alpha-channel
 * blend factors of the draw state.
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
	public class GroundMaterial : UserMaterial
	{
		/// <summary>
		/// Defaults to 0.8 and is stored as given, with no range check.
		/// </summary>
		private float shadowIntensity = 0.8f;

		private bool enableReflection;

		/// <summary>
		/// Defaults to 0.2 and is read directly as Fresnel0, unlike glass, which derives that value
		/// from a refractive index.
		/// </summary>
		private float reflectivity = 0.2f;

		public override string MaterialType => "Shadowed";

		[Category("Behavior")]
		public float ShadowIntensity
		{
			get
			{
				return shadowIntensity;
			}
			set
			{
				shadowIntensity = value;
			}
		}

		public bool EnableReflection
		{
			get
			{
				return enableReflection;
			}
			set
			{
				enableReflection = value;
			}
		}

		public float Reflectivity
		{
			get
			{
				return reflectivity;
			}
			set
			{
				reflectivity = value;
			}
		}

		public float Fresnel0 => reflectivity;

		public Color3F ReflectionColor => Color3F.White;

		public float ClearcoatRoughness => 0.001f;

		public GroundMaterial()
		{
		}

		public override MaterialDescription GenerateMaterialHash()
		{
			return new MaterialDescription
			{
				EnableGroundShadow = true,
				EnableVertexColor = true,
				EnableClearCoatReflection = enableReflection
			};
		}

		public override bool IsTransparent()
		{
			return true;
		}

		public override void ModifyDrawState(DrawState drawState)
		{
			// Only the alpha factors change: new alpha = source alpha * (1 - destination alpha) +
			// destination alpha * destination alpha. The colour blend factors stay as the draw
			// state already has them.
			drawState.AlphaSourceBlend = Daldarix.Common.Interfaces.Draw.Blend.InvDestinationAlpha;
			drawState.AlphaDestinationBlend = Daldarix.Common.Interfaces.Draw.Blend.DestinationAlpha;
		}

		public override Color4F GetPrimaryColoring()
		{
			// The primary coloring is black whatever the settings are.
			return Color4F.Black;
		}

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

		public override string ToString()
		{
			return "Ground Shadow";
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (!(obj is GroundMaterial))
			{
				return false;
			}
			GroundMaterial groundMaterial = (GroundMaterial)obj;
			// Equality covers the three fields declared in this class, with exact float
			// comparison.
			return groundMaterial.shadowIntensity == shadowIntensity && groundMaterial.enableReflection == enableReflection && groundMaterial.reflectivity == reflectivity;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
