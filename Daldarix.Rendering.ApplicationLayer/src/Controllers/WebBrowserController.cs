/*
 * Attaches back, forward, reload and navigate-to command bindings to a web browser view and serves
 * them from the view's browser and address bar. Every query and execute handler sets Handled, so
 * the command goes no further up the tree. Navigate lets other code send the browser to a URI
 * directly.
 */
using System;
using System.Windows.Input;
using Daldarix.UI.Commands;
using Daldarix.UI.WebBrowsing;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
	public class WebBrowserController
	{
		private readonly WebBrowserControl view;
		private readonly WebBrowserViewModel viewModel;

		public WebBrowserController(WebBrowserControl view, WebBrowserViewModel viewModel)
		{
			this.view = view;
			this.viewModel = viewModel;

			// Set before the bindings are added so the view already has its view model when
			// commands are first queried.
			view.DataContext = viewModel;

			SetupBindings();
		}

		public void Navigate(Uri uri)
		{
			view.WebBrowser.Navigate(uri);
		}		

		#region Component Control

		private void SetupBindings()
		{
			view.CommandBindings.Add(new CommandBinding(MainCommands.NavigateBack, HandleNavigateBack, QueryNavigateBack));
			view.CommandBindings.Add(new CommandBinding(MainCommands.NavigateForward, HandleNavigateForward, QueryNavigateForward));
			view.CommandBindings.Add(new CommandBinding(MainCommands.Reload, HandleReload, QueryReload));
			view.CommandBindings.Add(new CommandBinding(MainCommands.NavigateTo, HandleNavigateTo, QueryNavigateTo));
		}

		private void QueryNavigateBack(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			// Back and forward stay enabled only while the browser has history in that direction.
			e.CanExecute = view.WebBrowser.CanGoBack;
		}

		private void HandleNavigateBack(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;
			view.WebBrowser.GoBack();
		}

		private void QueryNavigateForward(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			e.CanExecute = view.WebBrowser.CanGoForward;
		}

		private void HandleNavigateForward(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;
			view.WebBrowser.GoForward();
		}

		private void QueryReload(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			// Reload is always available, even before any page has loaded.
			e.CanExecute = true;
		}

		private void HandleReload(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;
			view.WebBrowser.Refresh();
		}
		
		private void QueryNavigateTo(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;

			// An empty address bar disables navigate-to, so the button stays off until text is
			// typed.
			if (string.IsNullOrEmpty(view.AddressBar.Text))
			{
				e.CanExecute = false;
				return;
			}

			e.CanExecute = true;
		}

		private void HandleNavigateTo(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;

			// Checked again because a command can be executed without a prior CanExecute query.
			if (string.IsNullOrEmpty(view.AddressBar.Text)) return;

			try
			{
				// Text that is not an absolute URI, such as a bare host name without a scheme,
				// makes the Uri constructor throw; the empty catch means nothing is navigated.
				view.WebBrowser.Navigate(new Uri(view.AddressBar.Text));
			}
			catch (Exception)
			{
 			}
		}

		#endregion Component Control
	}
}
