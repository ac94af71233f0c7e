using System;
using System.Runtime.Serialization;

namespace Daldarix.Exchange.Common.Types
{
	[DataContract]
	[Serializable]
	public struct Float3
	{
		[DataMember]
		public float X;

		[DataMember]
		public float Y;

		[DataMember]
		public float Z;

		public Float3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public static Float3 Origin
		{
			get
			{
				return new Float3(0f, 0f, 0f);
			}
		}

		public static Float3 PositiveAxisX
		{
			get
			{
				return new Float3(1f, 0f, 0f);
			}
		}

		public static Float3 PositiveAxisY
		{
			get
			{
				return new Float3(0f, 1f, 0f);
			}
		}

		public static Float3 PositiveAxisZ
		{
			get
			{
				return new Float3(0f, 0f, 1f);
			}
		}

		public static Float3 NegativeAxisZ
		{
			get
			{
				return new Float3(0f, 0f, -1f);
			}
		}

		/// <summary>
		/// Indices 0 to 2 map to X to Z. Any other index throws, on reading as on writing.
		/// </summary>
		public float this[int i]
		{
			get
			{
				switch (i)
				{
				case 0:
					return X;
				case 1:
					return Y;
				case 2:
					return Z;
				default:
					throw new IndexOutOfRangeException();
				}
			}
			set
			{
				switch (i)
				{
				case 0:
					X = value;
					break;
				case 1:
					Y = value;
					break;
				case 2:
					Z = value;
					break;
				default:
					throw new IndexOutOfRangeException();
				}
			}
		}

		public static float Dot(Float3 lhs, Float3 rhs)
		{
			return lhs.X * rhs.X + lhs.Y * rhs.Y + lhs.Z * rhs.Z;
		}

		/// <summary>
		/// Right-handed: Cross(PositiveAxisX, PositiveAxisY) is PositiveAxisZ.
		/// </summary>
		public static Float3 Cross(Float3 lhs, Float3 rhs)
		{
			return new Float3(lhs.Y * rhs.Z - lhs.Z * rhs.Y, lhs.Z * rhs.X - lhs.X * rhs.Z, lhs.X * rhs.Y - lhs.Y * rhs.X);
		}

		/// <summary>
		/// A zero vector has no direction and is returned unchanged instead of turning into NaN.
		/// </summary>
		public static Float3 Normalize(Float3 vector)
		{
			float magnitude = vector.Magnitude();
			if (magnitude == 0f)
			{
				return vector;
			}
			return new Float3(vector.X / magnitude, vector.Y / magnitude, vector.Z / magnitude);
		}

		public static Float3 Scale(Float3 vector, float scalar)
		{
			return new Float3(vector.X * scalar, vector.Y * scalar, vector.Z * scalar);
		}

		/// <summary>
		/// Clamps each component on its own between the matching components of min and max.
		/// </summary>
		public static Float3 Clamp(Float3 value, Float3 min, Float3 max)
		{
			return new Float3(Math.Min(Math.Max(value.X, min.X), max.X), Math.Min(Math.Max(value.Y, min.Y), max.Y), Math.Min(Math.Max(value.Z, min.Z), max.Z));
		}

		public float Magnitude()
		{
			return (float)Math.Sqrt(MagnitudeSquared());
		}

		public float MagnitudeSquared()
		{
			return X * X + Y * Y + Z * Z;
		}

		public Float3 Normalized()
		{
			return Normalize(this);
		}

		/// <summary>
		/// Undoes display gamma: each component raised to 2.2, for example a colour picked on
		/// screen to linear light.
		/// </summary>
		public Float3 InvGamma()
		{
			return new Float3((float)Math.Pow(X, 2.2), (float)Math.Pow(Y, 2.2), (float)Math.Pow(Z, 2.2));
		}

		public static Float3 operator +(Float3 lhs, Float3 rhs)
		{
			return new Float3(lhs.X + rhs.X, lhs.Y + rhs.Y, lhs.Z + rhs.Z);
		}

		public static Float3 operator -(Float3 lhs, Float3 rhs)
		{
			return new Float3(lhs.X - rhs.X, lhs.Y - rhs.Y, lhs.Z - rhs.Z);
		}

		/// <summary>
		/// Adds the scalar to each component.
		/// </summary>
		public static Float3 operator +(Float3 vector, float scalar)
		{
			return new Float3(vector.X + scalar, vector.Y + scalar, vector.Z + scalar);
		}

		public static Float3 operator -(Float3 vector, float scalar)
		{
			return new Float3(vector.X - scalar, vector.Y - scalar, vector.Z - scalar);
		}

		public static Float3 operator -(Float3 vector)
		{
			return new Float3(0f - vector.X, 0f - vector.Y, 0f - vector.Z);
		}

		public static Float3 operator *(Float3 vector, float scalar)
		{
			return Scale(vector, scalar);
		}

		public static Float3 operator *(float scalar, Float3 vector)
		{
			return Scale(vector, scalar);
		}

		public bool Equals(Float3 other)
		{
			return X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z);
		}

		public override bool Equals(object obj)
		{
			if (!(obj is Float3))
			{
				return false;
			}
			return Equals((Float3)obj);
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() + 17 * (Y.GetHashCode() + 17 * Z.GetHashCode());
		}

		public override string ToString()
		{
			return string.Format("({0}, {1}, {2})", X, Y, Z);
		}
	}
}
