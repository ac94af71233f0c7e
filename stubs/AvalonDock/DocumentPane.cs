// Stand-in for AvalonDock 1.x (not served): a pane of document tabs; here a plain tab control.
using System.Windows.Controls;

namespace AvalonDock
{
    public class DocumentPane : TabControl
    {
    }
}
