using System;
using System.Text;
using System.Reflection;
namespace Daldarix.Common.Base.Types
{
    public class TimeSpanStringBuilder
    {
        [Obfuscation(Exclude = true)]
        public enum TimeUnits
        {
            Second = 0,
            Minute = 1,
            Hour = 2,
            Day = 3
        }

        /// <summary>
        /// Gets or sets the smallest time unit to include in the stringified TimeSpan. For example, if you set this
        /// to TimeUnits.Minute, the seconds will not be output.
        /// </summary>
        public TimeUnits SmallestTimeUnitToInclude { get; set; }
        /// <summary>
        /// Gets or sets the number of significant digits past the required units point to include. For example, if 
        /// you set this to 1, the second unit will not be an int in the output, but rather a double with one fractional sigf.
        /// </summary>
        public int DecimalPlaceCount { get; set; }

        public TimeSpanStringBuilder()
        {
            this.SmallestTimeUnitToInclude = TimeUnits.Second;
            this.DecimalPlaceCount = 2;
        }

        /// <summary>
        /// Each unit above the smallest shows only its whole part, and the remainder carries down
        /// through the modulo of the total. The smallest unit shows its fraction, e.g. 90.5 s at
        /// Second gives "1 minute, 30.50 seconds".
        /// </summary>
        public string BuildString(TimeSpan timeSpan)
        {
            StringBuilder output = new StringBuilder();



            //Day-level.
            if (SmallestTimeUnitToInclude >= TimeUnits.Day)
            {
                // Output is still empty here, so total days are always written, even when zero or
                // negative.
                if (timeSpan.TotalDays > 0 || output.Length == 0)
                {
                    // The "N" format adds group separators and follows the current culture.
                    output.Append(timeSpan.TotalDays.ToString("N" + DecimalPlaceCount.ToString()));
                    output.Append(" days");
                }

                return output.ToString();
            }

            if (timeSpan.Days > 0)
            {
                output.Append(timeSpan.Days);
                // Singular only for exactly one. The fractional branches always use the plural,
                // e.g. "1.00 hours".
                if (timeSpan.Days > 1) //lame englishing
                    output.Append(" days");
                else
                    output.Append(" day");
            }



            //Hour-level.
            double totHours = timeSpan.TotalHours % 24;
            // Hours within the current day: 30.5 total hours gives 6.5. A zero unit is skipped
            // unless nothing was written yet, so a zero span gives "0.00 hours".
            if (SmallestTimeUnitToInclude == TimeUnits.Hour)
            {
                if (totHours > 0 || output.Length == 0)
                {
                    if (output.Length > 0)
                        output.Append(", ");
                    output.Append(totHours.ToString("N" + DecimalPlaceCount.ToString()));
                    output.Append(" hours");
                }

                return output.ToString();
            }

            if ((int)totHours > 0)
            {
                if (output.Length > 0)
                    output.Append(", ");
                output.Append((int)totHours);
                if ((int)totHours == 1)
                    output.Append(" hour");
                else
                    output.Append(" hours");
            }



            //Minute level.
            double totMinutes = timeSpan.TotalMinutes % 60;
            if (SmallestTimeUnitToInclude == TimeUnits.Minute)
            {
                //take the decimal to append
                if (totMinutes > 0 || output.Length == 0)
                {
                    if (output.Length > 0)
                        output.Append(", ");
                    output.Append(totMinutes.ToString("N" + DecimalPlaceCount.ToString()));
                    output.Append(" minutes");
                }

                return output.ToString();
            }

            if ((int)totMinutes > 0)
            {
                if (output.Length > 0)
                    output.Append(", ");
                output.Append((int)totMinutes);
                if ((int)totMinutes == 1)
                    output.Append(" minute");
                else
                    output.Append(" minutes");
            }



            //Second-level.
            double totSeconds = timeSpan.TotalSeconds % 60;
            if (SmallestTimeUnitToInclude == TimeUnits.Second)
            {
                //take the decimal to append.
                if (totSeconds > 0 || output.Length == 0)
                {
                    if (output.Length > 0)
                        output.Append(", ");
                    output.Append(totSeconds.ToString("N" + DecimalPlaceCount.ToString()));
                    output.Append(" seconds");
                }

                return output.ToString();
            }

            if ((int)totSeconds > 0)
            {
                if (output.Length > 0)
                    output.Append(", ");
                output.Append((int)totSeconds);
                if ((int)totSeconds == 1)
                    output.Append(" second");
                else
                    output.Append(" seconds");
            }

            // Reached only when SmallestTimeUnitToInclude holds a value below Second that the enum
            // does not name. Values above Day are handled as Day.
            return output.ToString();
        }
    }
}
