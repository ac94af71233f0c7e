using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Common.DataModel.ViewModels
{
    /// <summary>
    /// Base data model in which store the properties and commands for library
    /// browser view model.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public abstract class BaseLibraryBrowserViewModel : DispatcherViewModel
    {
        private string _parentFolder = string.Empty;
        private string _currentFolder = string.Empty;
        private IEnumerable<IFileViewModel> _rootFolders = new List<IFileViewModel>();

        private IList<IFileViewModel> _selectedFiles;

        /// <summary>
        /// Maps each sort option to the item property name handed to SortDescription, so the
        /// strings must match property names on the file items. None has no entry, and any other
        /// SortProperties value without one makes UpdateSortDescription throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<SortProperties, string> _supportedSortProperties =
            new Dictionary<SortProperties, string>
            {
                {SortProperties.Name, "Name"},
                {SortProperties.Date, "DateModified"},
                {SortProperties.Type, "Extension"}
            };

        private IFileViewModel _fileViewModel;
        private bool _isFolderTreeViewVisible;
        private readonly LibraryType _libraryType;
        private ICollectionView _collectionView;

        private bool showDirectories = true;
        private bool startSearch;
        private string searchString;

        protected BaseLibraryBrowserViewModel(IUserSettings userSettings, LibraryType libraryType)
        {
            UserSettings = userSettings;
            _libraryType = libraryType;
            // Null, not the empty string the field starts with, means no parent. CanNavigateUp
            // tests for null, so an empty string would still allow navigating up.
            _parentFolder = null;

            // Folder tree visibility is stored per library type, so each library remembers its own
            // setting.
            _isFolderTreeViewVisible = userSettings.GetLibraryFolderVisibility(libraryType);

            UpdateSortDescription();
        }

        /// <summary>
        /// The user settings.
        /// </summary>
        protected IUserSettings UserSettings { get; }

        /// <summary>
        /// The file view to be shown in the file preview.
        /// </summary>
        public IFileViewModel FileViewModel
        {
            get { return _fileViewModel; }
            protected set
            {
                _fileViewModel = value;
                RaiseThisPropertyChanged();
            }
        }

        /// <summary>
        /// The library root folders.
        /// </summary>
        public IEnumerable<IFileViewModel> RootFolders
        {
            get { return _rootFolders; }
            set
            {
                _rootFolders = value;
                RaiseThisPropertyChanged();
            }
        }

        /// <summary>
        /// Collection in which search and select the available files.
        /// </summary>
        public ICollectionView FilesCollectionView
        {
            get { return _collectionView; }
            protected set
            {
                _collectionView = value;
                RaiseThisPropertyChanged();
            }
        }

        /// <summary>
        /// Files selected in the list.
        /// </summary>
        public IList<IFileViewModel> SelectedFiles
        {
            get { return _selectedFiles; }
            set
            {
                _selectedFiles = value;
                RaiseThisPropertyChanged();
            }
        }

        /// <summary>
        /// Current folder path.
        /// </summary>
        public string CurrentFolder
        {
            get { return _currentFolder; }
            // Assignment navigates rather than storing; the field only changes through
            // SetCurrentFolder.
            set { NavigateTo(value); }
        }

        /// <summary>
        /// The view mode of the file browser.
        /// </summary>
        public ViewModes ViewMode
        {
            get { return UserSettings?.LibraryViewMode ?? ViewModes.SmallList; }
            set
            {
                // With no user settings the value has nowhere to live, so writes are dropped and
                // the getter keeps returning List.
                if (UserSettings == null)
                    return;

                UserSettings.LibraryViewMode = value;
                RaiseThisPropertyChanged();
            }
        }

        /// <summary>
        /// Whether to show the folder tree view.
        /// </summary>
        public bool IsFolderTreeViewVisible
        {
            get { return _isFolderTreeViewVisible; }
            set
            {
                // Equal values return early, so the settings store is not rewritten and no
                // redundant notification fires.
                if (_isFolderTreeViewVisible == value)
                    return;

                _isFolderTreeViewVisible = value;
                RaiseThisPropertyChanged();

                if (UserSettings != null)
                    UserSettings.SetLibraryFolderVisibility(_libraryType, value);
            }
        }

        /// <summary>
        /// The type of library that is contained in the user settings.
        /// </summary>
        public LibraryType LibraryType
        {
            get { return _libraryType; }
        }

        /// <summary>
        /// The property which is used for sorting the files in the list view.
        /// </summary>
        public SortProperties SortProperty
        {
            get { return UserSettings?.LibrarySortProperty ?? SortProperties.Name; }
            set
            {
                if (UserSettings == null)
                    return;

                // Store before calling UpdateSortDescription, which reads SortProperty back from
                // the user settings.
                UserSettings.LibrarySortProperty = value;
                RaiseThisPropertyChanged();

                UpdateSortDescription();
            }
        }

        /// <summary>
        /// The order which is used for sorting the files in the list view.
        /// </summary>
        public ListSortDirection SortOrder
        {
            get { return UserSettings?.LibrarySortOrder ?? ListSortDirection.Ascending; }
            set
            {
                if (UserSettings == null)
                    return;

                UserSettings.LibrarySortOrder = value;
                RaiseThisPropertyChanged();

                UpdateSortDescription();
            }
        }

        /// <summary>
        /// All the sort properties supported by this view model.
        /// </summary>
        public IEnumerable<SortProperties> SupportedSortProperties
        {
            get { return _supportedSortProperties.Keys; }
        }

        /// <summary>
        /// Whether using the navigate back command has any effect.
        /// </summary>
        public bool CanNavigateBack
        {
            // With three recents and RecentIndex 2, back is possible and forward is not; an empty
            // list with index 0 allows neither.
            get { return RecentIndex > 0; }
        }

        /// <summary>
        /// Whether using the navigate forward command has any effect.
        /// </summary>
        public bool CanNavigateForward
        {
            get { return RecentIndex < Recents.Count - 1; }
        }

        /// <summary>
        /// Whether using the navigate up command has any effect.
        /// </summary>
        public bool CanNavigateUp
        {
            get
            {
                // A root folder has no navigable parent, whatever _parentFolder holds. The
                // comparison is an exact, case-sensitive string match, so a path differing only in
                // case or a trailing separator is not seen as a root.
                if (_rootFolders.Any(f => f.FullPath.Equals(_currentFolder)))
                    return false;

                return _parentFolder != null;
            }
        }

        /// <summary>
        /// Command to navigate back to the previous assets folder.
        /// </summary>
        public abstract ICommand NavigateBackCommand { get; }
        /// <summary>
        /// Command to navigate back to the previous assets folder.
        /// </summary>
        protected abstract void NavigateBack();

        /// <summary>
        /// Command to navigate forward to the next assets folder.
        /// </summary>
        public abstract ICommand NavigateForwardCommand { get; }
        /// <summary>
        /// Command to navigate forward to the next assets folder.
        /// </summary>
        protected abstract void NavigateForward();

        /// <summary>
        /// Command to navigate to the ancestor folder of the current folder.
        /// </summary>
        public abstract ICommand NavigateUpCommand { get; }
        /// <summary>
        /// Command to navigate to the ancestor folder of the current folder.
        /// </summary>
        protected abstract void NavigateUp();

        /// <summary>
        /// Command to navigate to an arbitraty folder
        /// </summary>
        /// <param name="folder">folder path to navigate to</param>
        public abstract void NavigateTo(string folder);

        /// <summary>
        /// Command to switch between the icon and list view modes.
        /// </summary>
        public abstract ICommand ViewModeCommand { get; }

        public abstract ICommand CollapseTreeViewCommand { get; }

        public abstract ICommand ExpandTreeViewCommand { get; }

        /// <summary>
        /// Command to set which file property is used for sorting the files in
        /// the list view.
        /// </summary>
        public abstract ICommand SortPropertyCommand { get; }

        /// <summary>
        /// Route event for the <see cref="SortPropertyCommand"/> that can be
        /// handled in the <see cref="SortPropertyCommandHandler"/> method.
        /// </summary>
        /// <param name="param">the SortProperty parameter</param>
        protected void SortPropertyCommandHandler(object param)
        {
            // A null or unrecognised parameter leaves the sort unchanged.
            var sortProperty = param as SortProperties?;
            if (!sortProperty.HasValue)
                return;

            SortProperty = sortProperty.Value;
        }

        /// <summary>
        /// Command to set the order used for sorting the files in the list view.
        /// </summary>
        public abstract ICommand SortOrderCommand { get; }

        /// <summary>
        /// Route event for the <see cref="SortOrderCommand"/> that can be
        /// handled in the <see cref="SortOrderCommandHandler"/> method.
        /// </summary>
        /// <param name="param">the List.SortDirection parameter</param>
        protected void SortOrderCommandHandler(object param)
        {
            var sortOrder = param as ListSortDirection?;
            if (!sortOrder.HasValue)
                return;

            SortOrder = sortOrder.Value;
        }

        /// <summary>
        /// Most recent used paths.
        /// </summary>
        public abstract IList<string> Recents { get; protected set; }

        /// <summary>
        /// The index to the most recent used paths.
        /// </summary>
        public abstract int RecentIndex { get; protected set; }

        /// <summary>
        /// Updates the sort description used to order the items in the list
        /// view.
        /// </summary>
        private void UpdateSortDescription()
        {
            // Nothing to sort until a subclass assigns the view; setting FilesCollectionView does
            // not apply the sort by itself.
            if (FilesCollectionView == null)
                return;

            // DeferRefresh batches the clear and the add into a single refresh when the block
            // ends, so the list is not re-sorted twice or shown unsorted in between.
            using (FilesCollectionView.DeferRefresh())
            {
                FilesCollectionView.SortDescriptions.Clear();

                // None means unsorted source order, and it must be checked here because the
                // dictionary has no entry for it.
                if (SortProperty != SortProperties.None)
                {
                    var sortDescription = new SortDescription(
                        _supportedSortProperties[SortProperty],
                        SortOrder);
                    FilesCollectionView.SortDescriptions.Add(sortDescription);
                }
            }
        }

        /// <summary>
        /// Whether to do a deep search.
        /// </summary>
        public bool StartSearch
        {
            get { return startSearch; }
            set
            {
                startSearch = value;
                RaiseThisPropertyChanged();
            }
        }

        /// <summary>
        /// The search string to search for in files.
        /// </summary>
        public string SearchString
        {
            get { return searchString; }
            set
            {
                // Unchanged text skips the notification and a refilter of the whole list.
                if (searchString == value)
                {
                    return;
                }
                searchString = value;
                RaiseThisPropertyChanged();
                UpdateFilter();
            }
        }

        /// <summary>
        /// Whether to show directories.
        /// </summary>
        public bool ShowDirectories
        {
            get { return showDirectories; }
            set
            {
                if (showDirectories==value)
                {
                    return;
                }
                showDirectories = value;
                RaiseThisPropertyChanged();
                UpdateFilter();
            }
        }

        protected abstract void UpdateFilter();

        /// <summary>
        /// Filter predicate: anything that is not an IFileViewModel, including null, is filtered
        /// out along with hidden files.
        /// </summary>
        protected static bool FileIsNotHidden(object obj)
        {
            var asFile = obj as IFileViewModel;
            return asFile != null && !asFile.IsHidden;
        }

        /// <summary>
        /// Sets the field directly, bypassing NavigateTo and raising no PropertyChanged, so a
        /// NavigateTo implementation can record the path without recursing through the
        /// CurrentFolder setter.
        /// </summary>
        protected void SetCurrentFolder(string folder)
        {
            _currentFolder = folder;
        }

        protected void SetParentFolder(string folder)
        {
            // Passing null makes CanNavigateUp false.
            _parentFolder = folder;
        }
    }
}
