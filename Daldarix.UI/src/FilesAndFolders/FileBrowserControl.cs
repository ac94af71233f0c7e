using System.Windows;
using System.Windows.Controls;

namespace Daldarix.UI.FilesAndFolders
{
    /// <summary>
    /// Browser of the local library's files; it shows the folder in CurrentFolder.
    /// </summary>
    public class FileBrowserControl : UserControl
    {
        public static readonly DependencyProperty CurrentFolderProperty = DependencyProperty.Register("CurrentFolder", typeof(object), typeof(FileBrowserControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public object CurrentFolder
        {
            get { return GetValue(CurrentFolderProperty); }
            set { SetValue(CurrentFolderProperty, value); }
        }
    }
}
