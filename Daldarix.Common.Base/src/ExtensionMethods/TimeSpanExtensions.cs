using System;
using System.Globalization;

namespace Daldarix.Common.Base.ExtensionMethods
{
    public static class TimeSpanExtensions
    {
        /// <summary>
        /// Whole hours, minutes and seconds, leaving out leading zero parts: 1:02:03 gives
        /// "1h 2m 3s", 0:02:03 gives "2m 3s" and 0:00:03 gives "3s".
        /// </summary>
        public static string ToNeatString(this TimeSpan timeSpan)
        {
            var hours = (long)timeSpan.TotalHours;
            if (hours > 0)
            {
                return string.Format(CultureInfo.CurrentCulture, "{0}h {1}m {2}s", hours, timeSpan.Minutes, timeSpan.Seconds);
            }
            if (timeSpan.Minutes > 0)
            {
                return string.Format(CultureInfo.CurrentCulture, "{0}m {1}s", timeSpan.Minutes, timeSpan.Seconds);
            }
            return string.Format(CultureInfo.CurrentCulture, "{0}s", timeSpan.Seconds);
        }

        /// <summary>
        /// Drops the part below a whole second.
        /// </summary>
        public static TimeSpan TruncateMilliseconds(this TimeSpan timeSpan)
        {
            return new TimeSpan(timeSpan.Ticks - timeSpan.Ticks % TimeSpan.TicksPerSecond);
        }
    }
}
