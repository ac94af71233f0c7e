using System;
using System.Xml.Serialization;

namespace Daldarix.Common.Base.Types
{
	/// <summary>
	/// Float RGBA colour, nominally 0 to 1 per channel but unbounded. Gamma, InvGamma and
	/// Exponentiate leave alpha unchanged.
	/// </summary>
	[Serializable]
	public struct Color4F
	{
		[XmlIgnore]
		public float r;
		[XmlElement]
		public float R { get { return r; } set { r = value; } }
		[XmlIgnore]
		public float g;
		[XmlElement]
		public float G { get { return g; } set { g = value; } }
		[XmlIgnore]
		public float b;
		[XmlElement]
		public float B { get { return b; } set { b = value; } }
		[XmlIgnore]
		public float a;
		[XmlElement]
		public float A { get { return a; } set { a = value; } }

		/// <summary>
		/// Exponent of the display gamma that Gamma and InvGamma apply.
		/// </summary>
		private const float DisplayGamma = 2.2f;

		public static Color4F White { get { return new Color4F(1, 1, 1, 1); } }
		public static Color4F Black { get { return new Color4F(0, 0, 0, 1); } }
		public static Color4F Magenta { get { return new Color4F(1, 0, 1, 1); } }

		public Color4F(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public Color4F(Color3F color, float alpha)
		{
			r = color.R;
			g = color.G;
			b = color.B;
			a = alpha;
		}

		/// <summary>
		/// All four channels, alpha included, set to value.
		/// </summary>
		public Color4F(float value)
		{
			r = value;
			g = value;
			b = value;
			a = value;
		}

		/// <summary>
		/// Relative luminance of r, g and b with the Rec. 709 weights; alpha is ignored.
		/// </summary>
		public float CalcLuminance()
		{
			return 0.2126f * r + 0.7152f * g + 0.0722f * b;
		}

		/// <summary>
		/// r, g and b each raised to exponent.
		/// </summary>
		public Color4F Exponentiate(float exponent)
		{
			return new Color4F(
				(float)Math.Pow(r, exponent),
				(float)Math.Pow(g, exponent),
				(float)Math.Pow(b, exponent),
				a);
		}

		/// <summary>
		/// Applies display gamma (exponent 1/2.2), the inverse of InvGamma.
		/// </summary>
		public Color4F Gamma()
		{
			return Exponentiate(1.0f / DisplayGamma);
		}

		/// <summary>
		/// Undoes display gamma (exponent 2.2), giving linear light.
		/// </summary>
		public Color4F InvGamma()
		{
			return Exponentiate(DisplayGamma);
		}

		public Color4F WithAlpha(float alpha)
		{
			return new Color4F(r, g, b, alpha);
		}

		public Color3F ToColor3F()
		{
			return new Color3F(r, g, b);
		}

		/// <summary>
		/// Channels clamped to 0-1 and scaled to bytes.
		/// </summary>
		public Color4 ToColor4()
		{
			return new Color4(this);
		}

		public System.Windows.Media.Color ToMediaColor()
		{
			Color4 c = ToColor4();
			return System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
		}

		/// <summary>
		/// Adds all four channels, alpha included.
		/// </summary>
		public static Color4F operator +(Color4F x, Color4F y)
		{
			return new Color4F(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
		}

		/// <summary>
		/// Scales all four channels, alpha included.
		/// </summary>
		public static Color4F operator *(Color4F c, float s)
		{
			return new Color4F(c.r * s, c.g * s, c.b * s, c.a * s);
		}

		public static bool operator ==(Color4F x, Color4F y)
		{
			return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
		}

		public static bool operator !=(Color4F x, Color4F y)
		{
			return !(x == y);
		}

		public override bool Equals(object obj)
		{
			return obj is Color4F && this == (Color4F)obj;
		}

		public override int GetHashCode()
		{
			int hash = r.GetHashCode();
			hash = hash * 31 + g.GetHashCode();
			hash = hash * 31 + b.GetHashCode();
			return hash * 31 + a.GetHashCode();
		}
	}
}
