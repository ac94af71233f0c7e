using System.Collections.Generic;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Base.GeometryMath
{
	/// <summary>
	/// Angles of the sun over the earth.
	/// </summary>
	public static class SunAngleCalculator
	{
		/// <summary>
		/// Tilt of the earth's axis in degrees; the tropics lie at this latitude and the polar circles at 90 degrees less it.
		/// </summary>
		private const double AxialTilt = 23.44;

		/// <summary>
		/// The latitude in degrees (north positive) of each major latitude but None.
		/// </summary>
		public static IReadOnlyDictionary<MajorLatitude, double> MajorLatitudeValues { get; } = new Dictionary<MajorLatitude, double>
		{
			{ MajorLatitude.ArcticCircle, 90 - AxialTilt },
			{ MajorLatitude.TropicOfCancer, AxialTilt },
			{ MajorLatitude.Equator, 0 },
			{ MajorLatitude.TropicOfCapricorn, -AxialTilt },
			{ MajorLatitude.AntarcticCircle, AxialTilt - 90 }
		};
	}
}
