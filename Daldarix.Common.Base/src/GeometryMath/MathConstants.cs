namespace Daldarix.Common.Base.GeometryMath
{
	/// <summary>
	/// Single precision multiples of pi.
	/// </summary>
	public static class MathConstants
	{
		public const float Pi = (float)System.Math.PI;
		public const float PiTwo = (float)(System.Math.PI * 2.0);
		public const float PiOverTwo = (float)(System.Math.PI * 0.5);
	}
}
