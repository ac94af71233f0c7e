using System;

namespace Daldarix.Common.Base.Types
{
	/// <summary>
	/// 8-bit RGB colour, 0 to 255 per channel.
	/// </summary>
	[Serializable]
	public struct Color3
	{
		public byte R;
		public byte G;
		public byte B;

		public static Color3 White { get { return new Color3(255, 255, 255); } }
		public static Color3 Black { get { return new Color3(0, 0, 0); } }

		public Color3(byte r, byte g, byte b)
		{
			R = r;
			G = g;
			B = b;
		}

		/// <summary>
		/// Takes channels in 0-1; each is clamped to that range and scaled to the nearest byte.
		/// </summary>
		public Color3(float r, float g, float b)
		{
			R = Color4.FloatToByte(r);
			G = Color4.FloatToByte(g);
			B = Color4.FloatToByte(b);
		}

		public Color3(Color3F color)
			: this(color.R, color.G, color.B)
		{
		}

		/// <summary>
		/// Mean of the three channels, scaled to 0-1.
		/// </summary>
		public float Intensity()
		{
			return (R + G + B) / (3.0f * 255.0f);
		}

		public Color3F ToColor3F()
		{
			return new Color3F(this);
		}

		public Color4 ToColor4(byte alpha)
		{
			return new Color4(R, G, B, alpha);
		}

		public Color4F ToColor4F(float alpha)
		{
			return new Color4F(ToColor3F(), alpha);
		}

		public System.Windows.Media.Color ToMediaColor()
		{
			return System.Windows.Media.Color.FromRgb(R, G, B);
		}

		public static bool operator ==(Color3 a, Color3 b)
		{
			return a.R == b.R && a.G == b.G && a.B == b.B;
		}

		public static bool operator !=(Color3 a, Color3 b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is Color3 && this == (Color3)obj;
		}

		public override int GetHashCode()
		{
			return R | G << 8 | B << 16;
		}
	}
}
