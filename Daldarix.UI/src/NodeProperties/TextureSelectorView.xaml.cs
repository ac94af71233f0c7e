using System.Windows.Controls;

namespace Daldarix.UI.NodeProperties
{
	/// <summary>
	/// Interaction logic for TextureSelectorView.xaml
	/// </summary>
	public partial class TextureSelectorView : UserControl
	{
		/// <summary>
		/// This view never reports attaching or detaching to its view model.
		/// </summary>
		public TextureSelectorView()
		{
			InitializeComponent();
		}
	}
}
