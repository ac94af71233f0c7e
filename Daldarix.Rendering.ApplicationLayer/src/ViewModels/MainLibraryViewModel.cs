/*
 * Presents the local and web libraries as tabs, and forwards search, sort, view-mode and
 * navigation state to whichever library sits behind the selected tab. The constructor builds the
 * local FileLibraryViewModels and collects all their root folders into allFileViewModels. Web
 * libraries are built lazily, the first time BrowseLocalLibrary turns false. CurrentLibrary is not
 * stored: it is read from the DataContext of CurrentLibraryTab, so the forwarding properties
 * return defaults while no tab is selected. Selecting a tab re-runs those properties through
 * UpdateView so bound views pick up the new library's values.
 */
namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    using Daldarix.Common.AppFramework.Environment;
    using Daldarix.Common.Base;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel;
    using Daldarix.Common.DataModel.ViewModels;
    using Daldarix.Common.Interfaces;
    using Daldarix.Common.Interfaces.System;
    using Daldarix.Common.Interfaces.Threading;
    using Daldarix.Common.Interfaces.UI;
    using Daldarix.Common.Interfaces.ViewModels;
    using Daldarix.Common.Licensing;
    using Daldarix.Common.Project;
    using Daldarix.Presentation.BasicControls;
    using Daldarix.Rendering.ApplicationLayer.Network;

    using Microsoft.Practices.ObjectBuilder;

    using Binding = System.Windows.Data.Binding;
    using Brushes = System.Windows.Media.Brushes;
    using Point = System.Windows.Point;
    using TextBlock = System.Windows.Controls.TextBlock;

    [Obfuscation(Exclude = true)]
    public class MainLibraryViewModel : BaseViewModel, IMainLibraryViewModel
    {
        #region Fields

        public readonly IUserFolders userFolders;

        public readonly IUserApplicationDataFolders userApplicationDataFolders;

        public readonly IUserSettings userSettings;

        public readonly ILibraryFileTypesProvider libraryFileTypesProvider;

        public readonly ILongJobManager longJobManager;

        public readonly INotifications notifications;

        /// <summary>
        /// Assigned once in the constructor, in the order InitializeLibraries returns.
        /// </summary>
        public readonly ObservableCollection<FileLibraryViewModel> libraries;

        /// <summary>
        /// Stays null until InitializeRemoteLibraries runs. That null is the guard that keeps the
        /// web libraries from being built twice.
        /// </summary>
        public ObservableCollection<WebLibraryViewModel> webLibraries;

        /// <summary>
        /// Root folders of every local library, flattened in library order.
        /// </summary>
        public List<IFileViewModel> allFileViewModels;

        public List<IFileViewModel> allWebFileViewModels;

        /// <summary>
        /// Created on first access of its command property and cached after that.
        /// </summary>
        private RelayCommand refresh;

        private RelayCommand navUp;

        /// <summary>
        /// CurrentLibrary's setter searches this collection in local mode and webLibraryTabs in web
        /// mode.
        /// </summary>
        private readonly ObservableCollection<TabItem> libraryTabs = new ObservableCollection<TabItem>();

        private readonly ObservableCollection<TabItem> webLibraryTabs = new ObservableCollection<TabItem>();

        private DelegateCommand browseLocalLibraryCommand;

        /// <summary>
        /// Starts true, so the constructor builds no web library.
        /// </summary>
        private bool browseLocalLibrary = true;

        private TabItem currentLibraryTab;

        #endregion

        #region Constructors and Destructors

        public MainLibraryViewModel(
            IUserFolders userFolders,
            IUserApplicationDataFolders userApplicationDataFolders,
            IUserSettings userSettings,
            ILibraryFileTypesProvider libraryFileTypesProvider,
            ILongJobManager longJobManager,
            INotifications notifications)
        {
            this.userFolders = userFolders;
            this.userApplicationDataFolders = userApplicationDataFolders;
            this.userSettings = userSettings;
            this.libraryFileTypesProvider = libraryFileTypesProvider;
            this.longJobManager = longJobManager;
            this.notifications = notifications;

            // Materialised once, so the same library instances feed both allFileViewModels and the
            // Libraries collection.
            var libs = this.InitializeLibraries().ToList();

            this.allFileViewModels = new List<IFileViewModel>();
            // For example, nine libraries with two root folders each give eighteen entries.
            foreach (var library in libs)
            {
                foreach (var fvm in library.RootFolders)
                {
                    this.allFileViewModels.Add(fvm);
                }
            }

            this.libraries = new ObservableCollection<FileLibraryViewModel>(libs);
            // Get notified whenever network connection changes.
            NetworkStatus.AvailabilityChanged += NetworkAvailabilityChanged;
        }

        /// <summary>
        /// Only raises a notification. IsInternetAvailable re-reads NetworkStatus on each get.
        /// </summary>
        void NetworkAvailabilityChanged(object sender, NetworkStatusChangeEventArgs e)
        {
            this.RaisePropertyChanged("IsInternetAvailable");
        }

        #endregion

        #region Public Properties

        public bool StartSearch
        {
            get
            {
                // False when no tab is selected.
                return this.CurrentLibrary?.StartSearch ?? false;
            }
            set
            {
                if (this.CurrentLibrary != null)
                {
                    this.CurrentLibrary.StartSearch = value;
                }

                // Clears the search only when a library exists and now reports false. With no
                // current library, null == false is false, so nothing is cleared, but the
                // notification below is still raised.
                if (this.CurrentLibrary?.StartSearch == false)
                {
                    this.SearchString = string.Empty;
                }

                this.RaiseThisPropertyChanged("StartSearch");
            }
        }

        public string SearchString
        {
            get
            {
                // Empty when no tab is selected. The setter then drops the value but still raises
                // a notification.
                return this.CurrentLibrary != null ? this.CurrentLibrary.SearchString : "";
            }
            set
            {
                if (this.CurrentLibrary != null)
                {
                    this.CurrentLibrary.SearchString = value;
                }

                this.RaiseThisPropertyChanged("SearchString");
            }
        }

        public SortProperties SortProperty
        {
            get
            {
                // Date is the default while no library is selected.
                return this.CurrentLibrary?.SortProperty ?? SortProperties.Date;
            }
            set
            {
                // With no library the value is discarded and no notification is raised.
                if (this.CurrentLibrary == null)
                {
                    return;
                }

                this.CurrentLibrary.SortProperty = value;
                this.RaiseThisPropertyChanged("SortProperty");
            }
        }

        public ListSortDirection SortOrder
        {
            get
            {
                return this.CurrentLibrary?.SortOrder ?? ListSortDirection.Ascending;
            }
            set
            {
                if (this.CurrentLibrary == null)
                {
                    return;
                }

                this.CurrentLibrary.SortOrder = value;
                this.RaiseThisPropertyChanged("SortOrder");
            }
        }

        public IEnumerable<SortProperties> SupportedSortProperties
        {
            get
            {
                // Null when no tab is selected.
                return this.CurrentLibrary?.SupportedSortProperties;
            }
        }

        public ICommand SortPropertyCommand
        {
            get
            {
                // Builds a new command on each get. The parameter must be a boxed SortProperties,
                // or the cast throws.
                return new RelayCommand(obj => this.SortProperty = (SortProperties)obj);
            }
        }

        public ICommand SortOrderCommand
        {
            get
            {
                return new RelayCommand(obj => this.SortOrder = (ListSortDirection)obj);
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                // Executable only while browsing web libraries.
                return this.refresh ?? (this.refresh = new RelayCommand(Refresh, p => !this.BrowseLocalLibrary));
            }
        }

        private void Refresh(object obj)
        {
            if (this.CurrentLibrary != null && !this.BrowseLocalLibrary)
            {
                // The as-cast gives null for a file library, so nothing runs in that case.
                var remoteVm = this.CurrentLibrary as WebLibraryViewModel;
                if (remoteVm != null)
                {
                    remoteVm.RefreshFolderCommand.Execute(null);
                }
            }
        }

        public ICommand NavigateUpCommand
        {
            get
            {
                return this.navUp ?? (this.navUp = new RelayCommand(this.NavigateUp, this.CanNavigateUp));
            }
        }

        private bool CanNavigateUp(object obj)
        {
            // Delegates to the selected library, so the command is disabled while no tab is
            // selected.
            return this.CurrentLibrary != null && this.CurrentLibrary.CanNavigateUp;
        }

        private void NavigateUp(object obj)
        {
            if (this.CurrentLibrary != null)
            {
                // The browsing mode decides which concrete library type is expected. If the tab's
                // library doesn't match the mode, the cast gives null and nothing happens.
                if (BrowseLocalLibrary)
                {
                    var localVm = this.CurrentLibrary as FileLibraryViewModel;
                    if (localVm != null)
                    {
                        localVm.NavigateUpCommand.Execute(null);
                    }
                }
                else
                {
                    var remoteVm = this.CurrentLibrary as WebLibraryViewModel;
                    if (remoteVm != null)
                    {
                        remoteVm.NavigateUpCommand.Execute(null);
                    }
                }
            }
        }

        public ICommand ViewModeCommand
        {
            get
            {
                return new RelayCommand(obj => this.ViewMode = (ViewModes)obj);
            }
        }

        public ViewModes ViewMode
        {
            get
            {
                // Medium is the default while no library is selected.
                return this.CurrentLibrary != null ? this.CurrentLibrary.ViewMode : ViewModes.Medium;
            }
            set
            {
                if (this.CurrentLibrary == null)
                {
                    return;
                }

                this.CurrentLibrary.ViewMode = value;
                this.RaiseThisPropertyChanged("ViewMode");
            }
        }

        public ObservableCollection<FileLibraryViewModel> Libraries
        {
            get
            {
                return this.libraries;
            }
        }

        public ObservableCollection<WebLibraryViewModel> WebLibraries
        {
            get
            {
                return this.webLibraries;
            }
            private set
            {
                this.webLibraries = value;
                this.RaiseThisPropertyChanged("WebLibraries");
            }
        }

        public bool BrowseLocalLibrary
        {
            get
            {
                return this.browseLocalLibrary;
            }
            set
            {
                if (this.browseLocalLibrary == value)
                {
                    return;
                }

                this.browseLocalLibrary = value;

                // Switching to web mode builds the web libraries on first use, before the
                // BrowseLocalLibrary notification is raised. Switching back to local keeps them.
                if (!browseLocalLibrary)
                {
                    InitializeRemoteLibraries();
                }
                this.RaiseThisPropertyChanged("BrowseLocalLibrary");
            }
        }

        public bool IsInternetAvailable
        {
            get
            {
                return NetworkStatus.IsInternetAvailable;
            }
        }

        public ICommand BrowseLocalLibraryCommand
        {
            get
            {
                if (this.browseLocalLibraryCommand == null)
                {
                    // Executing the command sets BrowseLocalLibrary to false, which switches to
                    // web browsing and builds the web libraries if needed.
                    this.browseLocalLibraryCommand = new DelegateCommand(() => this.BrowseLocalLibrary = false);
                }

                return this.browseLocalLibraryCommand;
            }
        }

        public ObservableCollection<TabItem> LibraryTabs
        {
            get
            {
                return this.libraryTabs;
            }
        }

        public ObservableCollection<TabItem> WebLibraryTabs
        {
            get
            {
                return this.webLibraryTabs;
            }
        }

        public TabItem CurrentLibraryTab
        {
            get
            {
                return this.currentLibraryTab;
            }
            set
            {
                if (this.currentLibraryTab == value)
                {
                    return;
                }

                this.currentLibraryTab = value;
                this.RaiseThisPropertyChanged("CurrentLibraryTab");

                // Runs after the tab notification, so views refresh against the newly selected
                // library.
                this.UpdateView();
            }
        }

        private void UpdateView()
        {
            // CurrentLibrary is derived from the tab, so its change must be announced by hand.
            this.RaisePropertyChanged("CurrentLibrary");

            // These self-assignments run each setter, which writes the value back into the new
            // library and raises its notification. With no library, ViewMode, SortOrder and
            // SortProperty return early without notifying, while SearchString still notifies.
            this.SearchString = this.SearchString;
            this.ViewMode = this.ViewMode;
            this.SortOrder = this.SortOrder;
            this.SortProperty = this.SortProperty;
        }

        public ILibraryBrowserViewModel CurrentLibrary
        {
            get
            {
                if (this.currentLibraryTab == null)
                {
                    return null;
                }

                // A tab whose DataContext isn't an ILibraryBrowserViewModel yields null.
                return this.currentLibraryTab.DataContext as ILibraryBrowserViewModel;
            }

            set
            {
                // Compares by reference, so re-selecting the current library does nothing.
                if (this.CurrentLibrary == value)
                {
                    return;
                }

                // Only the tabs for the current browsing mode are searched. If no tab carries the
                // value, the selection stays as it was.
                var collection = browseLocalLibrary ? this.LibraryTabs : this.WebLibraryTabs;

                foreach (var tab in collection)
                {
                    if (tab.DataContext != value)
                    {
                        continue;
                    }

                    // Gives the tab the application-wide resource dictionary before it becomes the
                    // selected tab.
                    tab.Resources = Application.Current.Resources;
                    // Goes through the CurrentLibraryTab setter, which raises the notifications
                    // and calls UpdateView.
                    this.CurrentLibraryTab = tab;
                    return;
                }
            }
        }

        #endregion

        #region Methods

        private IEnumerable<FileLibraryViewModel> InitializeLibraries()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();

            // Each library gets the same providers and settings and differs only by LibraryType.
            var objects = new FileLibraryViewModel(this.libraryFileTypesProvider, this.userFolders, this.userSettings, LibraryType.Models);
            var images = new FileLibraryViewModel(this.libraryFileTypesProvider, this.userFolders, this.userSettings, LibraryType.Images);
            var backgrounds = new FileLibraryViewModel(this.libraryFileTypesProvider, this.userFolders, this.userSettings, LibraryType.Lights);
            var lots = new FileLibraryViewModel(this.libraryFileTypesProvider, this.userFolders, this.userSettings, LibraryType.Environments);
            var materials = new FileLibraryViewModel(this.libraryFileTypesProvider, this.userFolders, this.userSettings, LibraryType.Appearances);
            var modelClips = new FileLibraryViewModel(this.libraryFileTypesProvider, this.userFolders, this.userSettings, LibraryType.Cameras);
            var decals = new FileLibraryViewModel(this.libraryFileTypesProvider, this.userFolders, this.userSettings, LibraryType.Textures);
            var backplates = new FileLibraryViewModel(this.libraryFileTypesProvider, this.userFolders, this.userSettings, LibraryType.Plates);
            var robots = new FileLibraryViewModel(this.libraryFileTypesProvider, this.userFolders, this.userSettings, LibraryType.Projects);

            stopwatch.Stop();

            // The returned order differs from creation order: Plates, Environments, Textures,
            // Images, Lights, Appearances, Models, Cameras, Projects. This fixes the order of
            // Libraries and allFileViewModels.
            return new[] { backplates, lots, decals, images, backgrounds, materials, objects, modelClips, robots };
        }

        private void InitializeRemoteLibraries()
        {
            // Runs at most once, because WebLibraries is non-null after the first build.
            if (webLibraries != null)
            {
                return;
            }

            // A single SharedApplicationSettings instance is shared by every web library built
            // below.
            var userSharedSettings = new SharedApplicationSettings(this.userApplicationDataFolders);

            new WebLibraryViewModel(userSharedSettings, this.userSettings, LibraryType.Models, this.longJobManager, this.notifications);
            var webObjects = new WebLibraryViewModel(userSharedSettings, this.userSettings, LibraryType.Models, this.longJobManager, this.notifications);
            var webImages = new WebLibraryViewModel(userSharedSettings, this.userSettings, LibraryType.Images, this.longJobManager, this.notifications);
            var webBackgrounds = new WebLibraryViewModel(userSharedSettings, this.userSettings, LibraryType.Lights, this.longJobManager, this.notifications);
            var webLots = new WebLibraryViewModel(userSharedSettings, this.userSettings, LibraryType.Environments, this.longJobManager, this.notifications);
            var webMaterials = new WebLibraryViewModel(userSharedSettings, this.userSettings, LibraryType.Appearances, this.longJobManager, this.notifications);
            var webModelClips = new WebLibraryViewModel(userSharedSettings, this.userSettings, LibraryType.Cameras, this.longJobManager, this.notifications);
            var webDecals = new WebLibraryViewModel(userSharedSettings, this.userSettings, LibraryType.Textures, this.longJobManager, this.notifications);
            var webBackplates = new WebLibraryViewModel(userSharedSettings, this.userSettings, LibraryType.Plates, this.longJobManager, this.notifications);

            // Eight web libraries in the local order, with no Projects entry.
            var weblibs = new WebLibraryViewModel[] { webBackplates, webLots, webDecals, webImages, webBackgrounds, webMaterials, webObjects, webModelClips };

            // Assigned through the private setter, so the WebLibraries change is announced.
            this.WebLibraries = new ObservableCollection<WebLibraryViewModel>(weblibs);
        }

        #endregion
    }
}
