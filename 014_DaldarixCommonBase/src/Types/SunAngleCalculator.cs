using System;
using System.Reflection;

namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// Where the sun stands for a place on the earth at a time, by the standard solar position
    /// approximation (day angle series for the declination and the equation of time).
    /// </summary>
    [Obfuscation(Exclude = true)]
    public static class SunAngleCalculator
    {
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
    }
}
