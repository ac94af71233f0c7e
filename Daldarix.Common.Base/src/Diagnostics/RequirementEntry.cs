namespace Daldarix.Common.Base.Diagnostics
{
	/// <summary>
	/// One row of a requirement check: what is required, what the machine has, and both as text
	/// for display. RequirementChecker compares the two values.
	/// </summary>
	public class RequirementEntry
	{
		public RequirementType Type { get; set; }

		public string Name { get; set; }

		public object RequiredValue { get; set; }

		public string RequiredValueStr { get; set; }

		public object CurrentValue { get; set; }

		public string CurrentValueStr { get; set; }

		/// <summary>
		/// Shown to the user but not counted as a failed requirement.
		/// </summary>
		public bool ForInfoOnly { get; set; }
	}
}
