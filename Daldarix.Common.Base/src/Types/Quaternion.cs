using System;

namespace Daldarix.Common.Base.Types
{
	/// <summary>
	/// Rotation quaternion with vector part (X, Y, Z) and scalar part W. A unit quaternion for the
	/// angle t about the unit axis n is (n * sin(t/2), cos(t/2)); its matrix is the same rotation
	/// as Matrix34.Rotation(t, n).
	/// </summary>
	[Serializable]
	public struct Quaternion
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public Quaternion( float x, float y, float z, float w )
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		/// <summary>
		/// Rotation of the 3x3 part of matrix; row lengths are divided out first and the
		/// translation is ignored.
		/// </summary>
		public Quaternion( Matrix34 matrix )
		{
			Matrix34 r = matrix;
			r.Normalize();
			float trace = r.a.x + r.b.y + r.c.z;
			float s;
			if (trace > 0)
			{
				s = (float)Math.Sqrt( trace + 1 ) * 2;
				W = 0.25f * s;
				X = ( r.b.z - r.c.y ) / s;
				Y = ( r.c.x - r.a.z ) / s;
				Z = ( r.a.y - r.b.x ) / s;
			}
			else if (r.a.x > r.b.y && r.a.x > r.c.z)
			{
				s = (float)Math.Sqrt( 1 + r.a.x - r.b.y - r.c.z ) * 2;
				W = ( r.b.z - r.c.y ) / s;
				X = 0.25f * s;
				Y = ( r.b.x + r.a.y ) / s;
				Z = ( r.c.x + r.a.z ) / s;
			}
			else if (r.b.y > r.c.z)
			{
				s = (float)Math.Sqrt( 1 + r.b.y - r.a.x - r.c.z ) * 2;
				W = ( r.c.x - r.a.z ) / s;
				X = ( r.b.x + r.a.y ) / s;
				Y = 0.25f * s;
				Z = ( r.c.y + r.b.z ) / s;
			}
			else
			{
				s = (float)Math.Sqrt( 1 + r.c.z - r.a.x - r.b.y ) * 2;
				W = ( r.a.y - r.b.x ) / s;
				X = ( r.c.x + r.a.z ) / s;
				Y = ( r.c.y + r.b.z ) / s;
				Z = 0.25f * s;
			}
		}

		/// <summary>
		/// Rotation matrix of a unit quaternion, with zero translation.
		/// </summary>
		public Matrix34 ToMatrix34()
		{
			float xx = X * X, yy = Y * Y, zz = Z * Z;
			float xy = X * Y, xz = X * Z, yz = Y * Z;
			float xw = X * W, yw = Y * W, zw = Z * W;
			return new Matrix34(
				new Float3( 1 - 2 * ( yy + zz ), 2 * ( xy + zw ), 2 * ( xz - yw ) ),
				new Float3( 2 * ( xy - zw ), 1 - 2 * ( xx + zz ), 2 * ( yz + xw ) ),
				new Float3( 2 * ( xz + yw ), 2 * ( yz - xw ), 1 - 2 * ( xx + yy ) ),
				new Float3( 0, 0, 0 ) );
		}

		/// <summary>
		/// Scales to unit length; a zero quaternion is returned unchanged.
		/// </summary>
		public static Quaternion Normalize( Quaternion q )
		{
			float length = (float)Math.Sqrt( Dot( q, q ) );
			if (length == 0)
				return q;
			float inv = 1 / length;
			return new Quaternion( q.X * inv, q.Y * inv, q.Z * inv, q.W * inv );
		}

		/// <summary>
		/// Spherical interpolation from q0 (t = 0) to q1 (t = 1) along the shorter arc: q1 is
		/// negated when the two lie more than a half turn apart in quaternion space. Nearly equal
		/// rotations are blended linearly and renormalized.
		/// </summary>
		public static Quaternion SlerpCloseAngle( Quaternion q0, Quaternion q1, float t )
		{
			float cos = Dot( q0, q1 );
			if (cos < 0)
			{
				q1 = Scale( q1, -1 );
				cos = -cos;
			}

			float w0, w1;
			if (cos > 0.9995f)
			{
				w0 = 1 - t;
				w1 = t;
				return Normalize( Add( Scale( q0, w0 ), Scale( q1, w1 ) ) );
			}

			float angle = (float)Math.Acos( cos );
			float sin = (float)Math.Sin( angle );
			w0 = (float)Math.Sin( ( 1 - t ) * angle ) / sin;
			w1 = (float)Math.Sin( t * angle ) / sin;
			return Add( Scale( q0, w0 ), Scale( q1, w1 ) );
		}

