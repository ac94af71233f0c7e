using System.Windows.Controls;

namespace Daldarix.UI.Resources
{
    /// <summary>
    /// Menu of a library browser's menu button.
    /// </summary>
    public class FileBrowserContextMenu : ContextMenu
    {
    }
}
