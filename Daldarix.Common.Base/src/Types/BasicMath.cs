using System;

namespace Daldarix.Common.Base.Types
{
	/// <summary>
	/// Integer power-of-two and mip chain helpers used for texture sizes.
	/// </summary>
	public static class BasicMath
	{
		public const float PiTimesTwoF = (float)( Math.PI * 2.0 );
		public const float PiHalfF = (float)( Math.PI * 0.5 );

		/// <summary>
		/// Floor of log2; 1 gives 0, 1000 gives 9. Values below 1 give 0.
		/// </summary>
		public static int CalcLogPowerOfTwo( int value )
		{
			int log = 0;
			while (value > 1)
			{
				value >>= 1;
				log++;
			}
			return log;
		}

		/// <summary>
		/// Largest power of two not above value, e.g. 600 gives 512 and 512 gives 512. Values
		/// below 1 give 1.
		/// </summary>
		public static int CalcClosestPowerOfTwoRoundDown( int value )
		{
			return 1 << CalcLogPowerOfTwo( value );
		}

		/// <summary>
		/// Full mip chain length down to 1x1, taken from the larger side: 256x64 gives 9.
		/// </summary>
		public static int CalcMipLevels( Int2 resolution )
		{
			return CalcLogPowerOfTwo( Math.Max( resolution.x, resolution.y ) ) + 1;
		}

		/// <summary>
		/// Each level halves both sides, never going below 1.
		/// </summary>
		public static Int2 CalculateMipResolution( Int2 resolution, int mipLevel )
		{
			return new Int2( Math.Max( 1, resolution.x >> mipLevel ), Math.Max( 1, resolution.y >> mipLevel ) );
		}

		/// <summary>
		/// Solid angle seen through one texel of a cube map face at distance 1: the texel area
		/// (2/width by 2/height) divided by (1 + u² + v²)^(3/2), u and v being the texel centre
		/// on the face in -1..1.
		/// </summary>
		public static float CalculateDifferentialSolidAngleOfCubeMapTexel( Int2 texel, Int2 resolution )
		{
			double u = 2.0 * ( texel.x + 0.5 ) / resolution.x - 1.0;
			double v = 2.0 * ( texel.y + 0.5 ) / resolution.y - 1.0;
			double area = ( 2.0 / resolution.x ) * ( 2.0 / resolution.y );
			return (float)( area / Math.Pow( 1.0 + u * u + v * v, 1.5 ) );
		}
	}
}
