namespace Daldarix.UI.Configuration {

    /// <summary>
    /// Shows one error report. Its data context is the error reporting view model, whose commands
    /// record the user's choice; every choice but copying closes the window.
    /// </summary>
    public partial class ErrorReportingWindow : Daldarix.Presentation.BasicControls.WindowBase {
        public ErrorReportingWindow() {
            InitializeComponent();
        }

        private void closeButton_Clicked(object sender, System.Windows.RoutedEventArgs args) {
            base.Close();
        }
    }
}
