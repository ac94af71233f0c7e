/*
 * Code-behind for the queue main window: after the XAML components are loaded, it creates a
 * QueueMainMenu and assigns it to MainMenu.
 */
#region Using Directives

using System.Windows.Controls;

using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Presentation.BasicControls;

#endregion

namespace Daldarix.Queue.UI;

/// <summary>
/// Interaction logic for QueueMainWindow.xaml
/// </summary>
public partial class QueueMainWindow
{
	#region Setup / Shutdown

	public QueueMainWindow()
	{
		InitializeComponent();

		MainMenu = new QueueMainMenu();
	}

	#endregion
}
