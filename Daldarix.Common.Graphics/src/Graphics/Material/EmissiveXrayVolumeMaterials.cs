/*
 * Defines three small materials. EmissiveMaterial only renames ColorMaterial's type and display
 * text. XrayMaterial keeps one RGB colour and derives from it an alpha-1 dark and an alpha-0
 * bright colour, plus a fixed alpha of 0.5. Its description turns off transparency and vertex
 * colour and requests eye-shading output. VolumeMaterial keeps an RGBA colour whose alpha doubles
 * as Alpha. It asks for raw lighting with diffuse only and declines every surface map.
 */
using System;
using Daldarix.Common.Base;
using Daldarix.Common.Graphics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces.Draw;
using System.ComponentModel;

namespace Daldarix.Common.Graphics.Material
{
	[Serializable]
	[System.Reflection.Obfuscation(Exclude = true)]
	public class EmissiveMaterial : ColorMaterial
    {
		public override string ToString()
		{
			return "Emissive Material";
		}

        public override string MaterialType { get { return "Emissive"; } }
    }
	[Serializable]
	[System.Reflection.Obfuscation(Exclude = true)]
	public class XrayMaterial : UserMaterial
	{
		public override string MaterialType { get { return "Xray"; } }

		private Color3F color = new Color3F(0, 0, 0);
		public Color3F Color { get { return this.color; } set { this.color = value; } }

		/// <summary>
		/// The dark and bright variants share the RGB of color and differ only in alpha, 1 versus
		/// 0.
		/// </summary>
		public Color4F DarkColor { get { return new Color4F(this.color, 1.0f); } }

		public Color4F BrightColor { get { return new Color4F(this.color, 0.0f); } }

		public Color3 DiffuseColor { get { return this.color.ToColor3(); } }

		/// <summary>
		/// Fixed value, independent of color.
		/// </summary>
		public float Alpha { get { return 0.5f; } }

		public override MaterialDescription GenerateMaterialHash()
		{
            return new MaterialDescription()
            {
				EnableTransparency = false,
				EnableVertexColor = false,
				SpecialOutput = MaterialDescription.SpecialOutputEnum.EyeShading
			};
		}

		public override bool IsTransparent()
		{
			return true;
		}

		public override Color4F GetPrimaryColoring()
		{
			return this.color.ToColor4F(1.0f);
		}

		public override string ToString()
		{
			return "Xray Material";
		}

		#region Boilerplate

		/// <summary>
		/// Two Xray materials are equal exactly when their colours match, since color is the only
		/// setting.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			if (!(obj is XrayMaterial))
				return false;
			XrayMaterial other = ((XrayMaterial)obj);
			return other.color == this.color;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#endregion //Boilerplate
	}

	[Serializable]
	[System.Reflection.Obfuscation(Exclude = true)]
	public class VolumeMaterial : UserMaterial
	{
		public override string MaterialType { get { return "Volume"; } }

		/// <summary>
		/// Defaults to white with alpha 0.01, which is also what Alpha returns until Color is set.
		/// </summary>
		private Color4F color = new Color4F(1, 1, 1, 0.01f);
		[Browsable(true)]
        public Color4F Color { get { return this.color; } set { this.color = value; } }

		public Color4F DiffuseColor { get { return this.color; } }

		public float Alpha { get { return this.color.a; } }

		public override MaterialDescription GenerateMaterialHash()
		{
            return new MaterialDescription()
			{
				LightingModel = MaterialDescription.LightingModelEnum.Raw,
				EnableDiffuse = true,
				EnableIBLDiffuse = false,
				EnableTransparency = true
			};
		}

		/// <summary>
		/// Returns black whatever Color holds, so the stored colour never reaches this output.
		/// </summary>
		public override Color4F GetPrimaryColoring()
		{
			return Color4F.Black;
		}

		public override bool IsTransparent()
		{
			return true;
		}

		public override string ToString()
		{
			return "Volume Material";
		}

		#region Support Methods

		/// <summary>
		/// Every surface-map query returns false, so a volume takes no diffuse, specular, bump or
		/// transparency map.
		/// </summary>
		public override bool CanUseDiffuseSurfaceMap() { return false; }

		public override bool CanUseSpecularSurfaceMap() { return false; }

		public override bool CanUseBumpMap() { return false; }

		public override bool CanUseTransparencyMap() { return false; }

		#endregion //Support Methods
	}
}
