using System;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Base.GeometryMath
{
	public static partial class SunAngleCalculator
	{
		/// <summary>
		/// The sun's height above the horizon in degrees for a direction from CalculateSunVector;
		/// negative below the horizon.
		/// </summary>
		public static double CalculateSunIncline(Float3 sunVector)
		{
			double up = Math.Max(-1.0, Math.Min(1.0, sunVector.Y));
			return Math.Asin(up) * 180.0 / Math.PI;
		}

		/// <summary>
		/// The clock time on the date of time at which the sun stands at incline degrees, on the
		/// same side of solar noon as time. Where the sun never reaches that height, the time of
		/// the nearest height that day. Seconds are dropped.
		/// </summary>
		public static DateTime CalculateTimeFromIncline(float longitude, float latitude, TimeZone timeZone, DateTime time, double incline)
		{
			DateTime date = time.Date;
			var inclines = new double[24 * 60];
			int noon = 0;
			for (int minute = 0; minute < inclines.Length; minute++)
			{
				DateTime candidate = date.AddMinutes(minute);
				inclines[minute] = CalculateSunIncline(CalculateSunVector(longitude, latitude, timeZone.GetUtcOffset(candidate), candidate));
				if (inclines[minute] > inclines[noon])
				{
					noon = minute;
				}
			}

			int current = (int)time.TimeOfDay.TotalMinutes;
			int first = current <= noon ? 0 : noon;
			int last = current <= noon ? noon : inclines.Length - 1;
			int best = first;
			for (int minute = first; minute <= last; minute++)
			{
				if (Math.Abs(inclines[minute] - incline) < Math.Abs(inclines[best] - incline))
				{
					best = minute;
				}
			}

			return new DateTime(date.Year, date.Month, date.Day, 0, 0, 0, time.Kind).AddMinutes(best);
		}
	}
}
