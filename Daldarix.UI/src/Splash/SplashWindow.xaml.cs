namespace Daldarix.UI {

    /// <summary>
    /// The splash window shown while the application starts. Its data context is the splash
    /// window view model; the splash window controller shows, hides and closes it.
    /// </summary>
    public partial class SplashWindow : System.Windows.Window {
        public SplashWindow() {
            InitializeComponent();
        }
    }
}
