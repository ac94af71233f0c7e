/*
 * Mutable value type carrying browser start-up settings. CefBrowserManager sets locale, language
 * list, user agent product, debug port, cache path and log severity, leaving the other strings
 * null.
 */
namespace Daldarix.Common.Interfaces.PelbeTecWrapper
{
    public struct CefSettings : ICefSettings
    {
        public int LogSeverity { get; set; }
        public string LogFile { get; set; }
        public string Locale { get; set; }
        public string AcceptLanguageList { get; set; }
        public string LocalesDirPath { get; set; }
        public string UserAgentProduct { get; set; }
        public int RemoteDebuggingPort { get; set; }
        public string BrowserSubprocessPath { get; set; }
        public string CachePath { get; set; }
    }
}
