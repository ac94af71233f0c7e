/*
 * Gives classes a logger named after themselves. Init sets a global app name on LogManager.
 * GetLogger looks one frame up the call stack to find the calling method's declaring type, and
 * Logger wraps the ILog returned for that type, forwarding every call unchanged.
 */
using System;
using System.Diagnostics;
using Daldarix.Common.Base.Diagnostics;

namespace SolidWorks.Visualize.Implementation.Utils
{
    internal static class LogHelpers
    {
        /// <summary>
        /// The value is set on the static LogManager, so it is shared by the whole process rather
        /// than held by any one logger.
        /// </summary>
        internal static void Init(string logfileName)
        {
            LogManager.AppNameOverride = logfileName;
        }

        internal static Logger GetLogger()
        {
            // Frame 1 is the method that called GetLogger, so call it directly from the class the
            // logger should be named for; calling it through another helper would name the
            // helper's class instead.
            return new Logger(new StackFrame(1).GetMethod().DeclaringType);
        }

    }


    /// <summary>
    /// Thin wrapper over ILog whose members each forward to the ILog member of the same name with
    /// the same arguments; it adds no filtering or formatting of its own.
    /// </summary>
    internal class Logger
    {
        private readonly ILog logger;

        internal Logger(Type type)
        {
            // One ILog per wrapper, taken from LogManager for the type passed in, so messages are
            // attributed to that type.
            logger = LogManager.GetLogger(type);
        }

        internal void Debug(string message)
        {
            logger.Debug(message);
        }

        internal void Debug(Exception exception)
        {
            logger.Debug(exception);
        }

        internal void Debug(string message, Exception exception)
        {
            logger.Debug(message, exception);
        }

        /// <summary>
        /// Format overloads without arguments pass the format string through with nothing to
        /// substitute.
        /// </summary>
        internal void DebugFormat(string format)
        {
            logger.DebugFormat(format);
        }

        internal void DebugFormat(string format, params object[] args)
        {
            logger.DebugFormat(format, args);
        }

        /// <summary>
        /// Lets callers test the level before building a costly debug message.
        /// </summary>
        internal bool IsDebugEnabled
        {
            get { return logger.IsDebugEnabled; }
        }

        internal void Error(string message)
        {
            logger.Error(message);
        }

        internal void Error(Exception exception)
        {
            logger.Error(exception);
        }

        internal void Error(string message, Exception exception)
        {
            logger.Error(message, exception);
        }

        internal void ErrorFormat(string format)
        {
            logger.ErrorFormat(format);
        }

        internal void ErrorFormat(string format, params object[] args)
        {
            logger.ErrorFormat(format, args);
        }

        internal void Fatal(string message)
        {
            logger.Fatal(message);
        }

        internal void Fatal(Exception exception)
        {
            logger.Fatal(exception);
        }

        internal void Fatal(string message, Exception exception)
        {
            logger.Fatal(message, exception);
        }

        internal void FatalFormat(string format)
        {
            logger.FatalFormat(format);
        }

        internal void FatalFormat(string format, params object[] args)
        {
            logger.FatalFormat(format, args);
        }

        internal void Info(string message)
        {
            logger.Info(message);
        }

        internal void Info(Exception exception)
        {
            logger.Info(exception);
        }

        internal void Info(string message, Exception exception)
        {
            logger.Info(message, exception);
        }

        internal void InfoFormat(string format)
        {
            logger.InfoFormat(format);
        }

        internal void InfoFormat(string format, params object[] args)
        {
            logger.InfoFormat(format, args);
        }

        internal bool IsInfoEnabled
        {
            get { return logger.IsInfoEnabled; }
        }

        internal void Warn(string message)
        {
            logger.Warn(message);
        }

        internal void Warn(Exception exception)
        {
            logger.Warn(exception);
        }

        internal void Warn(string message, Exception exception)
        {
            logger.Warn(message, exception);
        }

        internal void WarnFormat(string format)
        {
            logger.WarnFormat(format);
        }

        internal void WarnFormat(string format, params object[] args)
        {
            logger.WarnFormat(format, args);
        }
    }
}
