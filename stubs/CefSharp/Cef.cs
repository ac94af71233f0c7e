// Stand-in for CefSharp's process-wide Chromium runtime (native, not served): it records the settings and holds an empty cookie store; no Chromium process starts.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CefSharp
{
    public static class Cef
    {
        private static readonly ICookieManager GlobalCookieManager = new CookieManager();

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// A fixed string, not the version of a loaded Chromium as in CefSharp.
        /// </summary>
        public static string ChromiumVersion => "0.0.0.0";

        public static CefSettings Settings { get; private set; }

        /// <summary>
        /// A second call returns false and keeps the first settings, whereas CefSharp throws when
        /// initialised twice in one process.
        /// </summary>
        public static bool Initialize(CefSettings settings)
        {
            if (IsInitialized)
            {
                return false;
            }
            Settings = settings;
            IsInitialized = true;
            return true;
        }

        public static ICookieManager GetGlobalCookieManager()
        {
            return GlobalCookieManager;
        }

        private class CookieManager : ICookieManager
        {
            private readonly List<Cookie> cookies = new List<Cookie>();

            public Task<List<Cookie>> VisitAllCookiesAsync()
            {
                lock (cookies)
                {
                    return Task.FromResult(new List<Cookie>(cookies));
                }
            }
        }
    }

    public interface ICookieManager
    {
        Task<List<Cookie>> VisitAllCookiesAsync();
    }

    public class Cookie
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string Domain { get; set; }
    }

    public enum LogSeverity
    {
        Default,
        Verbose,
        Info,
        Warning,
        Error,
        Disable = 99
    }

    public class CefSettings
    {
        public LogSeverity LogSeverity { get; set; }

        public string Locale { get; set; }

        public string AcceptLanguageList { get; set; }

        public string LocalesDirPath { get; set; }

        public string UserAgentProduct { get; set; }

        public int RemoteDebuggingPort { get; set; }
    }
}
