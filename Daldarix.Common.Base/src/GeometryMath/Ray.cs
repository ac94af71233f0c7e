using System;
using System.Linq;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Base.GeometryMath
{
	[Serializable]
	public class Ray
	{
		public Float3 Start { get; set; }
		public Float3 Direction { get; set; }

		public Ray()
		{
			this.Start = Float3.Origin;
			this.Direction = Float3.NegZAxis;
		}

		public Ray( Float3 start, Float3 direction )
		{
			this.Start = start;
			this.Direction = direction;
		}

		/// <summary>
		/// returns the location on the ray - ( directionvector * t + offset)
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		public Float3 CalcLocation( float t )
		{
			// Direction is not normalized here, so t counts in units of the direction's length.
			return Float3.Add( Float3.Scale( Direction, t ), Start );
		}

		public Float3 CalcClosestPointUnbounded( Float3 point )
		{
			float dist = this.CalcClosestPointRayDistance( point );
			return CalcLocation( dist );
		}
		public Float3 CalcClosestPointOneDirectional( Float3 point )
		{
			// Points behind the start clamp to Start, making this the closest point on a
			// half-line.
			float dist = this.CalcClosestPointRayDistance( point );
			if( dist > 0 )
				return CalcLocation( dist );
			return Start;
		}

		public Float3 CalcClosestPointBounded( Float3 point, float minpt, float maxpt )
		{
			float dist = this.CalcClosestPointRayDistance( point );
			// Clamped to [minpt, maxpt] in t units; if minpt exceeds maxpt, maxpt wins because Min
			// is applied last.
			dist = Math.Max( minpt, dist );
			dist = Math.Min( maxpt, dist );
			return CalcLocation( dist );
		}

		float CalcClosestPointRayDistance( Float3 point )
		{
			Float3 pointToRayStart = point - this.Start;

			// project the point on to the direction vector of the ray to get the "closest point"
			//  the ray points in the direction of the direction.
			//  the projection of the point on the ray equals the dot product
			//  "T" is the above dot product divided by the squared length of the direction -- t was the "scale" of the ray (distance)
			float ret = Float3.Dot( pointToRayStart, Direction ) / Direction.Magnitude2();
			// Equals the distance along the ray only when Direction is unit length.
			return ret;
		}

		public bool IsOnRay( Float3 point )
		{
			// Exact equality to 1 means float rounding often rejects points that do lie on the
			// ray; a point equal to Start normalizes a zero vector.
			if (Float3.Dot( (point - this.Start).Normalize(), this.Direction.Normalize() ) == 1)
			{
				return true;
			}
			return false;
		}

		public bool CalcRayIntersection( Ray ray, out Float3 collidepoint )
		{
			collidepoint = Float3.Origin;
			// This normal lies in the plane spanned by both directions, perpendicular to this ray,
			// so the plane contains this ray and the other ray crosses it at the closest approach.
			Float3 planenormal = Float3.Cross( this.Direction, Float3.Cross( this.Direction, ray.Direction ) );

			if( planenormal.Magnitude2() < 0.00001f ) {
				//
				// rays are parallel or antiparallel
				//
				return false;
			}

			Plane testplane = Plane.FromNormalAndPoint( planenormal, this.Start );
			bool found = testplane.CalcRayIntersection( ray, out collidepoint );
			if (!found)
			{
				// Retries with the other ray reversed so the plane hit is found whichever way it
				// faces.
				Ray flippedray = new Ray();
				flippedray.Start = ray.Start;
				flippedray.Direction = -ray.Direction;
				found = testplane.CalcRayIntersection( flippedray, out collidepoint );
			}

			if (found && this.IsOnRay( collidepoint ))
			{
				return true;
			}

			return false;
		}

		public Float3 XZIntercept()
		{
			// Solves Start.Y + t * Direction.Y = 0; a direction with Y equal to 0 divides by zero.
			return new Float3( this.Start.X - ( this.Start.Y / this.Direction.Y ) * this.Direction.X, 0, this.Start.Z - ( this.Start.Y / this.Direction.Y ) * this.Direction.Z );
		}

		public Float3 XZIntercept( float y )
		{
			return new Float3( this.Start.X - ( ( this.Start.Y - y ) / this.Direction.Y ) * this.Direction.X, y, this.Start.Z - ( ( this.Start.Y - y ) / this.Direction.Y ) * this.Direction.Z );
		}

		public Float3 YZIntercept()
		{
			return new Float3( 0, this.Start.Y - ( this.Start.X / this.Direction.X ) * this.Direction.Y, this.Start.Z - ( this.Start.X / this.Direction.X ) * this.Direction.Z );
		}
		public Float3 XYIntercept()
		{
			return new Float3( this.Start.X - ( this.Start.Z / this.Direction.Z ) * this.Direction.X, this.Start.Y - ( this.Start.Z / this.Direction.Z ) * this.Direction.Y, 0 );
		}
	}
}
