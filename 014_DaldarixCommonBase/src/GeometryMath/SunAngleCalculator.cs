using System;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Base.GeometryMath
{
	/// <summary>
	/// Angles of the sun over the earth.
	/// </summary>
	public static partial class SunAngleCalculator
	{
		/// <summary>
		/// The unit direction towards the sun at a place (longitude east positive, latitude north positive, in
		/// radians) and local time, with y up, x east and z south. The sun's declination and the equation of
		/// time follow the usual approximations of the day of the year; a sun below the horizon points down.
		/// </summary>
		public static Float3 CalculateSunVector(double longitude, double latitude, TimeSpan utcOffset, DateTime localTime)
		{
			DateTime utc = localTime - utcOffset;
			int day = utc.DayOfYear;
			double declination = -23.44 * Math.Cos(2 * Math.PI / 365 * (day + 10)) * Math.PI / 180;
			double b = 2 * Math.PI * (day - 81) / 364;
			double equationOfTimeMinutes = 9.87 * Math.Sin(2 * b) - 7.53 * Math.Cos(b) - 1.5 * Math.Sin(b);
			double solarHours = utc.TimeOfDay.TotalHours + longitude * 180 / Math.PI / 15 + equationOfTimeMinutes / 60;
			double hourAngle = (solarHours - 12) * 15 * Math.PI / 180;

			double sinAltitude = Math.Sin(latitude) * Math.Sin(declination) + Math.Cos(latitude) * Math.Cos(declination) * Math.Cos(hourAngle);
			double altitude = Math.Asin(Math.Max(-1, Math.Min(1, sinAltitude)));
			// Azimuth from north, clockwise (east is a quarter turn).
			double azimuth = Math.Atan2(-Math.Sin(hourAngle) * Math.Cos(declination),
				Math.Cos(latitude) * Math.Sin(declination) - Math.Sin(latitude) * Math.Cos(declination) * Math.Cos(hourAngle));

			return new Float3(
				(float)(Math.Cos(altitude) * Math.Sin(azimuth)),
				(float)Math.Sin(altitude),
				(float)(-Math.Cos(altitude) * Math.Cos(azimuth)));
		}
	}
}
