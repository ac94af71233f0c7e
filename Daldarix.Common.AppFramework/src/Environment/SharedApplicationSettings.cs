/*
 * Loads and saves a small XML file of settings that several programs share, with one element per
 * property and the queued jobs stored as Id and text pairs. The constructor fixes the path and
 * loads at once, so an instance always holds either the file's values or the defaults. Changes
 * stay in memory until Save rewrites the whole file and stamps the running product's version into
 * it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Common.AppFramework.Environment
{
    /// <summary>
    /// Settings the product's programs share (application, queue, offline renderer), kept in
    /// SharedApplicationSettings.xml in the per-user product folder: one element per setting, the
    /// queued jobs as Job elements, and the version of the product that saved the file.
    /// </summary>
    public class SharedApplicationSettings : ISharedApplicationSettings
    {
        private static readonly ILog Log = LogManager.GetLogger();

        public SharedApplicationSettings(IUserApplicationDataFolders userApplicationDataFolders)
        {
            SettingsFileAbsolutePath = Path.Combine(userApplicationDataFolders.ProductFolder, "SharedApplicationSettings.xml");
            ReloadFromDisk();
        }

        public string Version { get; private set; }

        public string PowerboostServer { get; set; }

        public string PowerboostUserName { get; set; }

        public int PowerboostPort { get; set; }

        public Dictionary<Guid, string> QueuedJobs { get; set; }

        public string ImagesFolder { get; set; }

        public string ProjectsFolder { get; set; }

        public string SettingsFileAbsolutePath { get; }

        public int LocalQueuePort { get; set; }

        public int LegacyMaterialMode { get; set; }

        public int DeleteAfterDays { get; set; }

        public int DeleteBelowPercent { get; set; }

        public bool EnableCommunity { get; private set; }

        public bool ShowWatermark { get; set; }

        public CultureInfo UserUICulture { get; set; }

        public string CurrentUITheme { get; set; }

        public void Save()
        {
            // Version is overwritten with the running product's version first, so the file always
            // records the program that saved it last.
            Version = ProductVersionUtil.ProductVersion.ToString();
            // Element returns null for a null value, and XElement skips null content, so unset
            // strings are left out of the file and read back as null. QueuedJobs and UserUICulture
            // are dereferenced here and must not be null; ReloadFromDisk always leaves QueuedJobs
            // as a dictionary, empty when the file has no Job elements.
            var root = new XElement("SharedApplicationSettings", new XAttribute(nameof(Version), Version),
                Element(nameof(PowerboostServer), PowerboostServer),
                Element(nameof(PowerboostUserName), PowerboostUserName),
                Element(nameof(PowerboostPort), PowerboostPort),
                new XElement(nameof(QueuedJobs), QueuedJobs.Select(job => new XElement("Job", new XAttribute("Id", job.Key), job.Value))),
                Element(nameof(ImagesFolder), ImagesFolder),
                Element(nameof(ProjectsFolder), ProjectsFolder),
                Element(nameof(LocalQueuePort), LocalQueuePort),
                Element(nameof(LegacyMaterialMode), LegacyMaterialMode),
                Element(nameof(DeleteAfterDays), DeleteAfterDays),
                Element(nameof(DeleteBelowPercent), DeleteBelowPercent),
                Element(nameof(EnableCommunity), EnableCommunity),
                Element(nameof(ShowWatermark), ShowWatermark),
                Element(nameof(UserUICulture), UserUICulture.Name),
                Element(nameof(CurrentUITheme), CurrentUITheme));
            // Replaces any existing file. Write errors are not caught here and reach the caller.
            root.Save(SettingsFileAbsolutePath);
        }

        /// <summary>
        /// A missing or unreadable file gives the defaults.
        /// </summary>
        public void ReloadFromDisk()
        {
            // Starting from an empty root makes every lookup below yield null. A missing file
            // therefore gives the same defaults as an empty one, and no warning is logged.
            var root = new XElement("SharedApplicationSettings");
            try
            {
                if (File.Exists(SettingsFileAbsolutePath))
                {
                    root = XElement.Load(SettingsFileAbsolutePath);
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Could not read shared settings " + SettingsFileAbsolutePath + ", using defaults.", ex);
            }

            // Only the file read and the XML parse are inside the try. A value that is present but
            // does not convert to int, bool or Guid throws from these lines, and two Job elements
            // with the same Id make ToDictionary throw.
            Version = (string)root.Attribute(nameof(Version)) ?? ProductVersionUtil.ProductVersion.ToString();
            PowerboostServer = (string)root.Element(nameof(PowerboostServer));
            PowerboostUserName = (string)root.Element(nameof(PowerboostUserName));
            PowerboostPort = (int?)root.Element(nameof(PowerboostPort)) ?? 8030;
            QueuedJobs = root.Elements(nameof(QueuedJobs)).Elements("Job").ToDictionary(job => (Guid)job.Attribute("Id"), job => job.Value);
            ImagesFolder = (string)root.Element(nameof(ImagesFolder));
            ProjectsFolder = (string)root.Element(nameof(ProjectsFolder));
            LocalQueuePort = (int?)root.Element(nameof(LocalQueuePort)) ?? 8030;
            LegacyMaterialMode = (int?)root.Element(nameof(LegacyMaterialMode)) ?? 0;
            DeleteAfterDays = (int?)root.Element(nameof(DeleteAfterDays)) ?? 60;
            DeleteBelowPercent = (int?)root.Element(nameof(DeleteBelowPercent)) ?? 10;
            // EnableCommunity has a private setter, so only the file changes it, and Save writes
            // the loaded value back unchanged.
            EnableCommunity = (bool?)root.Element(nameof(EnableCommunity)) ?? false;
            ShowWatermark = (bool?)root.Element(nameof(ShowWatermark)) ?? true;
            UserUICulture = CultureInfo.GetCultureInfo((string)root.Element(nameof(UserUICulture)) ?? string.Empty);
            CurrentUITheme = (string)root.Element(nameof(CurrentUITheme)) ?? "Dark";
        }

        public void Dispose()
        {
        }

        private static XElement Element(string name, object value)
        {
            return value == null ? null : new XElement(name, value);
        }
    }
}
