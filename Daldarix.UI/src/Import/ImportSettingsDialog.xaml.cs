namespace Daldarix.UI.Import {

    /// <summary>
    /// Shows the settings of an import, bound to the import settings view model that is its data
    /// context; OK goes on with the import, Cancel drops it.
    /// </summary>
    public partial class ImportSettingsDialog : Daldarix.Presentation.BasicControls.WindowBase, Daldarix.Common.DataModel.ViewModels.IImportSettingsDialog {
        public ImportSettingsDialog() {
            InitializeComponent();
        }

        private void okButton_Clicked(object sender, System.Windows.RoutedEventArgs args) {
            DialogResult = true;
        }
    }
}
