/*
 * Provides logging for the plugin on top of Daldarix.Common.Base.Diagnostics. Init writes the
 * static LogManager.AppNameOverride, which sets the log file name in place of the calling assembly
 * or EXE. GetLogger builds a VizLogger for the type that called it: StackFrame(1) skips
 * GetLogger's own frame, so a call made inside a method of class Foo yields a logger for Foo.
 * VizLogger asks LogManager for an ILog for that type and passes every call straight on to it.
 */
using Daldarix.Common.Base.Diagnostics;
using System;
using System.Diagnostics;

namespace Daldarix.SYLERIXPlugin.VizUtils
{
    internal static class VizLogHelper
    {
        internal static void Init(string logfileName)
        {
            /*
             * The LogManager.AppNameOverride property allows you to set the logfile name to something other than the calling assembly,
             * or the current EXE.
            */
            LogManager.AppNameOverride = logfileName;
        }

        /// <summary>
        /// Gets a log object for the type of the calling method.
        /// </summary>
        /// <returns>Log instance for the calling type.</returns>
        internal static VizLogger GetLogger() => new VizLogger(new StackFrame(1).GetMethod().DeclaringType);
    }

    internal class VizLogger
    {
        /// <summary>
        /// Assigned once in the constructor and never replaced, so every call on this wrapper
        /// reaches the same ILog that LogManager returned for the type.
        /// </summary>
        private readonly Common.Base.Diagnostics.ILog logger;

        /// <summary>
        /// A wrapper that wraps up logging for us
        /// </summary>
        /// <param name="type">Type the log belongs to</param>
        internal VizLogger(Type type) => logger = LogManager.GetLogger(type);

        /// <summary>
        /// Each member from here down forwards to the ILog member of the same name with the same
        /// arguments, adding no checks or formatting of its own.
        /// </summary>
        internal void Debug(string message) => logger.Debug(message);
        internal void Debug(Exception exception) => logger.Debug(exception);
        internal void Debug(string message, Exception exception) => logger.Debug(message, exception);
        internal void DebugFormat(string format) => logger.DebugFormat(format);
        internal void DebugFormat(string format, params object[] args) => logger.DebugFormat(format, args);
        /// <summary>
        /// Callers can read this before building a costly debug message, so the work is skipped
        /// when debug output is off.
        /// </summary>
        internal bool IsDebugEnabled => logger.IsDebugEnabled;
        
        internal void Error(string message) => logger.Error(message);
        internal void Error(Exception exception) => logger.Error(exception);
        internal void Error(string message, Exception exception) => logger.Error(message, exception);
        internal void ErrorFormat(string format) => logger.ErrorFormat(format);
        internal void ErrorFormat(string format, params object[] args) => logger.ErrorFormat(format, args);
        
        internal void Fatal(string message) => logger.Fatal(message);
        internal void Fatal(Exception exception) => logger.Fatal(exception);
        internal void Fatal(string message, Exception exception) => logger.Fatal(message, exception);
        internal void FatalFormat(string format) => logger.FatalFormat(format);
        internal void FatalFormat(string format, params object[] args) => logger.FatalFormat(format, args);
        
        internal void Info(string message) => logger.Info(message);
        internal void Info(Exception exception) => logger.Info(exception);
        internal void Info(string message, Exception exception) => logger.Info(message, exception);
        internal void InfoFormat(string format) => logger.InfoFormat(format);
        internal void InfoFormat(string format, params object[] args) => logger.InfoFormat(format, args);
        /// <summary>
        /// Like IsDebugEnabled, but for the Info level.
        /// </summary>
        internal bool IsInfoEnabled => logger.IsInfoEnabled;

        internal void Warn(string message) => logger.Warn(message);
        internal void Warn(Exception exception) => logger.Warn(exception);
        internal void Warn(string message, Exception exception) => logger.Warn(message, exception);
        internal void WarnFormat(string format) => logger.WarnFormat(format);
        internal void WarnFormat(string format, params object[] args) => logger.WarnFormat(format, args);
    }
}
