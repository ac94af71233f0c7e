/*
 * Disposable application object initialized from ICefSettings. It hands out browsers and the
 * cookie manager, and links each browser to an ICefBrowserHandler through matching register and
 * unregister calls.
 */
using System;

namespace Daldarix.Common.Interfaces.PelbeTecWrapper
{
    public interface ICefApplication : IDisposable
    {
        void Initialize(ICefSettings settings);

        bool IsInitialized { get; }

        ICefBrowser GetBrowser();

        void RegisterBrowserCallback(ICefBrowser browser, ICefBrowserHandler handler);

        void UnRegisterBrowserCallback(ICefBrowser browser, ICefBrowserHandler handler);

        ICefCookieManager GetCookieManager();
    }
}
