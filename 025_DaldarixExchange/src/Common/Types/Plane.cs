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

		/// <summary>
		/// Uses the plane equation dot(n, p) + Distance = 0. For example, normal (0,1,0) through
		/// point (0,5,0) gives Distance -5. The normal is not normalized here.
		/// </summary>
		public static Plane FromNormalAndPoint(Float3 normal, Float3 point)
		{
			Plane plane = new Plane();
			plane.Normal = normal;
			plane.Distance = -Float3.Dot(point, plane.Normal);
			return plane;
		}

		/// <summary>
		/// Householder reflection across the plane, which assumes a unit normal. Negating the
		/// normal leaves the 3x3 part unchanged but sets the sign of D. For example, normal (0,1,0)
		/// with Distance -5 maps y to 10 - y.
		/// </summary>
		public static Matrix34 BuildFlipMatrix(Plane plane)
		{
			Matrix34 identity = Matrix34.Identity;
			Float3 float3 = Float3.Scale(plane.Normal, -1f);
			identity.A.X = 1f - 2f * float3.X * float3.X;
			identity.B.X = -2f * float3.X * float3.Y;
			identity.C.X = -2f * float3.X * float3.Z;
			identity.D.X = 2f * plane.Distance * float3.X;
			identity.A.Y = -2f * float3.Y * float3.X;
			identity.B.Y = 1f - 2f * float3.Y * float3.Y;
			identity.C.Y = -2f * float3.Y * float3.Z;
			identity.D.Y = 2f * plane.Distance * float3.Y;
			identity.A.Z = -2f * float3.Z * float3.X;
			identity.B.Z = -2f * float3.Z * float3.Y;
			identity.C.Z = 1f - 2f * float3.Z * float3.Z;
			identity.D.Z = 2f * plane.Distance * float3.Z;
			return identity;
		}

		/// <summary>
		/// Exact float comparison of both the normal and the distance.
		/// </summary>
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
