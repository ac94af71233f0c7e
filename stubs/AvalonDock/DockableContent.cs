// Stand-in for AvalonDock 1.x (not served): a content shown in a dockable pane; here a plain tab item (it cannot float or hide, so it stays docked).
using System.Windows;

namespace AvalonDock
{
    public class DockableContent : ManagedContent
    {
        public DockableContentState State { get; set; } = DockableContentState.Docked;

        public Size FloatingWindowSize { get; set; }
    }
}
