/*
 * A view model for a background plate node. It wraps an IBackgroundPlateDataModel, shows the
 * plate's image path, resolution, visibility and fill flag, and sends every edit through the
 * IUiChanger. It also offers commands to fit the visible viewport's camera to the plate, save the
 * plate texture to a new file, and watch the image file on disk. Setting DataModel hooks
 * NodePropertyChanged, which moves to the dispatcher thread and marks the cached texture wrapper
 * stale whenever Texture changes. For file watching, a FileSystemWatcher on the image's folder
 * restarts a one-shot timer on each event, so a burst of events leads to one reload; when the
 * timer fires, ExecuteReloadBackplate probes the file and either retries later or posts the reload
 * command to the dispatcher.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Project;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Graphics.Interfaces.Asset;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Raytrace.Neuray.Viewer.Extensions;
using Daldarix.UI.Commands;
using Daldarix.Common.Project.Nodes;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
    [Obfuscation(Exclude = true)]
    public class BackgroundPlateViewModel : BaseDataModelViewModel<IBackgroundPlateDataModel>, IBackgroundPlateViewModel, IDisposable
    {
        /// <summary>
        /// Returned by GroupType as the node's group label.
        /// </summary>
        private const string NODE_TYPE_NAME = "Backplate";

        //Holds an AssetWrapper of the Texture property
        private bool textureWrapperNeedsUpdate;
        /// <summary>
        /// Loaded lazily by the TextureWrapper getter, which looks the asset up again only while
        /// textureWrapperNeedsUpdate is set; the DataModel setter and a Texture change both set
        /// that flag.
        /// </summary>
        private ITextureWrapper textureWrapper;

        private readonly IFileDialogManager fileDialogManager;
        private readonly IProjectAssetAcquisitionManager projectAssetAcquisitionManager;
        private readonly ILongJobManager longJobManager;
        private readonly IImageManager imageManager;
        private readonly IProjectDocumentHelpers projectDocumentHelpers;

        /// <summary>
        /// Guards fileWatcherTimer, which is touched both from FileSystemWatcher events and from
        /// timer callbacks, and both run on thread-pool threads.
        /// </summary>
        private readonly object fileWatcherLock = new object();
        private bool watchFileForChanges;
        private FileSystemWatcher fileSystemWatcher;
        /// <summary>
        /// One-shot debounce timer; it is null when no reload is pending.
        /// </summary>
        private System.Threading.Timer fileWatcherTimer;
        /// <summary>
        /// In milliseconds: the quiet time after the last file event before a reload is tried, and
        /// also the wait between retries while the file cannot be opened.
        /// </summary>
        private const int FILE_WATCHER_DELAY = 1000;

        private IAnimationDataProvider dataProvider;

        /// <summary>
        /// Only updated as a side effect of reading BackplateImagePath.
        /// </summary>
        private bool showBackplateImagePath;

        //Commands
        private RelayCommand fitCameraToBackplateCommand;
        private DelegateCommand watchFileForChangesCommand;

        public BackgroundPlateViewModel(	IUiChanger changer, 
											IProjectPackageDataStoreProvider projectDataStoreProvider,
                                            IAnimationDataProvider dataProvider,
											IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
											IUserSettings userSettings, 
											IUiPositionChanger positionChanger, 
											ICurrentViewportContextProvider currentViewportContextProvider,
											IAnimationAssetAccessor animationAssetAccessor,
											IDeveloperSettings developerSettings,
											IComposerProductSettings productSettings,
											IFileDialogManager fileDialogManager,
			                                IProjectAssetAcquisitionManager projectAssetAcquisitionManager,
			                                ILongJobManager longJobManager,
			                                IImageManager imageManager,
			                                IProjectDocumentHelpers projectDocumentHelpers)
            : base(changer, projectDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings, positionChanger, animationAssetAccessor, developerSettings, productSettings)
        {
            this.dataProvider = dataProvider;
            this.fileDialogManager = fileDialogManager;
            this.projectAssetAcquisitionManager = projectAssetAcquisitionManager;
            this.longJobManager = longJobManager;
            this.imageManager = imageManager;
            this.projectDocumentHelpers = projectDocumentHelpers;
			FeatureSettings = productSettings.FeatureSettings;
        }

        public void Dispose()
        {
            // Tears down the FileSystemWatcher created by WatchFileForChangesHandler and detaches
            // this object's handlers from it.
            DestroyFileSystemWatcher();
        }
        #region DataChangeHandlers
        public override IBackgroundPlateDataModel DataModel
        {
            get
            {
                return base.DataModel;
            }
            set
            {
                // The handler is removed from the old model before the swap, so a replaced model
                // no longer pushes its changes into this view model.
                if (base.DataModel != null)
                {
                    DataModel.PropertyChanged -= NodePropertyChanged;
                }

                base.DataModel = value;

                if (base.DataModel != null)
                {
                    DataModel.PropertyChanged += NodePropertyChanged;
                }

                // The next TextureWrapper read will look up the asset for the new model's texture.
                textureWrapperNeedsUpdate = true;
            }
        }
        #endregion

		public IFeatureSettings FeatureSettings { get; }

        private ITextureWrapper TextureWrapper
        {
            get
            {
                // Assumes DataModel is set. While the flag is clear, or the model has no texture,
                // the last cached wrapper is returned as is.
                if (textureWrapperNeedsUpdate && DataModel.Texture != null)
                {
                    // If the asset is not loaded yet, this returns null and leaves the flag set,
                    // so a later read tries again.
                    if (animationAssetAccessor.GetAsset(DataModel.Texture) == null)
                    {
                        return null;
                    }

                    textureWrapper = animationAssetAccessor.GetAsset(DataModel.Texture) as ITextureWrapper;
                    // The flag is cleared only when the asset really is a texture wrapper; after
                    // that, bindings that showed 0 x 0 re-read the path and resolution.
                    if (textureWrapper != null)
                    {
                        textureWrapperNeedsUpdate = false;
                        RaisePropertyChanged("ImagePath");
                        RaisePropertyChanged("ResolutionInfo");
                    }
                }

                return textureWrapper;
            }
        }

        public string ImagePath
        {
            get
            {
                // Throws when called off the view model's dispatcher thread; if there is no
                // dispatcher, the check is skipped.
                Dispatcher?.VerifyAccess();
                return DataModel != null && DataModel.Texture != null ? DataModel.Texture.GetImagePath() : string.Empty;
            }
        }
        
        public int ImageWidth
        {
            get
            {
                Dispatcher?.VerifyAccess();

                // Reads as 0 while the texture asset is not available.
                return TextureWrapper != null ? TextureWrapper.Resolution.X : 0;
            }
        }

        public int ImageHeight
        {
            get
            {
                Dispatcher?.VerifyAccess();

                return TextureWrapper != null ? TextureWrapper.Resolution.Y : 0;
            }
        }

        public string ResolutionInfo
        {
            // For example "1920 x 1080", or "0 x 0" while no texture wrapper is available.
            get { return ImageWidth + " x " + ImageHeight; }
        }

        #region IViewModel
        public override bool IsVisible
        {
            get
            {
                Dispatcher?.VerifyAccess();
                return DataModel.Active;
            }
            set
            {
                Dispatcher?.VerifyAccess();
                // Visibility maps to the model's Active flag and is written through the changer by
                // its property name as a string; NodePropertyChanged raises IsVisible again when
                // Active changes.
                changer.ChangeProperty(DataModel, "Active", value);
            }
        }

        public override bool IsLocked
        {
            get
            {
                Dispatcher?.VerifyAccess();
                // Backplate nodes always report themselves as unlocked.
                return false;
            }
        }

        #endregion

        public bool FillBackground
        {
            get
            {
                Dispatcher?.VerifyAccess();
                return DataModel.FillBackground;
            }
            set
            {
                Dispatcher?.VerifyAccess();
                changer.ChangeProperty(DataModel, "FillBackground", value); 
                }
        }

        public void FitCameraToBackplate()
        {
            var context = currentViewportContextProvider.FindVisibleViewportViewContext();
            // With no visible viewport nothing changes, and that includes FillBackground.
            if (context == null)
            {
                return;
            }

            // Fill is turned off through the changer first; then the viewport's environment
            // manager matches the camera aspect ratio to this plate.
            FillBackground = false;
            context.Get<IEnvironmentManager>().AdjustCameraAspectRatioForBackgroundPlate(DataModel);
        }

        #region INodeViewModel

        public string GroupType
        {
            get { return NODE_TYPE_NAME; }
        }

        public bool ShowBackplateImagePath
        {
            get { return showBackplateImagePath; }
        }

        public string BackplateImagePath
        {
            get
            {
	            // ExecuteReloadBackplate reads this from a timer thread, so off-thread reads are
	            // run again synchronously on the dispatcher thread.
	            if (!Dispatcher.CheckAccess())
					return Dispatcher.Invoke(() => BackplateImagePath);

                // Each path sets showBackplateImagePath and raises its change, which keeps
                // ShowBackplateImagePath in step with whether a usable file exists.
                if (DataModel == null || DataModel.Texture == null)
                {
                    showBackplateImagePath = false;
                    RaisePropertyChanged("ShowBackplateImagePath");
                    return string.Empty;
                }

                var filePath = DataModel.Texture.GetImagePath();

                // A path whose file no longer exists on disk is hidden and reported as an empty
                // string.
                if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                {
                    showBackplateImagePath = false;
                    RaisePropertyChanged("ShowBackplateImagePath");
                    return string.Empty;
                }

                showBackplateImagePath = true;
                RaisePropertyChanged("ShowBackplateImagePath");
                return filePath;
            }
        }

        public bool WatchFileForChanges
        {
            // Toggled only by WatchFileForChangesCommand.
            get { return watchFileForChanges; }
        }

        #endregion

        public ICommand FitCameraToBackplateCommand
        {
            get
            {
                if (fitCameraToBackplateCommand == null)
                {
                    // The command parameter is ignored.
                    fitCameraToBackplateCommand = new RelayCommand(param => FitCameraToBackplate());
                }
                return fitCameraToBackplateCommand;
            }
        }

        public ICommand WatchFileForChangesCommand
        {
            get
            {
                // Created on first use. NodePropertyChanged calls Invalidate on it when Texture
                // changes, so its CanExecute is checked again.
                return watchFileForChangesCommand ?? (watchFileForChangesCommand =
                    new DelegateCommand(WatchFileForChangesHandler, CanWatchFileForChangesHandler));
            }
        }

        private bool CanWatchFileForChangesHandler()
        {
            if (DataModel == null || DataModel.Texture == null)
            {
                return false;
            }

            // Only textures whose asset handle is a UriImageHandle can be watched; any other
            // handle type counts as not watchable.
            var uriImage = DataModel.Texture.AssetHandle as UriImageHandle;
            if (uriImage == null)
            {
                return false;
            }

            if (uriImage.Uri == null || String.IsNullOrEmpty(uriImage.Uri.LocalPath))
            {
                return false;
            }

            // The file has to exist at the moment CanExecute is checked.
            return File.Exists(uriImage.Uri.LocalPath);
        }

        private void WatchFileForChangesHandler()
        {
            // Each call toggles between watching and not watching.
            watchFileForChanges = !watchFileForChanges;

            if (!watchFileForChanges)
            {
                // stop watching files
                DestroyFileSystemWatcher();
            }
            else
            {
                // start watching files
                if (DataModel == null || DataModel.Texture == null)
                {
                    return;
                }

                var uriImage = DataModel.Texture.AssetHandle as UriImageHandle;
                if (uriImage == null 
                    || uriImage.Uri == null 
                    || string.IsNullOrEmpty(uriImage.Uri.LocalPath)
                    || !File.Exists(uriImage.Uri.LocalPath))
                {
                    return;
                }

                // Any existing watcher is replaced, so at most one watcher is active.
                if (fileSystemWatcher != null)
                {
                    DestroyFileSystemWatcher();
                }

                // GetDirectoryName returns null for a root path, and in that case no watcher is
                // created.
                var dirName = Path.GetDirectoryName(BackplateImagePath);
                if (dirName == null)
                {
                    return;
                }

                var fileName = Path.GetFileName(uriImage.Uri.LocalPath);
                // The filter is the exact file name, so only events for that one file in its
                // folder are raised.
                fileSystemWatcher = new FileSystemWatcher(dirName)
                {
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite,
                    Filter = fileName
                };

                // All three event kinds share one handler, which tells them apart by ChangeType.
                fileSystemWatcher.Created += OnFileSystemWatcherFileChanged;
                fileSystemWatcher.Changed += OnFileSystemWatcherFileChanged;
                fileSystemWatcher.Renamed += OnFileSystemWatcherFileChanged;

                // Events start only after the handlers are attached.
                fileSystemWatcher.EnableRaisingEvents = true;
            }

            RaisePropertyChanged("WatchFileForChanges");
        }

        #region SavingCommandsAndLogic
        private DelegateCommand _saveToFileCommand;

        public DelegateCommand SaveToFileCommand
        {
            get { return _saveToFileCommand ?? (_saveToFileCommand = new DelegateCommand(SaveBackplate)); }
        }

        private void SaveBackplate()
        {
            var dialog = fileDialogManager.SaveBackplateFileDialog;
            // Clears any earlier name so the shared dialog opens without a default file name.
            dialog.FileName = String.Empty;

            var dialogResult = dialog.ShowDialog(fileDialogManager.Win32Window);

            if (dialogResult != DialogResult.OK)
                return;

            var filename = dialog.FileName;
            if (String.IsNullOrEmpty(filename))
                return;

            // Remembers the chosen folder for the next time the shared dialog opens.
            dialog.InitialDirectory = Path.GetDirectoryName(filename);
            SaveBackplate(filename);
        }

        private void SaveBackplate(string file)
        {
            var tex = DataModel.Texture;

            // If the texture's asset is not loaded, it is acquired synchronously with a dummy
            // progress state and looked up again; if it is still missing, nothing is saved.
            var tw = animationAssetAccessor.GetAsset(tex) as ITextureWrapper;
            if (tw == null)
            {
                projectAssetAcquisitionManager.AcquireRelevantAssets(tex, true, null, new DummyProgressState());
                tw = animationAssetAccessor.GetAsset(tex) as ITextureWrapper;
            }

            if (tw == null)
            {
                return;
            }

            var img = tw.AssetImage;
            // The model, texture and image are captured now, so the long job works on these values
            // even if DataModel changes while it runs.
            var dm = DataModel;

            longJobManager.RunLongJob(() => SaveBackplateTextureToFile(file, dm, tex, img, imageManager, projectDocumentHelpers, changer));
        }

        /// <summary>
        /// Static, with every dependency passed in. It saves the image, points the model's Texture
        /// at a texture found or built for the new file with Color usage, then renames the node
        /// after the file: for example, a path ending in sky.png gives the Name "sky". Any
        /// exception is logged and returns false, and steps that already ran are not undone.
        /// </summary>
        public static bool SaveBackplateTextureToFile(string filename,
                                           IBackgroundPlateDataModel dm,
                                           IInventoryTextureDataModel @texture,
                                           Image image,
		                                   IImageManager imgManager,
		                                   IProjectDocumentHelpers docHelpers,
			                               IUiChanger uiChanger)
        {
            try
            {
                imgManager.SaveImage(image, filename, 1.0f, new DummyProgressState());
                uiChanger.ChangeProperty(dm, "Texture", docHelpers.FindOrBuildTexture(filename, true, TextureUsage.Color));
                uiChanger.ChangeProperty(dm, "Name", Path.GetFileNameWithoutExtension(filename));

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Failed to save Decal image to {0}.", filename), new[] { ex });
                return false;
            } 
        }
        #endregion

        private void OnFileSystemWatcherFileChanged(object sender, FileSystemEventArgs e)
        {
            bool reloadBackplate = false;
            // Changed and Created events schedule a reload directly.
            if (e.ChangeType == WatcherChangeTypes.Changed || e.ChangeType == WatcherChangeTypes.Created)
            {
                reloadBackplate = true;
            }
            else if (e.ChangeType == WatcherChangeTypes.Renamed)
            {
                // On a rename, the handle is pointed at the new path and the filter is changed to
                // the new name, so the watcher keeps following the file under its new name.
                var uriImage = DataModel?.Texture?.AssetHandle as UriImageHandle;
                if (uriImage != null)
                {
                    uriImage.Uri = new Uri(e.FullPath);

                    var watcher = fileSystemWatcher;
                    if (watcher != null)
                    {
                        watcher.Filter = e.Name;
                    }

                    RaisePropertyChanged("BackplateImagePath");
                    reloadBackplate = true;
                }
            }

            if (reloadBackplate)
            {
                lock (fileWatcherLock)
                {
                    // The first event creates the one-shot timer, and each later event pushes it
                    // back by a full delay. For example, three writes 300 ms apart give one reload
                    // about 1 s after the last write.
                    if (fileWatcherTimer == null)
                    {
                        fileWatcherTimer = new System.Threading.Timer(ExecuteReloadBackplate, null, FILE_WATCHER_DELAY,
                            System.Threading.Timeout.Infinite);
                        return;
                    }

                    // Reset the timer if this timer has been set in the past
                    fileWatcherTimer.Change(FILE_WATCHER_DELAY, System.Threading.Timeout.Infinite);
                }
            }
        }

        private void ExecuteReloadBackplate(object state)
        {
            // Try to acquire a lock on the file for reading.  If we can't, 
            // restart the timer and try again.  This is needed because 
            // of timing issues between the timer execution and
            // the notification of the file change
            var backplateFile = BackplateImagePath;

            bool shouldNotify = true;
            try
            {
                // Opening the file and disposing it at once only probes whether the writer has
                // released it; an exception sends control to the retry branch.
                var fileStream = File.Open(backplateFile, FileMode.Open, FileAccess.Read);
                fileStream.Dispose();
            }
            catch (Exception)
            {
                lock (fileWatcherLock)
                {
                    // Schedules another attempt after the same delay.
                    fileWatcherTimer = new System.Threading.Timer(ExecuteReloadBackplate, null, FILE_WATCHER_DELAY, System.Threading.Timeout.Infinite);
                }

                shouldNotify = false;
            }

            if (!shouldNotify)
            {
                return;
            }

            // Fire an event to reload the backplate if the file is accessible
            if (Dispatcher != null)
            {
                // The reload is posted asynchronously to the UI thread, with this view model as
                // the parameter and the main window as the target.
                Action executeReloadBackplateAction = () =>
                    BackplateCommands.ReloadBackplateFromDisk.Execute(
                        this, System.Windows.Application.Current.MainWindow);

                Dispatcher.BeginInvoke(executeReloadBackplateAction);
            }
            else
            {
                BackplateCommands.ReloadBackplateFromDisk.Execute(
                    this, System.Windows.Application.Current.MainWindow);
            }

            // Clearing the field lets the next file event create a fresh timer.
            lock (fileWatcherLock)
            {
                fileWatcherTimer.Dispose();
                fileWatcherTimer = null;
            }
        }

        private void DestroyFileSystemWatcher()
        {
            // Does nothing when no watcher exists.
            if (fileSystemWatcher != null)
            {
                fileSystemWatcher.Created -= OnFileSystemWatcherFileChanged;
                fileSystemWatcher.Changed -= OnFileSystemWatcherFileChanged;
                fileSystemWatcher.Renamed -= OnFileSystemWatcherFileChanged;

                fileSystemWatcher.Dispose();
                fileSystemWatcher = null;
            }
        }

        private void NodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Model changes may arrive on any thread. They are posted again to the dispatcher, so
            // the cache flag and the raised events are handled on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new PropertyChangedDelegate(NodePropertyChanged), sender, e);
                return;
            }

            Dispatcher?.VerifyAccess();

            // A new texture makes the cached wrapper stale, changes the shown path, and can change
            // whether the file can be watched.
            if (e.PropertyName == "Texture")
            {
                textureWrapperNeedsUpdate = true;
                RaisePropertyChanged("BackplateImagePath");

                if (watchFileForChangesCommand != null)
                {
                    watchFileForChangesCommand.Invalidate();
                }
            }
            else if (e.PropertyName == "Active")
            {
                // Active is the model flag behind IsVisible.
                RaisePropertyChanged("IsVisible");
            }
        }
    }
}
