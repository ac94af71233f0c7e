using System;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Base.GeometryMath
{
	/// <summary>
	/// 2-dimensional triangle that can be stored in a 2D space and tested for overlap
	/// </summary>
	public class Triangle2D : IGeometricObject2D<Triangle2D>
	{
		Float2 a;
		Float2 b;
		Float2 c;

		public Triangle2D( Float2 a, Float2 b, Float2 c )
		{
			this.a = a;
			this.b = b;
			this.c = c;
		}

		/// <summary>
		/// Moves every corner towards the centroid by the given fraction of its distance to it.
		/// </summary>
		public void ShrinkBy( float fraction )
		{
			Float2 centroid = ( a + b + c ) * ( 1.0f / 3.0f );
			a = a + ( centroid - a ) * fraction;
			b = b + ( centroid - b ) * fraction;
			c = c + ( centroid - c ) * fraction;
		}

		public RegionBox GetBounds()
		{
			RegionBox box;
			box.min = new Float2( Math.Min( a.x, Math.Min( b.x, c.x ) ), Math.Min( a.y, Math.Min( b.y, c.y ) ) );
			box.max = new Float2( Math.Max( a.x, Math.Max( b.x, c.x ) ), Math.Max( a.y, Math.Max( b.y, c.y ) ) );
			return box;
		}

		public bool Intersects( Triangle2D other )
		{
			Float2[] mine = { a, b, c };
			Float2[] theirs = { other.a, other.b, other.c };
			for ( int i = 0; i < 3; i++ )
			{
				for ( int j = 0; j < 3; j++ )
				{
					if ( LineSegment2D.CalculateLineSegmentIntersection( mine[ i ], mine[ ( i + 1 ) % 3 ], theirs[ j ], theirs[ ( j + 1 ) % 3 ] ) )
						return true;
				}
			}
			return Contains( other.a ) || other.Contains( a );
		}

		bool Contains( Float2 point )
		{
			bool sideAB = LineSegment2D.IsPointOnPositiveSideOf( a, b, point );
			return sideAB == LineSegment2D.IsPointOnPositiveSideOf( b, c, point )
				&& sideAB == LineSegment2D.IsPointOnPositiveSideOf( c, a, point );
		}
	}
}
