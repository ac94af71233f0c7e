/*
 * Adapts the general file browser into a library view for one or two library types. Root folders
 * come from the user's configured folders, and the listed files are limited to the types those
 * libraries allow. A root falls back to the root of the drive holding the system folder when no
 * user folder is configured. The ILibraryBrowserViewModel members forward to the inherited browser
 * members, so the interface and the class share one state.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.UI.FilesAndFolders;
using Daldarix.Common.Base.General;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{

    [Obfuscation( Exclude = true )]
    public class FileLibraryViewModel : FileBrowserViewModel, ILibraryBrowserViewModel
    {
        /// <summary>
        /// Root of the drive that holds the system folder, computed once for all instances. For
        /// example, a system folder under "C:\Windows" gives "C:\". It is the fallback when no user
        /// folder is configured.
        /// </summary>
        private static readonly string rootFolder;

        private string title;
        private bool isExpanded;
        private bool isSelected;

        static FileLibraryViewModel()
        {
            rootFolder = System.IO.Path.GetPathRoot( System.Environment.GetFolderPath( System.Environment.SpecialFolder.System ) );
        }

        /// <summary>
        /// Title is the library type's name. With null userFolders no root folders are set here,
        /// and with a null provider AllowedFileTypes is left untouched.
        /// </summary>
        public FileLibraryViewModel( ILibraryFileTypesProvider libraryFileTypesProvider, IUserFolders userFolders, IUserSettings userSettings, LibraryType libraryType )
            : base( userSettings, libraryType )
        {
            title = libraryType.ToString();
            if( userFolders != null )
            {
                var rootFolder = userFolders.GetUserFolderPath( libraryType ) ?? FileLibraryViewModel.rootFolder;
                RootFolders = new List<IFileViewModel> { FileSystemViewModel.Get( rootFolder, userSettings ) };
            }

            if( libraryFileTypesProvider != null )
            {
                AllowedFileTypes = libraryFileTypesProvider.GetAllowedFileTypes( libraryType );
            }
        }

        /// <summary>
        /// Works like the single-type constructor but adds a second root for libraryType2 and joins
        /// the allowed types of both. The title and the base browser use only the first type. Each
        /// root falls back on its own, so one missing folder yields a drive root beside the other
        /// configured folder.
        /// </summary>
        public FileLibraryViewModel( ILibraryFileTypesProvider libraryFileTypesProvider, IUserFolders userFolders, IUserSettings userSettings, LibraryType libraryType, LibraryType libraryType2 )
            : base( userSettings, libraryType )
        {
            title = libraryType.ToString();
            if( userFolders != null )
            {
                var rootFolder = userFolders.GetUserFolderPath( libraryType ) ?? FileLibraryViewModel.rootFolder;
                var rootFolder2 = userFolders.GetUserFolderPath( libraryType2 ) ?? FileLibraryViewModel.rootFolder;

                RootFolders = new List<IFileViewModel> { FileSystemViewModel.Get( rootFolder, userSettings ), FileSystemViewModel.Get( rootFolder2, userSettings ) };
            }

            if( libraryFileTypesProvider != null )
            {
                // Both provider calls run now, while Concat joins their results only when
                // enumerated. Types allowed by both libraries appear twice.
                AllowedFileTypes = libraryFileTypesProvider.GetAllowedFileTypes( libraryType ).Concat( libraryFileTypesProvider.GetAllowedFileTypes( libraryType2 ) );
            }
        }

        public string Title
        {
            get => title;
            set
            {
                title = value;
                RaiseThisPropertyChanged( "Title" );
            }
        }

        public override string ToString()
        {
            return title;
        }

        /// <summary>
        /// Opens the library in the folder.
        /// </summary>
        public void SetInitialFolder( string folder )
        {
            NavigateTo( folder );
        }

        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                isExpanded = value;
                base.RaiseThisPropertyChanged( "IsExpanded" );
            }
        }

        /// <summary>
        /// Unlike IsExpanded, setting this raises no change notification.
        /// </summary>
        public bool IsSelected
        {
            get => isSelected;
            set => isSelected = value;
        }

        public string RootFolder => string.Empty;

        /// <summary>
        /// Each of these forwards to the inherited member of the same name, so reads and writes
        /// through the interface change the browser itself.
        /// </summary>
        LibraryType ILibraryBrowserViewModel.LibraryType => LibraryType;
        IFileViewModel ILibraryBrowserViewModel.FileViewModel => FileViewModel;
        System.ComponentModel.ICollectionView ILibraryBrowserViewModel.FilesCollectionView => FilesCollectionView;
        IEnumerable<IFileViewModel> ILibraryBrowserViewModel.RootFolders { get => RootFolders; set => RootFolders = value; }
        string ILibraryBrowserViewModel.CurrentFolder { get => CurrentFolder; set => CurrentFolder = value; }
        IList<IFileViewModel> ILibraryBrowserViewModel.SelectedFiles { get => SelectedFiles; set => SelectedFiles = value; }
        ViewModes ILibraryBrowserViewModel.ViewMode { get => ViewMode; set => ViewMode = value; }
        bool ILibraryBrowserViewModel.StartSearch { get => StartSearch; set => StartSearch = value; }
        string ILibraryBrowserViewModel.SearchString { get => SearchString; set => SearchString = value; }
        bool ILibraryBrowserViewModel.ShowDirectories { get => ShowDirectories; set => ShowDirectories = value; }
        SortProperties ILibraryBrowserViewModel.SortProperty { get => SortProperty; set => SortProperty = value; }
        ListSortDirection ILibraryBrowserViewModel.SortOrder { get => SortOrder; set => SortOrder = value; }
        IEnumerable<SortProperties> ILibraryBrowserViewModel.SupportedSortProperties => SupportedSortProperties;
        bool ILibraryBrowserViewModel.CanNavigateBack => CanNavigateBack;
        bool ILibraryBrowserViewModel.CanNavigateForward => CanNavigateForward;
        bool ILibraryBrowserViewModel.CanNavigateUp => CanNavigateUp;
    }
}
