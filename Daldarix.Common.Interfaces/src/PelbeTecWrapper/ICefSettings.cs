/*
 * Read-only browser start-up settings: logging, locale and language list, paths for locales,
 * subprocess and cache, user-agent product and remote debugging port.
 */
namespace Daldarix.Common.Interfaces.PelbeTecWrapper
{
    public interface ICefSettings
    {
        int LogSeverity { get; }
        string LogFile { get; }

        string Locale { get; }

        string AcceptLanguageList { get; }

        string LocalesDirPath { get; }

        string UserAgentProduct { get; }

        int RemoteDebuggingPort { get; }

        string BrowserSubprocessPath { get; }

        string CachePath { get; }
    }
}
