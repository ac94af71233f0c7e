using System.Windows;
using System.Windows.Controls;

namespace Daldarix.UI.FilesAndFolders
{
    /// <summary>
    /// Icon view of a library folder; SourceDataContext is the library view model it shows.
    /// </summary>
    public class FilteredFolderBrowserControl : UserControl
    {
        public static readonly DependencyProperty SourceDataContextProperty = DependencyProperty.Register("SourceDataContext", typeof(object), typeof(FilteredFolderBrowserControl), new PropertyMetadata(null));

        public object SourceDataContext
        {
            get { return GetValue(SourceDataContextProperty); }
            set { SetValue(SourceDataContextProperty, value); }
        }
    }
}
