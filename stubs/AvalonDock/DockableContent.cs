// Stand-in for AvalonDock 1.x (not served): a content shown in a dockable pane; here a plain tab item (it cannot float or hide).
using System.Windows.Controls;

namespace AvalonDock
{
    public class DockableContent : TabItem
    {
    }
}
