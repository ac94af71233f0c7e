/*
 * Chooses tree item templates: library browser view models get the
 * FileBrowserViewModelDataTemplate resource found from the application's main window, and every
 * other item falls back to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using Daldarix.Common.Interfaces.ViewModels;

namespace Daldarix.Presentation.BasicControls.TreeView
{
    public class LibraryTreeTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is ILibraryBrowserViewModel)
            {
                return (Application.Current.MainWindow.FindResource("FileBrowserViewModelDataTemplate") as DataTemplate);
            }

            return base.SelectTemplate(item, container);
        }
    }
}
