using System;
using System.Globalization;
using System.Reflection;

namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// A position on the earth in degrees.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class LatitudeLongitude
    {
        public LatitudeLongitude(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>
        /// "DMS" gives degrees, minutes and seconds with the hemisphere, e.g. 42°24'08.9"N 71°15'26.9"W;
        /// any other format the decimal degrees.
        /// </summary>
        public string ToString(string format)
        {
            if (format != "DMS")
            {
                return string.Format(CultureInfo.InvariantCulture, "{0:0.######}, {1:0.######}", Latitude, Longitude);
            }

            return ToDms(Latitude, "N", "S") + " " + ToDms(Longitude, "E", "W");
        }

        private static string ToDms(double degrees, string positive, string negative)
        {
            double tenthsOfSeconds = Math.Round(Math.Abs(degrees) * 36000);
            int wholeDegrees = (int)(tenthsOfSeconds / 36000);
            int minutes = (int)(tenthsOfSeconds % 36000 / 600);
            double seconds = tenthsOfSeconds % 600 / 10;
            return string.Format(CultureInfo.InvariantCulture, "{0}°{1:00}'{2:00.0}\"{3}", wholeDegrees, minutes, seconds, degrees < 0 ? negative : positive);
        }
    }
}
