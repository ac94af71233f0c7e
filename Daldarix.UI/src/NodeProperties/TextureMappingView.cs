using System.Windows.Controls;

namespace Daldarix.UI.NodeProperties
{
	/// <summary>
	/// Editor of a material's texture mapping; its data context is the texture mapping view model.
	/// </summary>
	public class TextureMappingView : UserControl
	{
	}
}
