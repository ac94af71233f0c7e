// Stand-in for PresentationCore (WPF), which Mono lacks: the sRGB colour value 074's swatches and 052's swatch palette readers build (byte channels, the scRGB constructor converting linear channels to sRGB).
namespace System.Windows.Media
{
	public struct Color : IEquatable<Color>
	{
		public byte A { get; set; }
		public byte R { get; set; }
		public byte G { get; set; }
		public byte B { get; set; }

		public static Color FromArgb(byte a, byte r, byte g, byte b)
		{
			return new Color { A = a, R = r, G = g, B = b };
		}

		public static Color FromRgb(byte r, byte g, byte b)
		{
			return FromArgb(255, r, g, b);
		}

		/// <summary>
		/// Only the rounded byte channels are kept; WPF's Color also holds the scRGB floats as
		/// properties, which this struct does not have.
		/// </summary>
		public static Color FromScRgb(float a, float r, float g, float b)
		{
			return FromArgb(ToByte(a), ToByte(LinearToSrgb(r)), ToByte(LinearToSrgb(g)), ToByte(LinearToSrgb(b)));
		}

		private static float LinearToSrgb(float linear)
		{
			return linear <= 0.0031308f ? linear * 12.92f : (float)(1.055 * Math.Pow(linear, 1.0 / 2.4) - 0.055);
		}

		private static byte ToByte(float unit)
		{
			return (byte)Math.Round(Math.Max(0f, Math.Min(1f, unit)) * 255f);
		}

		public bool Equals(Color other)
		{
			return A == other.A && R == other.R && G == other.G && B == other.B;
		}

		public override bool Equals(object obj)
		{
			return obj is Color other && Equals(other);
		}

		public override int GetHashCode()
		{
			return (A << 24) | (R << 16) | (G << 8) | B;
		}

		public static bool operator ==(Color left, Color right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(Color left, Color right)
		{
			return !left.Equals(right);
		}

		public override string ToString()
		{
			return $"#{A:X2}{R:X2}{G:X2}{B:X2}";
		}
	}
}
