using System.Windows;

namespace Boost.NordaTor.UI.About
{
    /// <summary>
    /// The About dialog: product title, version, serial number, expiry and copyright, with links to
    /// the EULA, the legal notices and the web site.
    /// </summary>
    public partial class AboutBoostWindow : Window
    {
        public AboutBoostWindow()
        {
            InitializeComponent();
        }
    }
}
