// Stand-in for AvalonDock 1.x (not served): the window of a floated pane; nothing floats here, so none is ever made.
using System.Windows;

namespace AvalonDock
{
    public class DockableFloatingWindow : Window
    {
    }
}
