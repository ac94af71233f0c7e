/*
 * Presents one file-system path as a bindable view model for the WPF UI. The constructor resolves
 * the path into a FileInfo or DirectoryInfo through FileViewModelHelper, copies its size and
 * modification time into change-notifying properties, and queues a thumbnail load on the
 * dispatcher. Thumbnails are fetched on a BackgroundWorker and published back on the UI thread,
 * with a frozen placeholder image shown until then. Directory contents are built lazily on the
 * first read of Children or ChildrenTree through FileSystemViewModel.Get. Filling Children also
 * starts a FileSystemWatcher whose events are marshalled to the dispatcher and keep that
 * collection in step with the disk.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using Daldarix.Common.Base.General;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.LocalizationResources;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.NodePropertiesResources;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Daldarix.UI.FilesAndFolders
{
    [Obfuscation(Exclude = true)]
    public class FileViewModel : DispatcherObject, IFileViewModel, INotifyPropertyChanged, IDisposable
    {
        #region private fields

        /// <summary>
        /// Pack URI of a placeholder image in the Daldarix.UI assembly, shown while a thumbnail
        /// loads.
        /// </summary>
        private const string BROKEN_FILE_PATH = "pack://application:,,,/Daldarix.UI;component/Images/BrokenFile.png";

        /// <summary>
        /// One instance shared by every view model; the static constructor freezes it so worker
        /// threads and the UI thread can both use it.
        /// </summary>
        private static readonly ImageSource _brokenFilePathImage = new BitmapImage(new Uri(BROKEN_FILE_PATH, UriKind.Absolute));
        /// <summary>
        /// Non-null exactly while this folder is being watched; the Watching property reports this.
        /// </summary>
        private FileSystemWatcher fileSystemWatcher;

        /// <summary>
        /// Stays null when FetchFileInfo returns null for the path; then Name and Label are empty,
        /// IsHidden is true, and Children and ChildrenTree are null.
        /// </summary>
        private FileSystemInfo _fileInfoObject;
        private string fullPath;
        private string parsingName;
        /// <summary>
        /// Null until Children is first read; after that, the watcher handlers add and remove
        /// entries here.
        /// </summary>
        private ObservableCollection<IFileViewModel> children;
        /// <summary>
        /// Flat list of every descendant, built once by FillChildrenTree.
        /// </summary>
        private ObservableCollection<IFileViewModel> childrenTree;
        /// <summary>
        /// Set by the constructor, or resolved lazily and stored by the Parent getter.
        /// </summary>
        private FileViewModel parent;
        private ulong size;
        private string dimensions;
        private DateTime dateModified;
        private string width;
        private string height;
        private string type;
        private ImageSource thumbnail;
        /// <summary>
        /// Cached answer for HasSubfolders; null means not computed yet.
        /// </summary>
        private bool? hasSubfolders;
        private bool thumbnailIsLoading;
        private bool childrenAreLoading;
        private IUserSettings userSettings;

        #endregion

        #region private fields

        /// <summary>
        /// Holds the running thumbnail worker; FetchThumbnailCompleted disposes it and clears this
        /// field.
        /// </summary>
        private BackgroundWorker thumbnailLoadingBackgroundWorker;
        #endregion

        private ICommand _cancelCommand;

        #region constructors

        /// <summary>
        /// Freezing makes the shared placeholder read-only, which lets it cross threads.
        /// </summary>
        static FileViewModel()
        {
            _brokenFilePathImage.Freeze();
        }

        /// <summary>
        /// Accepts only rooted paths: "docs\a.txt" throws, while "C:\docs\a.txt" goes on.
        /// </summary>
        internal FileViewModel(string path, FileViewModel parent, IUserSettings settings)
        {
            userSettings = settings;
            if (!Path.IsPathRooted(path))
            {
                throw new Exception("Path not rooted");
            }

            // When this returns null, _fileInfoObject stays null but the path is still stored, so
            // FullPath and ParsingName keep working.
            var fileInfo = FileViewModelHelper.FetchFileInfo(path);
            if (fileInfo != null)
            {
                _fileInfoObject = fileInfo;
            }

            fullPath = path;
            parsingName = path;
            this.parent = parent;

            // Fills the metadata properties from the resolved info, or clears them when there is
            // none.
            UpdateProperties();

            // Without settings there is no subscription and no thumbnail queued here; the
            // Thumbnail getter still starts a load on its first read.
            if (userSettings != null)
            {
                userSettings.PropertyChanged += UserSettingsPropertyChanged;

                // BeginInvoke defers the call until the dispatcher runs it after construction; the
                // field is assigned directly, so no change notification is raised.
                Dispatcher.BeginInvoke(new Action(() => { thumbnail = GetThumbnail(userSettings); }));
            }
        }

        #endregion

        #region events handlers

        /// <summary>
        /// Reacts only to the theme and view-mode settings; GetThumbnail starts a new load only
        /// when the thumbnail field is null, otherwise it hands back the current image.
        /// </summary>
        private void UserSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("CurrentUITheme") || e.PropertyName.Equals("LibraryViewMode"))
            {
                Dispatcher.BeginInvoke(new Action(() => { thumbnail = GetThumbnail(userSettings); }));
            }
        }

        /// <summary>
        /// With no thumbnail yet, starts a worker unless one is already loading and returns the
        /// placeholder in both cases; any exception yields null.
        /// </summary>
        private ImageSource GetThumbnail(IUserSettings userSettings)
        {
            try
            {
                if (thumbnail == null)
                {
                    if (!ThumbnailIsLoading)
                    {
                        ThumbnailIsLoading = true;
                        thumbnailLoadingBackgroundWorker = new BackgroundWorker();
                        thumbnailLoadingBackgroundWorker.DoWork += FetchThumbnailDoWork;
                        thumbnailLoadingBackgroundWorker.RunWorkerCompleted += FetchThumbnailCompleted;
                        thumbnailLoadingBackgroundWorker.RunWorkerAsync();
                        // The placeholder goes back at once; the real image arrives later through
                        // FetchThumbnailCompleted.
                        var img = _brokenFilePathImage;
                        img.Freeze();
                        return img;
                    }

                    {
                        var img = _brokenFilePathImage;
                        img.Freeze();
                        return img;
                    }
                }

                return thumbnail;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        #region IFileViewModel Members

        /// <summary>
        /// Null for files and unresolved paths; for a directory the first read builds the list and
        /// later reads return the cached one.
        /// </summary>
        public ObservableCollection<IFileViewModel> Children
            => children ?? (!(_fileInfoObject is DirectoryInfo)
                    ? null
                    : FillChildren(_fileInfoObject as DirectoryInfo));

        private ObservableCollection<IFileViewModel> FillChildren(DirectoryInfo dirInfo)
        {
            children = new ObservableCollection<IFileViewModel>();
            // Lists only the immediate entries of the folder, and each child view model gets this
            // instance as its parent.
            foreach (var child in dirInfo.GetFileSystemInfos()
                                        .Where(x => Path.IsPathRooted(x.FullName)))
            {
                var childViewModel = FileSystemViewModel.Get(child.FullName, this, userSettings);
                children.Add(childViewModel);
            }

            // Watching starts only once the collection exists, because the watcher handlers add to
            // and remove from children.
            if (_fileInfoObject is DirectoryInfo) StartWatching();
            return children;
        }

        /// <summary>
        /// Built on first read, then cached.
        /// </summary>
        public ObservableCollection<IFileViewModel> ChildrenTree
            => childrenTree ?? FillChildrenTree();

        /// <summary>
        /// childrenTree is assigned before the loop because AddSubFolders appends through
        /// ChildrenTree; for folder A holding folder B with file c, c is appended inside the
        /// recursion before B is added, giving [c, B].
        /// </summary>
        private ObservableCollection<IFileViewModel> FillChildrenTree()
        {
            if (!(_fileInfoObject is DirectoryInfo dirInfo)) return null;
            childrenTree = new ObservableCollection<IFileViewModel>();
            foreach (var child in dirInfo.GetFileSystemInfos()
                                        .Where(x => Path.IsPathRooted(x.FullName)))
            {
                var childViewModel = FileSystemViewModel.Get(child.FullName, this, userSettings);
                if (childViewModel.IsAFolder)
                {
                    AddSubFolders(this, (FileViewModel)childViewModel, userSettings);
                }

                childrenTree.Add(childViewModel);
            }

            return childrenTree;
        }

        /// <summary>
        /// Depth-first walk that appends every nested entry to the root's flat list, while each
        /// entry's parent is its own containing folder rather than the root.
        /// </summary>
        private static void AddSubFolders(FileViewModel rootFileViewModel, FileViewModel fileViewModel, IUserSettings settings)
        {
            if (!(fileViewModel._fileInfoObject is DirectoryInfo dirInfo)) return;
            foreach (var child in dirInfo.GetFileSystemInfos()
                                        .Where(x => Path.IsPathRooted(x.FullName)))
            {
                var childViewModel = FileSystemViewModel.Get(child.FullName, fileViewModel, settings);
                rootFileViewModel.ChildrenTree.Add(childViewModel);

                if (childViewModel.IsAFolder)
                {
                    AddSubFolders(rootFileViewModel, (FileViewModel)childViewModel, settings);
                }
            }
        }

        /// <summary>
        /// Raises a notification on every set, even when the value is unchanged.
        /// </summary>
        public bool ChildrenAreLoading
        {
            get => childrenAreLoading;
            set
            {
                childrenAreLoading = value;
                PropertyChanged.RaiseThisPropertyChanged(this);
            }
        }

        /// <summary>
        /// For "C:\docs\a.txt" created without a parent, GetParent gives "C:\docs", whose view
        /// model is fetched without settings and stored; for a drive root GetParent returns null,
        /// so nothing is cached.
        /// </summary>
        public IFileViewModel Parent
            => parent ?? (_fileInfoObject == null
                   ? null
                   : Directory.GetParent(_fileInfoObject.FullName) is var dirInfo && dirInfo != null
                       ? parent = (FileViewModel)FileSystemViewModel.Get(dirInfo.FullName, null)
                       : null);

        public bool ShowDownloadButton
        {
            get { return false; }
        }

        /// <summary>
        /// IsAFile and IsAFolder exclude each other, and both are false when the path could not be
        /// resolved.
        /// </summary>
        public bool IsAFile
            => _fileInfoObject is FileInfo;

        public bool IsAFolder
            => _fileInfoObject is DirectoryInfo;

        public bool IsALink => false;

        public bool IsASearchCollection
            => false;


        public bool IsANonFileSystemFolder { get { return true; } }

        public bool IsANonFileSystemKnownFolder { get { return false; } }

        /// <summary>
        /// Drops the extension: "report.pdf" gives "report"; Label keeps the full name.
        /// </summary>
        public string Name
            => _fileInfoObject != null
                ? Path.GetFileNameWithoutExtension(_fileInfoObject.Name)
                : string.Empty;

        public string FullPath => fullPath;

        /// <summary>
        /// Reports true when the path could not be resolved.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                if (_fileInfoObject == null)
                {
                    return true;
                }

                return (_fileInfoObject.Attributes & FileAttributes.Hidden) != 0;
            }
        }

        /// <summary>
        /// Answers from the cached value first, then from already loaded children, and only then by
        /// scanning the disk.
        /// </summary>
        public bool HasSubfolders
        {
            get
            {
                if (hasSubfolders.HasValue)
                    return hasSubfolders.Value;

                if (children != null)
                {
                    foreach (FileViewModel c in children)
                    {
                        if (c.IsAFolder)
                        {
                            hasSubfolders = true;
                            return true;
                        }
                    }

                    hasSubfolders = false;
                    return false;
                }

                if (!(_fileInfoObject is DirectoryInfo))
                {
                    hasSubfolders = false;
                    return false;
                }

                try
                {
                    // Stops at the first directory entry it finds.
                    foreach (var childInfo in ((DirectoryInfo)_fileInfoObject).GetFileSystemInfos())
                    {
                        if (childInfo is DirectoryInfo)
                        {
                            hasSubfolders = true;
                            return true;
                        }
                    }
                }
                catch
                {
                    // The failure result is not cached, so the next read scans again.
                    return false;
                }

                hasSubfolders = false;
                return false;
            }
        }

        public string ParsingName => parsingName;

        /// <summary>
        /// Only the last extension: "C:\x\a.tar.gz" gives ".gz".
        /// </summary>
        public string Extension => Path.GetExtension(parsingName);

        /// <summary>
        /// Looks up the view model for this same path, without settings.
        /// </summary>
        public IFileViewModel LinkTarget => FileSystemViewModel.Get(parsingName, null);

        public ICommand DownloadCommand => null;
        public bool IsExpanded { get; set; }

        public bool IsSelected { get; set; }

        /// <summary>
        /// The private setters of Size, Dimensions, DateModified, Width, Height and Type raise a
        /// notification only when the value changes.
        /// </summary>
        public ulong Size
        {
            get => size;
            private set
            {
                if (size == value)
                {
                    return;
                }

                size = value;
                PropertyChanged.RaiseThisPropertyChanged(this);
            }
        }

        public string Dimensions
        {
            get => dimensions;
            private set
            {
                if (dimensions == value)
                {
                    return;
                }

                dimensions = value;
                PropertyChanged.RaiseThisPropertyChanged(this);
            }
        }

        public DateTime DateModified
        {
            get => dateModified;
            private set
            {
                if (dateModified == value)
                {
                    return;
                }

                dateModified = value;
                PropertyChanged.RaiseThisPropertyChanged(this);
            }
        }

        public ICommand CancelCommand => _cancelCommand;

        public string Width
        {
            get => width;
            private set
            {
                if (width == value)
                {
                    return;
                }

                width = value;
                PropertyChanged.RaiseThisPropertyChanged(this);
            }
        }

        public string Height
        {
            get => height;
            private set
            {
                if (height == value)
                {
                    return;
                }

                height = value;
                PropertyChanged.RaiseThisPropertyChanged(this);
            }
        }

        public string Type
        {
            get => type;
            private set
            {
                if (type == value)
                {
                    return;
                }

                type = value;
                PropertyChanged.RaiseThisPropertyChanged(this);
            }
        }

        /// <summary>
        /// Returns the placeholder while a load runs; with no image and no load running, it starts
        /// the worker and returns the placeholder.
        /// </summary>
        public ImageSource Thumbnail
        {
            get
            {
                if (thumbnailIsLoading)
                {
                    return ThumbnailDummy;
                }

                if (thumbnail == null)
                {
                    ThumbnailIsLoading = true;
                    thumbnailLoadingBackgroundWorker = new BackgroundWorker();
                    thumbnailLoadingBackgroundWorker.DoWork += FetchThumbnailDoWork;
                    thumbnailLoadingBackgroundWorker.RunWorkerCompleted += FetchThumbnailCompleted;
                    thumbnailLoadingBackgroundWorker.RunWorkerAsync();
                    return ThumbnailDummy;
                }

                return thumbnail;
            }
        }

        /// <summary>
        /// True once any image is held in the thumbnail field.
        /// </summary>
        public bool ThumbnailIsReady => thumbnail != null;

        public bool ThumbnailIsLoading
        {
            get => thumbnailIsLoading;
            set
            {
                thumbnailIsLoading = value;
                PropertyChanged.RaiseThisPropertyChanged(this);
            }
        }

        public ImageSource ThumbnailDummy => _brokenFilePathImage;

        public string Label => _fileInfoObject?.Name ?? string.Empty;

        /// <summary>
        /// Binary units with two decimals in the current culture: 512 gives "512", 2048 gives "2.00
        /// kB", 3145728 gives "3.00 MB", and 2147483648 still gives "2048.00 MB".
        /// </summary>
        public string NiceSizeString
            => size switch
            {
                var s when s < 1024 => s.ToString(),
                var s when s < 1048576 => (s / 1024D).ToString("f2") + " kB",
                var s => (s / 1024D / 1024D).ToString("f2") + " MB"
            };

        /// <summary>
        /// File name, then a size line only when Size is above zero, which leaves it out for
        /// folders, and a date line only when a modification time was set.
        /// </summary>
        public string ToolTip {
            get
            {
                var newLine = Environment.NewLine;
                var result = Path.GetFileName(parsingName);
                if (Size > 0)
                {
                    result += $"{newLine}{CommonResource.C_Size}: {NiceSizeString}";
                }

                if (DateModified > DateTime.MinValue)
                {
                    result += $"{newLine}{NodePropertiesResource.MNV_Modified_Label} {DateModified}";
                }

                return result;
            }
        }

        /// <summary>
        /// The setter does nothing when the state already matches, so StopWatching is reached only
        /// with a live watcher.
        /// </summary>
        public bool Watching
        {
            get => fileSystemWatcher != null;

            set
            {
                if (value == (fileSystemWatcher != null))
                {
                    return;
                }

                if (value)
                {
                    StartWatching();
                }
                else
                {
                    StopWatching();
                }
            }
        }

        public bool IsDownloading => false;

        public bool IsDownloaded => false;

        public double DownloadingProgress { get; set; }

        /// <summary>
        /// Watcher events come from a worker thread: the handler re-posts itself to the dispatcher
        /// with the same arguments and returns, so the body runs on the UI thread.
        /// </summary>
        private void FileSystemWatcherFileRenamed(object sender, RenamedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(
                    new EventHandler<RenamedEventArgs>(
                        FileSystemWatcherFileRenamed), sender,
                    e);
                return;
            }

            VerifyAccess();
            Console.WriteLine($"FileSystemWatcherRenamed from {e.OldFullPath} to {e.FullPath}");

            // Folder paths are compared in lower case; the old entry is dropped here when it lived
            // in this folder, and the new one is added below when it lands here, so a rename
            // inside the folder is a remove followed by an add.
            if (Path.GetDirectoryName(e.OldFullPath).ToLowerInvariant() ==
                _fileInfoObject.FullName.ToLowerInvariant())
            {
                var currentFileViewModel = FileSystemViewModel.Get(e.OldFullPath, this, userSettings);
                if (children.Contains(currentFileViewModel))
                {
                    children.Remove(currentFileViewModel);
                }

                FileSystemViewModel.Remove(currentFileViewModel);
            }

            if (Path.GetDirectoryName(e.FullPath).ToLowerInvariant() ==
                _fileInfoObject.FullName.ToLowerInvariant())
            {
                children.Add(FileSystemViewModel.Get(e.FullPath, this, userSettings));
            }
        }

        /// <summary>
        /// Re-raises the watcher error on the UI thread, wrapped in a TargetInvocationException.
        /// </summary>
        private void FileSystemWatcherError(object sender, ErrorEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new EventHandler<ErrorEventArgs>(FileSystemWatcherError), sender, e);
                return;
            }

            Console.WriteLine($"FileSystemWatcherError: {e.GetException()}");
            throw new TargetInvocationException(e.GetException());
        }

        /// <summary>
        /// Adds only entries created directly inside this folder.
        /// </summary>
        private void FileSystemWatcherFileCreated(object sender, FileSystemEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new EventHandler<FileSystemEventArgs>(FileSystemWatcherFileCreated), sender,
                    e);
                return;
            }

            Console.WriteLine($"FileSystemWatcherCreated {e.FullPath}");

            if (Path.GetDirectoryName(e.FullPath).ToLowerInvariant() !=
                _fileInfoObject.FullName.ToLowerInvariant()) return;
            children.Add(FileSystemViewModel.Get(e.FullPath, this, userSettings));
        }

        /// <summary>
        /// Refreshes the metadata of the changed entry through its own Rebuild.
        /// </summary>
        private void FileSystemWatcherFileChanged(object sender, FileSystemEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new EventHandler<FileSystemEventArgs>(FileSystemWatcherFileChanged), sender,
                    e);
                return;
            }

            Console.WriteLine($"FileSystemWatcherChanged {e.FullPath}");

            if (Path.GetDirectoryName(e.FullPath).ToLowerInvariant() !=
                _fileInfoObject.FullName.ToLowerInvariant()) return;
            ((FileViewModel)FileSystemViewModel.Get(e.FullPath, this, userSettings)).Rebuild();
        }

        /// <summary>
        /// Removes the deleted entry from children and passes it to FileSystemViewModel.Remove.
        /// </summary>
        private void FileSystemWatcherFileDeleted(object sender, FileSystemEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new EventHandler<FileSystemEventArgs>(FileSystemWatcherFileDeleted), sender,
                    e);
                return;
            }

            Console.WriteLine($"FileSystemWatcherDeleted {e.FullPath}");

            if (Path.GetDirectoryName(e.FullPath).ToLowerInvariant() !=
                _fileInfoObject.FullName.ToLowerInvariant()) return;
            var currentFileViewModel = FileSystemViewModel.Get(e.FullPath, this, userSettings);
            if (children.Contains(currentFileViewModel))
            {
                children.Remove(currentFileViewModel);
            }

            FileSystemViewModel.Remove(currentFileViewModel);
        }

        /// <summary>
        /// When the path no longer resolves, the old info is kept and the properties are refreshed
        /// from it.
        /// </summary>
        private void Rebuild()
        {
            var newFileInfoObject = FileViewModelHelper.FetchFileInfo(fullPath);

            if (newFileInfoObject != null)
            {
                _fileInfoObject = newFileInfoObject;
                fullPath = newFileInfoObject.FullName;
                parsingName = newFileInfoObject.FullName;
            }

            UpdateProperties();
        }

        /// <summary>
        /// All six properties are reset first so no stale value survives; Dimensions, Width, Height
        /// and Type are only ever cleared. Files get size and time, folders only time.
        /// </summary>
        private void UpdateProperties()
        {
            // Resetting first means an unchanged size of 100 still raises two notifications, one
            // for 0 and one for 100.
            Size = 0;
            Dimensions = string.Empty;
            DateModified = DateTime.MinValue;
            Width = string.Empty;
            Height = string.Empty;
            Type = string.Empty;

            switch (_fileInfoObject)
            {
                case FileInfo file:
                    Size = (ulong)file.Length;
                    DateModified = file.LastWriteTime;
                    break;
                case DirectoryInfo directory:
                    DateModified = directory.LastWriteTime;
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Watches only the immediate entries, since IncludeSubdirectories is false;
        /// EnableRaisingEvents is set in the initializer, so monitoring starts when the watcher is
        /// built.
        /// </summary>
        private void StartWatching()
        {
            try
            {
                fileSystemWatcher = new FileSystemWatcher(_fileInfoObject.FullName)
                {
                    IncludeSubdirectories = false,
                    EnableRaisingEvents = true
                };

                fileSystemWatcher.Created += FileSystemWatcherFileCreated;
                fileSystemWatcher.Deleted += FileSystemWatcherFileDeleted;
                fileSystemWatcher.Renamed += FileSystemWatcherFileRenamed;
                fileSystemWatcher.Changed += FileSystemWatcherFileChanged;
                fileSystemWatcher.Error += FileSystemWatcherError;
            }
            catch (ApplicationException)
            {
            }
        }

        /// <summary>
        /// The watcher is disposed and the field cleared, so Watching reads false afterwards.
        /// </summary>
        private void StopWatching()
        {
            fileSystemWatcher.Dispose();
            fileSystemWatcher = null;
        }

        public override string ToString() => parsingName;

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion


        /// <summary>
        /// Runs on the worker thread and hands FetchThumbnail a snapshot of this object's info,
        /// path and settings.
        /// </summary>
        private void FetchThumbnailDoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = FileViewModelHelper.FetchThumbnail(
                new ShellObjectInfo { ShellObject = _fileInfoObject, FullPath = fullPath, ParsingName = parsingName },
                userSettings);
        }

        /// <summary>
        /// Marshals to the UI thread, then stores the fetched image, or a frozen broken-file icon
        /// when the fetch failed or returned no ImageSource.
        /// </summary>
        private void FetchThumbnailCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new RunWorkerCompletedEventHandler(FetchThumbnailCompleted), sender, e);
                return;
            }

            VerifyAccess();
            ThumbnailIsLoading = false;
            if (e.Error != null)
            {
                thumbnail = new BitmapImage(FileViewModelHelper.BrokenFileThumbnailIconUri);
                thumbnail.Freeze();
            }
            else
            {
                if (e.Result is ImageSource imageSource)
                {
                    thumbnail = imageSource;
                }
                else
                {
                    thumbnail = new BitmapImage(FileViewModelHelper.BrokenFileThumbnailIconUri);
                    thumbnail.Freeze();
                }
            }

            // Raised after ThumbnailIsLoading is cleared, so a bound Thumbnail getter returns the
            // new image rather than the placeholder.
            PropertyChanged.RaisePropertyChanged(this, "Thumbnail");

            // Clearing the field releases the finished worker.
            if (thumbnailLoadingBackgroundWorker != null)
            {
                thumbnailLoadingBackgroundWorker.Dispose();
                thumbnailLoadingBackgroundWorker = null;
            }
        }

        #region IDisposable Support

        private bool _disposedValue = false;

        /// <summary>
        /// Releases the watcher and any running worker once; later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    fileSystemWatcher?.Dispose();
                    thumbnailLoadingBackgroundWorker?.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }

    /// <summary>
    ///     Converts a full path to a FileSystemViewModel,
    ///     since it´s MenuItem´s DataContext doesn´t know about
    ///     the DataContext of its containing object.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class PathToFileViewModelConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// A non-empty string becomes the view model for that path; other values, and any exception
        /// from the lookup, give null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value is string text && !string.IsNullOrEmpty(text))
                {
                    return FileSystemViewModel.Get(text, null);
                }
            }
            catch
            {
            }

            return null;
        }


        /// <summary>
        /// Gives back the path string from the view model, and null for any other value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            if (value is IFileViewModel file)
            {
                return file.ParsingName;
            }

            return null;
        }

        #endregion
    }
}
