using System;

namespace Daldarix.Common.Base.Types
{
	/// <summary>
	/// 8-bit RGBA colour, 0 to 255 per channel.
	/// </summary>
	[Serializable]
	public struct Color4
	{
		public byte R;
		public byte G;
		public byte B;
		public byte A;

		public static Color4 White { get { return new Color4(255, 255, 255, 255); } }
		public static Color4 Black { get { return new Color4(0, 0, 0, 255); } }
		public static Color4 Clear { get { return new Color4(0, 0, 0, 0); } }

		public Color4(byte r, byte g, byte b, byte a)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		/// <summary>
		/// Takes channels in 0-1; each is clamped to that range and scaled to the nearest byte.
		/// </summary>
		public Color4(float r, float g, float b, float a)
		{
			R = FloatToByte(r);
			G = FloatToByte(g);
			B = FloatToByte(b);
			A = FloatToByte(a);
		}

		public Color4(Color4F color)
			: this(color.r, color.g, color.b, color.a)
		{
		}

		/// <summary>
		/// A distinct opaque colour per index below 2^24: the low byte of index goes to R, the
		/// next to G and the next to B, so a picked colour maps back to its index.
		/// </summary>
		public static Color4 IndexToColor(int index)
		{
			return new Color4((byte)(index & 0xFF), (byte)((index >> 8) & 0xFF), (byte)((index >> 16) & 0xFF), (byte)255);
		}

		/// <summary>
		/// Packs R into the lowest byte, then G, B and A (RGBA byte order in memory on a
		/// little-endian machine).
		/// </summary>
		public int ToInt()
		{
			return R | G << 8 | B << 16 | A << 24;
		}

		/// <summary>
		/// Packs B into the lowest byte, then G, R and A (BGRA byte order in memory on a
		/// little-endian machine).
		/// </summary>
		public int ToBGRAInt()
		{
			return B | G << 8 | R << 16 | A << 24;
		}

		public Color4F ToColor4F()
		{
			return new Color4F(R / 255.0f, G / 255.0f, B / 255.0f, A / 255.0f);
		}

		/// <summary>
		/// Drops alpha.
		/// </summary>
		public Color3F ToColor3F()
		{
			return ToColor4F().ToColor3F();
		}

		internal static byte FloatToByte(float value)
		{
			return (byte)(Math.Max(0.0f, Math.Min(1.0f, value)) * 255.0f + 0.5f);
		}

		public static bool operator ==(Color4 a, Color4 b)
		{
			return a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A;
		}

		public static bool operator !=(Color4 a, Color4 b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is Color4 && this == (Color4)obj;
		}

		public override int GetHashCode()
		{
			return ToInt();
		}
	}
}
