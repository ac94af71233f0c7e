/*
 * Owns one browser obtained from a shared ICefApplication. On construction it first initializes
 * that application if it is not yet initialized, building settings from the UI culture, an
 * optional debug port environment variable and a temp cache folder. It then takes a browser,
 * subscribes to its relayed messages and navigates to the start address. Messages are re-raised
 * through RelayMessage, script arrays run one by one, and Dispose releases the browser.
 */
using System;
using Daldarix.Common.Base.Diagnostics;
using System.Threading;

namespace Daldarix.Common.Interfaces.PelbeTecWrapper
{
    public class CefBrowserManager : IDisposable
    {
        private readonly string _startAddress;
        private readonly ICefApplication _cefApplication;
        private ICefBrowser _browser;
        private bool _disposed;

        public event EventHandler<Base.Events.RelayedMessageEventArgs> RelayMessage;

        public CefBrowserManager(string address, ICefApplication cefApplication)
        {
            _cefApplication = cefApplication;

            // Initialization runs only when the application reports it is not initialized, so
            // later managers sharing it keep the first settings.
            if (!_cefApplication.IsInitialized)
            {
                var locale = Thread.CurrentThread.CurrentUICulture.Name;
                var debugPort = 0;
                try
                {
                    // A missing or non-numeric variable makes TryParse set debugPort to 0, and any
                    // exception while reading it also leaves 0.
                    int.TryParse(Environment.GetEnvironmentVariable("SWV_CEF_DEBUGPORT"), out debugPort);
                }
                // ReSharper disable once EmptyGeneralCatchClause
                catch (Exception) { }
                Log.Info("CEF Debugging at port: {0}", debugPort);

                // Appends " 3DX/" and the platform major version to the user agent product.
                var userAgentProduct = " 3DX/" + ProductVersionUtil.PlatformVersionMajor;
                var path = global::System.IO.Path.GetTempPath();
                // If the temp path is empty, the local application data folder is used instead;
                // the cache goes in a "swcefcache" subfolder.
                var cachePath = global::System.IO.Path.Combine(string.IsNullOrEmpty(path) ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) : path, "swcefcache");
                _cefApplication.Initialize(new CefSettings()
                {
                    LogSeverity = 99,
                    Locale = locale,
                    AcceptLanguageList = locale,
                    UserAgentProduct = userAgentProduct,
                    RemoteDebuggingPort = debugPort,
                    CachePath = cachePath
                });
            }

            // Must be assigned before Browser is set, because the Browser setter navigates to
            // _startAddress.
            _startAddress = address;
            Browser = _cefApplication.GetBrowser();
        }

        public ICefBrowser Browser
        {
            get { return _browser; }
            // Unsubscribes from the previous browser, subscribes to the new one, then runs
            // InitializeBrowser. Assigning null only unsubscribes.
            private set
            {
                if (_browser != null)
                {
                    _browser.RelayMessage -= RelayedMessage;
                }
                _browser = value;
                if (_browser != null)
                {
                    _browser.RelayMessage += RelayedMessage;
                }
                InitializeBrowser();
            }
        }

        /// <summary>
        /// Enables user popups and loads the start address if one was given. It does nothing when
        /// there is no browser.
        /// </summary>
        private void InitializeBrowser()
        {
            if (Browser == null) return;

            Browser.PopupUserBrowser = true;
            if (!string.IsNullOrEmpty(_startAddress))
            {
                Browser.Url = _startAddress;
            }
        }

        /// <summary>
        /// Runs the scripts in array order; the array and the browser must not be null.
        /// </summary>
        public void ExecuteScript(string[] scripts)
        {
            foreach (var script in scripts)
            {
                Browser.ExecuteJavaScript(script);
            }
        }

        /// <summary>
        /// Same ordering and preconditions as ExecuteScript, using the PelbeTec script entry point.
        /// </summary>
        public void ExecutePelbeTecScript(string[] scripts)
        {
            foreach (var script in scripts)
            {
                Browser.ExecutePelbeTecJavaScript(script);
            }
        }

        public void Load(string url)
        {
            Browser.Url = url;
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);    
        }
        
        /// <summary>
        /// The _disposed flag makes repeated calls do nothing. The browser is disposed first, then
        /// setting null through the property removes the RelayMessage subscription.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;

            if (disposing)
            {
                Browser.Dispose();
                Browser = null;
            }

            _disposed = true;
        }

        #endregion

        /// <summary>
        /// Forwards the browser's message with its original sender; nothing happens when
        /// RelayMessage has no subscribers.
        /// </summary>
        public void RelayedMessage(object sender, Base.Events.RelayedMessageEventArgs e)
        {
            if (RelayMessage != null)
                RelayMessage(sender, e);
        }
    }
}
