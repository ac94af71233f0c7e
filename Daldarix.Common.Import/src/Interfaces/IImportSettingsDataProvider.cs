using System;
using Daldarix.Common.Import.SavedSettings;

namespace Daldarix.Common.Import.Interfaces
{
    public interface IImportSettingsDataProvider
    {
        /// <summary>
        /// Looks up import settings by file extension; the second method reads them from a custom
        /// XML URI instead.
        /// </summary>
        ImportSettingsData GetImportSettingsFor(string fileextension);

        ImportSettingsData GetImportSettingsFromCustomXml(string fileextension, Uri customXmlUri);
        
        void SaveImportSettingsFor(ImportSettingsData data);
    }
}
