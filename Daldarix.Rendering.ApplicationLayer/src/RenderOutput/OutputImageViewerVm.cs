/*
 * Backs an image viewer for one render job at a time. It caches, per job, a list of OutputItemVm
 * wrappers and tracks one selected item, which it shows as a still image, as a video thumbnail
 * with a player, or as nothing. Initialize must run before most members are useful: it sets the
 * job, builds that job's cache entry and event subscriptions the first time the job is seen, and
 * selects the first item. Later job, collection and processor-status events raise notifications
 * and move the selection. The selection setter calls UpdateView, which sets ViewerImageSource,
 * whose setter calls UpdateRectangle to fill and size the shared Rectangle. CleanItemCache
 * detaches what Initialize attached for a job.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Daldarix.Cloud.Common;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Project;
using Daldarix.LocalizationResources.RenderingResources;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Rendering.ApplicationLayer.RenderJob;
using Daldarix.VizBoost.Common.Communication;
using Daldarix.VizBoost.Common.Config;
using Daldarix.Common.DataModel.RenderJob;

namespace Daldarix.Rendering.ApplicationLayer.RenderOutput
{
    [Obfuscation(Exclude = true)]
    public class OutputImageViewerVm : DispatcherViewModel
    {
        /// <summary>
        /// Read on every access by ProductSettings and FeatureSettings, so those properties reflect
        /// whatever the context holds at the moment they are read.
        /// </summary>
        private readonly IDocumentBaseContext _documentContext;
        /// <summary>
        /// Used only by IsUserPaused to pause or resume rendering, and that setter checks it for
        /// null first.
        /// </summary>
        private readonly IOutputRenderDriver _outputRenderDriver;

        private readonly INotifications _notifications;
        /// <summary>
        /// Read and also written: Initialize may switch RendererSelection to Accurate on this
        /// shared settings object.
        /// </summary>
        private readonly IUserSettings _userSettings;
        /// <summary>
        /// Handed to each OutputItemVm created here, and used by UpdateView to load still images
        /// from disk.
        /// </summary>
        private readonly IImageManager _imageManager;

        private RenderJobDm _renderJobDm;
        /// <summary>
        /// Holds one item list per job. Initialize adds entries, the OutputItemVmList getter tops
        /// them up, and only CleanItemCache removes them. Members that find no entry for the
        /// current job treat it as having no items.
        /// </summary>
        private Dictionary<RenderJobDm, ObservableList<OutputItemVm>> _outputItemCache;

        /// <summary>
        /// Only the item stored here has SelectedOutputItemVmPropertyChanged attached, because the
        /// setter moves that subscription from the old value to the new one.
        /// </summary>
        private OutputItemVm _selectedOutputItemVm;

        /// <summary>
        /// The ClusterName setter stores null or empty input as an empty string, but the field
        /// starts as null.
        /// </summary>
        private string clusterName;
        /// <summary>
        /// Filled from the asynchronous status callbacks, which always set it on the dispatcher
        /// thread.
        /// </summary>
        private string nodeCount;

        /// <summary>
        /// Only stores dependencies and creates the empty cache. RenderDef and RendererSelection
        /// dereference RenderJobDm, and UpdateRectangle uses the brush that Initialize creates, so
        /// Initialize must run before they are used.
        /// </summary>
        public OutputImageViewerVm(IOutputRenderDriver outputRenderDriver,
			IUserSettings userSettings, IDocumentBaseContext documentContext,
			ILongJobManager longJobManager, IProgressManager progressManager, IImageManager imageManager,
            INotifications notifications)
        {
            _outputRenderDriver = outputRenderDriver;
            _userSettings = userSettings;
            _documentContext = documentContext;
            _imageManager = imageManager;
            _notifications = notifications;

            _outputItemCache = new Dictionary<RenderJobDm, ObservableList<OutputItemVm>>();
        }

        /// <summary>
        /// Initializes the VM. Called when the current view is changed.
        /// </summary>
        /// <param name="renderJobDm"></param>
        public void Initialize(RenderJobDm renderJobDm)
        {
            // Initialize the image brush each time the viewport is initialized
            _imageBrush = new ImageBrush();

            // Update the VM
            RenderJobDm = renderJobDm;

            // Applies only when the user has chosen cluster rendering and this job was also
            // rendered on the cluster whose head node matches the user's configured address. It
            // changes the user's renderer selection, not the job.
            if (_userSettings.RendererSelection == RenderingMethodEnum.Cluster && RenderDef.QualitySettings.RenderingMethod == RenderingMethodEnum.Cluster && _userSettings.ClusterAddress == RenderDef.ClusterHeadNode)
            {
                _userSettings.RendererSelection = RenderingMethodEnum.Accurate;
            }

            // For cluster jobs outside the VCA case, the head node's status is requested
            // asynchronously. The result comes back through OnStatusSuccess or OnStatusError.
            if (RenderDef.QualitySettings.RenderingMethod == RenderingMethodEnum.Cluster && !_userSettings.IsVcaCluster)
            {
                try
                {
                    // Only the Host of the parsed head-node address is kept; the scheme and port
                    // are replaced by http and the fixed web UI port. An address that UriBuilder
                    // cannot parse throws and is handled by the catch below.
                    var uri = new UriBuilder(RenderDef.ClusterHeadNode).Uri;
                    BoostStatusProxy.TryGetStatus($"http://{uri.Host}:{VizBoostCommonParameters.VizBoostWebUiHttpPort}", OnStatusSuccess, OnStatusError);
                }
                catch (Exception)
                {
                    // A failure while building the address or starting the request takes the same
                    // path as a failed request and clears NodeCountString.
                    OnStatusError("Failed to reach Boost server.");
                }
            }

            // The cache is keyed by job, so the item VMs and event subscriptions for a job are
            // built only on its first Initialize. Calling this again for the same job only
            // restores the selection. CleanItemCache removes the entry and detaches these
            // handlers.
            if (!_outputItemCache.ContainsKey(renderJobDm))
            {
                // Wraps each output that already exists, in collection order. Outputs added later
                // are wrapped by the OutputItemVmList getter when it finds the counts differ.
                var itemList = new ObservableList<OutputItemVm>();

                foreach (var item in renderJobDm.RenderOutputDm)
                {
                    var viewmodel = new OutputItemVm(_imageManager, item);
                    itemList.Add(viewmodel);
                    viewmodel.PropertyChanged += OutputItemVmOnPropertyChanged;
                }
                _outputItemCache.Add(renderJobDm, itemList);
                // Visibility reads this cache, so its value can change once the entry exists.
                RaisePropertyChanged(nameof(Visibility));

                // These subscriptions stay in place until CleanItemCache is called for this job.
                renderJobDm.PropertyChanged += RenderJobDmOnPropertyChanged;
                renderJobDm.RenderOutputDm.CollectionChanged += RenderOutputDmOnCollectionChanged;

                // Status changes are watched only when the status object is a
                // VizProcessorStatusDm. For other status types, IsCompleted is re-raised only when
                // RenderJobDm is assigned or a checksum changes.
                if (renderJobDm.JobInfoDm.ProcessorStatus is VizProcessorStatusDm virtualizedStatusDm)
                {
                    virtualizedStatusDm.PropertyChanged += ProcessorStatusDmOnPropertyChanged;
                }
            }

            // RenderJobDm and renderJobDm are the same object here because it was assigned above.
            // The setter already runs UpdateView, and a null result clears the image, the player
            // and the rectangle.
            SelectedOutputItemVm = _outputItemCache[RenderJobDm].FirstOrDefault();

            // With no outputs, the null selection has already cleared the display.
            if (SelectedOutputItemVm == null)
            {
                return;
            }

            // UpdateRectangle also runs when UpdateView set no new image, for example when the
            // file is missing. In that case the brush created at the top of this method is filled
            // with whatever ViewerImageSource still holds.
            UpdateView();
            UpdateRectangle();
        }

        /// <summary>
        /// Attached to every wrapper in every cached list, not only the selected one.
        /// </summary>
        private void OutputItemVmOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Checking or unchecking an item changes the upload list, and ItemSelected is derived
            // from that list.
            if (e.PropertyName == nameof(OutputItemVm.IsChecked))
            {
                RaisePropertyChanged(nameof(ItemSelected));
                RaisePropertyChanged(nameof(OutputFileUploadList));
            }

            // The completed status is unavailable until the checksum status has been determined.
            if (e.PropertyName == nameof(OutputItemVm.IsChecksumValid))
            {
                RaisePropertyChanged(nameof(IsCompleted));
                // Visibility depends on the last item's state once the job is completed, so it is
                // re-read together with IsCompleted.
                RaisePropertyChanged(nameof(Visibility));
            }
        }

        /// <summary>
        /// Reacts to any property name. It resets the selection to the last item of the current
        /// RenderJobDm rather than of the sender, so a change on another cached job also moves the
        /// current selection.
        /// </summary>
        private void RenderJobDmOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_outputItemCache.ContainsKey(RenderJobDm))
            {
                SelectedOutputItemVm = _outputItemCache[RenderJobDm].LastOrDefault();
            }

            RaisePropertyChanged(nameof(OutputItemVmList));
            RaisePropertyChanged(nameof(ShowPrevNext));
        }
        /// <summary>
        /// Ignores every property except JobStatus, because only JobStatus feeds IsCompleted and,
        /// through it, Visibility.
        /// </summary>
        private void ProcessorStatusDmOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(VizProcessorStatusDm.JobStatus))
            {
                RaisePropertyChanged(nameof(IsCompleted));
                RaisePropertyChanged(nameof(Visibility));
            }
        }

        /// <summary>
        /// A new output file jumps the selection to the last item of the current job. A job that
        /// is not in the cache leaves nothing selected.
        /// </summary>
        private void RenderOutputDmOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Raising this makes bindings read the getter again, which wraps any new outputs it
            // finds by Guid.
            RaisePropertyChanged(nameof(OutputItemVmList));

            // Reading OutputItemVmList here also adds wrappers for new outputs before the last one
            // is taken. It returns null when no job is set, hence the null-conditional.
            SelectedOutputItemVm = OutputItemVmList?.LastOrDefault();
        }


        /// <summary>
        /// The localized text of the Beauty render layer, computed once when the class is first
        /// used. Filenames that contain it are preferred.
        /// </summary>
        static readonly String RenderLayerBeautyPostfix = new Daldarix.Common.Base.TypeConverters.EnumLocalizedValueConverter().Convert(Daldarix.Common.Interfaces.Framework.RenderLayers.Beauty) as string;
        /// <summary>
        /// If the converted text is Beauty, then for ["a_Beauty_1.png", "a_Alpha.png",
        /// "a_Beauty_2.png"] the result is "a_Beauty_2.png". When nothing matches it falls back to
        /// the last entry, and an empty list gives null.
        /// </summary>
        public static string PickPreferredImageFilenameFromList(List<String> all)
        {

            // LastOrDefault means the latest of several matching names wins.
            String targetImageFilename = all.LastOrDefault(x => x.Contains(RenderLayerBeautyPostfix));

            // otherwise take the tail end of the list, typically the most recent or last iteration of the render
            if (string.IsNullOrEmpty(targetImageFilename))
                targetImageFilename = all.LastOrDefault();

            return targetImageFilename;
        }

        /// <summary>
        /// Events can arrive on a worker thread, so the handler re-posts itself to the dispatcher
        /// with the same arguments before touching the image state.
        /// </summary>
        private void SelectedOutputItemVmPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new PropertyChangedEventHandler(SelectedOutputItemVmPropertyChanged), sender, e);
                return;
            }

            // Only a checksum change re-renders, since UpdateView shows nothing until the checksum
            // is valid.
            if (e.PropertyName.Equals(nameof(OutputItemVm.IsChecksumValid)))
            {
                UpdateView();
            }
        }
        #region Properties

        /// <summary>
        /// Holds the current render job dm.
        /// </summary>
        public RenderJobDm RenderJobDm
        {
            get => _renderJobDm;
            set
            {
                // There is no equality check, so assigning the same job again still raises all
                // three notifications.
                _renderJobDm = value;
                RaiseThisPropertyChanged(nameof(RenderJobDm));

                // Both IsCompleted and Visibility are computed from the current job, so they
                // change whenever it is replaced.
                RaisePropertyChanged(nameof(IsCompleted));
                RaisePropertyChanged(nameof(Visibility));
            }
        }

        /// <summary>
        /// Safe to call for a job that was never cached: Remove then returns false and removing an
        /// unattached handler does nothing. The selection is cleared even when the removed job is
        /// not the current one.
        /// </summary>
        public void CleanItemCache(RenderJobDm renderJobDm)
        {
            _outputItemCache.Remove(renderJobDm);
            renderJobDm.PropertyChanged -= RenderJobDmOnPropertyChanged;
            renderJobDm.RenderOutputDm.CollectionChanged -= RenderOutputDmOnCollectionChanged;
            // A null JobInfoDm skips the status unsubscribe instead of throwing.
            if (renderJobDm.JobInfoDm?.ProcessorStatus is VizProcessorStatusDm virtualizedStatusDm)
            {
                virtualizedStatusDm.PropertyChanged -= ProcessorStatusDmOnPropertyChanged;
            }
            // Going through the setter clears the image, stops and drops the player, and replaces
            // Rectangle.
            SelectedOutputItemVm = null;

            RaisePropertyChanged(nameof(OutputItemVmList));
            RaisePropertyChanged(nameof(ShowPrevNext));
        }

        /// <summary>
        /// Holds a reference to the output item VMs.
        /// </summary>
        public ObservableList<OutputItemVm> OutputItemVmList
        {
            // Reading this property can add wrappers to the cache and subscribe to them. It
            // returns null without a job, and a new, uncached empty list for a job not in the
            // cache, so such reads get a different instance each time.
            get
            {
                if (RenderJobDm == null)
                {
                    return null;
                }

                if (!_outputItemCache.ContainsKey(RenderJobDm))
                {
                    return new ObservableList<OutputItemVm>();
                }

                var itemList = _outputItemCache[RenderJobDm];

                //don't bother doing this if the cache is valid.
                if (itemList.Count == RenderJobDm.RenderOutputDm.Count())
                    return itemList;

                foreach (IOutputItemDm outputItemDm in RenderJobDm.RenderOutputDm)
                {
                    if (!itemList.Any(x => x.DataModel.Guid == outputItemDm.Guid))
                    {
                        var viewmodel = new OutputItemVm(_imageManager, outputItemDm);
                        itemList.Add(viewmodel);
                        viewmodel.PropertyChanged += OutputItemVmOnPropertyChanged;
                    }
                }

                return itemList;
            }
        }

        /// <summary>
        /// Holds whether or not the Next and Previous buttons are shown.
        /// </summary>
        public bool ShowPrevNext => OutputItemVmList != null && OutputItemVmList.Count > 1;

        /// <summary>
        /// Gets or sets the selected output item VM.
        /// </summary>
        public OutputItemVm SelectedOutputItemVm
        {
            get => _selectedOutputItemVm;
            // There is no equality check, so reassigning the same item still detaches and
            // reattaches its handler and reruns UpdateView.
            set
            {
                if (_selectedOutputItemVm != null)
                {
                    _selectedOutputItemVm.PropertyChanged -= SelectedOutputItemVmPropertyChanged;
                }

                _selectedOutputItemVm = value;

                if (_selectedOutputItemVm != null)
                {
                    _selectedOutputItemVm.PropertyChanged += SelectedOutputItemVmPropertyChanged;
                }
                else
                {
                    // Clearing VideoPlayerVM stops the old video through its setter. Rectangle
                    // gets a fresh empty instance rather than having the old one reset.
                    ViewerImageSource = null;
                    VideoPlayerVM = null;
                    Rectangle = new Rectangle();
                }

                // Runs for a null value too, where it clears VideoPlayerVM again and raises
                // IsSelectedOutputItemValid.
                UpdateView();

                RaiseThisPropertyChanged(nameof(SelectedOutputItemVm));
            }
        }

        /// <summary>
        /// Holds whether or not an item is selected.
        /// </summary>
        public bool ItemSelected => OutputFileUploadList.Count > 0;
        /// <summary>
        /// ItemSelected above counts checked items, not SelectedOutputItemVm, so it is true when at
        /// least one item is ticked for upload. PlatformSupported needs both the feature flag and a
        /// live connection, is evaluated on every read, and is never raised here.
        /// </summary>
        public bool PlatformSupported => FeatureSettings.SupportsPlatform && PlatformManager.GetInstance().IsConnected();

        /// <summary>
        /// Needs a job with a non-null JobInfoDm; without one, reading this throws a
        /// NullReferenceException.
        /// </summary>
        private IRenderOutputSettings RenderDef => RenderJobDm.JobInfoDm.RenderOutputSettings;

        // does the selected item's checksum match the one that was sent
        public bool IsSelectedOutputItemValid => SelectedOutputItemVm?.IsChecksumValid ?? true;

        /// <summary>
        /// IsSelectedOutputItemValid above is true when nothing is selected. ClusterName always
        /// raises a notification, even when the stored value is unchanged.
        /// </summary>
        public string ClusterName
        {
            get => clusterName;
            set
            {
                if (!String.IsNullOrEmpty(value))
                    clusterName = value;
                else
                    clusterName = String.Empty;

                RaiseThisPropertyChanged("ClusterName");
            }
        }

        public string NodeCountString
        {
            get => nodeCount;
            set
            {
                // Raises a notification only on a real change, which matters because every status
                // callback assigns a value.
                if (nodeCount == value)
                    return;


                nodeCount = value;
                RaiseThisPropertyChanged("NodeCountString");
            }
        }

        /// <summary>
        /// Reports the job's own rendering method, not the user setting of the same name that
        /// Initialize may change.
        /// </summary>
        public RenderingMethodEnum RendererSelection => RenderDef.QualitySettings.RenderingMethod;

        /// <summary>
        /// Starts true, so anything bound to it treats the viewer as initializing until something
        /// sets it to false.
        /// </summary>
        private bool _isInitializing = true;

        public bool IsInitializing
        {
            get => _isInitializing;
            set
            {
                if (_isInitializing == value)
                {
                    return;
                }

                _isInitializing = value;
                RaiseThisPropertyChanged(nameof(IsInitializing));
                // Makes WPF re-query CanExecute on commands, so bindings that depend on
                // initialization state refresh.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private bool _isPaused;

        public bool IsPaused
        {
            get => _isPaused;
            set
            {
                if (_isPaused == value)
                {
                    return;
                }

                _isPaused = value;
                RaiseThisPropertyChanged(nameof(IsPaused));
            }
        }

        private bool isUserPaused;
        public bool IsUserPaused
        {
            get => isUserPaused;
            set
            {
                if (isUserPaused == value)
                    return;

                isUserPaused = value;

                // The driver is told only on a real change, and before the notification is raised.
                if(_outputRenderDriver != null)
                {
                    if (isUserPaused)
                        _outputRenderDriver.Pause();
                    else
                        _outputRenderDriver.Unpause();
                }

                RaiseThisPropertyChanged(nameof(IsUserPaused));
            }
        }

        /// <summary>
        /// True if all output items are completed.
        /// Return false if the RenderJobDm instance is null.
        /// </summary>
        public bool IsCompleted
        {
            // Needs JobInfoDm and its ProcessorStatus to be non-null whenever a job is set. This
            // reads the job's status, not the separate JobStatus property below.
            get => (RenderJobDm != null) && (RenderJobDm.JobInfoDm.ProcessorStatus.JobStatus == JobStatus.Completed);
        }

        public bool Visibility
        {
            get {
                // While the job is unfinished the viewer is always visible.
                if (!IsCompleted)
                {
                    return true;
                }
                // A completed job without a cache entry has no items yet.
                _outputItemCache.TryGetValue(RenderJobDm, out var itemList);
                // Only the last item decides. A completed job whose last item reports
                // IsImageViewerSupported as false gives false, and a missing item gives true.
                var lastOrDefault = itemList?.LastOrDefault();
                return lastOrDefault?.IsImageViewerSupported ?? true;
            }
        }
        /// <summary>
        /// Set and notified independently; nothing in this class derives it from the job's
        /// processor status.
        /// </summary>
        private JobStatus jobStatus;

        public JobStatus JobStatus
        {
            get => jobStatus;
            set
            {
                if (jobStatus == value)
                    return;
                jobStatus = value;

                RaiseThisPropertyChanged(nameof(JobStatus));
            }
        }

        #region Image Display

        private ImageSource _viewerImageSource;

        /// <summary>
        /// Gets or sets the source of the output image to display
        /// </summary>
        public ImageSource ViewerImageSource
        {
            get => _viewerImageSource;
            set
            {
                // There is no equality check, so each video frame assigned here re-runs the
                // layout.
                _viewerImageSource = value;
                RaiseThisPropertyChanged(nameof(ViewerImageSource));

                UpdateRectangle();
                // UpdateRectangle changes the same Rectangle instance in place, so Rectangle is
                // raised explicitly to make bindings pick up the new fill and size.
                RaisePropertyChanged(nameof(Rectangle));
            }
        }

        public Rectangle Rectangle
        {
            get => rectangle;
            // Replaced only when the selection is cleared; otherwise UpdateRectangle mutates the
            // existing instance.
            private set
            {
                rectangle = value;
                RaiseThisPropertyChanged(nameof(Rectangle));
            }
        }

        public bool FlipImage
        {
            set
            {
                // Write-only. The value is applied as a relative vertical flip around the brush's
                // horizontal midline on the next layout pass, which runs immediately.
                _flipImage = value;
                UpdateRectangle();
            }
        }

        private ImageBrush _imageBrush;
        private bool _flipImage;
        private IOutputSettings outputSettings;
        private ICommand _selectAllNoneFilesUploadToPlatformCommand;

        public IOutputSettings OutputSettings
        {
            get => outputSettings;
            set
            {
                outputSettings = value;
                RaiseThisPropertyChanged(nameof(OutputSettings));
            }
        }

        public string OutputDirectory
        {
            get => outputDirectory;
            set
            {
                // The field starts as an empty string, so Equals always has a receiver on the
                // first assignment.
                if (outputDirectory.Equals(value))
                {
                    return;
                }

                outputDirectory = value;
                RaiseThisPropertyChanged(nameof(OutputDirectory));
            }
        }

        /// <summary>
        /// Gets the current IProductSettings object.
        /// </summary>
        public IProductSettings ProductSettings => _documentContext.Get<IProductSettings>();

        /// <summary>
        /// Looked up from the document context on every read; PlatformSupported goes through this.
        /// </summary>
        public IFeatureSettings FeatureSettings => _documentContext.Get<IComposerProductSettings>().FeatureSettings;

        /// <summary>
        /// Determines which file to upload the to Platform render
        /// </summary>
        public List<OutputItemVm> OutputFileUploadList
        {
            // Returns a new snapshot list of the checked items on each read, or an empty list when
            // no job is set.
            get
            {
                if (OutputItemVmList != null)
                {
                    return new List<OutputItemVm>(
                        OutputItemVmList
                        .Where(itemVm => itemVm.IsChecked)
                    );
                }

                return new List<OutputItemVm>();
            }
        }

        /// <summary>
        /// Selects all or none of the output files to upload to the platform
        /// </summary>
        public ICommand SelectAllNoneFilesUploadToPlatformCommand
        {
            get
            {
                return _selectAllNoneFilesUploadToPlatformCommand
                  ?? (_selectAllNoneFilesUploadToPlatformCommand = new RelayCommand(
                     obj =>
                     {
                         // Parameters that are not a bool do nothing. Otherwise every item is
                         // unchecked first and then, when true, checked again. Each change raises
                         // ItemSelected and OutputFileUploadList through
                         // OutputItemVmOnPropertyChanged.
                         if (obj is bool flag)
                         {
                             foreach (var itemVm in OutputItemVmList)
                             {
                                 itemVm.IsChecked = false;
                             }

                             if (flag)
                             {
                                 foreach (var itemVm in OutputItemVmList)
                                 {
                                     itemVm.IsChecked = true;
                                 }
                             }
                         }
                     }));
            }
        }
        #endregion

        #region Scaling

        /// <summary>
        /// Fit to window is the starting mode, so FitToWindowCommand starts disabled.
        /// </summary>
        private ScalingModes scalingMode = ScalingModes.FitToWindow;

        /// <summary>
        /// Gets or sets the scaling mode that we should use to display the image.
        /// </summary>
        public ScalingModes ScalingMode
        {
            get => scalingMode;
            set
            {
                // Only a real change raises the notification and re-runs the layout, which in turn
                // keeps ActualSizeCommand and FitToWindowCommand in step with their CanExecute
                // checks.
                if (scalingMode == value)
                {
                    return;
                }

                scalingMode = value;
                RaiseThisPropertyChanged("ScalingMode");
                UpdateRectangle();
            }
        }

        /// <summary>
        /// Captured once when the view model is created, and updated only through the Dpi setter,
        /// which raises no notification.
        /// </summary>
        private DpiScale _dpi = Daldarix.Presentation.BasicControls.Helpers.DpiHelper.GetDpiScale();

        /// <summary>
        /// Gets or sets the monitor's Dpi mode. This is used to apply the correct scaling to the image.
        /// </summary>
        public DpiScale Dpi
        {
            get => _dpi;
            set
            {
                if (_dpi.Equals(value))
                {
                    return;
                }

                _dpi = value;
                UpdateRectangle();
            }
        }

        private Size _size = new Size(0, 0);

        /// <summary>
        /// Gets or sets the size of the image viewport.
        /// </summary>
        public Size Size
        {
            get => _size;
            // Only re-runs the layout. FitToWindow compares the image height against this height
            // scaled by the DPI.
            set
            {
                if (_size.Equals(value))
                {
                    return;
                }

                _size = value;
                UpdateRectangle();
            }
        }

        #endregion
        #region File

        private bool isImageSaved;
        private VideoPlayerVm _videoPlayerVM;
        private Rectangle rectangle = new Rectangle();
        private RelayCommand actualSizeCommand;
        private RelayCommand fitToWindowCommand;
        private string outputDirectory = string.Empty;

        /// <summary>
        /// Gets or sets whether the output image is an saved file or a temporary one?
        /// </summary>
        public bool IsImageSaved
        {
            get => isImageSaved;
            set
            {
                // SavedImagePath is an auto-property that raises nothing itself, so it is
                // announced here whenever the saved flag changes.
                isImageSaved = value;
                RaisePropertyChanged(nameof(SavedImagePath));
                RaiseThisPropertyChanged(nameof(IsImageSaved));
            }
        }

        public string SavedImagePath { get; set; }

        #endregion

        #region Play/Pause, Seek, Duration

        /// <summary>
        /// Gets or sets check whether the video is playing or not.
        /// </summary>
        public bool Play
        {
            // False when no player is attached. The setter dereferences VideoPlayerVM and so needs
            // a player.
            get => VideoPlayerVM?.IsPlaying ?? false;
            set
            {
                VideoPlayerVM.IsPlaying = value;
                RaiseThisPropertyChanged("Play");
            }
        }

        /// <summary>
        /// Gets or sets to enable the play, pause and seek element.
        /// </summary>
        public bool EnableSeeker => _videoPlayerVM != null;

        /// <summary>
        /// Gets or sets the current seek timestamp.
        /// </summary>
        public TimeSpan Seek
        {
            // Converts the player's position in seconds; for example, 2.5 becomes a TimeSpan of
            // two and a half seconds.
            get => TimeSpan.FromSeconds(VideoPlayerVM?.Seek ?? 0d);
            set
            {
                VideoPlayerVM.Seek = value.TotalSeconds;
                RaiseThisPropertyChanged("Seek");
            }
        }

        /// <summary>
        /// Gets the total duration of the output video.
        /// </summary>
        public TimeSpan Duration => TimeSpan.FromSeconds(VideoPlayerVM?.Duration ?? 0d);

        /// <summary>
        /// Gets or sets video player object.
        /// </summary>
        public VideoPlayerVm VideoPlayerVM
        {
            get => _videoPlayerVM;
            // The old player is stopped before FrameReady is detached. The new player is
            // subscribed before it starts, so its first frame is not missed. Reassigning the same
            // player restarts it from zero, which happens whenever UpdateView runs again for a
            // video selection.
            set
            {
                if (_videoPlayerVM != null)
                {
                    Play = false;
                    _videoPlayerVM.FrameReady -= VideoPlayerFrameReady;
                }
                _videoPlayerVM = value;

                if (_videoPlayerVM != null)
                {
                    _videoPlayerVM.FrameReady += VideoPlayerFrameReady;
                    _videoPlayerVM.Seek = 0;
                    Play = true;

                    RaisePropertyChanged(nameof(Duration));
                    RaisePropertyChanged(nameof(Seek));
                }

                // Raised in every case, including null, because EnableSeeker only tests whether a
                // player exists.
                RaisePropertyChanged(nameof(EnableSeeker));
            }
        }

        /// <summary>
        /// Each frame becomes the viewer image, which re-runs UpdateRectangle for every frame.
        /// </summary>
        private void VideoPlayerFrameReady(object sender, EventArgs e)
        {
            ViewerImageSource = VideoPlayerVM.CurrentFrame;
            RaisePropertyChanged(nameof(Seek));

            // Playback stops only when the position equals the duration exactly, as compared by
            // double equality.
            if (VideoPlayerVM.Seek == VideoPlayerVM.Duration)
            {
                Play = false;
            }
        }

        #endregion

        #region Paginator

        private ICommand _openSavedImageCommand;
        private bool _failed;
        private Common.Base.Exceptions.RendererException _failureException;

        /// <summary>
        /// Gets the actual image size command.
        /// </summary>
        public ICommand ActualSizeCommand
        {
            get
            {
                // Created once and reused. It is disabled while already in actual-size mode;
                // CommandManager re-queries CanExecute, for example after IsInitializing changes.
                return actualSizeCommand ?? (actualSizeCommand =
                  new RelayCommand(
                     param =>
                     {
                         ScalingMode = ScalingModes.ActualSize;
                     },
                     param => ScalingMode != ScalingModes.ActualSize));
            }
        }

        /// <summary>
        /// Gets the fit to window command.
        /// </summary>
        public ICommand FitToWindowCommand
        {
            get
            {
                // Mirrors ActualSizeCommand: it switches the mode and is disabled while already
                // fitting to the window.
                return fitToWindowCommand ?? (fitToWindowCommand =
                  new RelayCommand(
                     param =>
                     {
                         ScalingMode = ScalingModes.FitToWindow;
                     },
                     param => ScalingMode != ScalingModes.FitToWindow));
            }
        }

        private RelayCommand copyOutputDirectoryToClipboardCommand;
        private RelayCommand copyFilenameToClipboardCommand;

        /// <summary>
        /// Copy output directory to clipboard.
        /// </summary>
        public ICommand CopyOutputDirectoryToClipboardCommand
            => copyOutputDirectoryToClipboardCommand ?? (copyOutputDirectoryToClipboardCommand =
                new RelayCommand(a =>
                {
                    // Copies the directory text as a plain string object, after clearing whatever
                    // the clipboard held.
                    Clipboard.Clear();
                    Clipboard.SetDataObject(OutputDirectory);
                }));

        /// <summary>
        /// Copy filename to clipboard.
        /// </summary>
        public ICommand CopyFilenameToClipboardCommand
         => copyFilenameToClipboardCommand ?? (copyFilenameToClipboardCommand =
             new RelayCommand(x =>
             {
                 // The parameter must be a filename string joined to OutputDirectory; for example,
                 // "out" and "frame.png" give "out\frame.png". A non-string parameter throws, and
                 // that error and clipboard failures are caught, so nothing is copied.
                 try
                 {
                     Clipboard.Clear();
                     Clipboard.SetDataObject(System.IO.Path.Combine(OutputDirectory, x as string ?? throw new InvalidOperationException()));
                 }
                 catch (Exception)
                 {
                 }
             }));

        /// <summary>
        /// Opens the file through the OS default image viewer.
        /// </summary>
        public ICommand OpenSavedImageCommand
        {
            get
            {
                return _openSavedImageCommand ?? (_openSavedImageCommand
                    = new RelayCommand(
                       a =>
                       {
                           // Passes the saved path to Process.Start, which opens it with the
                           // application associated with the file type.
                           System.Diagnostics.Process.Start(SavedImagePath);
                       }));
            }
        }

        public bool Failed
        {
            get => _failed;
            set
            {
                // Raises a notification only on a real change; FailureException below always
                // raises.
                if (value == _failed)
                {
                    return;
                }

                _failed = value;
                RaiseThisPropertyChanged(nameof(Failed));
            }
        }

        public Common.Base.Exceptions.RendererException FailureException
        {
            get => _failureException;
            set
            {
                _failureException = value;
                RaiseThisPropertyChanged(nameof(FailureException));
            }
        }

        /// <summary>
        /// May be called off the UI thread, so the update is posted to the dispatcher. For example,
        /// a status with ConnectedMachines of 4 formats that count into the localized node-count
        /// text.
        /// </summary>
        private void OnStatusSuccess(BoostIrayStatus boostIrayStatusstatus)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                NodeCountString = string.Format(RenderingOptionsResource.RS_NodeCount, boostIrayStatusstatus.ConnectedMachines);
            }));
        }

        /// <summary>
        /// The error text is not shown; the node count text is simply cleared on the dispatcher.
        /// </summary>
        private void OnStatusError(string error)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                NodeCountString = "";
            }));
        }

        #endregion

        #endregion
        /// <summary>
        /// Returns early when there is no image, leaving the rectangle's previous size and fill.
        /// Otherwise it resets the brush, fills the rectangle with it, and sizes it by mode.
        /// Uniform stretch keeps the image's aspect ratio inside the rectangle.
        /// </summary>
        private void UpdateRectangle()
        {
            if (ViewerImageSource == null)
            {
                return;
            }

            _imageBrush.ImageSource = ViewerImageSource;
            _imageBrush.TileMode = TileMode.None;
            _imageBrush.Stretch = Stretch.Uniform;
            rectangle.Fill = _imageBrush;
            _imageBrush.Transform = null;

            switch (ScalingMode)
            {
                case ScalingModes.ActualSize:
                    if (ViewerImageSource != null)
                    {
                        // Divides by the DPI scale so one image unit maps to one physical pixel: a
                        // Width of 1920 with DpiScaleX 1.5 gives a rectangle 1280 units wide,
                        // which that monitor draws with 1920 pixels.
                        rectangle.Width = ViewerImageSource.Width / Dpi.DpiScaleX;
                        rectangle.Height = ViewerImageSource.Height / Dpi.DpiScaleY;
                        _imageBrush.RelativeTransform = _flipImage ? new ScaleTransform(1.0, -1.0, 0.0, 0.5) : null;
                        _imageBrush.Transform = null;
                    }
                    else
                    {
                        rectangle.Width = 100.0;
                        rectangle.Height = 100.0;
                        _imageBrush.Transform = null;
                    }

                    break;
                case ScalingModes.FitToWindow:
                    // NaN width and height mean automatic size in WPF, so the rectangle fills its
                    // layout slot unless the image is small.
                    rectangle.Width = double.NaN;
                    rectangle.Height = double.NaN;
                    _imageBrush.RelativeTransform = _flipImage ? new ScaleTransform(1.0, -1.0, 0.0, 0.5) : null;
                    _imageBrush.Transform = null;

                    if (ViewerImageSource != null)
                    {
                        // Only the height is compared. With a viewport 600 tall and DpiScaleY
                        // 1.25, the threshold is 750: an image 700 tall is shown at its actual
                        // size of 560 units, while one 800 tall stretches to fit.
                        if (ViewerImageSource.Height < Size.Height * Dpi.DpiScaleY)
                        {
                            rectangle.Width = ViewerImageSource.Width / Dpi.DpiScaleX;
                            rectangle.Height = ViewerImageSource.Height / Dpi.DpiScaleY;
                        }
                    }

                    break;
                default:
                    // Any scaling mode other than the two handled above throws with the message
                    // "ScalingMode".
                    throw new ArgumentException(nameof(ScalingMode));
            }
        }

        /// <summary>
        /// Shows something only for a selected item with a valid checksum. A missing file returns
        /// before anything changes, keeping the old image and player and skipping the validity
        /// notification.
        /// </summary>
        private void UpdateView()
        {
            if (SelectedOutputItemVm != null && SelectedOutputItemVm.IsChecksumValid)
            {
                if (!File.Exists(_selectedOutputItemVm.DataModel.Path))
                {
                    return;
                }

                if (_selectedOutputItemVm.IsVideoExtension)
                {
                    // A video shows its thumbnail first; FrameReady then replaces it with live
                    // frames once the player below starts.
                    ViewerImageSource = _selectedOutputItemVm.ItemThumbnail;
                }
                else if (_selectedOutputItemVm.IsExtensionSupported)
                {
                    // Loads the file synchronously on the calling thread with a placeholder
                    // progress state. A file that is neither video nor supported leaves the
                    // previous image in place.
                    ViewerImageSource = _imageManager.LoadBitmapSource(_selectedOutputItemVm.DataModel.Path,
                        new Common.Interfaces.Progress.DummyProgressState());
                }
                VideoPlayerVM = _selectedOutputItemVm.VideoPlayerVm;
            }
            else
            {
                // An invalid or empty selection stops and drops the player but does not clear the
                // image here.
                VideoPlayerVM = null;
            }

            RaisePropertyChanged(nameof(IsSelectedOutputItemValid));
        }
    }
}
