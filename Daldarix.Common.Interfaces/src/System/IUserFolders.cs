/*
 * Supplies the user's folder paths for each kind of asset, both as separate properties and as a
 * single collection.
 */
using System.Collections.Generic;
using Daldarix.Common.Interfaces.ViewModels;

namespace Daldarix.Common.Interfaces.System;

[global::System.Reflection.Obfuscation(Exclude = true)]
public interface IUserFolders
{
	string AnimationsFolder { get; }

	string BackgroundPlatesFolder { get; }

	string CamerasFolder { get; }

	string DocumentsFolder { get; }

	string ForegroundPlatesFolder { get; }

	string EnvironmentsFolder { get; }

	string ImagesFolder { get; }

	string LibrariesFolder { get; }

	string MaterialsFolder { get; }

	string ModelsFolder { get; }

	string PackagesFolder { get; }

	string PlatesFolder { get; }

	string ProjectsFolder { get; }

	string TexturesFolder { get; }

	string PalettesFolder { get; }

	string LightsFolder { get; }

	string SwatchPaletteFolder { get; }

    /// <summary>
    /// Gathers the folder paths into one collection for callers that work on every folder at once.
    /// </summary>
    ICollection<string> AllFolders { get; }

    /// <summary>
    /// Returns the folder path for a LibraryType value, for callers that pick the kind of library
    /// at run time.
    /// </summary>
    string GetUserFolderPath(LibraryType libraryType);
}
