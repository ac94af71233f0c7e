/*
 * Hosts a Chromium browser and carries strings both ways between page JavaScript and .NET. The
 * constructor sets up CEF for the process on first use, from the UI culture, a user agent string
 * and an optional remote debugging port. It then creates the browser, and the Browser setter
 * registers this instance as the page object "pelbetec". Page calls to sendString are caught by
 * the interceptor and raised as RelayMessage events. ExecuteScript runs the other way, handing
 * each string to the page's receivedString. Context menus are emptied, and downloads go through a
 * save dialog.
 */
using System;
using System.Text;
using System.Threading;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Events;
using CefSharp;
using CefSharp.ModelBinding;
using CefSharp.Wpf;

namespace Daldarix.Rendering.ApplicationLayer
{
    public class BoundObject : IDisposable
    {
        private const string _BOUND_OBJECT_NAME_ = "pelbetec";

        private IWebBrowser _browser;

        public event EventHandler<RelayedMessageEventArgs> RelayMessage;

        public BoundObject(string address, string exeName)
        {
            // CEF is set up only once per process, so a later instance skips this block and keeps
            // the first instance's settings.
            bool isCefInitialized = Cef.IsInitialized;
            if (!isCefInitialized)
            {
                string localeName = Thread.CurrentThread.CurrentUICulture.Name;

                int debugPort = 0;
                try
                {
                    // A missing or non-numeric SWV_CEF_DEBUGPORT leaves the port at 0; a value
                    // such as "9222" gives port 9222.
                    debugPort = Int32.TryParse(Environment.GetEnvironmentVariable("SWV_CEF_DEBUGPORT"), out debugPort) ? debugPort : 0;
                }
                catch (Exception e)
                {
                    // ignored
                }
                Log.Info( "CEF Debugging at port: {0}", debugPort);

                // The result has the form "Chrome/<Chromium version> 3DX/<platform major
                // version>".
                string userAgent = "Chrome/" + Cef.ChromiumVersion + " 3DX/" + ProductVersionUtil.PlatformVersionMajor;

                // Locale and Accept-Language both follow the UI culture name, for example "de-DE".
                // Locale files are looked up in the application's base directory, and CEF logging
                // is turned off.
                var settings = new CefSettings() { LogSeverity = LogSeverity.Disable, Locale = localeName, AcceptLanguageList = localeName, LocalesDirPath = AppDomain.CurrentDomain.BaseDirectory, UserAgentProduct = userAgent, RemoteDebuggingPort = debugPort };
                Cef.Initialize(settings);
            }

            // Assigning Browser runs InitializeBrowser, so the JavaScript binding exists before
            // any page script can call it. The request handler is also given GotString.
            Browser = new ChromiumWebBrowser(address) { RequestHandler  = new CefRequestHandler(GotString, exeName), DownloadHandler = new CefDownloadHandler(), MenuHandler = new CefContextMenuHandler() };
        }

        /// <summary>
        /// The URL that LoadConnectPage opens; it stays null until a caller sets it.
        /// </summary>
        public string ConnectPage { get; set; }

        public IWebBrowser Browser
        {
            get
            {
                return _browser;
            }
            // The setter registers the JavaScript object, so it should be assigned once per
            // browser; the constructor is its only caller.
            private set
            {
                _browser = value;
                InitializeBrowser();
            }
        }

        private void InitializeBrowser()
        {
            // This sets the JavaScript binding back to the legacy mode from CefSharp4.
            // The new method binding does not support function with optional parameters which is not
            // compatible with the structure of our Javascript.
            // Specifically in UDW, this is because the compat logic is in C# but the view layer still
            // needs to be in JS for extensibility.
            this.Browser.JavascriptObjectRepository.Settings.LegacyBindingEnabled = true;

            // Registered under "pelbetec", which must match the object name used in ExecuteScript's
            // generated script.
            this.Browser.JavascriptObjectRepository.Register(_BOUND_OBJECT_NAME_, this, true, new BindingOptions
            {
                MethodInterceptor = new CefMethodInterceptor(GotString)
            });
        }

