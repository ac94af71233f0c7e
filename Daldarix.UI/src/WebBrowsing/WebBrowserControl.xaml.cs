using System.Reflection;
using System.Windows.Controls;

namespace Daldarix.UI.WebBrowsing
{
    /// <summary>
    /// A web page with an address bar; the web browser controller binds the navigation commands.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public partial class WebBrowserControl
    {
        public WebBrowserControl()
        {
            InitializeComponent();
            webBrowser.Navigated += (sender, e) => addressBar.Text = e.Uri?.ToString();
        }

        public WebBrowser WebBrowser
        {
            get { return webBrowser; }
        }

        public TextBox AddressBar
        {
            get { return addressBar; }
        }
    }
}
