// Stand-in for AvalonDock 1.x (not served): a pane in a floating window; nothing floats here.
namespace AvalonDock
{
    public class FloatingDockablePane : DockablePane
    {
        public DockableFloatingWindow FloatingWindow { get; set; }
    }
}
