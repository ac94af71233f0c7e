using System.Windows.Controls;

namespace Daldarix.UI.NodeProperties
{
	/// <summary>
	/// One texture of a material's texture bank; its data context is the texture view model.
	/// </summary>
	public class TextureNodeView : UserControl
	{
	}
}
