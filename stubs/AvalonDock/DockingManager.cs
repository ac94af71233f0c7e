// Stand-in for AvalonDock 1.x (not served): the docking manager that hosts the panes of a window; here a plain content host (no docking, floating or layout saving).
using System.Windows.Controls;

namespace AvalonDock
{
    public class DockingManager : ContentControl
    {
    }
}
