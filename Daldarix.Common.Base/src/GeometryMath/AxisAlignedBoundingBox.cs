/*
 * Represents a 3D axis-aligned box by its public min and max corners, and derives centers,
 * corners, sizes, bounding spheres and transforms from them. Accumulation starts from Empty or
 * SetAccumulationStartValues, which leave the box inverted (min above max). The first
 * ExpandToInclude then collapses it onto that point, and later calls grow it. Union uses the
 * inverted state to mean no content, so an untouched accumulator can be merged without a special
 * case. Nothing keeps min at or below max except the callers.
 */
using Daldarix.Common.Base.Types;
using System;
using System.Linq;

namespace Daldarix.Common.Base.GeometryMath
{
	[Serializable]
	public struct AxisAlignedBoundingBox 
	{

		public Float3 min;
		public Float3 max;

		/// <summary>
		/// Built once for the static Empty field. A default struct has both corners at zero, which
		/// is a degenerate box at the origin and does not count as inverted.
		/// </summary>
		private static AxisAlignedBoundingBox NewEmpty()
		{
			AxisAlignedBoundingBox aabb = new AxisAlignedBoundingBox();
			aabb.SetAccumulationStartValues();
			return aabb;
		}

		public static readonly AxisAlignedBoundingBox Empty = NewEmpty();

		public AxisAlignedBoundingBox( Float3 mn, Float3 mx )
		{
			min = mn;
			max = mx;
		}

		public void SetAccumulationStartValues()
		{
			// Only points within ±1e15 are guaranteed to replace both corners on the first
			// ExpandToInclude; for example, (2,3,4) sets min and max both to (2,3,4).
			min = new Float3( 1e15f, 1e15f, 1e15f );
			max = new Float3( -1e15f, -1e15f, -1e15f );
		}

		public Float3 CalculateClosestPointTo( Float3 from )
		{
			// Clamps each coordinate into [min, max], so a point inside returns itself; for
			// example, from.X = 5 with min.X = 0 and max.X = 2 gives 2.
			float x = from.X < min.X ? min.X : (from.X < max.X ? from.X : max.X);
			float y = from.Y < min.Y ? min.Y : (from.Y < max.Y ? from.Y : max.Y);
			float z = from.Z < min.Z ? min.Z : (from.Z < max.Z ? from.Z : max.Z);
			return new Float3( x, y, z );
		}

		public Float3 CalculateFurthestPointTo( Float3 from )
		{
			Float3 center = GetCenter();
			// Takes the face on the opposite side of the center on each axis, so a point at or
			// below the center X gets max.X.
			float x = from.X > center.X ? min.X : max.X;
			float y = from.Y > center.Y ? min.Y : max.Y;
			float z = from.Z > center.Z ? min.Z : max.Z;
			return new Float3( x, y, z );
		}

		public bool IncludesPoint( Float3 pt )
		{
			return (min.X <= pt.X && pt.X <= max.X &&
							min.Y <= pt.Y && pt.Y <= max.Y &&
							min.Z <= pt.Z && pt.Z <= max.Z);
		}

		public Float3 GetCenter()
		{
			return new Float3
			{
				X = ( min.X + max.X ) * 0.5f,
				Y = ( min.Y + max.Y ) * 0.5f,
				Z = ( min.Z + max.Z ) * 0.5f
			};
		}

		public float GetDiagonalLength()
		{
			return Float3.Subtract( max, min ).Magnitude();
		}

		public float GetCenterToCornerDistance()
		{
			return GetDiagonalLength() * 0.5f;
		}

		public Float3[] GetCorners()
		{
			return new Float3[8]
			{
				new Float3( min.X, min.Y, min.Z ),
				new Float3( max.X, min.Y, min.Z ),
				new Float3( min.X, max.Y, min.Z ),
				new Float3( max.X, max.Y, min.Z ),

				new Float3( min.X, min.Y, max.Z ),
				new Float3( max.X, min.Y, max.Z ),
				new Float3( min.X, max.Y, max.Z ),
				new Float3( max.X, max.Y, max.Z ),
			};
		}


		// rays along the 3D diagonals of the AABB
		public Ray[] GetDiagonalRays()
		{
			Float3[] corners = GetCorners();
			return new Ray[4] {
			  new Ray( corners[ 0 ], Float3.FromTo( corners[ 0 ], corners[ 7 ] ).Normalize() ),
			  new Ray( corners[ 1 ], Float3.FromTo( corners[ 1 ], corners[ 6 ] ).Normalize() ),
			  new Ray( corners[ 2 ], Float3.FromTo( corners[ 2 ], corners[ 5 ] ).Normalize() ),
			  new Ray( corners[ 3 ], Float3.FromTo( corners[ 3 ], corners[ 4 ] ).Normalize() )
			};
		}

