using System;

namespace Daldarix.Common.Base.Maths
{
	/// <summary>
	/// Scalar helpers: tolerant comparisons, clamping, interpolation, angle conversion and
	/// snapping.
	/// </summary>
	public static class MathHelpers
	{
		public const float PI = (float)Math.PI;
		public const float M_PI_F = (float)Math.PI;
		public const float M_TWO_PI_F = (float)( Math.PI * 2.0 );
		public const float DEGREES_TO_RADIANS = (float)( Math.PI / 180.0 );
		public const float RADIANS_TO_DEGREES = (float)( 180.0 / Math.PI );

		/// <summary>
		/// Tolerances of FloatingEqual and DoubleEqual; FloatEpsilon is also the default of
		/// IsWithinEpsilon.
		/// </summary>
		private const float FloatEpsilon = 1e-6f;
		private const double DoubleEpsilon = 1e-12;

		public static bool FloatingEqual( this float a, float b )
		{
			return Math.Abs( a - b ) <= FloatEpsilon;
		}

		public static bool DoubleEqual( this double a, double b )
		{
			return Math.Abs( a - b ) <= DoubleEpsilon;
		}

		public static bool IsWithinEpsilon( this float a, float b, float epsilon = FloatEpsilon )
		{
			return Math.Abs( a - b ) <= epsilon;
		}

		public static bool IsWithinEpsilon( this double a, double b, double epsilon = FloatEpsilon )
		{
			return Math.Abs( a - b ) <= epsilon;
		}

		public static int Clamp( int value, int min, int max )
		{
			return value < min ? min : ( value > max ? max : value );
		}

		public static float Clamp( float value, float min, float max )
		{
			return value < min ? min : ( value > max ? max : value );
		}

		public static double Clamp( double value, double min, double max )
		{
			return value < min ? min : ( value > max ? max : value );
		}

		public static int Maximum( int a, int b )
		{
			return a > b ? a : b;
		}

		public static float Maximum( float a, float b )
		{
			return a > b ? a : b;
		}

		public static double Maximum( double a, double b )
		{
			return a > b ? a : b;
		}

		public static int Minimum( int a, int b )
		{
			return a < b ? a : b;
		}

		public static float Minimum( float a, float b )
		{
			return a < b ? a : b;
		}

		public static double Minimum( double a, double b )
		{
			return a < b ? a : b;
		}

		/// <summary>
		/// Returns whichever argument lies further from zero, keeping its sign; on a tie a wins.
		/// </summary>
		public static float MaximumMagnitude( float a, float b )
		{
			return Math.Abs( b ) > Math.Abs( a ) ? b : a;
		}

		public static double MaximumMagnitude( double a, double b )
		{
			return Math.Abs( b ) > Math.Abs( a ) ? b : a;
		}

		/// <summary>
		/// t = 0 gives a, t = 1 gives b; t is not clamped.
		/// </summary>
		public static float Lerp( float a, float b, float t )
		{
			return a + ( b - a ) * t;
		}

		public static double Lerp( double a, double b, double t )
		{
			return a + ( b - a ) * t;
		}

		/// <summary>
		/// Inverse of Lerp: where value lies between min and max as a fraction, e.g. 3 in 2..6
		/// gives 0.25. Not clamped; min equal to max divides by zero.
		/// </summary>
		public static float Range( float value, float min, float max )
		{
			return ( value - min ) / ( max - min );
		}

		public static double Range( double value, double min, double max )
		{
			return ( value - min ) / ( max - min );
		}

		/// <summary>
		/// Maps value linearly from inMin..inMax onto outMin..outMax, e.g. 0..65535 onto -1..1.
		/// </summary>
		public static float MapRange( float inMin, float inMax, float outMin, float outMax, float value )
		{
			return outMin + ( value - inMin ) * ( outMax - outMin ) / ( inMax - inMin );
		}

		public static double MapRange( double inMin, double inMax, double outMin, double outMax, double value )
		{
			return outMin + ( value - inMin ) * ( outMax - outMin ) / ( inMax - inMin );
		}

		public static float DegreesToRadians( this float degrees )
		{
			return degrees * DEGREES_TO_RADIANS;
		}

		public static double DegreesToRadians( this double degrees )
		{
			return degrees * ( Math.PI / 180.0 );
		}

		public static float RadiansToDegrees( this float radians )
		{
			return radians * RADIANS_TO_DEGREES;
		}

		public static double RadiansToDegrees( this double radians )
		{
			return radians * ( 180.0 / Math.PI );
		}

		/// <summary>
		/// Rounds to the nearest multiple of interval; an interval of 0 or less returns value.
		/// </summary>
		public static float QuantizeRound( float value, float interval )
		{
			if (interval <= 0)
				return value;
			return (float)Math.Round( value / interval ) * interval;
		}

		public static double QuantizeRound( double value, double interval )
		{
			if (interval <= 0)
				return value;
			return Math.Round( value / interval ) * interval;
		}

		/// <summary>
		/// Snaps to the nearest multiple of interval when it is no further than threshold away;
		/// otherwise value is returned unchanged.
		/// </summary>
		public static float SnapToRepeating( this float value, float interval, float threshold )
		{
			if (interval <= 0)
				return value;
			return SnapToSingle( value, (float)Math.Round( value / interval ) * interval, threshold );
		}

		/// <summary>
		/// Returns snapPoint when value is no further than threshold from it, else value.
		/// </summary>
		public static float SnapToSingle( float value, float snapPoint, float threshold )
		{
			return Math.Abs( value - snapPoint ) <= threshold ? snapPoint : value;
		}

		/// <summary>
		/// Normal probability density at x for the given mean and standard deviation.
		/// </summary>
		public static float GaussianDistribution( float x, float mean, float deviation )
		{
			double d = ( x - mean ) / deviation;
			return (float)( Math.Exp( -0.5 * d * d ) / ( deviation * Math.Sqrt( 2.0 * Math.PI ) ) );
		}
	}
}
