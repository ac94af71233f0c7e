/*
 * Judges a RequirementEntry as Pass or Fail by reading both values as Version, Int32 or Boolean.
 * Values of the wrong type, or conversions that throw, give Fail.
 */
using System;

namespace Daldarix.Common.Base.Diagnostics
{
	public static class RequirementChecker
	{
		public static CapabilityLevel CheckVersion(RequirementEntry entry)
		{
			var current = entry?.CurrentValue as Version;
			if (current != null)
			{
				var required = entry.RequiredValue as Version;
				if (required != null)
				{
					if (current.CompareTo(required) < 0)
						return CapabilityLevel.Fail;
					else
						return CapabilityLevel.Pass;
				}
			}
			return CapabilityLevel.Fail;
		}

		public static CapabilityLevel CheckInt32(RequirementEntry entry)
		{
			try
			{
				// Convert parses strings and rounds doubles, so "12020" against 12020 passes, and
				// 3999.6 against 4000 passes too.
				return Convert.ToInt32(entry.CurrentValue) >= Convert.ToInt32(entry.RequiredValue) ? CapabilityLevel.Pass : CapabilityLevel.Fail;
			}
			catch (Exception)
			{
			}
			return CapabilityLevel.Fail;
		}

		public static CapabilityLevel CheckBoolean(RequirementEntry entry)
		{
			try
			{
				return Convert.ToBoolean(entry.CurrentValue) == Convert.ToBoolean(entry.RequiredValue) ? CapabilityLevel.Pass : CapabilityLevel.Fail;
			}
			catch (Exception)
			{
			}
			return CapabilityLevel.Fail;
		}
	}
}
