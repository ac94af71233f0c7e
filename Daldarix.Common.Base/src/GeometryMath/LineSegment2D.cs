/*
 * Decides which side of a segment's line a point lies on, and whether two segments cross, using
 * dot products with the direction rotated by 90 degrees.
 */
using Daldarix.Common.Base.Types;
namespace Daldarix.Common.Base.GeometryMath
{
	/// <summary>
	/// 2-dimensional line segment side and intersection tests
	/// </summary>
	public class LineSegment2D
	{
		public static bool IsPointOnPositiveSideOf( Float2 start1, Float2 end1, Float2 point )
		{
			Float2 perp = ( end1 - start1 ).Rotate90( );
			// Points exactly on the line return false; which side counts as positive follows the
			// rotation direction of Rotate90.
			return Float2.Dot( point - start1, perp ) > 0;
		}

		public static bool CalculateLineSegmentIntersection( Float2 start1, Float2 end1, Float2 start2, Float2 end2 )
		{
			Float2 perp1 = ( end1 - start1 ).Rotate90( );
			if ( Float2.Dot( start2 - start1, perp1 ) * Float2.Dot( end2 - start1, perp1 ) > 0 )
				return false;

			Float2 perp2 = ( end2 - start2 ).Rotate90( );
			// Each segment needs the other's endpoints on opposite sides of, or touching, its own
			// line. Because zero products pass both tests, collinear segments also return true.
			return Float2.Dot( start1 - start2, perp2 ) * Float2.Dot( end1 - start2, perp2 ) <= 0;
		}


	}

}
