#region Using Directives

using System.Windows;

using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Presentation.BasicControls;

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
		// Settings are copied only when the DataContext is an OptionsViewModel. Otherwise OK just
		// closes.
		DialogResult = true;
		if (DataContext is OptionsViewModel viewModel)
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
		if (DataContext is OptionsViewModel viewModel)
		{
			viewModel.CopyViewModelToDataModel();
		}
	}
}
