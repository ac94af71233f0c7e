/*
 * Easy-mode materials palette that hosts a local file browser and a web browser. A shared menu,
 * navigate-up button and search controls are pointed at whichever browser the user picks with the
 * toggle buttons.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Daldarix.Presentation.BasicControls.ContextMenuButton;
using Daldarix.UI.FilesAndFolders;

namespace Daldarix.UI.Palette.EasyMode
{
    /// <summary>
    /// Interaction logic for Materials.xaml
    /// </summary>
    public partial class Materials : PaletteBase
    {
        public PaletteView PaletteView => materialsPaletteView;

        public Materials()
        {
            InitializeComponent();
            Construct(MyGrid, string.Empty, "EasyModeMaterialsWindow");
            VisibilityPropertyName = "ShowMaterials";

            // Neither binding sets a Source, so each resolves against that browser control's own
            // DataContext: the local browser follows CurrentFolder, and the web browser follows
            // SelectedFolder.
            fileBrowserControl.SetBinding(FileBrowserControl.CurrentFolderProperty, new Binding("CurrentFolder"));
            webBrowserControl.SetBinding(WebFileBrowserControl.CurrentFolderProperty, new Binding("SelectedFolder"));
        }
        private void OnDragResize(object sender, DragDeltaEventArgs e)
        {

        }
        private void CloudToggleButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Giving these four controls the active browser's DataContext lets one set of toolbar
            // controls drive either browser. Until a toggle is clicked, they keep their inherited
            // DataContext.
            materialsMenu.DataContext = webBrowserControl.DataContext;
            NavigateUp.DataContext = webBrowserControl.DataContext;
            LibrarySearchButton.DataContext = webBrowserControl.DataContext;
            LibrarySearchTextBox.DataContext = webBrowserControl.DataContext;
        }
        private void LocalToggleButton_OnClick(object sender, RoutedEventArgs e)
        {
            materialsMenu.DataContext = fileBrowserControl.DataContext;

            NavigateUp.DataContext = fileBrowserControl.DataContext;
            LibrarySearchButton.DataContext = fileBrowserControl.DataContext;
            LibrarySearchTextBox.DataContext = fileBrowserControl.DataContext;
        }
    }
}
