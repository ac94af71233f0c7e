namespace Daldarix.UI.Toolbar
{
	public partial class BlendToolbarViewModel
	{
		/// <summary>
		/// Fills the sample values the designer shows; no sample data is in the tree, so the
		/// collections and commands stay null.
		/// </summary>
		partial void InitializeDesignData();
	}
}
