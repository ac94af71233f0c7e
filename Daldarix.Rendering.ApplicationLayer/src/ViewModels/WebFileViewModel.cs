namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Daldarix.Cloud.Common;
    using Daldarix.Cloud.Common.Models;
    using Daldarix.Common.AppFramework.Environment;
    using Daldarix.Common.Base.Diagnostics;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.ViewModels;
    using Daldarix.Common.Interfaces.System;
    using Daldarix.Common.Interfaces.UI;
    using Daldarix.Common.Interfaces.ViewModels;
    using Daldarix.LocalizationResources.ApplicationLayerResources;
    using Daldarix.LocalizationResources.CommonResources;
    using Daldarix.Presentation.BasicControls;
    using Daldarix.Presentation.BasicControls.ListView;
    using Daldarix.UI.Commands;
    using Daldarix.MetadataInjector.ExtensionMethods;

    /// <summary>
    /// The web file view model.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class WebFileViewModel : DispatcherViewModel, IWebFileViewModel
    {
        #region Static and Constant Fields

        private const string BROKEN_FILE_PATH = "pack://application:,,,/Daldarix.UI;component/Images/BrokenFile.png";

        private const string PATH_SEPARATOR = "/";

        private const double DOWNLOAD_TIMEOUT_IN_SECONDS = 60.0;

        private static readonly string GET_ASSET_ERROR_MSG =
            "There was an error downloading the web asset \"{0}\". Please try again later.";

        #endregion

        #region Fields

        /// <summary>
        /// The shared application settings.
        /// </summary>
        private readonly SharedApplicationSettings sharedApplicationSettings;

        /// <summary>
        /// The user settings control.
        /// </summary>
        private readonly IUserSettings userSettings;

        /// <summary>
        /// The notifications control.
        /// </summary>
        private readonly INotifications notifications;

        /// <summary>
        /// The path model.
        /// </summary>
        private readonly PathModel baseModel;

        private readonly IFileViewModel parent;

        /// <summary>
        /// The full path.
        /// </summary>
        private string fullPath;

        /// <summary>
        /// The thumbnail.
        /// </summary>
        private ImageSource thumbnail;

        /// <summary>
        /// The thumbnail dummy.
        /// </summary>
        private ImageSource thumbnailDummy;

        /// <summary>
        /// True if children loading is in progress, false otherwise
        /// </summary>
        private bool isLoadingChildren;

        /// <summary>
        /// True if file is downloaded, false otherwise.
        /// </summary>
        private bool? isDownloaded;

        /// <summary>
        /// True if file is downloading, false otherwise.
        /// </summary>
        private bool isDownloading;

        /// <summary>
        /// The downloading progress that's updated every time the progress callback is made.
        /// </summary>
        private double downloadingProgress;

        /// <summary>
        /// True if selected in a treeview, false otherwise.
        /// </summary>
        private bool isSelected;

        /// <summary>
        /// True if expanded in a treeview, false otherwise.
        /// </summary>
        private bool isExpanded = true;

        /// <summary>
        /// The children.
        /// </summary>
        private ObservableCollection<IFileViewModel> children;

        /// <summary>
        /// The children treemap.
        /// </summary>
        private ObservableCollection<IFileViewModel> childrenTree;

        /// <summary>
        /// Cancel download command.
        /// </summary>
        private RelayCommand _cancelCommand;                                         

        /// <summary>
        /// Download model command.
        /// </summary>
        private RelayCommand _downloadCommand;                                       

        /// <summary>
        /// Token to handle download cancellation
        /// </summary>
        private Guid cancelToken = Guid.Empty;

        /// <summary>
        /// Background worker for getting children.
        /// </summary>
        private BackgroundWorker getChildrenBackgroundWorker;

        /// <summary>
        /// Callback invoked with fully qualified path to file when file is finished downloading
        /// </summary>
        private Action<string> downloadFileDownloadedCallback;

        /// <summary>
        /// Callback invoked while file is downloading with progress
        /// </summary>
        private Action<long> downloadFileProgressCallback;

        /// <summary>
        /// Callback invoked with error message if there is an error downloading the asset
        /// </summary>
        private Action<string> downloadFileErrorCallback;

        /// <summary>
        /// Proxy object to communicate with the library service
        /// </summary>
        private AssetServiceProxy proxy;

        /// <summary>
        /// True if download was cancelled, False otherwise
        /// </summary>
        private bool isCancelled;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WebFileViewModel" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        /// <param name="baseModel">
        /// The path model.
        /// </param>
        /// <param name="sharedApplicationSettings">
        /// The shared Application Settings.
        /// </param>
        /// <param name="userSettings">
        /// The user settings.
        /// </param>
        /// <param name="notifications">
        /// The notifications.
        /// </param>
        public WebFileViewModel(
            WebFileViewModel parent,
            PathModel baseModel,
            SharedApplicationSettings sharedApplicationSettings,
            IUserSettings userSettings,
            INotifications notifications)
        {
            this.sharedApplicationSettings = sharedApplicationSettings;
            this.userSettings = userSettings;
            this.notifications = notifications;

            this.parent = parent;

            this.baseModel = baseModel;

            var tempPath = baseModel.Path;
            tempPath = tempPath.Replace(PATH_SEPARATOR, @"\");
            // The service path uses "/" separators, which are converted so that the local file
            // mirrors the library layout under the documents folder. For example, "Models/Car.obj"
            // becomes "<Documents>\Models\Car.obj".
            this.FullLocalPath = Path.Combine(userSettings.DocumentsFolder, tempPath);
            // Folders have no download state and use null. For files the state is taken from disk
            // once, here at construction.
            this.IsDownloaded = this.IsAFolder ? (bool?)null : File.Exists(this.FullLocalPath);
            // This handler is never removed, so the settings object keeps every instance alive for
            // as long as the settings object lives.
            userSettings.PropertyChanged += this.UserSettingsPropertyChanged;
            this.Thumbnail = this.GetThumbnail(userSettings);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether thumbnail is loading or not.
        ///   Always FALSE for web files.
        /// </summary>
        public bool ThumbnailIsLoading
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not drag source is enabled.
        ///   Drag disabled on Library Model list if web files not downloaded yet.
        /// </summary>
        public bool? EnableDrag { get { return this.IsDownloaded; } }

        /// <summary>
        /// Gets a value indicating whether to Show download button for Web Library models.
        /// </summary>
        public bool ShowDownloadButton
        {
            get
            {
                // Do not display for folders.
                if (this.IsAFolder)
                {
                    return false;
                }

                // A null value counts as "not downloadable", so the button only shows for files
                // known not to be on disk.
                return this.IsDownloaded == false;
            }
        }

        /// <summary>
        /// Gets the parent file view model.
        /// </summary>
        public IFileViewModel Parent
        {
            get
            {
                return this.parent;
            }
        }

        /// <summary>
        /// Gets the path model.
        /// </summary>
        public PathModel BaseModel
        {
            get
            {
                return this.baseModel;
            }
        }

        /// <summary>
        /// Gets the children files and folders.
        /// </summary>
        public ObservableCollection<IFileViewModel> Children
        {
            // Children are created lazily and only once the item has been selected. Before that
            // the getter returns null, and the first access after selection starts a background
            // load and returns an empty collection that GetChildrenCompleted fills.
            get { return this.children ?? (this.isSelected ? (this.children = this.GetChildren()) : null); }
        }

        /// <summary>
        /// Gets the treemap children.
        /// </summary>
        public ObservableCollection<IFileViewModel> ChildrenTree
        {
            // Unlike Children, this loads synchronously on the calling thread through
            // GetChildrenTree.
            get { return this.childrenTree ?? (this.isSelected ? (this.childrenTree = this.GetChildrenTree()) : null); }
            set { this.childrenTree = value; }
        }

        /// <summary>
        /// Gets the children that are folders.
        /// </summary>
        public IEnumerable<IFileViewModel> FolderChildren
        {
            get
            {
                return this.children != null ? this.children.Where(x => x.IsAFolder) : null;
            }
        }

        /// <summary>
        /// Gets cancel command.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return this._cancelCommand ?? (this._cancelCommand = new RelayCommand(o => this.CancelDownload()));
            }
        }

        /// <summary>
        /// Gets download command.
        /// </summary>
        public ICommand DownloadCommand
        {
            get
            {
                return this._downloadCommand ?? (this._downloadCommand = new RelayCommand(this.DownloadCommandImpl));
            }
        }

        private void DownloadCommandImpl(object obj)
        {
            var extendedListView = obj as ExtendedListView;
            if (extendedListView != null)
            {
                extendedListView.SelectedItem = this;
                // The list selection is changed first because the shared command acts on the
                // selected items.
                WebLibraryCommands.DownloadWebFiles.Execute(this, null);
            }            
        }

        /// <summary>
        /// Gets a value indicating whether this instance is selected.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                if (this.isSelected == value)
                {
                    return;
                }

                this.isSelected = value;

                if (this.isSelected)
                {
                    // Selecting an item expands it, and expansion cascades upward through
                    // IsExpanded to every ancestor.
                    this.IsExpanded = true;
                }

                this.RaiseThisPropertyChanged("IsSelected");
                // This notifies Children so that a binding reads it again and triggers the lazy
                // load on selection.
                this.RaisePropertyChanged("Children");
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return this.isExpanded;
            }
            set
            {
                if (this.isExpanded == value)
                {
                    return;
                }

                this.isExpanded = value;
                this.RaiseThisPropertyChanged("IsExpanded");

                if (this.isExpanded)
                {
                    if (this.parent != null)
                    {
                        // Setting the parent's IsExpanded recurses up to the root, stopping at the
                        // first ancestor that is already expanded.
                        this.parent.IsExpanded = true;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the name of the file or folder.
        /// </summary>
        public string Name
        {
            get
            {
                // The extension is stripped for display. Label and ParsingName keep the full
                // DisplayName.
                return Path.GetFileNameWithoutExtension(this.baseModel.DisplayName);
            }
        }

        /// <summary>
        /// Gets the label.
        ///   Same as name for now.
        /// </summary>
        public string Label
        {
            get
            {
                return this.baseModel.DisplayName;
            }
        }

        /// <summary>
        /// Gets the parsing name.
        ///   Same as name for now.
        /// </summary>
        public string ParsingName
        {
            get
            {
                return this.baseModel.DisplayName;
            }
        }

        /// <summary>
        /// Gets a value indicating whether is a folder.
        /// </summary>
        public bool IsAFolder
        {
            get
            {
                return this.baseModel.IsFolder;
            }
        }

        /// <summary>
        /// Gets the extension.
        ///   Empty Strings because view models are exclusively for web files.
        /// </summary>
        public string Extension
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the tool tip.
        /// </summary>
        public string ToolTip
        {
            get
            {
                var result = this.baseModel.DisplayName;

                if (!this.IsAFile)
                {
                    return result;
                }

                result += Environment.NewLine + CommonResource.C_Size + ": " + this.GetUserFriendlyFileSize(this.FileSize);

                if (this.IsDownloaded != null)
                {
                    result += Environment.NewLine + CommonResource.C_Downloaded + ": " + (this.IsDownloaded.Value ? CommonResource.C_Yes : CommonResource.C_No);    
                }
                
                return result;
            }
        }

        /// <summary>
        /// Gets the full path.
        /// </summary>
        public string FullPath
        {
            get
            {
                // The path is cached on first read. The parent's ToString returns its Name, so
                // this is the parent's name plus this item's name, not a fully recursive path. An
                // empty Name leaves the cache empty, so the path is rebuilt on every read.
                return string.IsNullOrEmpty(this.fullPath) ? (this.fullPath = this.Parent == null ? this.Name : new StringBuilder(this.Parent.ToString()).Append(PATH_SEPARATOR).Append(this.Name).ToString()) : this.fullPath;
            }
        }

        /// <summary>
        /// Gets or sets the thumbnail.
        /// </summary>
        public ImageSource Thumbnail
        {
            get
            {
                return this.thumbnail;
            }
            set
            {
                this.thumbnail = value;
                this.RaisePropertyChanged("Thumbnail");
            }
        }

        /// <summary>
        /// Gets the thumbnail dummy.
        /// </summary>
        public ImageSource ThumbnailDummy
        {
            get
            {
                if (this.thumbnailDummy == null)
                {
                    this.thumbnailDummy = new BitmapImage(new Uri(BROKEN_FILE_PATH, UriKind.Absolute));
                    // Freezing the image lets it be shared across threads and lets WPF skip change
                    // tracking.
                    this.thumbnailDummy.Freeze();
                }

                return this.thumbnailDummy;
            }
        }

        /// <summary>
        /// Gets a value indicating whether thumbnail is ready.
        /// </summary>
        public bool ThumbnailIsReady
        {
            get
            {
                return this.thumbnail != null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether is loading lazy loaded children
        /// </summary>
        public bool IsLoadingChildren
        {
            get
            {
                return this.isLoadingChildren;
            }

            private set
            {
                if (this.isLoadingChildren == value)
                {
                    return;
                }

                this.isLoadingChildren = value;
                this.RaiseThisPropertyChanged("IsLoadingChildren");
            }
        }

        /// <summary>
        /// Gets a value indicating whether it has subfolders.
        /// </summary>
        public bool HasSubfolders
        {
            get
            {
                return this.Children != null && this.Children.Any(x => x.IsAFolder);
            }
        }

        /// <summary>
        /// Gets a value indicating whether is a file.
        /// </summary>
        public bool IsAFile
        {
            get
            {
                return !this.baseModel.IsFolder;
            }
        }

        /// <summary>
        /// Gets a value indicating whether is a link.
        /// </summary>
        public bool IsALink
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether is a search collection.
        /// </summary>
        public bool IsASearchCollection
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether this is a non file system folder (example: a library).
        /// </summary>
        public bool IsANonFileSystemFolder
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether this is a non file system known folder (example: libraries or searches).
        /// </summary>
        public bool IsANonFileSystemKnownFolder
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether is a hidden.
        /// </summary>
        public bool IsHidden
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether is a locked.
        /// </summary>
        public bool IsLocked
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether is animated.
        /// </summary>
        public bool IsAnimated
        {
            get { return false; }
        }

        public bool IsVisible { get{return true;} }

        /// <summary>
        /// Gets the type of the model tree.
        /// </summary>
        public ModelTreeType ModelTreeType
        {
            get { return ModelTreeType.None; }
        }

        /// <summary>
        /// Gets the feature settings.
        /// </summary>
        public IFeatureSettings FeatureSettings
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the link target.
        /// </summary>
        public IFileViewModel LinkTarget
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the date modified.
        /// </summary>
        public DateTime DateModified { get { return DateTime.Now; } }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether file is downloaded (true or false) or is not applicable (null).
        /// </summary>
        public bool? IsDownloaded
        {
            get
            {
                return this.isDownloaded;
            }

            set
            {
                if (this.isDownloaded == value)
                {
                    return;
                }

                this.isDownloaded = value;
                // IsCurrent always mirrors IsDownloaded, and it is only ever set here.
                this.IsCurrent = value;
                this.RaiseThisPropertyChanged("IsDownloaded");
                this.RaisePropertyChanged("ToolTip");
                this.RaisePropertyChanged("IsCurrent");
            }
        }

        /// <summary>
        /// Gets a value indicating whether is current.
        /// </summary>
        public bool? IsCurrent { get; private set; }

        /// <summary>
        /// Gets the download timeout.
        /// </summary>
        public double DownloadTimeout { get { return DOWNLOAD_TIMEOUT_IN_SECONDS; } }

        /// <summary>
        /// Gets a value indicating whether is downloading.
        /// </summary>
        public bool IsDownloading
        {
            get
            {
                return this.isDownloading;
            }
            private set
            {
                if (this.isDownloading == value)
                {
                    return;
                }

                this.isDownloading = value;
                this.RaiseThisPropertyChanged("IsDownloading");
            }
        }

        /// <summary>
        /// Gets a value indicating whether is cancelled.
        /// </summary>
        public bool IsCancelled
        {
            get { return this.isCancelled; }
            private set { this.isCancelled = value; }
        }

        /// <summary>
        /// Gets or sets the downloading progress.
        /// </summary>
        public double DownloadingProgress
        {
            get
            {
                this.Dispatcher?.VerifyAccess();
                return this.downloadingProgress;
            }

            set
            {
                this.Dispatcher?.VerifyAccess();
                // The stored value is the incoming fraction times 100, so callers pass 0 to 1 and
                // readers get 0 to 100.
                this.downloadingProgress = value * 100;
                this.RaiseThisPropertyChanged("DownloadingProgress");
            }
        }

        /// <summary>
        /// Gets the full local path.
        /// </summary>
        public string FullLocalPath { get; private set; }

        /// <summary>
        /// Gets the file size.
        /// </summary>
        public long FileSize
        {
            get
            {
                return this.baseModel.FileSize;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Refreshes the thumbnail when the theme or the library view mode changes.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void UserSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("CurrentUITheme") || e.PropertyName.Equals("LibraryViewMode"))
            {
                this.Thumbnail = this.GetThumbnail(this.userSettings);
            }
        }

        /// <summary>
        /// Gets the children.
        /// </summary>
        /// <returns>
        /// The <see cref="ObservableCollection{T}" />.
        /// </returns>
        private ObservableCollection<IFileViewModel> GetChildren()
        {
            if (this.baseModel.IsFolder)
            {
                this.IsLoadingChildren = true;

                // A new worker is created for each call. Refresh can start a second load while an
                // earlier one is still running, and both will append to the collection.
                this.getChildrenBackgroundWorker = new BackgroundWorker();
                this.getChildrenBackgroundWorker.DoWork += this.GetChildrenDoWork;
                this.getChildrenBackgroundWorker.RunWorkerCompleted += this.GetChildrenCompleted;
                this.getChildrenBackgroundWorker.RunWorkerAsync();
            }

            // A fresh empty collection is returned immediately. GetChildrenCompleted adds to this
            // same collection once Children has been assigned to it.
            return new ObservableCollection<IFileViewModel>();
        }

        /// <summary>
        /// Gets the children tree. Call this methods on background thread.
        /// </summary>
        /// <returns>
        /// The <see cref="ObservableCollection{T}"/>.
        /// </returns>
        public ObservableCollection<IFileViewModel> GetChildrenTree()
        {
            this.IsLoadingChildren = true;
            this.GetChildrenTreeHelper(this);
            this.IsLoadingChildren = false;

            this.RaisePropertyChanged("ChildrenTree");
            this.RaisePropertyChanged("FolderChildren");
            this.RaisePropertyChanged("HasSubfolders");
            this.RaisePropertyChanged("ToolTip");

            return this.childrenTree;
        }

        /// <summary>
        /// Gets the children tree helper.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        /// <exception cref="Exception">
        /// </exception>
        public void GetChildrenTreeHelper(WebFileViewModel parent)
        {
            if (!this.baseModel.IsFolder)
            {
                return;
            }

            // Get children.
            IEnumerable<PathModel> result;
            if (!AssetServiceProxy.TryBrowsePath(WebLibraryViewModel.WebLibraryServiceUrl, this.baseModel.Path, out result))
            {
                throw new Exception(string.Format(ApplicationLayerResource.WFVM_There_was_an_error_retrieving_Message, this.baseModel.Path));
            }

            // The loading flag is cleared here as well as by the caller. It is set to false only
            // after the browse call succeeded; if the call throws, the flag stays true.
            this.IsLoadingChildren = false;

            var newChildren =
                result.Select(
                    x =>
                    new WebFileViewModel(this, x, this.sharedApplicationSettings, this.userSettings, this.notifications))
                    .OfType<IFileViewModel>();

            // Results accumulate into parent.childrenTree, so calling this repeatedly appends
            // duplicates rather than replacing the entries.
            if (parent.childrenTree == null)
            {
                parent.childrenTree = new ObservableCollection<IFileViewModel>(newChildren);
            }
            else
            {
                parent.childrenTree.AddRange(newChildren);
            }
        }

        /// <summary>
        /// Actions when children have completed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void GetChildrenCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The flag is cleared before the error check, so a failed load does not leave the
            // loading indicator showing.
            this.IsLoadingChildren = false;

            // Check error.
            if (e.Error != null)
            {
                Log.Error(e.Error.Message);
                // The failure is logged and shown as an ignorable notification. The children
                // collection simply stays empty.
                this.notifications.ShowException(ExceptionNotificationTypes.Download, null);
                return;
            }

            // Get result.
            var result = e.Result as IEnumerable<PathModel>;
            if (result == null)
            {
                return;
            }

            var newChildren =
                result.Select(
                    x =>
                    new WebFileViewModel(this, x, this.sharedApplicationSettings, this.userSettings, this.notifications))
                    .OfType<IFileViewModel>();

            // Add lazy-loaded children.
            if (this.children == null)
            {
                this.children = new ObservableCollection<IFileViewModel>(newChildren);
            }
            else
            {
                foreach (var x in newChildren)
                {
                    this.children.Add(x);
                }
            }

            this.RaisePropertyChanged("Children");
            this.RaisePropertyChanged("FolderChildren");
            this.RaisePropertyChanged("HasSubfolders");
            this.RaisePropertyChanged("ToolTip");

            // Dispose.
            if (this.getChildrenBackgroundWorker != null)
            {
                // The worker is disposed only on success. On the error and null-result paths the
                // reference is kept.
                this.getChildrenBackgroundWorker.Dispose();
                this.getChildrenBackgroundWorker = null;
            }
        }

        /// <summary>
        /// Gets children and sets it as the DoWork result.
        ///   We want to lazy load them.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        /// <exception cref="Exception">
        /// </exception>
        private void GetChildrenDoWork(object sender, DoWorkEventArgs e)
        {
            IEnumerable<PathModel> result;
            if (!AssetServiceProxy.TryBrowsePath(WebLibraryViewModel.WebLibraryServiceUrl, this.baseModel.Path, out result))
            {
                // Throwing here surfaces as e.Error in GetChildrenCompleted, on the thread that
                // started the worker.
                throw new Exception(string.Format(ApplicationLayerResource.WFVM_There_was_an_error_retrieving_Message, this.baseModel.Path));
            }

            e.Result = result;
        }

        /// <summary>
        /// Gets the thumbnail.
        /// </summary>
        /// <param name="userSettings">
        /// The user Settings.
        /// </param>
        /// <returns>
        /// The <see cref="ImageSource" />.
        /// </returns>
        private ImageSource GetThumbnail(IUserSettings userSettings)
        {
            try
            {
                // Get thumbnail.
                if (this.baseModel != null && !string.IsNullOrEmpty(this.baseModel.ThumbnailUrl))
                {
                    // A remote thumbnail is neither frozen nor preloaded. Any failure to build a
                    // Uri falls through to the catch, which returns null, so ThumbnailIsReady then
                    // reads false.
                    return new BitmapImage(new Uri(this.baseModel.ThumbnailUrl, UriKind.Absolute));
                }

                // Else set dummy image.
                var result = new BitmapImage(new Uri(BROKEN_FILE_PATH, UriKind.Absolute));

                result.Freeze();
                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Downloads the web file.
        ///   If it exists already, it simply uses it.
        /// </summary>
        /// <returns>
        /// The <see cref="string" />.
        /// </returns>
        public string DownloadFile()
        {
            if (this.baseModel == null || this.baseModel.IsFolder)
            {
                return null;
            }

            // A value of null means "not applicable". Folders already returned earlier, so for a
            // file this is normally true or false.
            if (this.IsDownloaded.HasValue)
            {
                if (this.IsDownloaded.Value)
                {
                    //Handle case when user deletes file while BedrockUI still running.
                    //If we do not set IsDownloaded File.Exists(FullLocalPath); will not return proper value.
                    if (!File.Exists(this.FullLocalPath))
                    {
                        this.IsDownloaded = false;
                    }
                    else
                    {
                        return this.FullLocalPath;
                    }
                }
            }

            this.IsDownloading = true;

            // Exceptions thrown by the service or by file IO propagate out of here, leaving
            // IsDownloading set to true.
            this.GetAssetAndSaveLocally(this.FullLocalPath); // Might throw.

            this.IsDownloading = false;
            // This reflects whether the file is on disk after GetAssetAndSaveLocally returned.
            this.IsDownloaded = File.Exists(this.FullLocalPath);

            return this.IsDownloaded == true ? this.FullLocalPath : null;
        }

        /// <summary>
        /// Downloads the web file async.
        ///   If it exists already, it completes simply uses it.
        /// </summary>
        /// <param name="progress"></param>
        /// <param name="completed"></param>
        /// <param name="error"></param>
        public void DownloadFileAsync(Action<long> progress, Action<string> completed, Action<string> error)
        {
            if (this.baseModel == null || this.baseModel.IsFolder)
            {
                return;
            }

            if (this.IsDownloaded.HasValue)
            {
                if (this.IsDownloaded.Value)
                {
                    //Handle case when user deletes file while BedrockUI still running.
                    //If we do not set IsDownloaded File.Exists(FullLocalPath); will not return proper value.
                    if (!File.Exists(this.FullLocalPath))
                    {
                        this.IsDownloaded = false;
                    }
                    else
                    {
                        // The completed callback is invoked synchronously, on the caller's thread,
                        // when the file already exists.
                        completed(this.FullLocalPath);
                        return;
                    }
                }
            }

            // Assign callbacks
            this.downloadFileProgressCallback = progress;
            this.downloadFileDownloadedCallback = completed;
            this.downloadFileErrorCallback = error;

            // We are Downloading
            this.IsDownloading = true;

            // Now call service async
            var fullLocalPath = Path.Combine(this.userSettings.DocumentsFolder, baseModel.Path);
            this.GetAssetAndSaveLocallyAsync(fullLocalPath); 
        }

        public void CancelDownload()
        {
            // Cancelling acts only on a request started by GetAssetAndSaveLocallyAsync. The
            // synchronous download cannot be cancelled.
            if (IsDownloading && cancelToken != Guid.Empty)
            {
                proxy.CancelGetAssetAsync(cancelToken);
                IsDownloading = false;
                IsCancelled = true;
                // This runs on the caller's thread and the setter verifies dispatcher access, so
                // CancelDownload must be called from the UI thread.
                DownloadingProgress = 0;
                cancelToken = Guid.Empty;
            }
        }

        /// <summary>
        /// Tries to get asset from service and writes it to local directory if it does not already exist.
        ///   Updates the IsDownloaded value accordingly.
        /// </summary>
        /// <param name="targetPath">
        /// The target file path.
        /// </param>
        private void GetAssetAndSaveLocally(string targetPath)
        {
            // Same containment check as the async path. When called from DownloadFile the error
            // callback may be null, in which case the failure is silent and DownloadFile finds
            // no file on disk.
            if (!this.IsInsideDocumentsFolder(targetPath) || !this.IsInsideDocumentsFolder(this.FullLocalPath))
            {
                var pathMsg = string.Format(GET_ASSET_ERROR_MSG, baseModel.Path);
                this.IsDownloading = false;
                downloadFileErrorCallback?.Invoke(pathMsg);
                return;
            }

            if (File.Exists(targetPath))
            {
                return;
            }

            byte[] fileStream;
            if (!AssetServiceProxy.TryGetAsset(WebLibraryViewModel.WebLibraryServiceUrl, this.baseModel.Path, false, out fileStream))
            {
                var msg = string.Format(GET_ASSET_ERROR_MSG, baseModel.Path);
                this.IsDownloading = false;
                downloadFileErrorCallback?.Invoke(msg);
                return;
            }

            this.PostFileDownloaded(targetPath, fileStream);
        }

        private void GetAssetAndSaveLocallyAsync(string targetPath)
        {
            // Both the target path and FullLocalPath must resolve under the documents folder,
            // because the asset path comes from the service and could contain ".." segments. On
            // failure the error callback gets the generic message and no request is made.
            if (!this.IsInsideDocumentsFolder(targetPath) || !this.IsInsideDocumentsFolder(this.FullLocalPath))
            {
                var msg = string.Format(GET_ASSET_ERROR_MSG, baseModel.Path);
                this.IsDownloading = false;
                downloadFileErrorCallback?.Invoke(msg);
                return;
            }

            if (File.Exists(targetPath))
            {
                downloadFileDownloadedCallback?.Invoke(targetPath);
                return;
            }

            if (cancelToken == Guid.Empty)
            {
                // Call service
                proxy = new AssetServiceProxy();
                // Only one request runs at a time: while cancelToken is non-empty a repeated call
                // does not start a second download. The token is cleared by CancelDownload and
                // when the request completes or fails.
                cancelToken = proxy.GetAssetAsync(WebLibraryViewModel.WebLibraryServiceUrl, this.baseModel.Path, false,
                 OnGetAssetProgress, 
                 stream => OnGetAssetAsyncCompleted(targetPath, stream), 
                 OnAssetAsyncError);
            }
        }

        // We are not in the main thread
        private void OnAssetAsyncError(string err)
        {
            this.cancelToken = Guid.Empty;
            this.IsDownloading = false;
            this.downloadFileErrorCallback?.Invoke(err);
        }

        // we are not in the main thread
        private void OnGetAssetAsyncCompleted(string targetPath, byte[] stream)
        {
            this.cancelToken = Guid.Empty;
            var fileStream = stream;
            // A null or zero-length payload is treated as a failed download, so no empty file is
            // ever written.
            if (fileStream == null || fileStream.Length == 0)
            {
                var msg = string.Format(GET_ASSET_ERROR_MSG, baseModel.Path);
                this.IsDownloading = false;
                downloadFileErrorCallback?.Invoke(msg);
                return;
            }

            this.PostFileDownloaded(targetPath, fileStream);
            // These setters raise property-changed notifications from the non-UI thread that
            // completes the request.
            this.IsDownloaded = true;
            this.IsDownloading = false;

            // Call back the VM
            downloadFileDownloadedCallback?.Invoke(targetPath);
        }

        private void OnGetAssetProgress(long progress)
        {
            // Progress is sent to the view model only when the size is known, because a zero
            // FileSize would cause a divide by zero. The raw byte count still goes to the caller's
            // callback either way.
            if (this.FileSize > 0)
            {
                // This is a fraction from 0 to 1, and the DownloadingProgress setter scales it to
                // a percentage. For example, 512 of 2048 bytes gives 0.25, which is stored as 25.
                double progressLevel = (double)progress / this.FileSize;
                
                if (!this.Dispatcher.CheckAccess())
                {
                    // The DownloadingProgress accessors call VerifyAccess, so writes from the
                    // service thread must be marshalled to the dispatcher.
                    this.Dispatcher.Invoke((Action<double>)(x=>this.DownloadingProgress = x), progressLevel);
                }
                else
                {
                    this.DownloadingProgress = progressLevel;
                }
            }

            downloadFileProgressCallback?.Invoke(progress);
        }

        /// <summary>
        /// The documents folder gets a trailing separator before the prefix test, so that a sibling
        /// such as "Docs2" is not accepted for "Docs". For example, with "C:\Docs" as the base,
        /// "C:\Docs2\a.obj" is rejected and "C:\Docs\a.obj" is accepted. An empty setting falls
        /// back to the current directory, and any path error counts as outside.
        /// </summary>
        private bool IsInsideDocumentsFolder(string path)
        {
            try
            {
                var documentsFolder = this.userSettings.DocumentsFolder;
                var baseFolder = Path.GetFullPath(string.IsNullOrEmpty(documentsFolder) ? "." : documentsFolder);
                if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseFolder += Path.DirectorySeparatorChar;
                }

                var fullPath = Path.GetFullPath(path);
                // The comparison ignores case because Windows file paths are case-insensitive.
                return fullPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void PostFileDownloaded(string targetPath, byte[] fileStream)
        {
            // Make sure the directory to hold this file exists
            var file = new FileInfo(this.FullLocalPath);
            if (file.Directory != null && !file.Directory.Exists)
            {
                file.Directory.Create();
            }
           
            // File.Create truncates any existing file. On the async path the bytes are written on
            // the service's thread, not the UI thread.
            using (var fs = File.Create(targetPath))
            {
                fs.Write(fileStream, 0, fileStream.Length);
            }
        }

        /// <summary>
        /// Refreshes lazy loaded children.
        /// </summary>
        public void Refresh()
        {
            if (this.IsAFolder)
            {
                // The old collection is cleared first so that views still bound to it become empty
                // before the new collection is swapped in.
                this.children?.Clear();
                this.children = this.GetChildren();
                this.RaisePropertyChanged("FolderChildren");
                this.RaisePropertyChanged("Children");
            }
        }

        /// <summary>
        /// Calculates the user friendly file size.
        /// </summary>
        /// <param name="length">
        /// The length in bytes.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string GetUserFriendlyFileSize(long length)
        {
            // Zero or negative lengths are shown as "0 KB".
            if (length <= 0)
            {
                return "0 KB";
            }

            var kb = length / 1024f;
            // From 500 KB up the size is shown in MB with two decimals. For example, 614400 bytes
            // is 600 KB, shown as "0.59 MB". Below that it is rounded to whole KB, so 1536 bytes
            // is 1.5 KB, shown as "2 KB".
            if (kb >= 500f)
            {
                kb = kb / 1024f;
                return kb.ToString("0.00") + " MB";
            }

            // Midpoints are rounded away from zero, so exactly 0.5 KB shows as "1 KB" rather than
            // "0 KB".
            return Math.Round(kb, MidpointRounding.AwayFromZero).ToString() + " KB";
        }

        /// <summary>
        /// Returns the Model file or folder name.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public override string ToString()
        {
            return this.Name;
        }

        #endregion
    }
}
