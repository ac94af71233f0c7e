namespace Daldarix.Common.Base.Diagnostics
{
    /// <summary>
    ///     Contract for logging messages at different levels.
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// Logs message as a debug message.
        /// </summary>
        /// <param name="message">The message that you want to log.</param>
        void Debug(string message);

        /// <summary>
        /// Logs exception as a debug message.
        /// </summary>
        /// <param name="exception">The exception that you want to log.</param>
        void Debug(System.Exception exception);

        /// <summary>
        /// Logs message and exception as a debug message.
        /// </summary>
        /// <param name="message">The message that you want to log.</param>
        /// <param name="exception">The exception that you want to log.</param>
        void Debug(string message, System.Exception exception);

        /// <summary>
        /// Logs format as a debug message.
        /// </summary>
        /// <param name="format">The format message that you want to log.</param>
        void DebugFormat(string format);

        /// <summary>
        /// Logs given string format as a debug message.
        /// </summary>
        /// <param name="format">The format message that you want to log.</param>
        /// <param name="args">The arguments for the received format message.</param>
        void DebugFormat(string format, params object[] args);

        /// <summary>
        /// Gets a value indicating whether debug logging is enabled.
        /// </summary>
        bool IsDebugEnabled { get; }

        /// <summary>
        /// Logs message as a error message.
        /// </summary>
        /// <param name="message">The message that you want to log.</param>
        void Error(string message);

        /// <summary>
        /// Logs exception as a error message.
        /// </summary>
        /// <param name="exception">The exception that you want to log.</param>
        void Error(System.Exception exception);

        /// <summary>
        /// Logs message and exception as a error message.
        /// </summary>
        /// <param name="message">The message that you want to log.</param>
        /// <param name="exception">The exception that you want to log.</param>
        void Error(string message, System.Exception exception);

        /// <summary>
        /// Logs format as a error message.
        /// </summary>
        /// <param name="format">The format message that you want to log.</param>
        void ErrorFormat(string format);

        /// <summary>
        /// Logs given string format as a error message.
        /// </summary>
        /// <param name="format">The format message that you want to log.</param>
        /// <param name="args">The arguments for the given message.</param>
        void ErrorFormat(string format, params object[] args);

        /// <summary>
        /// Logs message as a fatal error message.
        /// </summary>
        /// <param name="message">The message that you want to log.</param>
        void Fatal(string message);

        /// <summary>
        /// Logs exception as a fatal error message.
        /// </summary>
        /// <param name="exception">The exception that you want to log.</param>
        void Fatal(System.Exception exception);

        /// <summary>
        /// Logs message and exception as a fatal error message.
        /// </summary>
        /// <param name="message">The message that you want to log.</param>
        /// <param name="exception">The exception that you want to log.</param>
        void Fatal(string message, System.Exception exception);

        /// <summary>
        /// Logs format as a fatal error message.
        /// </summary>
        /// <param name="format">The format message that you want to log.</param>
        void FatalFormat(string format);

        /// <summary>
        /// Logs given string format as a fatal error message.
        /// </summary>
        /// <param name="format">The format message that you want to log.</param>
        /// <param name="args">The arguments for the given message.</param>
        void FatalFormat(string format, params object[] args);

        /// <summary>
        /// Logs message as a information message.
        /// </summary>
        /// <param name="message">The message that you want to log.</param>
        void Info(string message);

        /// <summary>
        /// Logs exception as a information message.
        /// </summary>
        /// <param name="exception">The exception that you want to log.</param>
        void Info(System.Exception exception);

        /// <summary>
        /// Logs message and exception as a information message.
        /// </summary>
        /// <param name="message">The message that you want to log.</param>
        /// <param name="exception">The exception that you want to log.</param>
        void Info(string message, System.Exception exception);

        /// <summary>
        /// Logs format as a information message.
        /// </summary>
        /// <param name="format">The format message that you want to log.</param>
        void InfoFormat(string format);

        /// <summary>
        /// Logs given string format as a information message.
        /// </summary>
        /// <param name="format">The format message that you want to log.</param>
        /// <param name="args">The arguments for the given message.</param>
        void InfoFormat(string format, params object[] args);

        /// <summary>
        /// Gets a value indicating whether information logging is enabled.
        /// </summary>
        bool IsInfoEnabled { get; }

        /// <summary>
        /// Logs message as a warning message.
        /// </summary>
        /// <param name="message">The message that you want to log.</param>
        void Warn(string message);

        /// <summary>
        /// Logs exception as a warning message.
        /// </summary>
        /// <param name="exception">The exception that you want to log.</param>
        void Warn(System.Exception exception);

        /// <summary>
        /// Logs message and exception as a warning message.
        /// </summary>
        /// <param name="message">The message that you want to log.</param>
        /// <param name="exception">The exception that you want to log.</param>
        void Warn(string message, System.Exception exception);

        /// <summary>
        /// Logs format as a warning message.
        /// </summary>
        /// <param name="format">The format message that you want to log.</param>
        void WarnFormat(string format);

        /// <summary>
        /// Logs given string format as a warning message.
        /// </summary>
        /// <param name="format">The format message that you want to log.</param>
        /// <param name="args">The arguments for the given message.</param>
        void WarnFormat(string format, params object[] args);
    }
}
