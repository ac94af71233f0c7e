using System;
using System.Xml.Serialization;

namespace Daldarix.Common.Base.Types
{
	/// <summary>
	/// 3x3 matrix kept as rows a, b and c. Transform uses the row-vector convention of Matrix34
	/// (p.x*a + p.y*b + p.z*c); Multiply with a vector dots each row with it (column vector).
	/// </summary>
	[Serializable]
	public struct Matrix33
	{
		[XmlIgnore]
		public Float3 a;
		[XmlElement]
		public Float3 A { get { return a; } set { a = value; } }
		[XmlIgnore]
		public Float3 b;
		[XmlElement]
		public Float3 B { get { return b; } set { b = value; } }
		[XmlIgnore]
		public Float3 c;
		[XmlElement]
		public Float3 C { get { return c; } set { c = value; } }

		public static Matrix33 Identity
		{
			get
			{
				return new Matrix33( 1, 0, 0,
														 0, 1, 0,
														 0, 0, 1 );
			}
		}

		/// <summary>
		/// Row by row: the first three values are row a.
		/// </summary>
		public Matrix33( float ax, float ay, float az,
										 float bx, float by, float bz,
										 float cx, float cy, float cz )
		{
			a = new Float3( ax, ay, az );
			b = new Float3( bx, by, bz );
			c = new Float3( cx, cy, cz );
		}

		public static Matrix33 Multiply( Matrix33 m1, Matrix33 m2 )
		{
			Matrix33 m;
			m.a = m2.Transform( m1.a );
			m.b = m2.Transform( m1.b );
			m.c = m2.Transform( m1.c );
			return m;
		}

		/// <summary>
		/// Matrix times column vector: each component is a row dotted with v.
		/// </summary>
		public static Float3 Multiply( Matrix33 m, Float3 v )
		{
			return new Float3( Float3.Dot( m.a, v ), Float3.Dot( m.b, v ), Float3.Dot( m.c, v ) );
		}

		public static Matrix33 ScalarMultiply( Matrix33 m, float scalar )
		{
			Matrix33 r;
			r.a = m.a * scalar;
			r.b = m.b * scalar;
			r.c = m.c * scalar;
			return r;
		}

		public static Matrix33 Add( Matrix33 m1, Matrix33 m2 )
		{
			Matrix33 r;
			r.a = m1.a + m2.a;
			r.b = m1.b + m2.b;
			r.c = m1.c + m2.c;
			return r;
		}

		/// <summary>
		/// Row-vector transform, p.x*a + p.y*b + p.z*c.
		/// </summary>
		public Float3 Transform( Float3 input )
		{
			return new Float3(
				input.x * a.x + input.y * b.x + input.z * c.x,
				input.x * a.y + input.y * b.y + input.z * c.y,
				input.x * a.z + input.y * b.z + input.z * c.z );
		}

		public Matrix33 Transpose()
		{
			return new Matrix33( a.x, b.x, c.x,
													 a.y, b.y, c.y,
													 a.z, b.z, c.z );
		}

		public static Matrix33 Scale( Float3 scale )
		{
			return new Matrix33( scale.x, 0, 0,
													 0, scale.y, 0,
													 0, 0, scale.z );
		}

		/// <summary>
		/// The 3x3 part of Matrix34.Rotation.
		/// </summary>
		public static Matrix33 Rotation( float radians, Float3 axis )
		{
			return Matrix34.Rotation( radians, axis ).ToMatrix33();
		}

		public static Matrix33 RotationY( float radians )
		{
			return Matrix34.RotationY( radians ).ToMatrix33();
		}

		/// <summary>
		/// Exact comparison with the identity.
		/// </summary>
		public bool IsIdentity()
		{
			return MatchesExactly( this, Identity );
		}

		public Matrix34 ToMatrix34()
		{
			return ToMatrix34( new Float3( 0, 0, 0 ) );
		}

		public Matrix34 ToMatrix34( Float3 translation )
		{
			return new Matrix34( a, b, c, translation );
		}

		/// <summary>
		/// Every one of the nine components differs by at most epsilon.
		/// </summary>
		public static bool Matches( Matrix33 m1, Matrix33 m2, float epsilon )
		{
			return Matrix34.Matches( m1.ToMatrix34(), m2.ToMatrix34(), epsilon );
		}

		public static bool MatchesExactly( Matrix33 m1, Matrix33 m2 )
		{
			return m1.ToMatrix34() == m2.ToMatrix34();
		}

		public override string ToString()
		{
			return "(" + a + "), (" + b + "), (" + c + ")";
		}
	}
}
