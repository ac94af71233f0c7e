using System;
using System.IO;
using System.Windows;

namespace Boost.NordaTor.UI.About
{
    /// <summary>
    /// Shows the EULA page beside the program, in the CEF browser when the CEF plug-in is there,
    /// else in the legacy web browser.
    /// </summary>
    public partial class EULAWindow : Window
    {
        public EULAWindow()
        {
            InitializeComponent();
            EulaLegacyWebBrowser.Source = EulaSource;
        }

        public Uri EulaSource { get; } = new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "eula.htm"));
    }
}
