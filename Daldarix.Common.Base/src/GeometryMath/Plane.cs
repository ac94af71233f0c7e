using System;
using System.Linq;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Base.GeometryMath
{
	/// <summary>
	/// represents a Plane as a normal and a number of units from origin
	/// </summary>
	[Serializable]
	[System.ComponentModel.TypeConverter( typeof( System.ComponentModel.ExpandableObjectConverter ) )]
	public class Plane : ICloneable
	{
		/// <summary>
		/// Plane equation is Dot(p, normal) + distance = 0, so distance is the negated offset along
		/// normal.
		/// </summary>
		private Float3 normal = Float3.YAxis;
		private float distance = 0;

		public Float3 Normal
		{
			set
			{
				normal = value;
			}
			get
			{
				return normal;
			}
		}

		public float Distance
		{
			set
			{
				distance = value;
			}
			get
			{
				return distance;
			}
		}

		public Plane() { }

		/// <summary>
		/// position of the center (closest point from the origin)
		/// </summary>
		public Float3 CenterPoint
		{
			get
			{
				// With a unit normal n and distance d, the point -d * n satisfies the plane
				// equation; e.g. n = Y axis, d = -2 gives (0, 2, 0).
				return normal * -distance;
			}
		}

		public float CalcDistanceFromPlane( Float3 pt )
		{
			// Signed: positive on the side the normal points to; a true distance only when normal
			// is unit length.
			return Float3.Dot( pt, normal ) + distance;
		}

		public bool CalcRayIntersection( Ray r, out Float3 collision )
		{
			float vpn = -Float3.Dot( r.Direction, normal );

			// A direction almost parallel to the plane would give a huge or infinite t, so it is
			// reported as a miss.
			if (Math.Abs( vpn ) < 0.0001f)
			{
				collision = Float3.Origin;
				return false;
			}

			// t may be negative, so hits behind the ray start are returned too.
			float t = (distance + Float3.Dot( normal, r.Start )) / vpn;
			collision = r.CalcLocation( t );
			return true;
		}

		public Matrix34 BuildFlipMatrix()
		{
			Matrix34 transform = Matrix34.Identity;
			// The sign flip has no effect on the squared and paired terms, but it does make the
			// translation terms positive 2 * distance * n; this is a reflection only for a unit
			// normal.
			Float3 normalizedNormal = -this.normal;

			transform.a.X = 1 - 2 * normalizedNormal.X * normalizedNormal.X;
			transform.b.X = -2 * normalizedNormal.X * normalizedNormal.Y;
			transform.c.X = -2 * normalizedNormal.X * normalizedNormal.Z;
			transform.d.X = 2 * this.distance * normalizedNormal.X;

			transform.a.Y = -2 * normalizedNormal.Y * normalizedNormal.X;
			transform.b.Y = 1 - 2 * normalizedNormal.Y * normalizedNormal.Y;
			transform.c.Y = -2 * normalizedNormal.Y * normalizedNormal.Z;
			transform.d.Y = 2 * this.distance * normalizedNormal.Y;

			transform.a.Z = -2 * normalizedNormal.Z * normalizedNormal.X;
			transform.b.Z = -2 * normalizedNormal.Z * normalizedNormal.Y;
			transform.c.Z = 1 - 2 * normalizedNormal.Z * normalizedNormal.Z;
			transform.d.Z = 2 * this.distance * normalizedNormal.Z;

			return transform;
		}

		/// <summary>
		/// calculate a plane pointing towards (facing) a point along the line between the point and a second point
		/// </summary>
		/// <param name="facingpt">this point is facing the plane</param>
		/// <param name="planelocation">plane center</param>
		/// <returns></returns>
		public static Plane CalcFacingPlane( Float3 facingpt, Float3 planelocation )
		{
			Plane p = new Plane();
			p.normal = Float3.Normalize( Float3.Subtract( planelocation, facingpt ) );
			// Normal runs from facingpt toward planelocation, so facingpt lies on the negative
			// side.
			p.distance = -Float3.Dot( planelocation, p.normal );

			return p;
		}

		public static Plane FromNormalAndPoint( Float3 normal, Float3 point )
		{
			Plane plane = new Plane();
			plane.normal = normal;
			plane.distance = -Float3.Dot( point, plane.normal );

			return plane;
		}

		public static Plane FromNormalizedPlaneEquation( Float3 normal, float distance )
		{
			// Divides both parts by the normal length so the result keeps the same plane with a
			// unit normal; a zero normal yields NaN.
			float mult = normal.Magnitude();

			return new Plane {
				normal = normal * (1.0f / mult),
				distance = distance / mult
			};
		}

		/// <summary>
		/// returns a transformed plane, point in normal is set at CenterPoint
		/// </summary>
		public Plane Transform( Matrix34 matrix )
		{
			// Transforming the normal with the plain 3x3 part keeps it perpendicular only for
			// rotations and uniform scale.
			Float3 newnormal = matrix.Transform3x3( normal );
			Float3 newpoint = matrix.Transform( CenterPoint );

			float scale = newnormal.Magnitude();
			newnormal = newnormal * (1.0f / scale);

			return Plane.FromNormalAndPoint( newnormal, newpoint );
		}

		/// <summary>
		/// returns an inverted normal copy of the plane, point in normal is set at CenterPoint
		/// </summary>
		public Plane Invert()
		{
			return Plane.FromNormalAndPoint( -normal, CenterPoint );
		}

		public Float3 ProjectToPlane( Float3 start, float distanceOffset = 0 )
		{
			// Moves start along the normal until its signed distance equals distanceOffset;
			// requires a unit normal.
			return start - this.Normal * ( this.CalcDistanceFromPlane( start ) - distanceOffset );
		}

		public override bool Equals( object obj )
		{
			Plane other = obj as Plane;
			if (other == null)
				return false;

			// Exact float comparison; planes that differ only by rounding count as unequal.
			if (this.distance != other.distance)
				return false;

			if (this.normal != other.normal)
				return false;

			return true;
		}

		public override int GetHashCode()
		{
			return this.normal.GetHashCode() ^ this.distance.GetHashCode();
		}

		public object Clone()
		{
			return this.MemberwiseClone();
		}

	}
}
