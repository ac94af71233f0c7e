// Stand-in for AvalonDock 1.x (not served): where a dockable content is shown.
namespace AvalonDock
{
    public enum DockableContentState
    {
        None,
        Docked,
        FloatingWindow,
        Hidden
    }
}
