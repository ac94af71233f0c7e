using System.Reflection;

namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// A time zone as it stands on a given date.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class AdjustedTimeZone
    {
        /// <summary>
        /// The TimeZoneInfo id of the zone.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The offset and name of the zone on that date, e.g. "(UTC+02:00) W. Europe Daylight Time".
        /// </summary>
        public string DisplayName { get; set; }

        public override string ToString()
        {
            return DisplayName ?? Id;
        }
    }
}
