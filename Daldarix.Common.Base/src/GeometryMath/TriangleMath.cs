using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Base.GeometryMath
{
	/// <summary>
	/// 3-dimensional triangle distance tests
	/// </summary>
	public static class TriangleMath
	{
		/// <summary>
		/// Distance from a point to the nearest point of the triangle (a, b, c), its interior,
		/// edges or corners; that nearest point is returned in closestPoint.
		/// </summary>
		public static float CalculateDistanceToPoint( Float3 a, Float3 b, Float3 c, Float3 point, out Float3 closestPoint )
		{
			Float3 ab = b - a;
			Float3 ac = c - a;
			Float3 ap = point - a;
			float d1 = Float3.Dot( ab, ap );
			float d2 = Float3.Dot( ac, ap );
			if ( d1 <= 0 && d2 <= 0 )
				closestPoint = a;
			else
			{
				Float3 bp = point - b;
				float d3 = Float3.Dot( ab, bp );
				float d4 = Float3.Dot( ac, bp );
				Float3 cp = point - c;
				float d5 = Float3.Dot( ab, cp );
				float d6 = Float3.Dot( ac, cp );
				float vc = d1 * d4 - d3 * d2;
				float vb = d5 * d2 - d1 * d6;
				float va = d3 * d6 - d5 * d4;
				if ( d3 >= 0 && d4 <= d3 )
					closestPoint = b;
				else if ( d6 >= 0 && d5 <= d6 )
					closestPoint = c;
				else if ( vc <= 0 && d1 >= 0 && d3 <= 0 )
					closestPoint = a + ab * ( d1 / ( d1 - d3 ) );
				else if ( vb <= 0 && d2 >= 0 && d6 <= 0 )
					closestPoint = a + ac * ( d2 / ( d2 - d6 ) );
				else if ( va <= 0 && ( d4 - d3 ) >= 0 && ( d5 - d6 ) >= 0 )
					closestPoint = b + ( c - b ) * ( ( d4 - d3 ) / ( ( d4 - d3 ) + ( d5 - d6 ) ) );
				else
				{
					float denom = 1.0f / ( va + vb + vc );
					closestPoint = a + ab * ( vb * denom ) + ac * ( vc * denom );
				}
			}
			return Float3.Distance( point, closestPoint );
		}
	}
}
