using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// Looks time zones up by id and guesses one for a place on the earth.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public static class TimeZoneHelpers
    {
        /// <summary>
        /// The system zone of that id; an id the system does not know (a Windows id on a system
        /// with IANA ids) gives a zone of that id with no offset, so the id is kept.
        /// </summary>
        public static TimeZoneInfo FindSystemTimeZoneById(string id)
        {
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(id);
            }
            catch (TimeZoneNotFoundException)
            {
                return TimeZoneInfo.CreateCustomTimeZone(id, TimeSpan.Zero, id, id);
            }
        }

        /// <summary>
        /// The id of the first system zone whose offset at that time is the solar offset of the
        /// longitude (15 degrees an hour, rounded); UTC when none has it.
        /// </summary>
        public static string GuessTimeZoneId(LatitudeLongitude location, DateTime time)
        {
            return GuessTimeZoneId(Math.Round(location.Longitude / 15.0), time);
        }

        /// <summary>
        /// The id of the first system zone whose offset at that time is utcOffset hours; UTC when
        /// none has it.
        /// </summary>
        public static string GuessTimeZoneId(double utcOffset, DateTime time)
        {
            TimeSpan offset = TimeSpan.FromHours(utcOffset);
            TimeZoneInfo zone = TimeZoneInfo.GetSystemTimeZones().FirstOrDefault(z => z.GetUtcOffset(time) == offset);
            return (zone ?? TimeZoneInfo.Utc).Id;
        }

        /// <summary>
        /// Fills zones with every system zone as it stands on that date (its offset and standard or
        /// daylight name then), ordered by that offset.
        /// </summary>
        public static void AdjustTimeZones(ObservableCollection<AdjustedTimeZone> zones, DateTime date)
        {
            zones.Clear();
            foreach (TimeZoneInfo zone in TimeZoneInfo.GetSystemTimeZones().OrderBy(z => z.GetUtcOffset(date)).ThenBy(z => z.Id))
            {
                TimeSpan offset = zone.GetUtcOffset(date);
                string name = zone.IsDaylightSavingTime(date) ? zone.DaylightName : zone.StandardName;
                zones.Add(new AdjustedTimeZone
                {
                    Id = zone.Id,
                    DisplayName = string.Format("(UTC{0}{1:hh\\:mm}) {2}", offset < TimeSpan.Zero ? "-" : "+", offset, name)
                });
            }
        }
    }
}
