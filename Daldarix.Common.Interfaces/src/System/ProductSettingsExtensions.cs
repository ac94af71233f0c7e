/*
 * Resolves, loads and saves an executable's XML configuration file by exe name. Each
 * IProductSettings extension forwards its ExeName to the matching static overload that takes a
 * string. Writes always target "<name>.exe.config" under FolderPaths.ProgramDataViz. Reads prefer
 * that file and fall back to a file of the same name beside the executing assembly.
 */
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.PathSettings;

namespace Daldarix.Common.Interfaces.System
{
    public static class ProductSettingsExtensions
    {
        #region Extension Method Forwards

        public static string GetTargetConfigurationPathForWriting(string exeName)
        {
            return Path.Combine(FolderPaths.ProgramDataViz, exeName + ".exe.config");
        }

        /// <summary>
        /// Uses the copy beside this assembly only when the ProgramDataViz file is missing and the
        /// local file exists. If neither exists, the writing path is returned, so callers still
        /// have to check that the file exists. The "." fallback covers a null directory name.
        /// </summary>
        public static string GetTargetConfigurationPathForReading(string exeName)
        {
            var targetConfigFilename = GetTargetConfigurationPathForWriting(exeName);
            // If the target config file doesn't exist, use the default values in the application's configuration
            if (!File.Exists(targetConfigFilename))
            {
                var localConfigFilename = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? ".", exeName + ".exe.config");
                if (File.Exists(localConfigFilename))
                {
                    targetConfigFilename = localConfigFilename;
                }
            }
            return targetConfigFilename;
        }

        /// <summary>
        /// Logs an error and returns null when no file is found. Exceptions that XDocument.Load
        /// throws for unreadable or malformed XML propagate to the caller.
        /// </summary>
        public static XDocument LoadConfiguration(string exeName)
        {
            var filename = GetTargetConfigurationPathForReading(exeName);

            if (!File.Exists(filename))
            {
                Log.Error("Couldn't find configuration file: {0}", filename);
                return null;
            }

            return XDocument.Load(filename);
        }

        /// <summary>
        /// Saves only to the writing path, never to the local fallback. After a save, reads pick up
        /// this file instead of the copy beside the assembly.
        /// </summary>
        public static void SaveConfiguration(string exeName, XDocument doc)
        {
            var filename = GetTargetConfigurationPathForWriting(exeName);

            doc.Save(filename);
        }

        #endregion Extension Method Forwards

        #region Configuration Settings

        public static string GetTargetConfigurationPathForWriting(this IProductSettings productSettings)
        {
            return GetTargetConfigurationPathForWriting(productSettings.ExeName);
        }

        public static string GetTargetConfigurationPathForReading(this IProductSettings productSettings)
        {
            return GetTargetConfigurationPathForReading(productSettings.ExeName);
        }

        public static XDocument LoadConfiguration(this IProductSettings productSettings)
        {
            return LoadConfiguration(productSettings.ExeName);
        }

        public static void SaveConfiguration(this IProductSettings productSettings, XDocument doc)
        {
            SaveConfiguration(productSettings.ExeName, doc);
        }

        #endregion Configuration Settings

        /// <summary>
        /// Builds the path in this assembly's folder. For example, ExeName "Tool" gives
        /// "&lt;assembly folder&gt;\Tool.exe".
        /// </summary>
        public static string GetTargetExePath(this IProductSettings productSettings)
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? ".", productSettings.ExeName + ".exe");
        }
    }
}
