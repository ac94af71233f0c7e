using Daldarix.Common.Base.Types;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace Daldarix.Common.Interfaces.ViewModels
{
    /// <summary>
    /// LibraryType is the key that ILibraryFileTypesProvider uses to return the allowed file types
    /// for each library tab. It also identifies the backend access path of a library browser.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public enum LibraryType
    {
        Cameras,
        Environments,
        Images,
        Appearances,
        Models,
        Plates,
        Projects,
        Textures,
        Palettes,
        Lights
    }

    /// <summary>
    /// These are the view modes of a library browser. Changing the mode re-sorts and refilters the
    /// files so thumbnails and details match the new size or list layout.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public enum ViewModes
    {
        Small,
        Medium,
        Large,
        SmallList,
        LargeList
    }

    /// <summary>
    /// This provider supplies the file types a library accepts, one set per LibraryType. The
    /// library browser keeps RootFolders, CurrentFolder, Recents, RecentIndex and SelectedFiles
    /// together. Setting RootFolders resets the other four, so set it first and then navigate.
    /// NavigateTo does nothing when the target folder is already current. RecentIndex points into
    /// Recents, and CanNavigateBack and CanNavigateForward tell whether there is an entry on either
    /// side of it.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public interface ILibraryFileTypesProvider
    {
        /// <summary>
        /// This returns the extensions allowed for the given library type. Callers filter the
        /// browsed files by this list, so an empty result leaves nothing to show.
        /// </summary>
        IEnumerable<string> GetAllowedFileTypes(LibraryType libraryType);
    }

    /// <summary>
    /// This interface represents a Library.
    /// To populate the Library, each Tab (such as the Presets, which focuses on presets, the Models showing 3D models, etc) will have a library view model.
    /// It is a Library because it manages library browsing tasks such as filtering, sorting and showing files.
    /// Once you've externally constructed some IFileViewModels from your service providing the files, pass them to the RootFolders property of the view model.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public interface ILibraryBrowserViewModel
    {
        /// <summary>
        /// Gets the title for the library. This title will be displayed in the library field header.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// The libary type used to identify the access path to the backend service
        /// </summary>
        LibraryType LibraryType { get; }

        /// <summary>
        /// The view model describing the library.
        /// </summary>
        IFileViewModel FileViewModel { get; }

        /// <summary>
        /// Gets the collection view of the files collection. This collection will contain the filtered, sorted files and be rebuilt automatically upon certain property changed events.
        /// </summary>
        ICollectionView FilesCollectionView { get; }

        /// <summary>
        /// Gets or sets the root folders containing files that should be browsed. On set, this property resets the CurrentFolder property, the Recents, RecentIndex, and SelectedFiles properties.
        /// </summary>
        IEnumerable<IFileViewModel> RootFolders { get; set; }

        /// <summary>
        /// Gets or sets the current folder that the library is currently browsing.
        /// </summary>
        string CurrentFolder { get; set; }

        /// <summary>
        /// The list of files that are currently selected by the user.
        /// </summary>
        IList<IFileViewModel> SelectedFiles { get; set; }

        /// <summary>
        /// Gets or sets the current view mode. Settings this property will trigger resort and refilter of the files to update the appropriate thumbnails and information for the new view mode.
        /// </summary>
        ViewModes ViewMode { get; set; }

        /// <summary>
        /// If true, this will signal the Views to have the Search field focused and ready for editing.
        /// </summary>
        bool StartSearch { get; set; }

        /// <summary>
        /// The text in the search field.
        /// </summary>
        string SearchString { get; set; }

        /// <summary>
        /// If true, the next navigation will show all sub-folders in the newly chosen folder. this is only used in the filters and sorters; it is not persisted, as the library defaults to not showing folders.
        /// </summary>
        bool ShowDirectories { get; set; }


        #region Sort
        /// <summary>
        /// Gets or sets the property to sort by. Setting this property triggers a resort and refilter of the collection.
        /// </summary>
        SortProperties SortProperty { get; set; }

        /// <summary>
        /// Gets or sets the sort order (Ascending or Descending). Setting this property triggers a resort and refilter of the collection.
        /// </summary>
        ListSortDirection SortOrder { get; set; }

        /// <summary>
        /// An enumeration of properties that this library supports sorting by.
        /// </summary>
        IEnumerable<SortProperties> SupportedSortProperties { get; }

        /// <summary>
        /// This command is linked to the UI for the sorting property.
        /// </summary>
        ICommand SortPropertyCommand { get; }


        /// <summary>
        /// This command is linked to the UI for the sorting order.
        /// </summary>
        ICommand SortOrderCommand { get; }


        #endregion

        #region history navigation

        /// <summary>
        /// Returns true if the current folder has a previous folder.
        /// </summary>
        bool CanNavigateBack { get; }

        /// <summary>
        /// Returns true if the current folder has a next folder.
        /// </summary>
        bool CanNavigateForward { get; }

        /// <summary>
        /// Returns true if the current folder is not the root folder.
        /// </summary>
        bool CanNavigateUp { get; }

        /// <summary>
        /// Navigates to the target folder. If the target folder is altready current, does nothing.
        /// </summary>
        /// <param name="folder"></param>
        void NavigateTo(string folder);

        /// <summary>
        /// The path history. This can be used by the ui to rapidly visit anywhere we've already been in the file hierarchy.
        /// </summary>
        IList<string> Recents { get; }

        /// <summary>
        /// Gets the index of the current location in the Recents. 
        /// </summary>
        int RecentIndex { get; }

        #endregion
    }
}
