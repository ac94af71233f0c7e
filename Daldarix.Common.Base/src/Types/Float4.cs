/*
 * A four-float vector with arithmetic, a dot product and exact equality. The lowercase fields hold
 * the data. XmlSerializer skips them and writes the X, Y, Z and W properties instead, so each
 * component appears once in XML.
 */
using System;
using System.Xml.Serialization;

namespace Daldarix.Common.Base.Types
{
	[Serializable]
	public struct Float4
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
		[XmlIgnore]
		public float w;
		[XmlElement]
		public float W { get { return w; } set { w = value; } }

		/// <summary>
		/// Returns a new all-zero value each time, the same as default(Float4).
		/// </summary>
		public static Float4 Origin { get { return new Float4(0, 0, 0, 0); } }

		public Float4(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public Float4(Float3 xyz, float w)
		{
			x = xyz.x;
			y = xyz.y;
			z = xyz.z;
			this.w = w;
		}

		public Float4(Float2 xy, float z, float w)
		{
			x = xy.x;
			y = xy.y;
			this.z = z;
			this.w = w;
		}

		public void Set(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		/// <summary>
		/// Divides x, y and z by w, e.g. a clip-space position to normalized device coordinates.
		/// </summary>
		public Float3 ProjectHomogeneous()
		{
			// Example: (2, 4, 6, 2) gives (1, 2, 3). A w of zero gives infinities or NaN, because
			// float division does not throw.
			return new Float3(x / w, y / w, z / w);
		}

		public static float Dot(Float4 a, Float4 b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
		}

		public static Float4 operator +(Float4 a, Float4 b)
		{
			return new Float4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
		}

		public static Float4 operator -(Float4 a, Float4 b)
		{
			return new Float4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
		}

		public static Float4 operator *(Float4 v, float s)
		{
			return new Float4(v.x * s, v.y * s, v.z * s, v.w * s);
		}

		/// <summary>
		/// Component-wise product.
		/// </summary>
		public static Float4 operator *(Float4 a, Float4 b)
		{
			return new Float4(a.x * b.x, a.y * b.y, a.z * b.z, a.w * b.w);
		}

		public static Float4 operator /(Float4 v, float s)
		{
			return new Float4(v.x / s, v.y / s, v.z / s, v.w / s);
		}

		public static bool operator ==(Float4 a, Float4 b)
		{
			// Comparison is exact with no tolerance, so values that differ only by rounding are
			// unequal. Equals follows the same rule.
			return a.x == b.x && a.y == b.y && a.z == b.z && a.w == b.w;
		}

		public static bool operator !=(Float4 a, Float4 b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is Float4 && this == (Float4)obj;
		}

		public override int GetHashCode()
		{
			// Combines the component hashes with multiplier 31, so swapped components such as (1,
			// 2, 0, 0) and (2, 1, 0, 0) usually hash differently.
			int hash = x.GetHashCode();
			hash = hash * 31 + y.GetHashCode();
			hash = hash * 31 + z.GetHashCode();
			return hash * 31 + w.GetHashCode();
		}
	}
}
