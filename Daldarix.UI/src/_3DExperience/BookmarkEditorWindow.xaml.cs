using Daldarix.Presentation.BasicControls;
using System.Windows;
using System.Windows.Controls;

namespace Daldarix.UI._3DExperience
{
    /// <summary>
    /// Hosts the platform's bookmark app, which the opener puts in MainGrid; Apply closes it with a
    /// true result once the opener has enabled it.
    /// </summary>
    public partial class BookmarkEditorWindow : WindowBase
    {
        public BookmarkEditorWindow()
        {
            InitializeComponent();
        }

        public Grid MainGrid => BrowserGrid;

        public Button ApplyButton => Apply;

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