		/// <summary>
		/// Squad control point at q1 for the key sequence q0, q1, q2:
		/// q1 * exp(-(log(q1^-1 * q2) + log(q1^-1 * q0)) / 4). The formula is symmetric in q0 and
		/// q2, and with q0, q1, q2 on one great arc the result is q1 itself.
		/// </summary>
		public static Quaternion ComputeCubicSquadTangent( Quaternion q0, Quaternion q1, Quaternion q2 )
		{
			if (Dot( q1, q0 ) < 0)
				q0 = Scale( q0, -1 );
			if (Dot( q1, q2 ) < 0)
				q2 = Scale( q2, -1 );

			Quaternion inverse = Inverse( q1 );
			Quaternion log2 = Log( Multiply( inverse, q2 ) );
			Quaternion log0 = Log( Multiply( inverse, q0 ) );
			Quaternion sum = Scale( Add( log2, log0 ), -0.25f );
			return Multiply( q1, Exp( sum ) );
		}

		private static float Dot( Quaternion q0, Quaternion q1 )
		{
			return q0.X * q1.X + q0.Y * q1.Y + q0.Z * q1.Z + q0.W * q1.W;
		}

		private static Quaternion Add( Quaternion q0, Quaternion q1 )
		{
			return new Quaternion( q0.X + q1.X, q0.Y + q1.Y, q0.Z + q1.Z, q0.W + q1.W );
		}

		private static Quaternion Scale( Quaternion q, float s )
		{
			return new Quaternion( q.X * s, q.Y * s, q.Z * s, q.W * s );
		}

		/// <summary>
		/// Hamilton product: the rotation of q1 followed by that of q0.
		/// </summary>
		private static Quaternion Multiply( Quaternion q0, Quaternion q1 )
		{
			return new Quaternion(
				q0.W * q1.X + q0.X * q1.W + q0.Y * q1.Z - q0.Z * q1.Y,
				q0.W * q1.Y - q0.X * q1.Z + q0.Y * q1.W + q0.Z * q1.X,
				q0.W * q1.Z + q0.X * q1.Y - q0.Y * q1.X + q0.Z * q1.W,
				q0.W * q1.W - q0.X * q1.X - q0.Y * q1.Y - q0.Z * q1.Z );
		}

		private static Quaternion Inverse( Quaternion q )
		{
			float norm = Dot( q, q );
			if (norm == 0)
				return q;
			float inv = 1 / norm;
			return new Quaternion( -q.X * inv, -q.Y * inv, -q.Z * inv, q.W * inv );
		}

		/// <summary>
		/// Logarithm of a unit quaternion: (axis * half angle, 0).
		/// </summary>
		private static Quaternion Log( Quaternion q )
		{
			float w = Math.Max( -1, Math.Min( 1, q.W ) );
			float angle = (float)Math.Acos( w );
			float sin = (float)Math.Sin( angle );
			float k = Math.Abs( sin ) > 1e-6f ? angle / sin : 1;
			return new Quaternion( q.X * k, q.Y * k, q.Z * k, 0 );
		}

		private static Quaternion Exp( Quaternion q )
		{
			float angle = (float)Math.Sqrt( q.X * q.X + q.Y * q.Y + q.Z * q.Z );
			float sin = (float)Math.Sin( angle );
			float k = angle > 1e-6f ? sin / angle : 1;
			return new Quaternion( q.X * k, q.Y * k, q.Z * k, (float)Math.Cos( angle ) );
		}

		public override string ToString()
		{
			return X + ", " + Y + ", " + Z + ", " + W;
		}
	}
}
