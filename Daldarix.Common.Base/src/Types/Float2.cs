using System;
using System.Xml.Serialization;

namespace Daldarix.Common.Base.Types
{
	[Serializable]
	public struct Float2
	{
		[XmlIgnore]
		public float x;
		[XmlElement]
		public float X { get { return x; } set { x = value; } }
		[XmlIgnore]
		public float y;
		[XmlElement]
		public float Y { get { return y; } set { y = value; } }

		public static Float2 Origin { get { return new Float2(0, 0); } }
		public static Float2 XAxis { get { return new Float2(1, 0); } }

		public Float2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		/// <summary>
		/// Narrows both components to float.
		/// </summary>
		public Float2(double x, double y)
		{
			this.x = (float)x;
			this.y = (float)y;
		}

		/// <summary>
		/// Takes x and y and drops z.
		/// </summary>
		public Float2(Float3 v)
		{
			x = v.x;
			y = v.y;
		}

		public float Magnitude()
		{
			return (float)Math.Sqrt(x * x + y * y);
		}

		public float Magnitude2()
		{
			return x * x + y * y;
		}

		/// <summary>
		/// Normalizes this vector in place and returns the result. A zero vector gives NaN
		/// components.
		/// </summary>
		public Float2 Normalize()
		{
			float inv = 1.0f / Magnitude();
			x *= inv;
			y *= inv;
			return this;
		}

		/// <summary>
		/// Rotated a quarter turn counter-clockwise: (x, y) becomes (-y, x).
		/// </summary>
		public Float2 Rotate90()
		{
			return new Float2(-y, x);
		}

		public static float Dot(Float2 a, Float2 b)
		{
			return a.x * b.x + a.y * b.y;
		}

		public static float Distance2(Float2 a, Float2 b)
		{
			float dx = a.x - b.x;
			float dy = a.y - b.y;
			return dx * dx + dy * dy;
		}

		public static Float2 operator +(Float2 a, Float2 b)
		{
			return new Float2(a.x + b.x, a.y + b.y);
		}

		public static Float2 operator -(Float2 a, Float2 b)
		{
			return new Float2(a.x - b.x, a.y - b.y);
		}

		public static Float2 operator *(Float2 v, float s)
		{
			return new Float2(v.x * s, v.y * s);
		}

		/// <summary>
		/// Component-wise product.
		/// </summary>
		public static Float2 operator *(Float2 a, Float2 b)
		{
			return new Float2(a.x * b.x, a.y * b.y);
		}

		/// <summary>
		/// Component-wise quotient.
		/// </summary>
		public static Float2 operator /(Float2 a, Float2 b)
		{
			return new Float2(a.x / b.x, a.y / b.y);
		}

		public static bool operator ==(Float2 a, Float2 b)
		{
			return a.x == b.x && a.y == b.y;
		}

		public static bool operator !=(Float2 a, Float2 b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is Float2 && this == (Float2)obj;
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() * 31 + y.GetHashCode();
		}
	}
}
