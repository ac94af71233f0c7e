using System;
using System.Globalization;

namespace Daldarix.Common.Base.Types
{
	/// <summary>
	/// Float RGB colour, nominally 0 to 1 per channel but unbounded (HDR values and light
	/// intensities go above 1).
	/// </summary>
	[Serializable]
	public struct Color3F
	{
		public float R;
		public float G;
		public float B;

		/// <summary>
		/// Exponent of the display gamma that Gamma and InvGamma apply.
		/// </summary>
		private const float DisplayGamma = 2.2f;

		public static Color3F White { get { return new Color3F(1, 1, 1); } }
		public static Color3F Black { get { return new Color3F(0, 0, 0); } }

		public Color3F(float r, float g, float b)
		{
			R = r;
			G = g;
			B = b;
		}

		/// <summary>
		/// A grey with all three channels set to value.
		/// </summary>
		public Color3F(float value)
		{
			R = value;
			G = value;
			B = value;
		}

		/// <summary>
		/// Drops alpha.
		/// </summary>
		public Color3F(Color4F color)
		{
			R = color.r;
			G = color.g;
			B = color.b;
		}

		/// <summary>
		/// Scales the bytes of color from 0-255 to 0-1.
		/// </summary>
		public Color3F(Color3 color)
		{
			R = color.R / 255.0f;
			G = color.G / 255.0f;
			B = color.B / 255.0f;
		}

		/// <summary>
		/// Linear interpolation: t = 0 gives a, t = 1 gives b; t is not clamped.
		/// </summary>
		public static Color3F Lerp(Color3F a, Color3F b, float t)
		{
			return new Color3F(a.R + (b.R - a.R) * t, a.G + (b.G - a.G) * t, a.B + (b.B - a.B) * t);
		}

		/// <summary>
		/// Moves color towards target by factor (0 keeps color, 1 gives target).
		/// </summary>
		public static Color3F Blend(Color3F color, Color3F target, float factor)
		{
			return Lerp(color, target, factor);
		}

		public float Average()
		{
			return (R + G + B) / 3.0f;
		}

		/// <summary>
		/// Mean of the three channels.
		/// </summary>
		public float Intensity()
		{
			return Average();
		}

		/// <summary>
		/// Relative luminance with the Rec. 709 weights, which sum to 1, so a grey keeps its value.
		/// </summary>
		public float CalcLuminance()
		{
			return 0.2126f * R + 0.7152f * G + 0.0722f * B;
		}

		public float Max()
		{
			return Math.Max(R, Math.Max(G, B));
		}

		public Color3F Pow(float exponent)
		{
			return new Color3F(
				(float)Math.Pow(R, exponent),
				(float)Math.Pow(G, exponent),
				(float)Math.Pow(B, exponent));
		}

		/// <summary>
		/// Applies display gamma (each channel raised to 1/2.2), the inverse of InvGamma.
		/// </summary>
		public Color3F Gamma()
		{
			return Pow(1.0f / DisplayGamma);
		}

		/// <summary>
		/// Undoes display gamma (each channel raised to 2.2), e.g. a colour picked on screen to
		/// linear light.
		/// </summary>
		public Color3F InvGamma()
		{
			return Pow(DisplayGamma);
		}

		/// <summary>
		/// 1 minus each channel.
		/// </summary>
		public Color3F Inversion()
		{
			return new Color3F(1.0f - R, 1.0f - G, 1.0f - B);
		}

		/// <summary>
		/// Channels clamped to 0-1 and scaled to bytes.
		/// </summary>
		public Color3 ToColor3()
		{
			return new Color3(R, G, B);
		}

		public Color4F ToColor4F(float alpha = 1.0f)
		{
			return new Color4F(R, G, B, alpha);
		}

		public System.Windows.Media.Color ToMediaColor()
		{
			return ToColor3().ToMediaColor();
		}

		public static Color3F operator +(Color3F a, Color3F b)
		{
			return new Color3F(a.R + b.R, a.G + b.G, a.B + b.B);
		}

		public static Color3F operator -(Color3F a, Color3F b)
		{
			return new Color3F(a.R - b.R, a.G - b.G, a.B - b.B);
		}

		public static Color3F operator -(Color3F c)
		{
			return new Color3F(-c.R, -c.G, -c.B);
		}

		public static Color3F operator *(Color3F c, float s)
		{
			return new Color3F(c.R * s, c.G * s, c.B * s);
		}

		public static Color3F operator *(float s, Color3F c)
		{
			return new Color3F(c.R * s, c.G * s, c.B * s);
		}

		/// <summary>
		/// Channel-wise product, e.g. a light colour filtered by a surface colour.
		/// </summary>
		public static Color3F operator *(Color3F a, Color3F b)
		{
			return new Color3F(a.R * b.R, a.G * b.G, a.B * b.B);
		}

		public static bool operator ==(Color3F a, Color3F b)
		{
			return a.R == b.R && a.G == b.G && a.B == b.B;
		}

		public static bool operator !=(Color3F a, Color3F b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is Color3F && this == (Color3F)obj;
		}

		public override int GetHashCode()
		{
			int hash = R.GetHashCode();
			hash = hash * 31 + G.GetHashCode();
			return hash * 31 + B.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", R, G, B);
		}
	}
}
