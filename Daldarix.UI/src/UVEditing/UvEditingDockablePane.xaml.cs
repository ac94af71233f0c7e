/*
 * Exposes the pane's AvalonDock DockableContent and its TabControl, both declared in XAML, to
 * outside code through read-only properties.
 */
using AvalonDock;
using Daldarix.UI.MeshRefinement;

namespace Daldarix.UI.UVEditing
{
    public partial class UvEditingDockablePane
    {
        public UvEditingDockablePane()
        {
            InitializeComponent();
        }

        public DockableContent Content
        {
            get { return UvEditorPalettePanel; }
        }

        public System.Windows.Controls.TabControl MainTabControl
        {
            get { return TabControl; }
        }
    }
}
