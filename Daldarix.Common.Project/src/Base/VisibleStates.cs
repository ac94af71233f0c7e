namespace Daldarix.Common.Project.Base
{
	/// <summary>Represents the state of parts that can be shown or hidden.</summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum VisibleStates
    {
		/// <summary>The part's visibility has not been set.</summary>
        None,

		/// <summary>The part is marked as visible.</summary>
        Visible,

		/// <summary>The part is marked as invisible.</summary>
        Invisible,

		/// <summary>
		/// If the user wants to see a list of parts, but there is a mix of visible and invisible parts, the part is indeterminate.
		/// </summary>
        Indeterminate,
    }
}
