/*
 * Stores a plane as a normal and a distance so that points p on it satisfy Dot(p, Normal) +
 * Distance = 0, and builds the matrix that mirrors points across it.
 */
using System.Runtime.Serialization;

namespace Daldarix.Exchange.Common.Types
{
	[DataContract]
	public class Plane
	{
		[DataMember]
		public Float3 Normal { get; set; }

		[DataMember]
		public float Distance { get; set; }

		public static Plane FromNormalAndPoint(Float3 normal, Float3 point)
		{
			Plane plane = new Plane();
			plane.Normal = normal;
			// Normal is kept as given, not normalized. Example: normal (0,1,0) through (0,3,0)
			// gives Distance -3.
			plane.Distance = -Float3.Dot(point, plane.Normal);
			return plane;
		}

		public static Matrix34 BuildFlipMatrix(Plane plane)
		{
			// Reflection I - 2nn^T plus translation -2*Distance*n, where negating the normal
			// leaves the squared terms unchanged. It mirrors correctly only for a unit Normal.
			// Example: Normal (0,1,0) with Distance -3 maps y = 5 to y = 1.
			Matrix34 flip = Matrix34.Identity;
			Float3 negatedNormal = Float3.Scale(plane.Normal, -1f);
			flip.A.X = 1f - 2f * negatedNormal.X * negatedNormal.X;
			flip.B.X = -2f * negatedNormal.X * negatedNormal.Y;
			flip.C.X = -2f * negatedNormal.X * negatedNormal.Z;
			flip.D.X = 2f * plane.Distance * negatedNormal.X;
			flip.A.Y = -2f * negatedNormal.Y * negatedNormal.X;
			flip.B.Y = 1f - 2f * negatedNormal.Y * negatedNormal.Y;
			flip.C.Y = -2f * negatedNormal.Y * negatedNormal.Z;
			flip.D.Y = 2f * plane.Distance * negatedNormal.Y;
			flip.A.Z = -2f * negatedNormal.Z * negatedNormal.X;
			flip.B.Z = -2f * negatedNormal.Z * negatedNormal.Y;
			flip.C.Z = 1f - 2f * negatedNormal.Z * negatedNormal.Z;
			flip.D.Z = 2f * plane.Distance * negatedNormal.Z;
			return flip;
		}

		public override bool Equals(object obj)
		{
			Plane plane = obj as Plane;
			if (plane == null)
			{
				return false;
			}
			if (!plane.Normal.Equals(Normal))
			{
				return false;
			}
			if (!plane.Distance.Equals(Distance))
			{
				return false;
			}
			return true;
		}

		public override int GetHashCode()
		{
			return Normal.GetHashCode() ^ Distance.GetHashCode();
		}
	}
}
