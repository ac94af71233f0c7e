using System.Windows.Controls;

namespace Daldarix.UI.FilesAndFolders
{
    /// <summary>
    /// Browser of the current project's files, shown on the palette's project tab.
    /// </summary>
    public class ProjectFileSystemBrowser : UserControl
    {
    }
}
