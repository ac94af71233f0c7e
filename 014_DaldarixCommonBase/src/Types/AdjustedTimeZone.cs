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
    }
}
