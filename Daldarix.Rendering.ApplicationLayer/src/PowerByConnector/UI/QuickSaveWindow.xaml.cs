using System.Windows;
using Daldarix.Presentation.BasicControls;

namespace PowerByConnector.UI
{
    /// <summary>
    /// Names a new project on its first save to the platform, over the platform save view model;
    /// Save closes it with a true result.
    /// </summary>
    public partial class QuickSaveWindow : WindowBase
    {
        public QuickSaveWindow()
        {
            InitializeComponent();
        }

        private void saveButton_Clicked(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
