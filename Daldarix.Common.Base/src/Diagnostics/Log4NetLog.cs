/*
 * Implements ILog by forwarding every member to the wrapped log4net logger, passing level checks,
 * messages and exceptions through as they are; only the format methods given no arguments differ,
 * calling the plain logging method instead.
 */
using System;

namespace Daldarix.Common.Base.Diagnostics
{
    /// <summary>
    /// <see cref="ILog"/> over a log4net logger; each call is passed on unchanged.
    /// </summary>
    internal sealed class Log4NetLog : ILog
    {
        /// <summary>
        /// Set once in the constructor without a null check; a null logger fails with
        /// NullReferenceException at the first call.
        /// </summary>
        private readonly log4net.ILog log;

        public Log4NetLog(log4net.ILog log)
        {
            this.log = log;
        }

        /// <summary>
        /// Read from log4net on each call, so a change of level in its configuration shows at once.
        /// </summary>
        public bool IsDebugEnabled => log.IsDebugEnabled;

        public bool IsInfoEnabled => log.IsInfoEnabled;

        public void Debug(string message) => log.Debug(message);

        public void Debug(Exception exception) => log.Debug(exception);

        public void Debug(string message, Exception exception) => log.Debug(message, exception);

        /// <summary>
        /// With no arguments the text goes to Debug rather than DebugFormat, so it is logged
        /// verbatim and braces in it are not read as format placeholders; the other Format
        /// overloads taking only a string do the same.
        /// </summary>
        public void DebugFormat(string format) => log.Debug(format);

        public void DebugFormat(string format, params object[] args) => log.DebugFormat(format, args);

        public void Error(string message) => log.Error(message);

        public void Error(Exception exception) => log.Error(exception);

        public void Error(string message, Exception exception) => log.Error(message, exception);

        public void ErrorFormat(string format) => log.Error(format);

        public void ErrorFormat(string format, params object[] args) => log.ErrorFormat(format, args);

        public void Fatal(string message) => log.Fatal(message);

        public void Fatal(Exception exception) => log.Fatal(exception);

        public void Fatal(string message, Exception exception) => log.Fatal(message, exception);

        public void FatalFormat(string format) => log.Fatal(format);

        public void FatalFormat(string format, params object[] args) => log.FatalFormat(format, args);

        public void Info(string message) => log.Info(message);

        public void Info(Exception exception) => log.Info(exception);

        public void Info(string message, Exception exception) => log.Info(message, exception);

        public void InfoFormat(string format) => log.Info(format);

        public void InfoFormat(string format, params object[] args) => log.InfoFormat(format, args);

        public void Warn(string message) => log.Warn(message);

        public void Warn(Exception exception) => log.Warn(exception);

        public void Warn(string message, Exception exception) => log.Warn(message, exception);

        public void WarnFormat(string format) => log.Warn(format);

        public void WarnFormat(string format, params object[] args) => log.WarnFormat(format, args);
    }
}
