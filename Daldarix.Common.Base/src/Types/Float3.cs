using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Daldarix.Common.Base.Types
{
	/// <summary>
	/// Three-component float vector. Y is up: FromPolar and CalculatePsi measure elevation from
	/// the XZ plane, and CalculateTheta measures azimuth in that plane from +X towards +Z.
	/// </summary>
	[Serializable]
	public struct Float3
	{
		[XmlIgnore]
		public float x;
		[XmlElement]
		public float X { get { return x; } set { x = value; } }
		[XmlIgnore]
		public float y;
		[XmlElement]
		public float Y { get { return y; } set { y = value; } }
		[XmlIgnore]
		public float z;
		[XmlElement]
		public float Z { get { return z; } set { z = value; } }

		public static Float3 Origin { get { return new Float3(0, 0, 0); } }
		public static Float3 One { get { return new Float3(1, 1, 1); } }
		public static Float3 XAxis { get { return new Float3(1, 0, 0); } }
		public static Float3 YAxis { get { return new Float3(0, 1, 0); } }
		public static Float3 ZAxis { get { return new Float3(0, 0, 1); } }
		public static Float3 NegXAxis { get { return new Float3(-1, 0, 0); } }
		public static Float3 NegYAxis { get { return new Float3(0, -1, 0); } }
		public static Float3 NegZAxis { get { return new Float3(0, 0, -1); } }

		public Float3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public Float3(double x, double y, double z)
		{
			this.x = (float)x;
			this.y = (float)y;
			this.z = (float)z;
		}

		public Float3(Float3 v)
		{
			x = v.x;
			y = v.y;
			z = v.z;
		}

		public Float3(Float2 xy, float z)
		{
			x = xy.x;
			y = xy.y;
			this.z = z;
		}

		/// <summary>
		/// Takes x, y and z and drops w; there is no division by w (see
		/// Float4.ProjectHomogeneous for that).
		/// </summary>
		public Float3(Float4 v)
		{
			x = v.x;
			y = v.y;
			z = v.z;
		}

		public void Set(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public float Magnitude()
		{
			return (float)Math.Sqrt(x * x + y * y + z * z);
		}

		public float Magnitude2()
		{
			return x * x + y * y + z * z;
		}

		/// <summary>
		/// Normalizes this vector in place and returns the result, so it serves both as a
		/// statement and inside an expression. A zero vector gives NaN components; use
		/// NormalizeSafely where that can happen.
		/// </summary>
		public Float3 Normalize()
		{
			float inv = 1.0f / Magnitude();
			x *= inv;
			y *= inv;
			z *= inv;
			return this;
		}

		/// <summary>
		/// Returns a normalized copy, or the zero vector when the length is zero. This vector is
		/// left unchanged.
		/// </summary>
		public Float3 NormalizeSafely()
		{
			float m = Magnitude();
			if (m == 0.0f)
			{
				return Origin;
			}
			return new Float3(x / m, y / m, z / m);
		}

		public static Float3 Normalize(Float3 v)
		{
			return v.Normalize();
		}

		public float Dot(Float3 v)
		{
			return x * v.x + y * v.y + z * v.z;
		}

		public static float Dot(Float3 a, Float3 b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z;
		}

		public static Float3 Cross(Float3 a, Float3 b)
		{
			return new Float3(
				a.y * b.z - a.z * b.y,
				a.z * b.x - a.x * b.z,
				a.x * b.y - a.y * b.x);
		}

		public Float3 Add(Float3 v)
		{
			return new Float3(x + v.x, y + v.y, z + v.z);
		}

		public static Float3 Add(Float3 a, Float3 b)
		{
			return new Float3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public Float3 Subtract(Float3 v)
		{
			return new Float3(x - v.x, y - v.y, z - v.z);
		}

		public static Float3 Subtract(Float3 a, Float3 b)
		{
			return new Float3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public Float3 Scale(float s)
		{
			return new Float3(x * s, y * s, z * s);
		}

		public static Float3 Scale(Float3 v, float s)
		{
			return new Float3(v.x * s, v.y * s, v.z * s);
		}

		public Float3 Negate()
		{
			return new Float3(-x, -y, -z);
		}

		/// <summary>
		/// The vector from 'from' to 'to', i.e. to - from.
		/// </summary>
		public static Float3 FromTo(Float3 from, Float3 to)
		{
			return new Float3(to.x - from.x, to.y - from.y, to.z - from.z);
		}

		public static float Distance(Float3 a, Float3 b)
		{
			return (float)Math.Sqrt(Distance2(a, b));
		}

		public static float Distance2(Float3 a, Float3 b)
		{
			float dx = a.x - b.x;
			float dy = a.y - b.y;
			float dz = a.z - b.z;
			return dx * dx + dy * dy + dz * dz;
		}

		/// <summary>
		/// t = 0 gives a, t = 1 gives b; t is not clamped.
		/// </summary>
		public static Float3 Lerp(Float3 a, Float3 b, float t)
		{
			return new Float3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		/// <summary>
		/// True when every component differs by at most epsilon.
		/// </summary>
		public bool Matches(Float3 v, float epsilon)
		{
			return Math.Abs(x - v.x) <= epsilon && Math.Abs(y - v.y) <= epsilon && Math.Abs(z - v.z) <= epsilon;
		}

		public static bool Matches(Float3 a, Float3 b, float epsilon)
		{
			return a.Matches(b, epsilon);
		}

		/// <summary>
		/// A vector with each component uniform in [-1, 1).
		/// </summary>
		public static Float3 Random(Random random)
		{
			return new Float3(
				(float)(random.NextDouble() * 2.0 - 1.0),
				(float)(random.NextDouble() * 2.0 - 1.0),
				(float)(random.NextDouble() * 2.0 - 1.0));
		}

		/// <summary>
		/// A vector perpendicular to v (not normalized): v crossed with the axis along which v has
		/// its smallest component, so the result is never zero for a non-zero v.
		/// </summary>
		public static Float3 FindPerpendicular(Float3 v)
		{
			float ax = Math.Abs(v.x);
			float ay = Math.Abs(v.y);
			float az = Math.Abs(v.z);
			Float3 axis;
			if (ax <= ay && ax <= az)
			{
				axis = XAxis;
			}
			else if (ay <= az)
			{
				axis = YAxis;
			}
			else
			{
				axis = ZAxis;
			}
			return Cross(v, axis);
		}

		/// <summary>
		/// True when v lies along the X, Y or Z axis (either direction), that is when exactly one
		/// component is non-zero.
		/// </summary>
		public static bool IsAlongXYZ(Float3 v)
		{
			int nonZero = (v.x != 0.0f ? 1 : 0) + (v.y != 0.0f ? 1 : 0) + (v.z != 0.0f ? 1 : 0);
			return nonZero == 1;
		}

		/// <summary>
		/// Point at distance r with azimuth longitude (radians, from +X towards +Z) and elevation
		/// latitude (radians above the XZ plane, +pi/2 is +Y).
		/// </summary>
		public static Float3 FromPolar(float longitude, float latitude, float r)
		{
			float cosLatitude = (float)Math.Cos(latitude);
			return new Float3(
				r * cosLatitude * (float)Math.Cos(longitude),
				r * (float)Math.Sin(latitude),
				r * cosLatitude * (float)Math.Sin(longitude));
		}

		/// <summary>
		/// Azimuth of v in [-pi, pi], the longitude FromPolar takes.
		/// </summary>
		public static float CalculateTheta(Float3 v)
		{
			return (float)Math.Atan2(v.z, v.x);
		}

		/// <summary>
		/// Elevation of v in [-pi/2, pi/2], the latitude FromPolar takes.
		/// </summary>
		public static float CalculatePsi(Float3 v)
		{
			return (float)Math.Atan2(v.y, Math.Sqrt(v.x * v.x + v.z * v.z));
		}

		/// <summary>
		/// Polar form about the Z axis (unlike FromPolar, which is about Y): x is the azimuth in
		/// the XY plane from +X towards +Y, y the elevation above that plane and z the length.
		/// </summary>
		public Float3 ToPolar()
		{
			return new Float3(
				(float)Math.Atan2(y, x),
				(float)Math.Atan2(z, Math.Sqrt(x * x + y * y)),
				Magnitude());
		}

		/// <summary>
		/// Reflects the direction d about this vector taken as a unit normal: d - 2 (d . n) n.
		/// </summary>
		public Float3 Reflect(Float3 d)
		{
			float twoDot = 2.0f * Dot(d);
			return new Float3(d.x - twoDot * x, d.y - twoDot * y, d.z - twoDot * z);
		}

		/// <summary>
		/// Right-handed rotation by angle radians around the X axis.
		/// </summary>
		public Float3 RotateAroundX(float angle)
		{
			float c = (float)Math.Cos(angle);
			float s = (float)Math.Sin(angle);
			return new Float3(x, y * c - z * s, y * s + z * c);
		}

		/// <summary>
		/// Right-handed rotation by angle radians around the Y axis.
		/// </summary>
		public Float3 RotateAroundY(float angle)
		{
			float c = (float)Math.Cos(angle);
			float s = (float)Math.Sin(angle);
			return new Float3(x * c + z * s, y, z * c - x * s);
		}

		public Float3 SwapYZ()
		{
			return new Float3(x, z, y);
		}

		public static Float3 operator +(Float3 a, Float3 b)
		{
			return new Float3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		/// <summary>
		/// Adds s to each component.
		/// </summary>
		public static Float3 operator +(Float3 v, float s)
		{
			return new Float3(v.x + s, v.y + s, v.z + s);
		}

		public static Float3 operator -(Float3 a, Float3 b)
		{
			return new Float3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Float3 operator -(Float3 v)
		{
			return new Float3(-v.x, -v.y, -v.z);
		}

		public static Float3 operator *(Float3 v, float s)
		{
			return new Float3(v.x * s, v.y * s, v.z * s);
		}

		public static Float3 operator *(float s, Float3 v)
		{
			return new Float3(v.x * s, v.y * s, v.z * s);
		}

		/// <summary>
		/// Component-wise product.
		/// </summary>
		public static Float3 operator *(Float3 a, Float3 b)
		{
			return new Float3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		public static Float3 operator /(Float3 v, float s)
		{
			return new Float3(v.x / s, v.y / s, v.z / s);
		}

		public static Float3 operator /(float s, Float3 v)
		{
			return new Float3(s / v.x, s / v.y, s / v.z);
		}

		/// <summary>
		/// Component-wise quotient.
		/// </summary>
		public static Float3 operator /(Float3 a, Float3 b)
		{
			return new Float3(a.x / b.x, a.y / b.y, a.z / b.z);
		}

		/// <summary>
		/// Exact comparison; use Matches for a tolerance.
		/// </summary>
		public static bool operator ==(Float3 a, Float3 b)
		{
			return a.x == b.x && a.y == b.y && a.z == b.z;
		}

		public static bool operator !=(Float3 a, Float3 b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is Float3 && this == (Float3)obj;
		}

		public override int GetHashCode()
		{
			int hash = x.GetHashCode();
			hash = hash * 31 + y.GetHashCode();
			return hash * 31 + z.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", x, y, z);
		}
	}
}
