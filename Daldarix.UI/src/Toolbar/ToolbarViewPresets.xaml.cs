/*
 * Code-behind for a user control whose only step is to build its XAML-declared layout when the
 * constructor runs.
 */
using System.Windows;
using System.Windows.Controls;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Presentation.BasicControls;

namespace Daldarix.UI.Toolbar
{
	/// <summary>
	/// Interaction logic for ToolbarViewPresets.xaml
	/// </summary>
	public partial class ToolbarViewPresets : UserControl
	{
		public ToolbarViewPresets()
		{
			InitializeComponent();
		}
	}
}
