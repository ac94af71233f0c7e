/*
 * Supplies a new template that renders a FileBrowserControl for every item, whatever the item is.
 */
using Daldarix.UI.FilesAndFolders;
using System.Windows;
using System.Windows.Controls;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    public class LibraryTemplateSelector : DataTemplateSelector
    {
		/// <summary>
		/// Builds the visual tree from the type alone, so the control is created through its
		/// parameterless constructor.
		/// </summary>
		private DataTemplate CreateDataTemplate(System.Type t)
		{
			var dt = new DataTemplate();
			dt.VisualTree = new FrameworkElementFactory(t);
			return dt;
		}

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			return CreateDataTemplate(typeof(FileBrowserControl));
		}
	}
}
