using System;
using CefSharp;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// Relays every page navigation (its URL) to the bound object's target; a navigation to the
    /// application's own scheme (the exe name) is handled here and goes no further.
    /// </summary>
    public class CefRequestHandler : IRequestHandler
    {
        private readonly Action<object[]> _target;
        private readonly string _scheme;

        public CefRequestHandler(Action<object[]> target, string exeName)
        {
            _target = target;
            _scheme = System.IO.Path.GetFileNameWithoutExtension(exeName ?? string.Empty) + ":";
        }

        public bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
        {
            _target(new object[] { request.Url });
            return _scheme.Length > 1 && request.Url.StartsWith(_scheme, StringComparison.OrdinalIgnoreCase);
        }
    }
}
