using System.Windows;
using System.Windows.Controls;
using Daldarix.Presentation.BasicControls;

namespace PowerByConnector.UI
{
    /// <summary>
    /// Saves a project to the platform: name, revision, comment and bookmarks, over the platform
    /// save view model; Save closes it with a true result.
    /// </summary>
    public partial class PlatformSaveWindow : WindowBase
    {
        public PlatformSaveWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The button that adds bookmarks; the platform manager handles its clicks.
        /// </summary>
        public Button BookmarkButton => bookmarkButton;

        private void saveButton_Clicked(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
