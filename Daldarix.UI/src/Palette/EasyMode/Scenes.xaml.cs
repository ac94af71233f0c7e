/*
 * Hosts the scenes palette, which has a local file browser and a web browser, and points one
 * shared set of toolbar controls at whichever browser the user switches to. Each toggle handler
 * copies the chosen browser's data context onto the menu button, navigate-up button, search button
 * and search box, so their bindings act on that source.
 */
using System.Windows;
using System.Windows.Data;
using Daldarix.UI.FilesAndFolders;

namespace Daldarix.UI.Palette.EasyMode
{
    public partial class Scenes : PaletteBase
    {
        public PaletteView PaletteView
        {
            get
            {
                return scenePaletteView;
            }
        }

        public Scenes()
        {
            InitializeComponent();
            Construct(MyGrid, string.Empty, "EasyModeEnvironmentsWindow");
            VisibilityPropertyName = "ShowScenes";
            // The local browser follows its data context's CurrentFolder, while the web browser
            // follows SelectedFolder.
            fileBrowserControlScenes.SetBinding(FileBrowserControl.CurrentFolderProperty, new Binding("CurrentFolder"));
            webBrowserControlScenes.SetBinding(WebFileBrowserControl.CurrentFolderProperty, new Binding("SelectedFolder"));
        }

        private void LocalToggleButton_OnClick(object sender, RoutedEventArgs e)
        {
            scenesMenuButton.DataContext = fileBrowserControlScenes.DataContext;
            NavigateUp.DataContext = fileBrowserControlScenes.DataContext;
            LibrarySearchButton.DataContext = fileBrowserControlScenes.DataContext;
            ((FrameworkElement)LibrarySearchTextBox).DataContext = fileBrowserControlScenes.DataContext;
        }

        private void CloudToggleButton_OnClick(object sender, RoutedEventArgs e)
        {
            scenesMenuButton.DataContext = webBrowserControlScenes.DataContext;
            NavigateUp.DataContext = webBrowserControlScenes.DataContext;
            LibrarySearchButton.DataContext = webBrowserControlScenes.DataContext;
            ((FrameworkElement)LibrarySearchTextBox).DataContext = webBrowserControlScenes.DataContext;
        }
    }
}
