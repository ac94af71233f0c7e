#region Using Directives

using System.Windows;
using System.Windows.Controls;

using Daldarix.Rendering.ApplicationLayer.ViewModels;

#endregion

namespace Daldarix.Queue.UI;

/// <summary>
/// The main menu for the queue application.
/// </summary>
public partial class QueueMainMenu
{
	public QueueMainMenu()
	{
		// The menu items are declared in the XAML. None are added in code.
		InitializeComponent();
	}
}