        /// <summary>
        /// Every element has ToString called on it, so each parameter passed from the page must be
        /// non-null. A call with no arguments raises the event with an empty array.
        /// </summary>
        private void GotString(object[] parameters)
        {
            RelayMessage?.Invoke(this, new RelayedMessageEventArgs(Array.ConvertAll(parameters, x => x.ToString())));
        }

        /// <summary>
        /// The signature matches EventHandler&lt;RelayedMessageEventArgs&gt;, so this method can
        /// subscribe directly to a RelayMessage event. Each parameter becomes its own script and
        /// must hold valid JSON. For example, {"a":1} becomes
        /// pelbetec.receivedString(JSON.parse("{\"a\":1}")).
        /// </summary>
        public void ExecuteScript(object sender, RelayedMessageEventArgs e)
        {
            for(int i=0;i < e.Parameters.Length;i++)
            {
                string scriptText = "pelbetec.receivedString(JSON.parse(" + ToJavaScriptStringLiteral(e.Parameters[i]) + "))"; 
                Browser.GetMainFrame().ExecuteJavaScriptAsync(scriptText);
            }
        }

        private static string ToJavaScriptStringLiteral(string value)
        {
            var builder = new StringBuilder("\"");
            foreach (char c in value ?? string.Empty)
            {
                if (c == '"' || c == '\\')
                {
                    builder.Append('\\').Append(c);
                }
                else if (c < 0x20 || c == '\u2028' || c == '\u2029' || c == '<' || c == '>')
                {
                    builder.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    builder.Append(c);
                }
            }
            return builder.Append('"').ToString();
        }

        public void LoadConnectPage()
        {
            Browser.Load(ConnectPage);
        }

        public void Load(string url)
        {
            Browser.Load(url);
        }

        /// <summary>
        /// Only the browser is disposed here; CEF stays set up for the process.
        /// </summary>
        public void Dispose()
        {
            Browser.Dispose();
        }

        /// <summary>
        /// This is the name page script calls. Its body never runs, because the interceptor does
        /// not invoke the real method.
        /// </summary>
        public void sendString()
        {
            // do nothing
        }

        private class CefMethodInterceptor : IMethodInterceptor
        {
            private readonly Action<object[]> _target;

            public CefMethodInterceptor(Action<object[]> target)
            {
                _target = target;
            }

            /// <summary>
            /// Only sendString forwards its arguments to the target. Every intercepted call,
            /// whatever its name, returns 0 to the page without running the .NET method.
            /// </summary>
            public object Intercept(Func<object[], object> method, object[] parameters, string methodName)
            {
                if(methodName.Equals("sendString"))
                {
                    _target(parameters);
                }
                return 0;
            }
        }

        private class CefContextMenuHandler : IContextMenuHandler
        {
            public void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
            { 
                // Clearing the model removes every default entry, so no context menu appears.
                model.Clear();
            }
            public bool OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
            {
                return false;
            }
            public void OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame)
            {
            }
            public bool RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
            {
                // Returning false leaves display to CEF, which has an empty model by this point.
                return false;
            }
        }

        public class CefDownloadHandler : IDownloadHandler
        {
            public event EventHandler<DownloadItem> OnBeforeDownloadFired;
            public event EventHandler<DownloadItem> OnDownloadUpdatedFired;

            /// <summary>
            /// Subscribers see the item before the download goes on. Continue then saves under the
            /// suggested name, with a dialog that lets the user pick the location. The callback is
            /// disposed afterwards, and is skipped if it is already disposed.
            /// </summary>
            public void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
            {
                OnBeforeDownloadFired?.Invoke(this, downloadItem);

                if (!callback.IsDisposed)
                {
                    using (callback)
                    {
                        callback.Continue(downloadItem.SuggestedFileName, showDialog: true);
                    }
                }
            }

            public void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback)
            {
                OnDownloadUpdatedFired?.Invoke(this, downloadItem);
            }   
        }
    }
}
