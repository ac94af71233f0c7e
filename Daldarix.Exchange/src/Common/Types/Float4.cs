using System;
using System.Runtime.Serialization;

namespace Daldarix.Exchange.Common.Types
{
	[DataContract]
	[Serializable]
	public struct Float4
	{
		[DataMember]
		public float X;

		[DataMember]
		public float Y;

		[DataMember]
		public float Z;

		[DataMember]
		public float W;

		public Float4(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public Float4(Float3 xyz, float w)
		{
			X = xyz.X;
			Y = xyz.Y;
			Z = xyz.Z;
			W = w;
		}

		/// <summary>
		/// The first three components; W is dropped on reading and kept on writing.
		/// </summary>
		public Float3 XYZ
		{
			get
			{
				return new Float3(X, Y, Z);
			}
			set
			{
				X = value.X;
				Y = value.Y;
				Z = value.Z;
			}
		}

		/// <summary>
		/// All four components are scaled, W included.
		/// </summary>
		public static Float4 operator *(Float4 vector, float scalar)
		{
			return new Float4(vector.X * scalar, vector.Y * scalar, vector.Z * scalar, vector.W * scalar);
		}

		/// <summary>
		/// Multiplies component by component, for example to modulate one colour by another.
		/// </summary>
		public static Float4 operator *(Float4 lhs, Float4 rhs)
		{
			return new Float4(lhs.X * rhs.X, lhs.Y * rhs.Y, lhs.Z * rhs.Z, lhs.W * rhs.W);
		}

		public bool Equals(Float4 other)
		{
			return X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z) && W.Equals(other.W);
		}

		public override bool Equals(object obj)
		{
			if (!(obj is Float4))
			{
				return false;
			}
			return Equals((Float4)obj);
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() + 17 * (Y.GetHashCode() + 17 * (Z.GetHashCode() + 17 * W.GetHashCode()));
		}

		public override string ToString()
		{
			return string.Format("({0}, {1}, {2}, {3})", X, Y, Z, W);
		}
	}
}
