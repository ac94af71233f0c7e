using System.Windows;
using System.Windows.Controls;
using Daldarix.Common.Interfaces.Framework;

namespace Daldarix.UI.Toolbar
{
	/// <summary>
	/// Interaction logic for UvSelectionMode.xaml
	/// </summary>
	public partial class UvSelectionMode : UserControl
	{
		public UvSelectionMode()
		{
			// Loads the XAML; UvSelectModeButton and its canvas are unset until this runs.
			InitializeComponent();
		}

	}
}
