/*
 * Stores a DateTime in two float channels. TimeYear holds the year and may be fractional.
 * TimeSubYear holds the 1-based day of the year plus the fraction of the day already elapsed.
 * GetTime rebuilds a date from both channels, using the previous value as fallback for whichever
 * is missing. FixTimeIfNecessary uses GetTime and SetTime together to give a keyframe the time of
 * day of its animation's first keyframe, with a correction for daylight saving changes.
 */
using System;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels.ChannelSetExtensions;


namespace Daldarix.Common.DataModel.DataModels.ChannelSetExtensions
{
    public static class ChannelSetExtensionTime
    {
        public const string IdTimeYear = "TimeYear";
        public const string IdTimeSubYear = "TimeSubYear";

        public static DateTime GetTime(this IAnimationKeyframeChannelData channelSet, DateTime previousValue)
        {
            // When the channel is missing, the previous value's whole year is used, so its
            // fractional part is zero.
            float timeYear = channelSet.GetFloat(IdTimeYear, previousValue.Year);

            // Example: 1 February 12:00 gives DayOfYear 32 plus 43200/86400, so the fallback is
            // 32.5. At magnitudes between 256 and 512 a float step is about 3e-5 days, roughly 2.6
            // seconds, so late-year times lose sub-second precision.
            float timeSubyear = channelSet.GetFloat(IdTimeSubYear, (float)(previousValue.DayOfYear + previousValue.TimeOfDay.TotalSeconds / 86400d));

            int yearAsInteger = (int)timeYear;
            int numberOfDays = DateTime.IsLeapYear(yearAsInteger) ? 366 : 365;
            // The modulo is done in decimal to get the fractional year; for example, 2020.5 gives
            // 0.5 × 366 = 183 days. SetTime writes only whole years, so this term is zero for
            // values it wrote.
            float subyearInDays = (float)((decimal)timeYear % 1.0m) * numberOfDays;

            int subyearInDaysAsInteger = (int)timeSubyear;
            // Trace for TimeYear 2021 and TimeSubYear 32.5: start at 1 January 2021, add 31 days
            // to reach day 32, add 0 days for the year fraction, then add 0.5 × 86400 seconds,
            // giving 1 February 12:00. The subtraction of 1 converts the 1-based day of year into
            // an offset.
            return new DateTime(yearAsInteger, 1, 1).AddDays(subyearInDaysAsInteger - 1).AddDays(subyearInDays).AddSeconds((timeSubyear - subyearInDaysAsInteger) * 86400f);
        }

        /// <summary>
        /// TimeYear is written as the whole year only, and the time of day is folded into
        /// TimeSubYear using the same formula as GetTime's fallback.
        /// </summary>
        public static void SetTime(this IAnimationKeyframeChannelData channelSet, DateTime value)
        {
            channelSet.SetChannelValue(IdTimeYear, value.Year);
            channelSet.SetChannelValue(IdTimeSubYear, (float)(value.DayOfYear + value.TimeOfDay.TotalSeconds / 86400d));
        }

        /// <summary>
        /// Does nothing unless the animation is fixed-time, has at least one keyframe, and its
        /// first keyframe carries a TimeSubYear channel. Otherwise the channel set is returned
        /// unchanged. The channel set is changed in place through SetTime.
        /// </summary>
        public static void FixTimeIfNecessary(this IKeyframedAnimationDataModel keyframedAnimation, ref IAnimationKeyframeChannelData channelSet)
        {
            if (keyframedAnimation.IsFixedTime && keyframedAnimation.AnimationKeyframes.Any())
            {
                IAnimationKeyframeDataModel firstKeyframe = keyframedAnimation.AnimationKeyframes.First();

                // Checking the absence or presence of tsubyear happens to conveniently check for with
                // / without clockface time.
                if (firstKeyframe.ChannelData.ContainsChannelData(IdTimeSubYear))
                {
                    // The time zone is looked up only after the subyear check passes, so
                    // animations without clockface time never touch TimeZoneId.
                    TimeZoneInfo timeZone = TimeZoneHelpers.FindSystemTimeZoneById(keyframedAnimation.TimeZoneId);

                    // Calculate time zone offset differences (e.g. for daylight savings that happens to
                    // get applied between the first keyframe and this one)
                    double fixedTimeOffset = 0.0;
                    // Both keyframes are read with DateTime.MinValue as fallback, so a missing
                    // channel turns into a year-1 date before the offset lookup. Zones without
                    // daylight saving keep an offset difference of zero.
                    if (timeZone.SupportsDaylightSavingTime)
                    {
                        TimeSpan firstKeyframeOffset = timeZone.GetUtcOffset(firstKeyframe.ChannelData.GetTime(DateTime.MinValue));
                        TimeSpan newKeyframeOffset = timeZone.GetUtcOffset(channelSet.GetTime(DateTime.MinValue));
                        // The difference is new offset minus first offset, in days. For example,
                        // if the first keyframe is at UTC+1 in summer and this one is at UTC+0 in
                        // winter, the result is -1/24, which moves the result one hour earlier.
                        fixedTimeOffset = (newKeyframeOffset - firstKeyframeOffset).TotalDays;
                    }

                    float timeSubyear = firstKeyframe.ChannelData.GetFloat(IdTimeSubYear, 0.0f);
                    // Only the fractional part of the first keyframe's day is kept; for example,
                    // 32.75 gives 0.75, which is 18:00.
                    float subyearInDays = (float)((decimal)timeSubyear % 1.0m);

                    DateTime time = channelSet.GetTime(DateTime.MinValue);
                    // The date comes from this keyframe, truncated to midnight. The first
                    // keyframe's time of day is then added, together with the daylight saving
                    // offset difference.
                    DateTime result = new DateTime(time.Year, time.Month, time.Day).AddDays(fixedTimeOffset).AddDays(subyearInDays);

                    channelSet.SetTime(result);
                }
            }
        }
    }
}
