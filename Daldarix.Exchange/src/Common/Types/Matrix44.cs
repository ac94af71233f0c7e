using System;
using System.Runtime.Serialization;
using System.Text;

namespace Daldarix.Exchange.Common.Types
{
	/// <summary>
	/// Row-vector 4x4 matrix with the same row layout as Matrix34: A, B and C are the images of the
	/// X, Y and Z axes, D is the translation, and the W components form the fourth column.
	/// </summary>
	[DataContract]
	[Serializable]
	public struct Matrix44
	{
		[DataMember]
		public Float4 A;

		[DataMember]
		public Float4 B;

		[DataMember]
		public Float4 C;

		[DataMember]
		public Float4 D;

		public static Matrix44 Identity
		{
			get
			{
				return new Matrix44
				{
					A = new Float4(1f, 0f, 0f, 0f),
					B = new Float4(0f, 1f, 0f, 0f),
					C = new Float4(0f, 0f, 1f, 0f),
					D = new Float4(0f, 0f, 0f, 1f)
				};
			}
		}

		/// <summary>
		/// Drops the fourth column, so any projective part of the matrix is lost.
		/// </summary>
		public Matrix34 ToMatrix34()
		{
			return new Matrix34
			{
				A = A.XYZ,
				B = B.XYZ,
				C = C.XYZ,
				D = D.XYZ
			};
		}

		public bool Equals(Matrix44 other)
		{
			return A.Equals(other.A) && B.Equals(other.B) && C.Equals(other.C) && D.Equals(other.D);
		}

		public override bool Equals(object obj)
		{
			if (!(obj is Matrix44))
			{
				return false;
			}
			return Equals((Matrix44)obj);
		}

		public override int GetHashCode()
		{
			return A.GetHashCode() + 17 * (B.GetHashCode() + 17 * (C.GetHashCode() + 17 * D.GetHashCode()));
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("A = ");
			stringBuilder.Append(A.ToString());
			stringBuilder.Append(", B = ");
			stringBuilder.Append(B.ToString());
			stringBuilder.Append(", C = ");
			stringBuilder.Append(C.ToString());
			stringBuilder.Append(", D = ");
			stringBuilder.Append(D.ToString());
			return stringBuilder.ToString();
		}
	}
}
