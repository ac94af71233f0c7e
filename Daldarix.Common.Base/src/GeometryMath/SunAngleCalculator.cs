using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Base.GeometryMath
{
	/// <summary>
	/// Angles of the sun over the earth.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public static partial class SunAngleCalculator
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
	

		/// <summary>
		/// The unit direction towards the sun in the scene's frame: Y up, X east, -Z north.
		/// Longitude (east positive) and latitude are in radians; time is the local clock time of
		/// a zone utcOffset ahead of UTC. A sun below the horizon gives a negative Y.
		/// </summary>
		public static Float3 CalculateSunVector(float longitude, float latitude, TimeSpan utcOffset, DateTime time)
		{
			DateTime utc = DateTime.SpecifyKind(time, DateTimeKind.Unspecified) - utcOffset;
			double hours = utc.TimeOfDay.TotalHours;
			double dayAngle = 2.0 * Math.PI / 365.0 * (utc.DayOfYear - 1 + (hours - 12.0) / 24.0);

			double declination = 0.006918 - 0.399912 * Math.Cos(dayAngle) + 0.070257 * Math.Sin(dayAngle)
								 - 0.006758 * Math.Cos(2 * dayAngle) + 0.000907 * Math.Sin(2 * dayAngle)
								 - 0.002697 * Math.Cos(3 * dayAngle) + 0.00148 * Math.Sin(3 * dayAngle);
			double equationOfTimeMinutes = 229.18 * (0.000075 + 0.001868 * Math.Cos(dayAngle) - 0.032077 * Math.Sin(dayAngle)
													 - 0.014615 * Math.Cos(2 * dayAngle) - 0.040849 * Math.Sin(2 * dayAngle));

			// Solar time in minutes; the sun crosses the meridian at 720 (the hour angle is 0).
			double solarMinutes = hours * 60.0 + equationOfTimeMinutes + 4.0 * longitude * 180.0 / Math.PI;
			double hourAngle = (solarMinutes / 4.0 - 180.0) * Math.PI / 180.0;

			double east = -Math.Cos(declination) * Math.Sin(hourAngle);
			double north = Math.Cos(latitude) * Math.Sin(declination) - Math.Sin(latitude) * Math.Cos(declination) * Math.Cos(hourAngle);
			double up = Math.Sin(latitude) * Math.Sin(declination) + Math.Cos(latitude) * Math.Cos(declination) * Math.Cos(hourAngle);

			return Float3.Normalize(new Float3(east, up, -north));
		}

		/// <summary>
		/// Local clock times of sunrise and sunset on that date, in a zone utcOffset ahead of UTC;
		/// longitude (east positive) and latitude in radians. Where the sun does not set both lie
		/// 12 hours from noon, where it does not rise both are noon.
		/// </summary>
		public static (TimeSpan Sunrise, TimeSpan Sunset) GetSunriseSunset(float longitude, float latitude, TimeSpan utcOffset, DateTime date)
		{
			double dayAngle = 2.0 * Math.PI / 365.0 * (date.DayOfYear - 1 - utcOffset.TotalHours / 24.0);
			double declination = 0.006918 - 0.399912 * Math.Cos(dayAngle) + 0.070257 * Math.Sin(dayAngle)
								 - 0.006758 * Math.Cos(2 * dayAngle) + 0.000907 * Math.Sin(2 * dayAngle)
								 - 0.002697 * Math.Cos(3 * dayAngle) + 0.00148 * Math.Sin(3 * dayAngle);
			double equationOfTimeMinutes = 229.18 * (0.000075 + 0.001868 * Math.Cos(dayAngle) - 0.032077 * Math.Sin(dayAngle)
													 - 0.014615 * Math.Cos(2 * dayAngle) - 0.040849 * Math.Sin(2 * dayAngle));

			// The sun's centre 0.833 degrees below the horizon (refraction and the sun's radius).
			double cosHourAngle = Math.Cos(90.833 * Math.PI / 180.0) / (Math.Cos(latitude) * Math.Cos(declination))
								  - Math.Tan(latitude) * Math.Tan(declination);
			double hourAngleMinutes = Math.Acos(Math.Max(-1.0, Math.Min(1.0, cosHourAngle))) * 180.0 / Math.PI * 4.0;
			double noonMinutes = 720.0 - 4.0 * longitude * 180.0 / Math.PI - equationOfTimeMinutes + utcOffset.TotalMinutes;

			return (TimeOfDay(noonMinutes - hourAngleMinutes), TimeOfDay(noonMinutes + hourAngleMinutes));
		}

		private static TimeSpan TimeOfDay(double minutes)
		{
			return TimeSpan.FromMinutes(((minutes % 1440.0) + 1440.0) % 1440.0);
		}
	
	}
}
