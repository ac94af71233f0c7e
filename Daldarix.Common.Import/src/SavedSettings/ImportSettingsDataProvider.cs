using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Daldarix.Common.Import.Interfaces;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Common.Import.SavedSettings
{
    /// <summary>
    /// ImportSettingsDataProvider is an implementation of <see cref="Daldarix.Common.Import.Interfaces.IImportSettingsDataProvider"/> that
    /// will provide import settings (defaults or user saved) for importing file handling based on the file extension
    /// </summary>
    public class ImportSettingsDataProvider : IImportSettingsDataProvider
    {
        /// <summary>
        /// A single logger shared by every instance, created once per type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger();

        private readonly string defaultXmlPath;
        private readonly Dictionary<string, ImportSettingsData> extensionToDataCache = new Dictionary<string, ImportSettingsData>();
        /// <summary>
        /// Built once and shared; it must match the list shape both read and written by this class.
        /// </summary>
        private static readonly XmlSerializer ImportSettingsDataListSerializer = new XmlSerializer(typeof(List<ImportSettingsData>));

        /// <summary>
        /// ImportSettingsDataProvider ctor.  Manages import defaults and will be used when importing geometry.
        /// </summary>
        public ImportSettingsDataProvider(IUserApplicationDataFolders userApplicationDataFolders)
        {
            // User overrides live in the product folder under a fixed, versioned file name.
            defaultXmlPath = Path.Combine(userApplicationDataFolders.ProductFolder, "ImportSettings_v1.xml");
            // Built-in defaults are loaded first so that entries from disk for the same extension
            // replace them.
            AddSettingsToCache(LoadFromEmbeddedResource());
            AddSettingsToCache(LoadFromDisk(defaultXmlPath));
        }

        private IEnumerable<ImportSettingsData> LoadFromDisk(string xmlPath)
        {
            try
            {
                // A missing or locked file raises IOException, which is caught here; a parse
                // failure inside is handled by LoadFromStream.
                using (FileStream fileStream = File.OpenRead(xmlPath))
                {
                    var list = LoadFromStream(fileStream);
                    fileStream.Close();
                    Log.Info("Populating import settings from: " + xmlPath);
                    return list;
                }
            }
            catch (IOException ioEx)
            {
                Log.Warn("Could not load existing import settings from disk: " + ioEx.Message);
                Log.Info("Using default import settings.");
                // An empty list means no override, so the built-in defaults remain in force.
                return new List<ImportSettingsData>();
            }
        }

        private IEnumerable<ImportSettingsData> LoadFromEmbeddedResource()
        {
            Stream xmlStream =
                Assembly.GetExecutingAssembly()
                        .GetManifestResourceStream("Daldarix.Common.Import.SavedSettings.ImportSettings.xml");

            // If the resource is absent there are simply no defaults; this does not count as an
            // error.
            if (xmlStream == null)
            {
                return new List<ImportSettingsData>();
            }
            var list =  LoadFromStream(xmlStream);
            xmlStream.Close();
            return list;
        }

        private IEnumerable<ImportSettingsData> LoadFromStream(Stream stream)
        {
            try
            {
                // DTDs are prohibited and external resolution is switched off, so the document
                // cannot pull in outside content.
                using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    // The "as" cast gives null if the root is not a list of this type, and that
                    // null is returned to the caller.
                    var importSettingsList = ImportSettingsDataListSerializer.Deserialize(reader) as List<ImportSettingsData>; 
                    return importSettingsList;
                }
            }
            catch(Exception ex)
            {
                Log.Error("Could not load import settings from stream.", ex);
                // Any parse error produces an empty list, so a broken file behaves like an absent
                // one.
                return new List<ImportSettingsData>();
            }
        }

        /// <summary>
        /// Add settings to the importSettingsDictionary cache.  Overwriting (win last compare) on file type
        /// collision.
        /// </summary>
        private void AddSettingsToCache(IEnumerable<ImportSettingsData> importSettingsDatas)
        {
            // A null sequence throws here, and so does a null FileExtension on an entry.
            foreach (ImportSettingsData importSettingsData in importSettingsDatas)
            {
                if (importSettingsData != null)
                {   
                    // Keys are stored in lower case, so extensions that differ only in case share
                    // one entry and the later one wins.
                    if (extensionToDataCache.ContainsKey(importSettingsData.FileExtension.ToLowerInvariant()))
                    {
                        extensionToDataCache[importSettingsData.FileExtension.ToLowerInvariant()] = importSettingsData;
                    }
                    else
                    {
                        extensionToDataCache.Add(importSettingsData.FileExtension.ToLowerInvariant(), importSettingsData);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the extension is unknown; a null argument throws.
        /// </summary>
        public ImportSettingsData GetImportSettingsFor(string fileExtension)
        {
            ImportSettingsData returnVal;
            if (extensionToDataCache.TryGetValue(fileExtension.ToLowerInvariant(), out returnVal))
            {
                // if an existing fileExtension key is provided the data model will contain the
                // fileExtension of the key that matched := overwrite it to the desired one
                returnVal.FileExtension = fileExtension;
                return returnVal;
            }
            return null;
        }

        public ImportSettingsData GetImportSettingsFromCustomXml(string fileExtension, Uri customXmlUri)
        {
            // Reads the custom file again on each call and returns the first entry that matches
            // regardless of case, or null.
            return LoadFromDisk(customXmlUri.LocalPath).FirstOrDefault(setting => fileExtension.Equals(setting.FileExtension, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Will passed in new defaults for a specified extension type, replacing any entry that was in the
        /// importSettingsDictionary and calling save to disk.
        /// </summary>
        public void SaveImportSettingsFor(ImportSettingsData data)
        {
            // Lower-cased the same way as when loading, so a save replaces any entry loaded from
            // disk or from the defaults.
            var key = data.FileExtension.ToLowerInvariant();
            if (extensionToDataCache.ContainsKey(key))
            {
                extensionToDataCache[key] = data;
            }
            else
            {
                extensionToDataCache.Add(key, data);
            }

            // Writes out the whole cache, defaults included, rather than just the changed entry.
            SaveCacheToDisk(defaultXmlPath);
        }

        /// <summary>
        /// Will save the contents of the cache to the specified xmlPath on disk, overwriting it if it
        /// already exists.
        /// </summary>
        private void SaveCacheToDisk(string xmlPath)
        {
            try
            {
                // Truncates an existing file before writing, so a failure partway through can
                // leave it partial.
                using (FileStream fileStream = File.Open(xmlPath, FileMode.Create))
                {
                    var collection = new List<ImportSettingsData>(extensionToDataCache.Values);
                    ImportSettingsDataListSerializer.Serialize(fileStream, collection);
                }
            }
            catch (IOException ioEx)
            {
                // Errors are only logged; the in-memory cache keeps the new value even if the
                // write fails.
                Log.Error("Could not save import settings data to disk!", ioEx);
            }
        }

    }
}
