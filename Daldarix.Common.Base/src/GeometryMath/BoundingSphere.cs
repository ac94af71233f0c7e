/*
 * Holds a center and radius, where a negative radius marks a sphere with no content.
 * ExpandToInclude grows it to enclose another sphere, adopting that sphere outright when this one
 * is empty.
 */
using Daldarix.Common.Base.Types;
using System;
namespace Daldarix.Common.Base.GeometryMath
{
	public class BoundingSphere
	{
		private Float3 center = Float3.Origin;
		private float radius = -1.0f;

		public Float3 Center
		{
			get
			{
				return center;
			}

			set
			{
				center = value;
			}
		}
		public float Radius
		{
			get
			{
				return radius;
			}

			set
			{
				radius = value;
			}
		}

		public bool IsInverted { get { return radius < 0; } }


		public BoundingSphere()
		{
			
		}

		public BoundingSphere( Float3 center, float radius )
		{
			this.center = center;
			this.radius = radius;
		}

		public void ExpandToInclude( BoundingSphere other )
		{
			if (IsInverted)
			{
				center = other.center;
				radius = other.radius;
				return;
		  }
			if (!other.IsInverted)
			{
				// When the centers are within 0.0001 of each other, the larger radius is kept
				// instead of building a direction between nearly equal points.
				if (Float3.Matches( other.center, center, 0.0001f ))
					radius = Math.Max( other.radius, radius );
				else
				{
					float dist = (other.center - center).Magnitude();
					// The other sphere already lies inside this one, because its far edge is
					// closer than this radius.
					if (dist + other.radius < radius)
						return;

					if (dist + radius < other.radius)
					{
						center = other.center;
						radius = other.radius;
						return;
					}

					//otherwise we have to find the new center and the new radius
					Float3 dir = (other.center - center).Normalize();
					// The merged sphere spans from this sphere's far side to the other's far side.
					// For example, centers 0 and 4 on X with radii 1 and 1 give faces -1 and 5, so
					// the new center is 2 and the radius 3.
					Float3 face = center - dir * radius;
					Float3 otherface = other.center + dir * other.radius;
					center = (face + otherface) * 0.5f;
					radius = (otherface - center).Magnitude();
				}
			}
		}
	}
}
