// Stand-in for AvalonDock 1.x (not served): a panel laying its panes side by side; here a plain stack panel (no splitters).
using System.Windows.Controls;

namespace AvalonDock
{
    public class ResizingPanel : StackPanel
    {
    }
}
