/*
 * Presents a folder tree of web-library items as a library browser: root nodes of
 * WebFileViewModel, a current node whose children feed a filtered collection view, and a
 * back/forward history. The history is kept in Recents, with RecentIndex marking the current
 * entry. Choosing a folder through SelectedFolder, or calling NavigateTo with a path, trims
 * forward history, appends the path and moves there. Back and forward only move the index and find
 * the node again by full path. The two SetCurrentFolderInternal overloads align the selection, the
 * parent folder and the view; when no node is current they create a new root node. The selected
 * folder's PropertyChanged is watched so that a change of Children rebuilds the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Input;
using Daldarix.Cloud.Common.Models;
using Daldarix.Common.AppFramework.Environment;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Presentation.BasicControls;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    [Obfuscation(Exclude = true)]
    public class WebLibraryViewModel : BaseLibraryBrowserViewModel, ILibraryBrowserViewModel
    {
        /// <summary>
        /// Read from the application settings on every access.
        /// </summary>
        public static string WebLibraryServiceUrl =>
            Properties.Settings.Default.CloudLibraryServerUrl;

        private readonly SharedApplicationSettings sharedApplicationSettings;
        private readonly Common.Interfaces.Threading.ILongJobManager longJobManager;
        private readonly Common.Interfaces.UI.INotifications notifications;

        private ObservableCollection<IFileViewModel> rootFolders;
        /// <summary>
        /// True while the SelectedFolder setter runs. Any assignment to SelectedFolder made during
        /// that time, such as one triggered by a raised change notification, is ignored.
        /// </summary>
        private bool _isChanging;
        private string title;
        /// <summary>
        /// The node whose children are shown. UpdateCollectionView makes selectedFolder match it
        /// when the two differ.
        /// </summary>
        private WebFileViewModel fileViewModel;
        /// <summary>
        /// The folder whose PropertyChanged is subscribed. Both the setter and SetSelectedFolder
        /// unsubscribe the old folder before subscribing the new one, so only one subscription is
        /// held.
        /// </summary>
        public WebFileViewModel selectedFolder;
        private RelayCommand navigateBackCommand;
        private RelayCommand navigateForwardCommand;
        private RelayCommand navigateUpCommand;
        private DelegateCommand refreshFolderCommand;
        private RelayCommand refreshSelectedFilesCommand;
        private RelayCommand sortOrderCommand;
        private RelayCommand sortPropertyCommand;
        private RelayCommand _viewModeCommand;
        private RelayCommand expandTreeViewCommand;
        private RelayCommand collapseTreeViewCommand;

        public string Title
        {
            get => title;
            set
            {
                title = value;
                RaiseThisPropertyChanged();
            }
        }

        public IFileViewModel FileViewModel => fileViewModel;

        public IFileViewModel SelectedFolder
        {
            get => selectedFolder;
            set
            {
                // Reassigning the same folder, or assigning during a change already in progress,
                // does nothing.
                if (ReferenceEquals(selectedFolder, value) || _isChanging)
                {
                    return;
                }

                _isChanging = true;

                // Update old selection.
                if (selectedFolder != null)
                {
                    selectedFolder.IsSelected = false;
                    selectedFolder.PropertyChanged -= OnSelectedFolderPropertyChanged;
                }

                // A value that is not a WebFileViewModel becomes null and takes the clearing
                // branch below.
                selectedFolder = value as WebFileViewModel;

                if (selectedFolder != null)
                {
                    // Update new selection.
                    selectedFolder.IsSelected = true;
                    selectedFolder.PropertyChanged += OnSelectedFolderPropertyChanged;

                    // Records the folder in the history and shows its contents.
                    NavigateTo(selectedFolder);
                }
                else
                {
                    // With no selection, the current folder, the shown node and the view are all
                    // cleared, and bindings are notified.
                    SetCurrentFolder(null);
                    fileViewModel = null;
                    UpdateCollectionView();
                    RaisePropertyChanged(nameof(CurrentFolder));
                    RaisePropertyChanged(nameof(FileViewModel));
                }

                // Lets the refresh command re-query whether it can run.
                refreshFolderCommand?.Invalidate();

                _isChanging = false;
                // Raised only after the guard is reset, so handlers that react may set
                // SelectedFolder again.
                RaiseThisPropertyChanged();
            }
        }

        /// <summary>
        /// History of folder full paths. RecentIndex holds the position of the current folder, or
        /// -1 when the history is empty.
        /// </summary>
        private IList<string> recents = new ObservableCollection<string>();

        public IEnumerable<IFileViewModel> RootFolders
        {
            get => rootFolders;
            set
            {
                // The given sequence is copied into a new collection. A null value throws, as the
                // ObservableCollection constructor rejects null.
                rootFolders = new ObservableCollection<IFileViewModel>(value);
                RaiseThisPropertyChanged();
            }
        }

        public override IList<string> Recents
        {
            get => recents;

            protected set
            {
                if (ReferenceEquals(recents, value))
                {
                    return;
                }

                recents = value;
                RaiseThisPropertyChanged();
            }
        }

        private int recentIndex = -1;

        public override int RecentIndex
        {
            get => recentIndex;

            protected set
            {
                if (recentIndex == value)
                {
                    return;
                }

                recentIndex = value;
                RaiseThisPropertyChanged();
            }
        }

        /// <summary>
        /// True only when the shown node has a WebFileViewModel parent; a root node has none.
        /// </summary>
        public bool CanNavigateUp => fileViewModel?.Parent is WebFileViewModel;

        public override ICommand NavigateBackCommand
        {
            get
            {
                if (navigateBackCommand == null)
                {
                    // Created on first read. The command's enabled state follows CanNavigateBack.
                    navigateBackCommand = new RelayCommand(param => NavigateBack(),
                        param => CanNavigateBack);
                }

                return navigateBackCommand;
            }
        }

        public override ICommand NavigateForwardCommand
        {
            get
            {
                if (navigateForwardCommand == null)
                {
                    navigateForwardCommand = new RelayCommand(param => NavigateForward(),
                        param => CanNavigateForward);
                }

                return navigateForwardCommand;
            }
        }

        public override ICommand NavigateUpCommand
        {
            get
            {
                if (navigateUpCommand == null)
                {
                    navigateUpCommand = new RelayCommand(param => NavigateUp(), param => CanNavigateUp);
                }

                return navigateUpCommand;
            }
        }

        public ICommand RefreshFolderCommand
        {
            get
            {
                if (refreshFolderCommand == null)
                {
                    refreshFolderCommand = new DelegateCommand(RefreshFolderHandler, CanRefreshFolder);
                }

                return refreshFolderCommand;
            }
        }

        public ICommand RefreshSelectedFilesCommand
        {
            get
            {
                if (refreshSelectedFilesCommand == null)
                {
                    refreshSelectedFilesCommand =
                        new RelayCommand(x => RefreshSelectedFilesHandler(),
                            x => CanRefreshSelectedFiles());
                }

                return refreshSelectedFilesCommand;
            }
        }

        public override ICommand SortOrderCommand => sortOrderCommand ??
                                                     (sortOrderCommand =
                                                         new RelayCommand(SortOrderCommandHandler));

        public override ICommand SortPropertyCommand => sortPropertyCommand ??
                                                        (sortPropertyCommand =
                                                            new RelayCommand(
                                                                SortPropertyCommandHandler));

        /// <summary>
        /// The command parameter must be a ViewModes value, because it is cast directly.
        /// </summary>
        public override ICommand ViewModeCommand => _viewModeCommand ??
                                                    (_viewModeCommand = new RelayCommand(
                                                        obj => ViewMode = (ViewModes)obj));

        public override ICommand ExpandTreeViewCommand
        {
            get
            {
                if (expandTreeViewCommand == null)
                {
                    // Only toggles the visibility flag of the folder tree pane.
                    expandTreeViewCommand = new RelayCommand(_ => IsFolderTreeViewVisible = true);
                }

                return expandTreeViewCommand;
            }
        }

        public override ICommand CollapseTreeViewCommand
        {
            get
            {
                if (collapseTreeViewCommand == null)
                {
                    collapseTreeViewCommand = new RelayCommand(_ => IsFolderTreeViewVisible = false);
                }

                return collapseTreeViewCommand;
            }
        }

        /// <summary>
        /// The explicit interface members below forward to the inherited members of the same name.
        /// </summary>
        LibraryType ILibraryBrowserViewModel.LibraryType => LibraryType;

        ICollectionView ILibraryBrowserViewModel.FilesCollectionView => FilesCollectionView;

        string ILibraryBrowserViewModel.CurrentFolder
        {
            get => CurrentFolder;
            set => CurrentFolder = value;
        }

        IList<IFileViewModel> ILibraryBrowserViewModel.SelectedFiles
        {
            get => SelectedFiles;
            set => SelectedFiles = value;
        }

        ViewModes ILibraryBrowserViewModel.ViewMode
        {
            get => ViewMode;
            set => ViewMode = value;
        }

        bool ILibraryBrowserViewModel.StartSearch
        {
            get => StartSearch;
            set => StartSearch = value;
        }

        string ILibraryBrowserViewModel.SearchString
        {
            get => SearchString;
            set => SearchString = value;
        }

        bool ILibraryBrowserViewModel.ShowDirectories
        {
            get => ShowDirectories;
            set => ShowDirectories = value;
        }

        SortProperties ILibraryBrowserViewModel.SortProperty
        {
            get => SortProperty;
            set => SortProperty = value;
        }

        ListSortDirection ILibraryBrowserViewModel.SortOrder
        {
            get => SortOrder;
            set => SortOrder = value;
        }

        IEnumerable<SortProperties> ILibraryBrowserViewModel.SupportedSortProperties =>
            SupportedSortProperties;

        bool ILibraryBrowserViewModel.CanNavigateBack => CanNavigateBack;

        bool ILibraryBrowserViewModel.CanNavigateForward => CanNavigateForward;

        public WebLibraryViewModel(
            SharedApplicationSettings sharedApplicationSettings,
            IUserSettings userSettings,
            LibraryType libraryType,
            Common.Interfaces.Threading.ILongJobManager longJobManager,
            Common.Interfaces.UI.INotifications notifications)
            : base(userSettings, libraryType)
        {
            this.sharedApplicationSettings = sharedApplicationSettings;
            this.longJobManager = longJobManager;
            this.notifications = notifications;
            // The title starts as the enum name of the library type.
            title = libraryType.ToString();
            rootFolders = new ObservableCollection<IFileViewModel>();
        }

        protected override void NavigateForward()
        {
            // RecentIndex is increased before indexing, so the last entry has no forward step.
            if (Recents.Count <= RecentIndex + 1)
            {
                return;
            }

            // Example: with Recents [A, B, C] and RecentIndex 1, forward moves the index to 2 and
            // looks up node C by its path.
            var folder = FindFileViewModel(Recents[++RecentIndex], RootFolders);
            SetCurrentFolderInternal(folder);
        }

        protected override void NavigateBack()
        {
            // RecentIndex is decreased before indexing, so the first entry and an empty history
            // (-1) have no back step.
            if (RecentIndex <= 0)
            {
                return;
            }

            // Example: with Recents [A, B] and RecentIndex 1, back moves the index to 0 and shows
            // A.
            var folder = FindFileViewModel(Recents[--RecentIndex], RootFolders);
            SetCurrentFolderInternal(folder);
        }

        /// <summary>
        /// Unlike NavigateTo, this keeps the forward entries. It appends the parent's path only
        /// when the last entry differs from it. Example: [A, A/B] at index 1 becomes [A, A/B, A] at
        /// index 2.
        /// </summary>
        protected override void NavigateUp()
        {
            var parent = fileViewModel.Parent as WebFileViewModel;
            if (parent == null)
            {
                return;
            }

            var lastRecent = Recents.LastOrDefault();
            if (lastRecent == null || lastRecent != parent.FullPath)
            {
                Recents.Add(parent.FullPath);
                RecentIndex++;
            }

            SetCurrentFolderInternal(parent);
        }

        public override void NavigateTo(string folder)
        {
            if (string.IsNullOrEmpty(folder))
            {
                return;
            }

            // Maybe remove forward recents.
            while (Recents.Count > RecentIndex + 1)
            {
                Recents.RemoveAt(Recents.Count - 1);
            }

            var lastRecent = Recents.LastOrDefault();
            // Once trimmed, the last entry is the current one, so navigating to the current path
            // adds no duplicate. An empty history gets its first entry at index 0.
            if (lastRecent == null || lastRecent != folder)
            {
                Recents.Add(folder);
                RecentIndex++;
            }

            SetCurrentFolderInternal(Recents[RecentIndex]);
        }

        /// <summary>
        /// There is no view without a current folder, so the filter has nothing to apply to.
        /// </summary>
        protected override void UpdateFilter()
        {
            if (FilesCollectionView == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(SearchString))
            {
                // The list of children is directly accessible
                FilesCollectionView = CollectionViewSource.GetDefaultView(fileViewModel.Children);
                RaisePropertyChanged(nameof(FilesCollectionView));
            }
            else
            {
                // This will search the full folder, instead of just the current files.
                FilesCollectionView = CollectionViewSource.GetDefaultView(fileViewModel.ChildrenTree);
                RaisePropertyChanged(nameof(FilesCollectionView));
            }

            // The same filter serves both views. With an empty search it still drops items that
            // are not IFileViewModel.
            FilesCollectionView.Filter = DoSearchFilter;
        }

        /// <summary>
        /// Matches a case-insensitive substring of Label by lower-casing both strings; for example,
        /// "stu" matches "Studio".
        /// </summary>
        private bool DoSearchFilter(object param)
        {
            if (!(param is IFileViewModel o))
            {
                return false;
            }

            if (string.IsNullOrEmpty(SearchString))
            {
                return true;
            }

            return o.Label.ToLowerInvariant().Contains(SearchString.ToLowerInvariant());
        }

        /// <summary>
        /// Depth-first search over folders only, comparing FullPath with ordinal string equality.
        /// It returns the first match in tree order, and null when there is no match or the match
        /// is not a WebFileViewModel.
        /// </summary>
        private static WebFileViewModel FindFileViewModel(string targetFolderFullPath,
            IEnumerable<IFileViewModel> folders)
        {
            if (folders == null)
            {
                return null;
            }

            var subFolders = folders.Where(x => x.IsAFolder);
            foreach (var subFolder in subFolders)
            {
                if (subFolder.FullPath == targetFolderFullPath)
                {
                    return subFolder as WebFileViewModel;
                }

                var fileViewModel = FindFileViewModel(targetFolderFullPath, subFolder.Children);
                if (fileViewModel != null)
                {
                    return fileViewModel;
                }
            }
            return null;
        }

        /// <summary>
        /// Used by back, forward and up, so it bypasses the SelectedFolder setter and leaves the
        /// history untouched. Null or non-folder nodes are ignored.
        /// </summary>
        private void SetCurrentFolderInternal(WebFileViewModel folder)
        {
            if (folder == null || !folder.IsAFolder)
            {
                return;
            }

            if (selectedFolder.IsSelected)
            {
                selectedFolder.IsSelected = false;
            }

            fileViewModel = folder;
            // Sets fileViewModel before the string overload runs, so that overload takes its
            // existing-node branch.
            SetSelectedFolder(folder);
            folder.IsSelected = true;

            RaisePropertyChanged(nameof(SelectedFolder));

            SetCurrentFolderInternal(folder.FullPath);
        }

        /// <summary>
        /// do not call this method from within OnSelectedFolderPropertyChanged </summary>
        /// <param name="folder"/>
        private void SetSelectedFolder(WebFileViewModel folder)
        {
            if (selectedFolder != null)
            {
                selectedFolder.PropertyChanged -= OnSelectedFolderPropertyChanged;
            }

            selectedFolder = folder;

            if (selectedFolder != null)
            {
                selectedFolder.PropertyChanged += OnSelectedFolderPropertyChanged;
            }
        }

        /// <summary>
        /// Sets the base current folder, then sets the parent folder from the shown node. When
        /// there is no shown node, it creates a root node for the path instead.
        /// </summary>
        private void SetCurrentFolderInternal(string folder)
        {
            SetCurrentFolder(folder);

            if (fileViewModel != null)
            {
                var parent = fileViewModel.Parent as WebFileViewModel;
                // Root nodes pass a null parent folder.
                SetParentFolder(parent != null ? parent.BaseModel.Path : null);
            }
            else // Add a new root folder
            {
                SetParentFolder(null);

                var model = new PathModel
                {
                    DisplayName = CurrentFolder,
                    IsFolder = true,
                    Path = CurrentFolder,
                    RootFolder = string.Empty
                };

                fileViewModel = new WebFileViewModel(null, model, sharedApplicationSettings, UserSettings,
                    notifications)
                { IsSelected = true };

                // The new node is added to RootFolders so that it appears in the tree as selected.
                rootFolders.Add(fileViewModel);
            }

            RaisePropertyChanged(nameof(CurrentFolder));
            RaisePropertyChanged(nameof(FileViewModel));
            RaisePropertyChanged(nameof(RootFolders));

            UpdateCollectionView();
        }

        /// <summary>
        /// A missing current folder clears the view. Otherwise the view is built over the shown
        /// node's children, and the filter is applied, which swaps in the whole subtree while
        /// searching. The selection is then aligned to the shown node, and IsDownloaded is
        /// refreshed for every item in the view.
        /// </summary>
        private void UpdateCollectionView()
        {
            if (string.IsNullOrEmpty(CurrentFolder))
            {
                FilesCollectionView = null;
                RaisePropertyChanged(nameof(FilesCollectionView));
                return;
            }

            FilesCollectionView = CollectionViewSource.GetDefaultView(fileViewModel.Children);

            UpdateFilter();

            if (!ReferenceEquals(selectedFolder, fileViewModel))
            {
                SetSelectedFolder(fileViewModel);
                RaisePropertyChanged(nameof(SelectedFolder));
            }
            var fileViewModels = FilesCollectionView
                .SourceCollection.Cast<object>()
                .Select(fcv => fcv as WebFileViewModel);
            foreach (var webFileViewModel in fileViewModels)
            {
                // IsDownloaded reflects whether a file exists at the item's local path at the
                // moment the view was rebuilt.
                webFileViewModel.IsDownloaded = System.IO.File.Exists(webFileViewModel.FullLocalPath);
            }

            RaisePropertyChanged(nameof(FilesCollectionView));
        }

        private void NavigateTo(WebFileViewModel webFileViewModel)
        {
            // Set before the string NavigateTo, so the string overload of SetCurrentFolderInternal
            // finds a shown node and does not create a new root.
            fileViewModel = webFileViewModel;

            NavigateTo(fileViewModel.FullPath);

            RaisePropertyChanged(nameof(FileViewModel));
            RaisePropertyChanged(nameof(CurrentFolder));
        }

        /// <summary>
        /// Refresh is always enabled; the handler does nothing when no folder is selected.
        /// </summary>
        private bool CanRefreshFolder()
        {
            return true;
        }
        private void RefreshFolderHandler()
        {
            selectedFolder?.Refresh();
        }
        private bool CanRefreshSelectedFiles()
        {
            // Enabled only for a non-empty selection.
            return SelectedFiles != null && SelectedFiles.Count > 0;
        }
        private void RefreshSelectedFilesHandler()
        {
            // Only selected web items that are files are refreshed; folders and other item types
            // are skipped.
            var webFiles = SelectedFiles.OfType<IWebFileViewModel>().Where(x => x.IsAFile);
            foreach (var webFile in webFiles)
            {
                webFile.Refresh();
            }
        }

        /// <summary>
        /// Attached only to the selected folder. A change of its Children clears the view and
        /// rebuilds it from the new children.
        /// </summary>
        private void OnSelectedFolderPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IFileViewModel.Children))
            {
                FilesCollectionView = null;
                UpdateCollectionView();
            }
        }
    }
}
