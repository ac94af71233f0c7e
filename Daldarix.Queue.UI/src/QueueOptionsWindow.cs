#region Using Directives

using System.Windows;

using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Presentation.BasicControls;
using Daldarix.Queue.UI.ViewModels;

#endregion

namespace Daldarix.Queue.UI;

/// <summary>
/// Interaction logic for QueueOptionsWindow.xaml
/// </summary>
public partial class QueueOptionsWindow
{
	public QueueOptionsWindow()
	{
		InitializeComponent();
	}

	private void okButton_Click(object sender, RoutedEventArgs e)
	{
		// Settings are copied only when the DataContext is a QueueOptionsViewModel. Otherwise OK just
		// closes.
		DialogResult = true;
		if (DataContext is QueueOptionsViewModel viewModel)
		{
			viewModel.CopyViewModelToDataModel();
		}

		Close();
	}

	private void cancelButton_Click(object sender, RoutedEventArgs e)
	{
		DialogResult = false;
		Close();
	}

	private void applyButton_Click(object sender, RoutedEventArgs e)
	{
		if (DataContext is QueueOptionsViewModel viewModel)
		{
			viewModel.CopyViewModelToDataModel();
		}
	}
}
