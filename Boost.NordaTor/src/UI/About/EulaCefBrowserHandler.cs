using Daldarix.Common.Interfaces.PelbeTecWrapper;

namespace Boost.NordaTor.UI.About
{
    /// <summary>
    /// The CEF callbacks of the EULA browser: the defaults, which block popups.
    /// </summary>
    public class EulaCefBrowserHandler : ACefBrowserHandler
    {
    }
}
