namespace Daldarix.UI.Configuration {

    /// <summary>
    /// The first-run window: picks the parent folder of the content folder. Its data context is the
    /// first-run view model; the first-run controller binds the Browse and Continue commands and
    /// closes it.
    /// </summary>
    public partial class FirstRunWindow : Daldarix.Presentation.BasicControls.WindowBase {
        public FirstRunWindow() {
            InitializeComponent();
        }
    }
}
