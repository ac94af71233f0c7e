/*
 * Code-behind for the render job edit dialog: Save sets DialogResult to true and Cancel sets it to
 * false, then both close the window. No data is copied here.
 */
#region Using Directives

using System.Windows;

using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Presentation.BasicControls;

#endregion

namespace Daldarix.Queue.UI;

/// <summary>
/// Interaction logic for RenderJobEditWindow.xaml
/// </summary>
public partial class RenderJobEditWindow
{
	public RenderJobEditWindow()
	{
		InitializeComponent();
	}

	private void SaveClick(object sender, RoutedEventArgs e)
	{
		DialogResult = true;
		Close();
	}

	private void CancelClick(object sender, RoutedEventArgs e)
	{
		DialogResult = false;
		Close();
	}
}
