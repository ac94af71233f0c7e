// Stand-in for AvalonDock 1.x (not served): a pane of dockable contents; here a plain tab control (no docking or auto-hide).
using System.Windows.Controls;

namespace AvalonDock
{
    public class DockablePane : TabControl
    {
    }
}
