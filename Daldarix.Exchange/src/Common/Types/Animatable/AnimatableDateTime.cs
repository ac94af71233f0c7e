/*
 * Combines two animatable floats into a calendar date. Year gives the year, truncated to an
 * integer, and TimeSubYear gives a 1-based day of the year that may include a fractional day. Both
 * the default date and the date at a given time of a named animation set are built the same way.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Daldarix.Exchange.Common.Types.Animatable
{
	[DataContract]
	public class AnimatableDateTime
	{
		[DataMember]
		public AnimatableFloat Year { get; set; }

		[DataMember]
		public AnimatableFloat TimeSubYear { get; set; }

		public AnimatableDateTime()
		{
			Year = new AnimatableFloat();
			TimeSubYear = new AnimatableFloat();
		}

		public DateTime GetDefaultDateTime()
		{
			DateTime dateTime = new DateTime((int)Year.DefaultValue, 1, 1);
			// Day 1 is 1 January, and values below 1 clamp to it. Example: Year 2020 with
			// TimeSubYear 32.5 gives 1 February 2020 at 12:00.
			dateTime = dateTime.AddDays(Math.Max(0f, TimeSubYear.DefaultValue - 1f));
			return dateTime;
		}

		public DateTime GetDateTimeAt(string animationSetName, float time)
		{
			// Each component takes the key whose Time is closest to time, with no interpolation;
			// LINQ First throws on an empty key set.
			int year = (int)Year.AnimationSetNameToAnimationCurveDataDictionary[animationSetName].Keys.OrderBy((k) => Math.Abs(time - k.Time)).First().Value;
			float dayOfYear = TimeSubYear.AnimationSetNameToAnimationCurveDataDictionary[animationSetName].Keys.OrderBy((k) => Math.Abs(time - k.Time)).First().Value;
			DateTime dateTime = new DateTime(year, 1, 1);
			dateTime = dateTime.AddDays(Math.Max(0f, dayOfYear - 1f));
			return dateTime;
		}

		public bool HasAnimationData()
		{
			return Year.ContainsAnimationData || TimeSubYear.ContainsAnimationData;
		}

		public override bool Equals(object obj)
		{
			AnimatableDateTime animatableDateTime = obj as AnimatableDateTime;
			if (animatableDateTime != null)
			{
				return Year.Equals(animatableDateTime.Year) && TimeSubYear.Equals(animatableDateTime.TimeSubYear);
			}
			return false;
		}

		public override int GetHashCode()
		{
			return Year.GetHashCode() ^ TimeSubYear.GetHashCode();
		}

		public override string ToString()
		{
			return GetDefaultDateTime().ToString() + (HasAnimationData() ? "(Animated)" : "");
		}
	}
}
