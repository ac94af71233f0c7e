/*
 * Answers the folder paths of the user's content libraries. Some come straight from IUserSettings,
 * and the rest are built from another folder on every read, so they follow later changes to the
 * settings without any caching.
 */
using System.Collections.Generic;
using System.IO;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.ViewModels;

namespace Daldarix.Common.AppFramework.Environment
{
    /// <summary>
    /// The user's content folders as the user settings hold them; the folders the settings do not
    /// name lie below the documents folder (the plate kinds below the plates folder).
    /// </summary>
    public class UserFolders : IUserFolders
    {
        private readonly IUserSettings userSettings;

        public UserFolders(IUserSettings userSettings)
        {
            this.userSettings = userSettings;
        }

        /// <summary>
        /// Path.Combine throws when DocumentsFolder is null, so these derived folders need the base
        /// folders in the settings to be set first.
        /// </summary>
        public string AnimationsFolder => Path.Combine(DocumentsFolder, "Animations");

        public string BackgroundPlatesFolder => Path.Combine(PlatesFolder, "Backgrounds");

        public string CamerasFolder => userSettings.CamerasFolder;

        public string DocumentsFolder => userSettings.DocumentsFolder;

        public string ForegroundPlatesFolder => Path.Combine(PlatesFolder, "Foregrounds");

        public string EnvironmentsFolder => userSettings.EnvironmentsFolder;

        public string ImagesFolder => userSettings.ImagesFolder;

        public string LibrariesFolder => Path.Combine(DocumentsFolder, "Libraries");

        public string MaterialsFolder => userSettings.MaterialsFolder;

        public string ModelsFolder => userSettings.ModelsFolder;

        public string PackagesFolder => Path.Combine(DocumentsFolder, "Packages");

        public string PlatesFolder => userSettings.PlatesFolder;

        public string ProjectsFolder => userSettings.ProjectsFolder;

        public string TexturesFolder => userSettings.TexturesFolder;

        public string PalettesFolder => userSettings.PalettesFolder;

        public string LightsFolder => userSettings.LightsFolder;

        public string SwatchPaletteFolder => Path.Combine(PalettesFolder, "Swatches");

        /// <summary>
        /// Builds a new list of all 17 paths on each read and does not remove duplicates. Because
        /// it reads the derived folders, it throws when DocumentsFolder, PlatesFolder or
        /// PalettesFolder is null.
        /// </summary>
        public ICollection<string> AllFolders => new List<string>
        {
            AnimationsFolder, BackgroundPlatesFolder, CamerasFolder, DocumentsFolder, ForegroundPlatesFolder, EnvironmentsFolder, ImagesFolder, LibrariesFolder,
            MaterialsFolder, ModelsFolder, PackagesFolder, PlatesFolder, ProjectsFolder, TexturesFolder, PalettesFolder, LightsFolder, SwatchPaletteFolder
        };

        public string GetUserFolderPath(LibraryType libraryType)
        {
            // Looks up the setting property for the type and reads it by reflection from the same
            // settings object. A type missing from the map throws at the lookup.
            return (string)userSettings.FolderDictionary[libraryType].GetValue(userSettings);
        }
    }
}
