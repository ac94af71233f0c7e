using System;
using System.Globalization;

namespace Daldarix.Common.Base.Diagnostics
{
    /// <summary>
    /// Developer output to the console and to an attached debugger. A message is written when
    /// its level is at or below <see cref="DebugLevel"/>; with arguments the text is a format
    /// string.
    /// </summary>
    public static class ConsoleOutput
    {
        /// <summary>
        /// From the fewest to the most messages.
        /// </summary>
        public enum Levels
        {
            Error,
            Warning,
            Print,
            Debug,
            Verbose
        }

        public static Levels DebugLevel { get; set; } = Levels.Print;

        public static bool PrintToConsole { get; set; } = true;

        public static bool PrintToDebugger { get; set; }

        public static void Error(string text, params object[] args)
        {
            Write(Levels.Error, text, args);
        }

        public static void Warning(string text, params object[] args)
        {
            Write(Levels.Warning, text, args);
        }

        public static void Print(string text, params object[] args)
        {
            Write(Levels.Print, text, args);
        }

        public static void Debug(string text, params object[] args)
        {
            Write(Levels.Debug, text, args);
        }

        public static void Verbose(string text, params object[] args)
        {
            Write(Levels.Verbose, text, args);
        }

        private static void Write(Levels level, string text, object[] args)
        {
            if (level > DebugLevel)
            {
                return;
            }

            var message = args != null && args.Length > 0 ? string.Format(CultureInfo.InvariantCulture, text, args) : text;
            if (PrintToConsole)
            {
                Console.WriteLine(message);
            }

            if (PrintToDebugger && System.Diagnostics.Debugger.IsLogging())
            {
                System.Diagnostics.Debugger.Log((int)level, level.ToString(), message + Environment.NewLine);
            }
        }
    }
}
