using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository;
using log4net.Repository.Hierarchy;

namespace Daldarix.Common.Base.Diagnostics
{
    /// <summary>
    /// Hands out loggers over log4net. The first logger configures the repository once: from the
    /// log4net section of the application configuration when there is one, otherwise with a
    /// rolling file named after the application in <see cref="LogDirectory"/>. A repository that
    /// was configured before is left as it is.
    /// </summary>
    public static class LogManager
    {
        private const string LayoutPattern = "%date [%thread] %-5level %logger - %message%newline";

        private static readonly object SyncRoot = new object();
        private static volatile bool initialized;
        private static string appNameOverride;
        private static RollingFileAppender fileAppender;
        private static ConsoleAppender consoleAppender;

        /// <summary>
        /// Names the log file in place of the entry assembly. Set before the first logger is
        /// created; a later change moves the file that this class configured to the new name.
        /// </summary>
        public static string AppNameOverride
        {
            get { return appNameOverride; }
            set
            {
                lock (SyncRoot)
                {
                    appNameOverride = value;
                    if (fileAppender != null)
                    {
                        fileAppender.File = GetLogFilePath();
                        fileAppender.ActivateOptions();
                    }
                }
            }
        }

        /// <summary>
        /// Folder of the log files, below the product's local application data.
        /// </summary>
        public static string LogDirectory => Path.Combine(PathSettings.FolderPaths.LocalAppDataViz, "Logs");

        /// <summary>
        /// Gets a logger named after the type of the calling method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILog GetLogger()
        {
            var type = new StackFrame(1, false).GetMethod()?.DeclaringType;
            return GetLogger(type != null ? type.FullName : "Default");
        }

        public static ILog GetLogger(Type type)
        {
            return GetLogger(type != null ? type.FullName : "Default");
        }

        public static ILog GetLogger(string name)
        {
            EnsureInitialized();
            return new Log4NetLog(log4net.LogManager.GetLogger(typeof(LogManager).Assembly, name));
        }

        /// <summary>
        /// Deletes the log files, rolled-over ones included, whose application name matches the
        /// regular expression. Files that are still open elsewhere are left.
        /// </summary>
        public static void DeleteLogfilesForApp(string appNamePattern)
        {
            if (!Directory.Exists(LogDirectory))
            {
                return;
            }

            var regex = new Regex("^(?:" + appNamePattern + @")\.log(\.\d+)?$", RegexOptions.IgnoreCase);
            foreach (var file in Directory.GetFiles(LogDirectory))
            {
                if (!regex.IsMatch(Path.GetFileName(file)))
                {
                    continue;
                }

                try
                {
                    File.Delete(file);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        /// <summary>
        /// Also writes every message of the given level name ("ALL", "DEBUG", "INFO", ...) or
        /// above to the console.
        /// </summary>
        public static void EnableConsoleOutput(string level)
        {
            EnsureInitialized();
            lock (SyncRoot)
            {
                var hierarchy = (Hierarchy)GetRepository();
                var threshold = hierarchy.LevelMap[level] ?? Level.All;
                if (consoleAppender == null)
                {
                    consoleAppender = new ConsoleAppender { Layout = CreateLayout() };
                    consoleAppender.ActivateOptions();
                    hierarchy.Root.AddAppender(consoleAppender);
                }

                consoleAppender.Threshold = threshold;
                if (hierarchy.Root.Level == null || hierarchy.Root.Level > threshold)
                {
                    hierarchy.Root.Level = threshold;
                }

                hierarchy.RaiseConfigurationChanged(EventArgs.Empty);
            }
        }

        private static ILoggerRepository GetRepository()
        {
            return log4net.LogManager.GetRepository(typeof(LogManager).Assembly);
        }

        private static void EnsureInitialized()
        {
            if (initialized)
            {
                return;
            }

            // The log folder is named through ProductVersionUtil, whose type initializer asks for a
            // logger itself: it runs here, before the lock, so no thread waits for it under the lock.
            _ = LogDirectory;

            lock (SyncRoot)
            {
                if (initialized)
                {
                    return;
                }

                var repository = GetRepository();
                if (repository.Configured)
                {
                    initialized = true;
                    return;
                }

                if (HasConfigurationSection())
                {
                    XmlConfigurator.Configure(repository);
                    initialized = true;
                    return;
                }

                try
                {
                    Directory.CreateDirectory(LogDirectory);
                    fileAppender = new RollingFileAppender
                    {
                        File = GetLogFilePath(),
                        AppendToFile = true,
                        RollingStyle = RollingFileAppender.RollingMode.Size,
                        MaxSizeRollBackups = 5,
                        MaximumFileSize = "10MB",
                        StaticLogFileName = true,
                        LockingModel = new FileAppender.MinimalLock(),
                        Layout = CreateLayout()
                    };
                    fileAppender.ActivateOptions();
                    BasicConfigurator.Configure(repository, fileAppender);
                }
                catch (Exception ex)
                {
                    fileAppender = null;
                    Trace.WriteLine("Logging to a file is not available: " + ex.Message);
                }

                initialized = true;
            }
        }

        private static bool HasConfigurationSection()
        {
            try
            {
                return ConfigurationManager.GetSection("log4net") != null;
            }
            catch (ConfigurationException)
            {
                return false;
            }
        }

        private static PatternLayout CreateLayout()
        {
            var layout = new PatternLayout(LayoutPattern);
            layout.ActivateOptions();
            return layout;
        }

        private static string GetLogFilePath()
        {
            return Path.Combine(LogDirectory, GetAppName() + ".log");
        }

        private static string GetAppName()
        {
            if (!string.IsNullOrEmpty(appNameOverride))
            {
                return appNameOverride;
            }

            var entryAssembly = Assembly.GetEntryAssembly();
            return entryAssembly != null
                ? entryAssembly.GetName().Name
                : System.Diagnostics.Process.GetCurrentProcess().ProcessName;
        }
    }
}
