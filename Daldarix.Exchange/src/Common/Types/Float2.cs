using System;
using System.Runtime.Serialization;

namespace Daldarix.Exchange.Common.Types
{
	[DataContract]
	[Serializable]
	public struct Float2
	{
		[DataMember]
		public float X;

		[DataMember]
		public float Y;

		public Float2(float x, float y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// Scales each component by the matching component of scale, for example pixel
		/// coordinates by (1/width, 1/height) to get UVs.
		/// </summary>
		public static Float2 Scale(Float2 vector, Float2 scale)
		{
			return new Float2(vector.X * scale.X, vector.Y * scale.Y);
		}

		public static Float2 operator +(Float2 lhs, Float2 rhs)
		{
			return new Float2(lhs.X + rhs.X, lhs.Y + rhs.Y);
		}

		/// <summary>
		/// Multiplies component by component, as Scale does.
		/// </summary>
		public static Float2 operator *(Float2 lhs, Float2 rhs)
		{
			return Scale(lhs, rhs);
		}

		public bool Equals(Float2 other)
		{
			return X.Equals(other.X) && Y.Equals(other.Y);
		}

		public override bool Equals(object obj)
		{
			if (!(obj is Float2))
			{
				return false;
			}
			return Equals((Float2)obj);
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() + 17 * Y.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("({0}, {1})", X, Y);
		}
	}
}