		public float GetMaxEdgeSize()
		{
			return Math.Max( Math.Max( max.Z - min.Z, max.Y - min.Y ), max.X - min.X );
		}

		public float GetMinEdgeSize()
		{
			return Math.Min( Math.Min( max.Z - min.Z, max.Y - min.Y ), max.X - min.X );
		}

		public bool IsInverted()
		{
			return (min.X > max.X || min.Y > max.Y || min.Z > max.Z);
		}

		public float CalculateAxialRadius( Float3 axis )
		{
			// Half of the box's extent projected onto the axis. With axis (1,0,0) and an X width
			// of 4 this gives 2; multiplying the axis by k multiplies the result by |k|.
			return (Math.Abs( axis.X ) * (max.X - min.X) +
							Math.Abs( axis.Y ) * (max.Y - min.Y) +
							Math.Abs( axis.Z ) * (max.Z - min.Z)) * 0.5f;
		}

		public BoundingSphere GetBoundingSphere()
		{
			return new BoundingSphere
			{
				Radius = GetCenterToCornerDistance(),
				Center = GetCenter()
			};
		}

		/// <summary>
		/// Get a uniformly scaled transform, centered on this AABB, with half the largest edge size as scale
		/// </summary>
		public Matrix34 GetUnitBoxTransform()
		{
			Matrix34 mat = Matrix34.Identity;

			float edgeSize = GetMaxEdgeSize();
			mat.a.X = edgeSize * 0.5f;
			mat.b.Y = edgeSize * 0.5f;
			mat.c.Z = edgeSize * 0.5f;
			mat.d = GetCenter();

			return mat;
		}

		public Matrix34 GetTransformFromUnitBox()
		{
			Matrix34 mat = Matrix34.Identity;
			// Uses full edge lengths rather than halves, so a box spanning -0.5..0.5 maps onto
			// this box. GetUnitBoxTransformNonuniform uses halves, which maps -1..1.
			mat.a.X = ( max.X - min.X );
			mat.b.Y = ( max.Y - min.Y );
			mat.c.Z = ( max.Z - min.Z );
			mat.d = GetCenter();

			return mat;
		}

		public Matrix34 GetUnitBoxTransformNonuniform()
		{
			return new Matrix34( Float3.XAxis * (max.X - min.X) * 0.5f,
													 Float3.YAxis * (max.Y - min.Y) * 0.5f,
													 Float3.ZAxis * (max.Z - min.Z) * 0.5f, GetCenter() );
		}

		public void Union( AxisAlignedBoundingBox aabb )
		{
			// An inverted receiver holds nothing yet, so it copies the other box wholesale, even
			// when that box is also inverted. An inverted argument to a non-inverted receiver
			// changes nothing.
			if (IsInverted())
			{
				min = aabb.min;
				max = aabb.max;
			}
			else
			{
				if (!aabb.IsInverted())
				{
					ExpandToInclude( aabb.min );
					ExpandToInclude( aabb.max );
				}
			}
		}

		public void ExpandToInclude( Float3 pt )
		{
			min.X = pt.X < min.X ? pt.X : min.X;
			min.Y = pt.Y < min.Y ? pt.Y : min.Y;
			min.Z = pt.Z < min.Z ? pt.Z : min.Z;
			max.X = pt.X > max.X ? pt.X : max.X;
			max.Y = pt.Y > max.Y ? pt.Y : max.Y;
			max.Z = pt.Z > max.Z ? pt.Z : max.Z;
		}

		public void ExpandToInclude( AxisAlignedBoundingBox box )
		{
			// Only a box exactly equal to Empty is skipped; other inverted boxes are still merged
			// corner by corner.
			if (box.Equals( Empty ))
				return;
			ExpandToInclude( box.min );
			ExpandToInclude( box.max );
		}

		public void ExpandBy( float boost )
		{
			min -= new Float3( boost, boost, boost );
			max += new Float3( boost, boost, boost );
		}

		public void ScaleBy( float scale )
		{
			// A negative scale acts like its absolute value. For example, scale 2 on X 0..4 keeps
			// center 2 with half extent 4, giving -2..6.
			float boostFactor = Math.Abs( scale );
			Float3 center = GetCenter();
			var halfExtents = (boostFactor * 0.5f) * Float3.Subtract( max, min );
			min = (center - halfExtents);
			max = (center + halfExtents);
		}

		public Float3 GetBottomCenter()
		{
			return new Float3( (min.X + max.X) * 0.5f, min.Y, (min.Z + max.Z) * 0.5f );
		}

		public float GetVolume()
		{
			return (max.X - min.X) * (max.Y - min.Y) * (max.Z - min.Z);
		}
	}
}
