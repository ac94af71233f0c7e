/*
 * Pairs a box defined in its own local space with a Matrix34 that places it in the world. Point
 * queries either map the input into box space through the inverted matrix, ask the AABB, and map
 * the answer back, or carry box-space points out through the matrix. The corner array feeds the
 * world bounding box, the diagonal rays and the plane-side test. Normalize moves the axis scale
 * out of the matrix and into the box, after which IsPointInside can read box coordinates by dot
 * products instead of an inversion.
 */
using System;
using System.Linq;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Base.GeometryMath
{
	//
	// Axis Aligned Bounding Box transformed by a matrix
	//
	public struct OrientedBox
	{
		public AxisAlignedBoundingBox aabb;
		public Matrix34 matrix;

		public OrientedBox(AxisAlignedBoundingBox aabb, Matrix34 matrix)
		{
			this.aabb = aabb;
			this.matrix = matrix;
		}

		public Float3 CalculateClosestPointTo( Float3 from )
		{
			// The inverse is recomputed on every call because the struct does not cache it.
			Matrix34 tempinvert = matrix.Invert();
			Float3 fromInBoxSpace = tempinvert.Transform( from );
			Float3 pinBoxSpace = aabb.CalculateClosestPointTo( fromInBoxSpace );
			return matrix.Transform( pinBoxSpace );
		}

		public Float3 CalculateFurthestPointTo( Float3 from )
		{
			Matrix34 tempinvert = matrix.Invert();
			Float3 fromInBoxSpace = tempinvert.Transform( from );
			Float3 pinBoxSpace = aabb.CalculateFurthestPointTo( fromInBoxSpace );
			return matrix.Transform( pinBoxSpace );
		}

		public AxisAlignedBoundingBox GetBoundingBox()
		{
			//
			// if the box is inverted, it means there are no points cached and a 
			// bounding box of corners would instead create point(-inf, inf, inf) and point(inf, -inf, -inf) -- a bad box
			//
			if (aabb.IsInverted())
			{
				// An inverted box is handed back unchanged, since transforming its infinite
				// corners would not give a usable box.
				return aabb;
			}

			Float3[] corners = GetCorners();
			AxisAlignedBoundingBox box = new AxisAlignedBoundingBox();
			// Seeding min and max with the first corner, rather than with an empty box, lets the
			// loop cover the other seven.
			box.min = corners[0];
			box.max = corners[0];
			for (int i = 1; i < 8; i++)
			{
				box.ExpandToInclude( corners[i] );
			}
			return box;
		}

		public BoundingSphere GetBoundingSphere()
		{
			return new BoundingSphere( this.GetCenter(), this.GetCenterToCornerDistance() );
		}

		public Float3[] GetCorners()
		{
			// Bit 0 of the index picks max X, bit 1 picks max Y and bit 2 picks max Z, so corner i
			// and corner 7-i are always diagonally opposite.
			Float3[] cornersTransformed = new Float3[8]
			{
				matrix.Transform( new Float3( aabb.min.X, aabb.min.Y, aabb.min.Z ) ),
				matrix.Transform( new Float3( aabb.max.X, aabb.min.Y, aabb.min.Z ) ),
				matrix.Transform( new Float3( aabb.min.X, aabb.max.Y, aabb.min.Z ) ),
				matrix.Transform( new Float3( aabb.max.X, aabb.max.Y, aabb.min.Z ) ),
				matrix.Transform( new Float3( aabb.min.X, aabb.min.Y, aabb.max.Z ) ),
				matrix.Transform( new Float3( aabb.max.X, aabb.min.Y, aabb.max.Z ) ),
				matrix.Transform( new Float3( aabb.min.X, aabb.max.Y, aabb.max.Z ) ),
				matrix.Transform( new Float3( aabb.max.X, aabb.max.Y, aabb.max.Z ) )
			};

			return cornersTransformed;
		}

		public Float3[] GetSides()
		{
			// c is in box space; each face point is carried through matrix below.
			Float3 c = aabb.GetCenter();
			// Face centers come in the order -Z, +Z, -Y, +Y, -X, +X.
			Float3[] sidesTransformed = new Float3[6]
				{
				matrix.Transform(new Float3(c.X, c.Y, aabb.min.Z)),
				matrix.Transform(new Float3(c.X, c.Y, aabb.max.Z)),
				matrix.Transform(new Float3(c.X, aabb.min.Y, c.Z)),
				matrix.Transform(new Float3(c.X, aabb.max.Y, c.Z)),
				matrix.Transform(new Float3(aabb.min.X, c.Y, c.Z)),
				matrix.Transform(new Float3(aabb.max.X, c.Y, c.Z))
				};

			return sidesTransformed;
		}

		public Plane[] GetPlanes()
		{
			// Planes with positive axis normals pass through the transformed max corner, and
			// planes with negated normals pass through the transformed min corner.
			Float3 colmax = matrix.Transform( aabb.max );
			Float3 minusmin = matrix.Transform( aabb.min );

			Plane[] planes = new Plane[6] {
				Plane.FromNormalAndPoint(matrix.a.Normalize(), colmax),
				Plane.FromNormalAndPoint(-matrix.a.Normalize(), minusmin),
				Plane.FromNormalAndPoint(matrix.b.Normalize(), colmax),
				Plane.FromNormalAndPoint(-matrix.b.Normalize(), minusmin),
				Plane.FromNormalAndPoint(matrix.c.Normalize(), colmax),
				Plane.FromNormalAndPoint(-matrix.c.Normalize(), minusmin)
			};

			return planes;
		}

		public Plane[] GetCenterAxialPlanes()
		{
			Float3 c = this.GetCenter();
			return new Plane[3] {
				Plane.FromNormalAndPoint(matrix.a.Normalize(), c),
				Plane.FromNormalAndPoint(matrix.b.Normalize(), c),
				Plane.FromNormalAndPoint(matrix.c.Normalize(), c)
			};
		}

		public Ray[] GetDiagonalRays()
		{
			Float3[] corners = this.GetCorners();
			// Each ray starts at corner i and is aimed at corner 7-i, so the four rays cover all
			// four space diagonals.
			return new Ray[4] {
				new Ray( corners[0], Float3.FromTo( corners[0], corners[7] ).Normalize() ),
				new Ray( corners[1], Float3.FromTo( corners[1], corners[6] ).Normalize() ),
				new Ray( corners[2], Float3.FromTo( corners[2], corners[5] ).Normalize() ),
				new Ray( corners[3], Float3.FromTo( corners[3], corners[4] ).Normalize() ),
			};
		}

		public float CalculateAxialRadius(Float3 axis)
		{
			// Transform3x3 ignores translation, which suits a direction; dividing by the box-space
			// axis length brings the radius back to world units.
			Float3 boxSpaceAxis = matrix.Invert().Transform3x3(axis);
			float boxSpaceAxialRadius = aabb.CalculateAxialRadius(boxSpaceAxis);
			return boxSpaceAxialRadius / boxSpaceAxis.Magnitude();
		}

		public Float3 GetCenter()
		{
			return matrix.Transform( aabb.GetCenter() );
		}

		public float GetCenterToCornerDistance( )
		{
			return Float3.Distance( matrix.Transform( aabb.GetCenter() ), matrix.Transform( aabb.max ) );
		}

		//
		// returns 0 if plane intersects box, 1 if box is entirely in front, -1 if box is behind
		//
		public int CheckSideOfPlane( Plane p )
		{
			// Zero means no corner has yet been found strictly on either side, so corners lying
			// exactly on the plane never change the state, and a box with every corner on the
			// plane returns 0.
			int currentside = 0;

			Float3[] corners = this.GetCorners();
			foreach (var vertex in corners)
			{
				float dist = p.CalcDistanceFromPlane( vertex );
				if (dist > 0)
				{
					if (currentside == 0)
					{
						currentside = 1;
					}
					else if ( currentside == -1)
					{
						//
						// cross!
						//
						return 0;
					}
				}
				else if (dist < 0)
				{
					if (currentside == 0)
					{
						currentside = -1;
					}
					else if (currentside == 1)
					{
						//
						// cross!
						//
						return 0;
					}
				}
			}

			return currentside;
		}

		// normalize the matrix AND make the bounding box proportionally larger
		public void Normalize()
		{
			//
			// first scale the bounding box, its center included
			//
			Float3 center = aabb.GetCenter();
			// This is the half extent of the box.
			Float3 localCenter = aabb.max - aabb.GetCenter();
			float scaleX = matrix.a.Magnitude();
			float scaleY = matrix.b.Magnitude();
			float scaleZ = matrix.c.Magnitude();
			// Each bound ends up multiplied by its axis scale; for example min.X 2, max.X 6 and
			// scaleX 3 give center 4, half extent 2, and new bounds 6 and 18.
			aabb.min.X = center.X * scaleX - localCenter.X * scaleX;
			aabb.max.X = center.X * scaleX + localCenter.X * scaleX;
			aabb.min.Y = center.Y * scaleY - localCenter.Y * scaleY;
			aabb.max.Y = center.Y * scaleY + localCenter.Y * scaleY;
			aabb.min.Z = center.Z * scaleZ - localCenter.Z * scaleZ;
			aabb.max.Z = center.Z * scaleZ + localCenter.Z * scaleZ;

			// The world shape is kept, because a*x equals (a/|a|)*(|a|*x) for each axis.
			matrix.a = matrix.a.Normalize();
			matrix.b = matrix.b.Normalize();
			matrix.c = matrix.c.Normalize();
		}

		public bool IsPointInside( Float3 p )
		{
			// Removing the translation d and then taking a dot product with each axis gives box
			// coordinates only while a, b and c are unit length and orthogonal.
			Float3 translatedPos = p - matrix.d;
			float axisX = matrix.a.Dot( translatedPos );
			if (axisX < aabb.min.x || axisX > aabb.max.x)
			{
				return false;
			}

			float axisY = matrix.b.Dot( translatedPos );
			if (axisY < aabb.min.y || axisY > aabb.max.y)
			{
				return false;
			}

			float axisZ = matrix.c.Dot( translatedPos );
			if (axisZ < aabb.min.z || axisZ > aabb.max.z)
			{
				return false;
			}

			return true;
		}
	};
}
