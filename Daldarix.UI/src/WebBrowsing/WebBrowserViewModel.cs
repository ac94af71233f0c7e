using System.Reflection;

namespace Daldarix.UI.WebBrowsing
{
    /// <summary>
    /// The data context of a web browser document; the web browser controller drives the page
    /// through the control itself.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class WebBrowserViewModel
    {
    }
}
