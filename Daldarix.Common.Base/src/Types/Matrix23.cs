using System;

namespace Daldarix.Common.Base.Types
{
	/// <summary>
	/// 2D affine matrix in row-vector convention: a and b are the images of the u and v axes and c
	/// is the translation, so p maps to p.x*a + p.y*b + c. In a product m1 * m2, m1 is applied
	/// first.
	/// </summary>
	[Serializable]
	public struct Matrix23
	{
		public Float2 a;
		public Float2 b;
		public Float2 c;

		public static Matrix23 Identity
		{
			get { return new Matrix23( 1, 0, 0, 1, 0, 0 ); }
		}

		/// <summary>
		/// Row by row: (ax, ay), (bx, by), then the translation (cx, cy).
		/// </summary>
		public Matrix23( float ax, float ay, float bx, float by, float cx, float cy )
		{
			a = new Float2( ax, ay );
			b = new Float2( bx, by );
			c = new Float2( cx, cy );
		}

		public static Matrix23 operator *( Matrix23 m1, Matrix23 m2 )
		{
			return new Matrix23(
				m1.a.x * m2.a.x + m1.a.y * m2.b.x, m1.a.x * m2.a.y + m1.a.y * m2.b.y,
				m1.b.x * m2.a.x + m1.b.y * m2.b.x, m1.b.x * m2.a.y + m1.b.y * m2.b.y,
				m1.c.x * m2.a.x + m1.c.y * m2.b.x + m2.c.x, m1.c.x * m2.a.y + m1.c.y * m2.b.y + m2.c.y );
		}

		public static Matrix23 Scale( float u, float v )
		{
			return new Matrix23( u, 0, 0, v, 0, 0 );
		}

		public static Matrix23 Translation( float u, float v )
		{
			return new Matrix23( 1, 0, 0, 1, u, v );
		}

		/// <summary>
		/// Positive radians turn u toward v.
		/// </summary>
		public static Matrix23 Rotation( float radians )
		{
			float sn = (float)Math.Sin( radians );
			float cs = (float)Math.Cos( radians );
			return new Matrix23( cs, sn, -sn, cs, 0, 0 );
		}

		/// <summary>
		/// Rows (a, 0), (b, 0) and (c, 1).
		/// </summary>
		public Matrix33 ToMatrix33()
		{
			return new Matrix33( a.x, a.y, 0,
													 b.x, b.y, 0,
													 c.x, c.y, 1 );
		}

		/// <summary>
		/// Places u and v in x and y, keeps z, and puts the translation in row d.
		/// </summary>
		public Matrix44 ToMatrix44()
		{
			return new Matrix44( a.x, a.y, 0, 0,
													 b.x, b.y, 0, 0,
													 0, 0, 1, 0,
													 c.x, c.y, 0, 1 );
		}

		public override string ToString()
		{
			return "(" + a + "), (" + b + "), (" + c + ")";
		}
	}
}
