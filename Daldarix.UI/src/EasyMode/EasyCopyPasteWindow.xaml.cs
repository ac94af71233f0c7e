namespace Daldarix.UI {

    /// <summary>
    /// Picks which sections of a copied node's settings are pasted, over the easy copy-paste view
    /// model; Paste closes it with a true result.
    /// </summary>
    public partial class EasyCopyPasteWindow : Daldarix.Presentation.BasicControls.WindowBase {
        public EasyCopyPasteWindow() {
            InitializeComponent();
        }

        private void pasteButton_Clicked(object sender, System.Windows.RoutedEventArgs args) {
            DialogResult = true;
        }
    }
}
