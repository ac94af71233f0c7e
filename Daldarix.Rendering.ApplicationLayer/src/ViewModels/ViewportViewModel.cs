/*
 * Backs one 3D viewport with bindable state. It mirrors user settings, render statistics, the main
 * window's pause state and the document into properties that raise change notifications, and
 * writes some user edits back to the user settings. Data arrives through event handlers:
 * statistics updates become frame rates, pass text, time estimates, progress jobs, boost status
 * and cluster state, while user-setting and main-window changes are relayed as notifications for
 * the properties derived from them. The constructor copies initial values and subscribes to render
 * targets, the main window, cluster status and network availability. OnBuiltUp must then run to
 * wire the remaining handlers and create the easy-mode, viewport-settings and match-camera view
 * models, and OnTearingDown removes those later subscriptions. Initialization lasts until the
 * first rendered frame or a switch to raster display, and a wait cursor is shown meanwhile.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using LANLETRA.ProRender.Visualize;
using Daldarix.Cloud.Common;
using Daldarix.Common.AppFramework.Environment;
using Daldarix.Common.AppFramework.Modes;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.TypeConverters;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Drawing;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.MainResources;
using Daldarix.LocalizationResources.NodePropertiesResources;
using Daldarix.LocalizationResources.OptionsResources;
using Daldarix.LocalizationResources.RenderingResources;
using Daldarix.LocalizationResources.TooltipResources;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Rendering.ApplicationLayer.Network;
using Daldarix.Rendering.ApplicationLayer.RenderOutput;
using Daldarix.LorbeTra.Manipulate.Manipulator;
using Daldarix.UI.Cursors;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.ExtensionMethods;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    /// <summary>
    /// View model for one viewport. Its IBuilderAware side makes OnBuiltUp and OnTearingDown the
    /// points where its event wiring starts and ends. Many members read or write shared state that
    /// belongs to the user settings and the main window view model, so a change here can be seen by
    /// other views.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ViewportViewModel : BaseViewModel, IViewportViewModel, Microsoft.Practices.ObjectBuilder.IBuilderAware
    {
        private readonly IContext context;
        private readonly DocumentViewModel documentViewModel;
        private readonly Daldarix.Raytrace.Neuray.Viewer.Interfaces.INeurayViewportManager _renderViewportManager;
        private readonly IRenderDriver neurayRenderDriver;
        private readonly IStatistics _statistics;
        private readonly INeurayRenderTargets neurayRenderTargets;
        private readonly IUserSettings userSettings;
        private readonly IManipulateMode manipulateMode;
        private readonly ISlowFrameManager slowFrameManager;
        private readonly IPartSplittingViewportData partSplittingViewportData;
        private readonly IMainWindowViewModel mainWindowViewModel;
        private readonly IGlobalDrawingSettings globalDrawingSettings;
        private readonly IFeatureSettings featureSettings;
        private readonly ViewportTextViewModel viewportTextViewModel;
        private readonly IAnimationTimelineViewModel animationTimelineViewModel;
        private readonly IComposerProductSettings productSettings;
        private readonly ClusterProfilesViewModel clusterProfilesViewModel;
        /// <summary>
        /// Last rates copied from the statistics. Both feed FramesPerSecondText, and the display
        /// method decides which of them, or both, appear in that text.
        /// </summary>
        private double framesPerSecond;
        private double rasterFramesPerSecond;
        private string framesPerSecondText;
        private string framesText;
        private string nextEstimate;
        private string progressMessage;
        private double maximumResolutionWidth;
        private double maximumResolutionHeight;
        private double zoom;
        /// <summary>
        /// Created on the first read of ToggleDiagnosticsOverlay and reused after that.
        /// </summary>
        private RelayCommand toggleDiagnosticsOverlay;
        private bool showPresentationToolbar;
        private bool enableDiagnosticsOverlay;
        /// <summary>
        /// Fixed at construction from the product's feature settings. No other member writes it.
        /// </summary>
        private readonly bool allowAnimation;
        private bool isActiveDropTarget;
        private bool showDarkeningMask;
        private string dropInfo;
        private string dropContents;
        private bool showModelImportHint;
        private string snapshotInfo;
        private ImageSource snapshotImage;
        /// <summary>
        /// When non-null, Cursor returns this instead of the cursor for the current manipulate
        /// mode. SetInitBusyCursor and ManipulatorCursorOverride set it through CursorOverride,
        /// which also raises the Cursor notification.
        /// </summary>
        private System.Windows.Input.Cursor cursorOverride;
        private bool showManipulatorLabel;
        private string manipulatorLabelText;
        private Point manipulatorLabelPosition;
        private bool manipulatorLabelPositionIsLeft;
        private string snapshotFilename;
        private ToolbarViewModel toolbarViewModel;
        private TurntablePresentationViewModel turntablePresentationViewModel;
        /// <summary>
        /// Created in OnBuiltUp and set back to null in OnTearingDown. It routes document property
        /// changes to the title, the import hint and the polygon count text.
        /// </summary>
        private PropertyObserver<DocumentViewModel> documentViewModelObserver;
        /// <summary>
        /// The cached progress job and its single task. ProgressTask reuses them while the label
        /// stays the same, and ProgressFinish drops them so the next progress update starts a new
        /// job.
        /// </summary>
        private IProgressState progressState;
        private ProgressTask progressTask;
        private bool _showViewportSettings;
        private ViewportSettingsViewModel _viewportSettingsViewModel;
        private MatchCameraViewModel _matchCameraViewModel;
        private EasyModeViewModel easyModeViewModel;
        private string _status;
        private float _progress;
        private string _boostStatus;
        private double floatingCameraPanelRight;
        private double floatingCameraPanelTop;
        private bool areGridLinesEnabled;
        private bool hotKeysVisible;
        private ViewportViewType viewportViewType;
        private int selectedViewportIndex;
        private bool showViewportIndices;
        /// <summary>
        /// Kept in a field so OnTearingDown can unsubscribe the same delegate instance that
        /// OnBuiltUp added. A new lambda at teardown would not match the subscribed one.
        /// </summary>
        private EventHandler<EventArgs> manipulateModeChanged;
        private bool showPartSplittingHint;
        private System.Exception _exception;
        private ClusterStateEnum _clusterState;
        private string _clusterTooltip;

        public Daldarix.Raytrace.Neuray.Viewer.Interfaces.INeurayViewportManager RenderViewportManager
        {
            get
            {
                return _renderViewportManager;
            }
        }

        public IContext Context
        {
            get
            {
                return context;
            }
        }

        public IAnimationTimelineViewModel AnimationTimelineViewModel
        {
            get { return animationTimelineViewModel; }
        }

        public DocumentViewModel Document
        {
            get { return documentViewModel; }
        }

        public IPartSplittingViewportData PartSplittingViewportData
        {
            get { return partSplittingViewportData; }
        }

        public IFeatureSettings FeatureSettings
        {
            get { return featureSettings; }
        }

        public IGlobalDrawingSettings GlobalDrawingSettings
        {
            get { return globalDrawingSettings; }
        }

        /// <summary>
        /// Looked up from the context on every read, so the result follows whichever physics
        /// document context the context holds at that moment.
        /// </summary>
        public Daldarix.Common.Animation.Physics.Interfaces.IPhysicsManager PhysicsManager
        {
            get
                {
                return context.Get<Daldarix.Common.Animation.Physics.Contexts.IPhysicsDocumentContext>().PhysicsManager;
            }
        }

        public bool IsInternetAvailable
        {
            get
            {
                return NetworkStatus.IsInternetAvailable;
            }
        }
        
        /// <summary>
        /// Passed as the abort delegate of every progress job that ProgressTask creates. It writes
        /// the setting directly, so unlike the RenderMethod setter it neither clears BoostStatus
        /// nor saves the settings.
        /// </summary>
        private void UserCancelled()
        {
            // if user cancelled the download, switch back to accurate mode
            if (userSettings.RendererSelection == RenderingMethodEnum.Cluster)
            {
                userSettings.RendererSelection = RenderingMethodEnum.Accurate;
            }
        }

        /// <summary>
        /// Returns a progress task for the given label. A new job is created whenever there is no
        /// cached job or the label differs from the cached task's description. For example, the
        /// status "Loading" followed by "Loading" reuses the same job, but a change to "Compiling"
        /// opens a second job.
        /// </summary>
        public ProgressTask ProgressTask(string label)
        {
            if (progressState == null || progressTask == null || progressTask.Description != label)
            {
                progressState = context
                    .Get<IProgressManager>()
                    .CreateJob(new ProgressJob
                    {
                        Category = ProgressCategories.Raytracing,
                        AbortionDelegate = UserCancelled,
                        Description = label
                    });
                // The task is created with a total of 1. StatisticsPropertyChanged reports
                // fractions from 0 to 1 through SetProgress.
                progressTask = progressState.CreateTask(1, label);
            }
            return progressTask;
        }

        /// <summary>
        /// Only clears the cached references. After this, the next call to ProgressTask creates a
        /// fresh job even if the label is the same as before.
        /// </summary>
        public void ProgressFinish()
        {
            progressTask = null;
            progressState = null;
        }
        
        public bool ShowViewportSettings
        {
            get { return _showViewportSettings; }
            set
            {
                if (_showViewportSettings == value)
                {
                    return;
                }
                _showViewportSettings = value;
                RaiseThisPropertyChanged(() => ShowViewportSettings);
            }
        }

        public ViewportSettingsViewModel ViewportSettingsViewModel
        {
            get { return _viewportSettingsViewModel; }
            set
            {
                _viewportSettingsViewModel = value;
                RaiseThisPropertyChanged(() => ViewportSettingsViewModel);
            }
        }

        public MatchCameraViewModel MatchCameraViewModel
        {
            get { return _matchCameraViewModel; }
            set
            {
               _matchCameraViewModel = value;
               RaiseThisPropertyChanged(() => MatchCameraViewModel);
            }
        }

        public EasyModeViewModel EasyModeViewModel
        {
            get { return easyModeViewModel; }
            set
            {
                easyModeViewModel = value;
                RaiseThisPropertyChanged(() => EasyModeViewModel);
            }
        }

        public string Title
        {
            get { return title; }
            set
            {
                if (title == value)
                {
                    return;
                }

                title = value;
                RaiseThisPropertyChanged(() => Title);
            }
        }
        
        public double FramesPerSecond
        {
            get { return framesPerSecond; }
            set
            {
                if (framesPerSecond == value)
                {
                    return;
                }
                
                framesPerSecond = value;
                RaiseThisPropertyChanged(() => FramesPerSecond);
                // The text is rebuilt after the notification is raised, because its format depends
                // on both rates and on the display method.
                UpdateFramesPerSecondText();
            }
        }

        public double RasterFramesPerSecond
        {
            get { return rasterFramesPerSecond; }
            set
            {
                if (rasterFramesPerSecond == value)
                {
                    return;
                }

                rasterFramesPerSecond = value;
                RaiseThisPropertyChanged(() => RasterFramesPerSecond);
                UpdateFramesPerSecondText();
            }
        }

        public string FramesPerSecondText
        {
            get { return framesPerSecondText; }
            set
            {
                if (framesPerSecondText == value)
                {
                    return;
                }

                framesPerSecondText = value;
                RaiseThisPropertyChanged(() => FramesPerSecondText);
            }
        }
               
        /// <summary>
        /// Derived on every read and never stored. The Stellar engine short-circuits the device
        /// check. Otherwise the device flags are read from a configuration copied from the user
        /// settings. Both CPU and GPU enabled gives Hybrid, and when neither is enabled the result
        /// falls back to CPU.
        /// </summary>
        public RenderDeviceMode CurrentRenderDeviceMode
        {
            get
            {
                if (userSettings.RenderEngine == RenderEngine.Stellar)
                    return RenderDeviceMode.Stellar;

                // The `as` cast gives a null reference when the copy is not a
                // RenderDeviceConfiguration.
                var r = RenderDeviceConfiguration.CopyFromUserSettings(userSettings, context.Get<IRendererApiProvider>().RendererApi) as RenderDeviceConfiguration;
                var cpu = r.IsCpuEnabled;
                var gpu = r.IsGpuEnabled();

                if (cpu && gpu)
                    return RenderDeviceMode.Hybrid;
                if (cpu)
                    return RenderDeviceMode.CPU;
                if (gpu)
                    return RenderDeviceMode.GPU;

                return RenderDeviceMode.CPU;
            }
        }

        /// <summary>
        /// The tooltip notification is raised with the state as well, so bindings re-read
        /// ClusterToolTip each time the state changes.
        /// </summary>
        public ClusterStateEnum ClusterState
        {
            get { return _clusterState; }
            set
            {
                if (_clusterState != value)
                {
                    _clusterState = value;
                    RaiseThisPropertyChanged(() => ClusterState);
                    RaisePropertyChanged(() => ClusterToolTip);
                }
            }
        }

        /// <summary>
        /// Raster display shows the preview label whatever renderer is selected. Accurate and Fast
        /// append the device mode through the localized enum converter, for example "Accurate -
        /// Hybrid" when both CPU and GPU are enabled.
        /// </summary>
        public string RenderDeviceName
        {
            get
            {
                if (DisplayMethod == DisplayMethodEnum.Raster)
                {
                    return CommonResource.C_Preview;
                }

                var converter = new EnumLocalizedConverter();

                switch (RenderMethod)
                {
                    case RenderingMethodEnum.Cluster:
                        return TooltipResource.VP_PowerBoost;

                    case RenderingMethodEnum.Accurate:
                        return CommonResource.C_Accurate + " - " + converter.ConvertToString(CurrentRenderDeviceMode);

                    case RenderingMethodEnum.Fast:
                        return TooltipResource.XML_ToolbarRenderFastButton + " - " + converter.ConvertToString(CurrentRenderDeviceMode);

                    case RenderingMethodEnum.Raster:
                        return CommonResource.C_Preview;
                    default:
                        return CommonResource.C_Unknown;
                }
            }
        }

        public string FramesText
        {
            get { return framesText; }
            set
            {
                if (framesText == value)
                {
                    return;
                }

                framesText = value;
                RaiseThisPropertyChanged(() => FramesText);
            }
        }

        public string NextEstimate
        {
            get { return nextEstimate; }
            set
            {
                if (nextEstimate == value)
                    return;
                nextEstimate = value;
                RaiseThisPropertyChanged(() => NextEstimate);
            }
        }

        /// <summary>
        /// The setter calls SetInitBusyCursor even when the value has not changed, so every
        /// assignment puts the cursor back in line with the flag. The progress message is
        /// recomputed only on a real change.
        /// </summary>
        public bool IsInitializing
        {
            get { return isInitializing; }
            set
            {
                if (isInitializing != value)
                {
                    isInitializing = value;
                    RaiseThisPropertyChanged(() => IsInitializing);
                    UpdateProgressMessage();
                }

                SetInitBusyCursor(isInitializing);
            }
        }
        public string Status
        {
            get { return _status; }
            set
            {
                if (_status == value)
                    return;
                _status = value;
                RaiseThisPropertyChanged(() => Status);
            }
        }
        public float Progress
        {
            get { return _progress; }
            set
            {
                if (_progress == value)
                    return;
                _progress = value;
                RaiseThisPropertyChanged(() => Progress);
            }
        }
        
        /// <summary>
        /// True for every upload state other than Unknown and UploadCompleted, which means any
        /// upload that has started and not yet finished.
        /// </summary>
        public Boolean IsUploadingToBoost
        {
            get { return this._statistics.BridgeUploadState != RenderProgressEventArgs.BridgeUploadStateEnum.Unknown && this._statistics.BridgeUploadState != RenderProgressEventArgs.BridgeUploadStateEnum.UploadCompleted; }
        }
        /// <summary>
        /// There is no equality check here, so every assignment raises a notification. This
        /// includes the many resets to an empty string made in StatisticsPropertyChanged.
        /// </summary>
        public string BoostStatus
        {
            get { return _boostStatus; }
            set
            {
                _boostStatus = value;
                RaiseThisPropertyChanged(() => BoostStatus);
            }
        }

        /// <summary>
        /// Uses decimal steps of 1000 and integer division, so values are truncated. For example,
        /// 999 gives "999b", 1999 gives "1KB", 2500000 gives "2MB", and the largest int gives
        /// "2GB". The sign is dropped, so -2500 gives "2KB". Math.Abs throws an OverflowException
        /// for int.MinValue.
        /// </summary>
        public static string BytesToString(int inbytes)
        {
            int bytes = System.Math.Abs(inbytes);
            if (bytes < 1000)
            {
                return bytes.ToString() + "b";
            }
            if (bytes < 1000000)
            {
                return (bytes / 1000).ToString() + "KB";
            }
            if (bytes < 1000000000)
            {
                return (bytes / 1000000).ToString() + "MB";
            }
            return (bytes / 1000000000).ToString() + "GB";

        }

        public bool ShowHUD
        {
            get { return showHUD; }
            set
            {
                if (showHUD == value)
                    return;
                showHUD = value;
                RaiseThisPropertyChanged(() => ShowHUD);
            }
        }


        public bool ShowTurntableControl
        {
            get { return showTurntableControl; }
            set
            {
                if (showTurntableControl == value)
                    return;
                showTurntableControl = value;
                RaiseThisPropertyChanged(() => ShowTurntableControl);
            }
        }


        public string ProgressMessage
        {
            get { return progressMessage; }
            set
            {
                if (progressMessage == value)
                    return;
                progressMessage = value;
                RaiseThisPropertyChanged(() => ProgressMessage);
            }
        }

        /// <summary>
        /// The value is stored on the main window view model and shared with it.
        /// OnMainWindowViewModelPropertyChanged also relays this notification when the main window
        /// changes the value itself.
        /// </summary>
        public bool UserPausedRendering
        {
            get
            {
                return mainWindowViewModel.UserPausedRendering;
            }
            set
            {
                mainWindowViewModel.UserPausedRendering = value;
                RaiseThisPropertyChanged(() => UserPausedRendering);
            }
        }

        /// <summary>
        /// Read-only mirror of the main window's AllRenderersPaused flag. Its notification comes
        /// only from OnMainWindowViewModelPropertyChanged.
        /// </summary>
        public bool AutoPausedRendering
        {
            get
            {
                return mainWindowViewModel.AllRenderersPaused;
            }
        }

        public bool IsEasyModeActive
        {
            get
            {
                return mainWindowViewModel.IsEasyModeActive;
            }
        }

        public DisplayMethodEnum DisplayMethod
        {
            get
            {
                return userSettings.DisplayMethod;
            }
        }

        public RenderingMethodEnum RenderMethod
        {
            get
            {
                return userSettings.RendererSelection;
            }
            // Any change clears the boost status and is saved at once. With Optix and an existing
            // renderer, the viewport manager is restarted and keeps the animation currents. In every
            // other case the driver is only invalidated.
            set
            {
                // Selecting the current value returns at once, without clearing the boost status,
                // saving the settings or raising notifications.
                if (userSettings.RendererSelection == value) return;

                BoostStatus = string.Empty;
                userSettings.RendererSelection = value;
                userSettings.Save();

                if (neurayRenderDriver != null)
                {
                    // With the Stellar engine and an existing renderer, the viewport manager is
                    // shut down and re-initialized unpaused. Otherwise the driver is only
                    // invalidated.
                    if (userSettings.RenderEngine == RenderEngine.Stellar && (neurayRenderDriver.Renderer != null))
                    {
                        _renderViewportManager.Shutdown(clearAnimationCurrents: false);
                        _renderViewportManager.Initialize(startPaused: false);
                    }
                    else
                    {
                        neurayRenderDriver.Invalidate();
                    }
                }

                RaiseThisPropertyChanged(() => RenderMethod);
                RaisePropertyChanged(() => RenderDeviceName);
            }
        }

        /// <summary>
        /// Unlike RenderMethod, this writes to the user settings without calling Save.
        /// </summary>
        public int IRTSampleCount
        {
            get
            {
                return userSettings.FastRenderingSampleCount;
            }
            set
            {
                if (userSettings.FastRenderingSampleCount == value) return;

                userSettings.FastRenderingSampleCount = value;
                RaiseThisPropertyChanged(() => IRTSampleCount);
            }
        }

        public int IraySampleCount
        {
            get
            {
                return userSettings.AccurateRenderingSampleCount;
            }
            set
            {
                if (userSettings.AccurateRenderingSampleCount == value) return;

                userSettings.AccurateRenderingSampleCount = value;
                RaiseThisPropertyChanged(() => IraySampleCount);
            }
        }

        /// <summary>
        /// Accurate and Cluster share one sample count, and Fast has its own. For any other method
        /// the getter returns 0 and the setter changes nothing, but the setter still raises the
        /// SampleCount notification.
        /// </summary>
        public int SampleCount
        {
            get
            {
                switch (RenderMethod)
                {
                    case RenderingMethodEnum.Accurate:
                    case RenderingMethodEnum.Cluster:
                        return IraySampleCount;
                    case RenderingMethodEnum.Fast:
                        return IRTSampleCount;
                    default:
                        return 0;
                }
            }
            set
            {
                switch (RenderMethod)
                {
                    case RenderingMethodEnum.Accurate:
                    case RenderingMethodEnum.Cluster:
                        IraySampleCount = value;
                        break;
                    case RenderingMethodEnum.Fast:
                        IRTSampleCount = value;
                        break;
                }

                RaiseThisPropertyChanged(() => SampleCount);
            }
        }

        public string SampleCountTooltip
        {
            get
            {
                switch (RenderMethod)
                {
                    case RenderingMethodEnum.Accurate:
                    case RenderingMethodEnum.Cluster:
                        return OptionsResource.OW_Iray_Render_Passes_Tooltip;
                    case RenderingMethodEnum.Fast:
                        return OptionsResource.OW_Irt_Render_Passes_Tooltip;
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Tri-state mapping onto the display method: null means Hybrid, true means Render and
        /// false means Raster. A checkbox with three states can bind to it directly.
        /// </summary>
        public bool? EnableRaytracer
        {
            get
            {
                if (userSettings.DisplayMethod == DisplayMethodEnum.Hybrid)
                    return null;
                if (userSettings.DisplayMethod == DisplayMethodEnum.Render)
                    return true;
                return false;
            }
            set
            {
                DisplayMethodEnum newSetting;
                if (value.HasValue)
                    newSetting = value.Value ? DisplayMethodEnum.Render : DisplayMethodEnum.Raster;
                else
                    newSetting = DisplayMethodEnum.Hybrid;
                
                if (userSettings.DisplayMethod == newSetting)
                    return;

                // The slow frame manager is told before the display method changes, so it is
                // warned ahead of the frame that the switch produces.
                slowFrameManager.NextFrameWillBeParticularlySlow();
                DisplayMethodEnum oldSetting = userSettings.DisplayMethod;
                userSettings.DisplayMethod = newSetting;
                userSettings.Save();

                // Entering Raster ends initialization and pauses every renderer for the
                // NotRaytrace reason. Leaving Raster starts initialization again and lifts that
                // pause. A switch between Render and Hybrid leaves the pause state and the
                // initialization flag as they are.
                if (newSetting == DisplayMethodEnum.Raster)
                {
                    IsInitializing = false;
                    mainWindowViewModel.PauseAllRenderers(RendererPausedReason.NotRaytrace);
                }
                else if (oldSetting == DisplayMethodEnum.Raster)
                {
                    IsInitializing = true;
                    mainWindowViewModel.UnpauseAllRenderers(RendererPausedReason.NotRaytrace);
                }
                // Light display is turned on only in Raster mode and off in the two modes that
                // raytrace.
                globalDrawingSettings.ShowLights = (newSetting == DisplayMethodEnum.Raster);

                RaiseThisPropertyChanged(() => EnableRaytracer);
                RaisePropertyChanged(() => DisplayMethod);

                // The driver is invalidated only when it has not finished initializing or has not
                // recorded a pass yet. A renderer that is already running continues with its
                // current work.
                if (neurayRenderDriver != null)
                    if (!neurayRenderDriver.IsInitialized || _statistics.Passes <= 0)
                        neurayRenderDriver.Invalidate();
            }
        }

        public double ViewportResolutionScale
        {
            get { return 1.0; }
            set {}
        }

        /// <summary>
        /// Raises notifications only for the parts that changed. For example, going from 1920x1080
        /// to 1280x1080 raises MaximumResolution and MaximumResolutionWidth but not
        /// MaximumResolutionHeight. Nothing here writes back to the user settings;
        /// UserSettingsPropertyChanged feeds this setter from them.
        /// </summary>
        public Size MaximumResolution
        {
            get
            {
                return new Size(maximumResolutionWidth, maximumResolutionHeight);
            }
            set
            {
                if (maximumResolutionWidth == value.Width && maximumResolutionHeight == value.Height)
                {
                    return;
                }

                if (maximumResolutionHeight == value.Height)
                {
                    maximumResolutionWidth = value.Width;
                    RaiseThisPropertyChanged(() => MaximumResolution);
                    RaisePropertyChanged(() => MaximumResolutionWidth);
                    return;
                }

                if (maximumResolutionWidth == value.Width)
                {
                    maximumResolutionHeight = value.Height;
                    RaiseThisPropertyChanged(() => MaximumResolution);
                    RaisePropertyChanged(() => MaximumResolutionHeight);
                    return;
                }

                maximumResolutionWidth = value.Width;
                maximumResolutionHeight = value.Height;
                RaiseThisPropertyChanged(() => MaximumResolution);
                RaisePropertyChanged(() => MaximumResolutionWidth);
                RaisePropertyChanged(() => MaximumResolutionHeight);
            }
        }

        /// <summary>
        /// Setting only the width also notifies the combined MaximumResolution, so bindings to
        /// either form stay consistent.
        /// </summary>
        public double MaximumResolutionWidth
        {
            get
            {
                return maximumResolutionWidth;
            }
            set
            {
                if (maximumResolutionWidth == value)
                {
                    return;
                }

                maximumResolutionWidth = value;
                RaiseThisPropertyChanged(() => MaximumResolutionWidth);
                RaisePropertyChanged(() => MaximumResolution);
            }
        }

        public double MaximumResolutionHeight
        {
            get
            {
                return maximumResolutionHeight;
            }
            set
            {
                if (maximumResolutionHeight == value)
                {
                    return;
                }

                maximumResolutionHeight = value;
                RaiseThisPropertyChanged(() => MaximumResolutionHeight);
                RaisePropertyChanged(() => MaximumResolution);
            }
        }

        /// <summary>
        /// Empty while there is no normal-mode target. Its notification is raised when the render
        /// targets report a "CurrentSize" change.
        /// </summary>
        public string ResolutionInfo
        {
            get
            {
                if (neurayRenderTargets.NormalModeTarget != null)
                    return string.Format
                               (
                               CommonResource.C_Resolution + ": {0}x{1}", neurayRenderTargets.NormalModeTarget.Width,
                               neurayRenderTargets.NormalModeTarget.Height);
                return string.Empty;
            }
        }

        public string PolygonCount
        {
            get
            {
                // Formatted on every read from the document's current count. The document observer
                // raises this notification when the count changes.
                return string.Format(NodePropertiesResource.MSNV_Polygon_Count_Label + ": {0}", Document.PolygonCount);
            }
        }

        public string FocalLength
        {
            get
            {
                // Uses two decimals, so a focal length of 35 reads "35.00(mm)". Its notification
                // is raised only through UpdateFocalLength.
                return string.Format(MainResource.MVC_Focal_Length_Label + ": {0:f2}(mm)", Document.CurrentCamera.FocalLength);
            }
        }

        public double Zoom
        {
            get
            {
                return zoom;
            }
            set
            {
                if (zoom == value)
                    return;
                zoom = value;
                RaiseThisPropertyChanged(() => Zoom);
            }
        }

        public bool LockAspectRatio
        {
            get
            {
                return lockAspectRatio;
            }
            set
            {
                if (lockAspectRatio == value)
                    return;
                lockAspectRatio = value;
                RaiseThisPropertyChanged(() => LockAspectRatio);
            }
        }

        /// <summary>
        /// The image is held by the private brush. The setter raises no notification, so a binding
        /// to this property does not learn of a new image by itself.
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                return imageBrush.ImageSource;
            }
            set
            {
                imageBrush.ImageSource = value;
            }
        }

        public bool EnableDiagnosticsOverlay
        {
            get
            {
                return enableDiagnosticsOverlay;
            }
            set
            {
                if (enableDiagnosticsOverlay == value)
                    return;
                enableDiagnosticsOverlay = value;
                RaiseThisPropertyChanged(() => EnableDiagnosticsOverlay);
            }
        }

        public bool ShowPresentationToolbar
        {
            get
            {
                return showPresentationToolbar;
            }
            set
            {
                if (showPresentationToolbar == value)
                    return;
                showPresentationToolbar = value;
                RaiseThisPropertyChanged(() => ShowPresentationToolbar);
            }
        }

        public bool ShowToolbar
        {
            get { return showToolbar; }
            set
            {
                if (showToolbar == value)
                {
                    return;
                }
                showToolbar = value;
                RaiseThisPropertyChanged(() => ShowToolbar);
            }
        }

        public ICommand ToggleDiagnosticsOverlay
        {
            get
            {
                if (toggleDiagnosticsOverlay == null)
                {
                    // Flips the flag through the property, so the overlay change notification is
                    // raised.
                    toggleDiagnosticsOverlay = new RelayCommand(param => { EnableDiagnosticsOverlay = !EnableDiagnosticsOverlay; });
                }

                return toggleDiagnosticsOverlay;
            }
        }
        
        public bool ApplyTrialWatermark
        {
            get
            {
                return productSettings.RenderingSettings.ApplyTrialWatermark;
            }
        }

        public bool ApplyPrereleaseWatermark
        {
            get
            {
                return productSettings.RenderingSettings.ApplyPrereleaseWatermark;
            }
        }

        public bool AllowAnimation
        {
            get
            {
                return allowAnimation;
            }
        }
        
        /// <summary>
        /// The value is pushed to the easy-mode view model and saved at once. Because that view
        /// model is assigned in OnBuiltUp, the setter throws a NullReferenceException if it is used
        /// before build-up.
        /// </summary>
        public bool ShowCameraPanel
        {
            get
            {
                return userSettings.ShowCameraPanel;
            }
            set
            {
                easyModeViewModel.ShowCameraPanel = value;
                userSettings.ShowCameraPanel = value;
                userSettings.Save();
                RaiseThisPropertyChanged(() => ShowCameraPanel);
            }
        }

        /// <summary>
        /// Saved at once. The notification is raised both here and again from
        /// UserSettingsPropertyChanged when the settings report the change.
        /// </summary>
        public bool IsCameraPanelMinimized
        {
            get
            {
                return userSettings.IsCameraPanelMinimized;
            }
            set
            {
                userSettings.IsCameraPanelMinimized = value;
                userSettings.Save();
                RaiseThisPropertyChanged(() => IsCameraPanelMinimized);
            }
        }

        /// <summary>
        /// Starts from the saved panel position in the constructor. It is written back to the user
        /// settings only in Shutdown.
        /// </summary>
        public double FloatingCameraPanelRight
        {
            get
            {
                return floatingCameraPanelRight;
            }
            set
            {
                floatingCameraPanelRight = value;
                RaiseThisPropertyChanged(() => FloatingCameraPanelRight);
            }
        }

        public double FloatingCameraPanelTop
        {
            get
            {
                return floatingCameraPanelTop;
            }
            set
            {
                floatingCameraPanelTop = value;
                RaiseThisPropertyChanged(() => FloatingCameraPanelTop);
            }
        }

        public bool AreGridLinesEnabled
        {
            get
            {
                return areGridLinesEnabled;
            }
            set
            {
                areGridLinesEnabled = value;
                RaiseThisPropertyChanged(() => AreGridLinesEnabled);
            }
        }
        
        public bool HotKeysVisible
        {
            get
            {
        	    return hotKeysVisible;
            }
            set
            {
        	    hotKeysVisible = value;
        	    RaiseThisPropertyChanged(() => HotKeysVisible);
            }
        }
        
        /// <summary>
        /// Resolved from the context on the first read and cached after that.
        /// </summary>
        public IToolbarViewModel ToolbarViewModel
        {
            get
            {
                if (toolbarViewModel == null)
                {
                    toolbarViewModel = context.Get<ToolbarViewModel>();
                }

                return toolbarViewModel;
            }
        }

        public bool ClosePartSplitterAfterSplit
        {
            get
            {
                return userSettings.ClosePartSplitterAfterSplit;
            }
            set
            {
                if (userSettings.ClosePartSplitterAfterSplit == value)
                    return;
                userSettings.ClosePartSplitterAfterSplit = value;
                userSettings.Save();                
                RaiseThisPropertyChanged(() => ClosePartSplitterAfterSplit);
            }
        }
        
        public ViewportTextViewModel ViewportText
        {
            get
            {
                return viewportTextViewModel;
            }
        }
        
        /// <summary>
        /// Stays null when the product does not support turntable presentation. Otherwise it is
        /// resolved from the context once and cached.
        /// </summary>
        public TurntablePresentationViewModel TurntablePresentationViewModel
        {
            get
            {
                if (turntablePresentationViewModel == null
                    && FeatureSettings.SupportsTurntablePresentation)
                {
                    turntablePresentationViewModel = context.Get<TurntablePresentationViewModel>();
                }

                return turntablePresentationViewModel;
            }
        }

        /// <summary>
        /// Changing the layout resets the selection to index 0 before the layout notification is
        /// raised, so listeners see the reset index together with the new layout.
        /// </summary>
        public ViewportViewType ViewportViewType
        {
            get
            { 
                return viewportViewType;
            }
            set
            {
                if (viewportViewType == value)
                    return;
                
                viewportViewType = value;
                
                // reset the starting indices back to show the top corner of a full 2x2 viewport layout
                SelectedViewportIndex = 0;

                RaiseThisPropertyChanged(() => ViewportViewType);
            }
        }

        /// <summary>
        /// In the Single layout any requested index becomes 0. For example, setting 3 while the
        /// layout is Single stores 0, or returns without a notification if 0 is already selected.
        /// </summary>
        public int SelectedViewportIndex
        {
            get
            {
                return selectedViewportIndex;
            }
            set
            {
                if (viewportViewType == ViewportViewType.Single)
                    value = 0;
                
                if (selectedViewportIndex == value)
                    return;

                selectedViewportIndex = value;

                RaiseThisPropertyChanged(() => SelectedViewportIndex);
            }
        }
        
        public bool ShowViewportIndices
        {
            get
            {
        	    return showViewportIndices;
            }
            set
            {
                showViewportIndices = value;
                RaiseThisPropertyChanged(() => ShowViewportIndices);
            }
        }
        
        public bool ShowSelectedMultiViewportHighlight
        {
            get
            {
        	    return userSettings.EnableMultiViewportHighlighting;
            }
        }

        public bool StartEasyMode
        {
            get
            {
                return userSettings.StartEasyMode;
            }
        }

        public bool IsCurrent
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The override wins first. Otherwise each camera manipulate mode maps to its own cursor,
        /// and any other mode shows the arrow. OnBuiltUp raises this notification each time the
        /// manipulate mode changes.
        /// </summary>
        public System.Windows.Input.Cursor Cursor
        {
            get
            {
                if(cursorOverride != null)
                    return cursorOverride;

                if (manipulateMode.CurrentMode == ManipulateModes.PolarCamera)
                    return CustomCursors.CameraRotateCursor;
                if (manipulateMode.CurrentMode == ManipulateModes.ShiftCamera)
                    return CustomCursors.CameraShiftCursor;
                if (manipulateMode.CurrentMode == ManipulateModes.ZoomCamera)
                    return CustomCursors.CameraZoomCursor;
                if (manipulateMode.CurrentMode == ManipulateModes.TwistCamera)
                    return CustomCursors.CameraTwistCursor;
                if (manipulateMode.CurrentMode == ManipulateModes.LookAtCamera)
                    return System.Windows.Input.Cursors.Cross;

                return System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Write-only. Null gives control of the cursor back to the mode-based choice in Cursor.
        /// </summary>
        public System.Windows.Input.Cursor CursorOverride
        {
            set
            {
                cursorOverride = value;
                RaisePropertyChanged(() => Cursor);
            }
        }

        /// <summary>
        /// A manipulator shows the cursor of this mode, as Cursor gives it for the camera modes,
        /// instead of the current mode's while it works; None gives the current mode's cursor
        /// back.
        /// </summary>
        public ManipulateModes ManipulatorCursorOverride
        {
            set
            {
                switch (value)
                {
                    case ManipulateModes.None:
                        CursorOverride = null;
                        break;
                    case ManipulateModes.PolarCamera:
                        CursorOverride = CustomCursors.CameraRotateCursor;
                        break;
                    case ManipulateModes.ShiftCamera:
                        CursorOverride = CustomCursors.CameraShiftCursor;
                        break;
                    case ManipulateModes.ZoomCamera:
                        CursorOverride = CustomCursors.CameraZoomCursor;
                        break;
                    case ManipulateModes.TwistCamera:
                        CursorOverride = CustomCursors.CameraTwistCursor;
                        break;
                    case ManipulateModes.LookAtCamera:
                        CursorOverride = System.Windows.Input.Cursors.Cross;
                        break;
                    default:
                        CursorOverride = System.Windows.Input.Cursors.Arrow;
                        break;
                }
            }
        }

        /// <summary>
        /// The label a manipulator shows beside the mouse while it works: its text, where it
        /// stands and on which side of that point.
        /// </summary>
        public bool ShowManipulatorLabel
        {
            get { return showManipulatorLabel; }
            set
            {
                showManipulatorLabel = value;
                RaiseThisPropertyChanged(() => ShowManipulatorLabel);
            }
        }

        public string ManipulatorLabelText
        {
            get { return manipulatorLabelText; }
            set
            {
                manipulatorLabelText = value;
                RaiseThisPropertyChanged(() => ManipulatorLabelText);
            }
        }

        public Point ManipualtorLabelPosition
        {
            get { return manipulatorLabelPosition; }
            set
            {
                manipulatorLabelPosition = value;
                RaiseThisPropertyChanged(() => ManipualtorLabelPosition);
            }
        }

        public bool ManipulatorLabelPositionIsLeft
        {
            get { return manipulatorLabelPositionIsLeft; }
            set
            {
                manipulatorLabelPositionIsLeft = value;
                RaiseThisPropertyChanged(() => ManipulatorLabelPositionIsLeft);
            }
        }

        public bool ShowDarkeningMask
        {
            get
            {
                return showDarkeningMask;
            }
            set
            {
                showDarkeningMask = value;
                RaiseThisPropertyChanged(() => ShowDarkeningMask);
            }
        }

        public bool IsActiveDropTarget
        {
            get
            {
                return isActiveDropTarget;
            }
            set
            {
                if (isActiveDropTarget == value)
                {
                    return;
                }

                isActiveDropTarget = value;
                RaiseThisPropertyChanged(() => IsActiveDropTarget);
            }
        }
        
        public string DropInfo
        {
            get
            {
                return dropInfo;
            }
            set
            {
                if (dropInfo == value)
			        return;
                dropInfo = value;
                RaiseThisPropertyChanged(() => DropInfo);
            }
        }
        
        public string DropContents
        {
            get
            {
                return dropContents;
            }
            set
            {
                if (dropContents == value)
			        return;
                dropContents = value;
                RaiseThisPropertyChanged(() => DropContents);
            }
        }

        /// <summary>
        /// The brush that holds ImageSource. It exists for the lifetime of the view model.
        /// </summary>
        private readonly ImageBrush imageBrush = new ImageBrush();
        /// <summary>
        /// Shown until UpdateTitle replaces it with the document's project name during OnBuiltUp.
        /// </summary>
        private string title = "3D Viewport";
        /// <summary>
        /// Starts true. It becomes false on the first rendered frame, on a switch to Raster
        /// display, or in OnBuiltUp when the Stellar engine is combined with Raster display.
        /// </summary>
        private bool isInitializing = true;
        private bool showHUD = true;
        private bool showTurntableControl = true;
        private bool lockAspectRatio = true;
        private bool showToolbar = true;

        /// <summary>
        /// Only stores dependencies, copies initial values into the backing fields without raising
        /// notifications, and subscribes to the four sources that OnTearingDown does not touch.
        /// Several constructor parameters are accepted but not stored here. OnBuiltUp later
        /// resolves equivalents from the context.
        /// </summary>
        public ViewportViewModel
            (
            IContext context,
            IRenderDriver neurayRenderDriver,
            IStatistics statistics,
            DocumentViewModel documentViewModel,
            IUserSettings userSettings,
            ISlowFrameManager slowFrameManager,
            IManipulateMode manipulateMode,
            IComposerProductSettings productSettings,
            INeurayRenderTargets neurayRenderTargets,
            INeurayViewportManager renderViewportManager,
            IPartSplittingViewportData partSplittingViewportData,
            IMainWindowViewModel mainWindowViewModel,
            IGlobalDrawingSettings globalDrawingSettings,
            ILibraryFileTypesProvider libraryFileTypesProvider,
            IUserApplicationDataFolders userApplicationDataFolders,
            INotifications notifications,
            ILongJobManager longJobManager,
            IUserFolders userFolders,
            ViewportTextViewModel viewportTextViewModel,
            IAnimationTimelineViewModel animationViewModel, 
            ClusterProfilesViewModel clusterProfilesViewModel)
        {
            this.context = context;
            this.partSplittingViewportData = partSplittingViewportData;
            this.mainWindowViewModel = mainWindowViewModel;
            this.globalDrawingSettings = globalDrawingSettings;
            _renderViewportManager = renderViewportManager;
            this.neurayRenderTargets = neurayRenderTargets;
            this.neurayRenderDriver = neurayRenderDriver;
            this.manipulateMode = manipulateMode;
            this.userSettings = userSettings;
            this.documentViewModel = documentViewModel;
            _statistics = statistics;
            this.slowFrameManager = slowFrameManager;
            this.viewportTextViewModel = viewportTextViewModel;
            this.animationTimelineViewModel = animationViewModel;
            this.productSettings = productSettings;
            this.clusterProfilesViewModel = clusterProfilesViewModel;
                                    
            // Animation support is read once here and never read again.
            allowAnimation = productSettings.FeatureSettings.SupportsAnimation;

            this.featureSettings = productSettings.FeatureSettings;

            // Restore the viewport resolution from the user settings.
            maximumResolutionWidth = userSettings.MaximumResolutionWidth;
            maximumResolutionHeight = userSettings.MaximumResolutionHeight;
            floatingCameraPanelRight = userSettings.FloatingCameraPanelPosition.X;
            floatingCameraPanelTop = userSettings.FloatingCameraPanelPosition.Y;
            // The hint starts visible unless the user has turned it off permanently.
            // UpdateShowModelImportHint later narrows it further.
            showModelImportHint = !userSettings.NeverShowModelImportHint;

            this.neurayRenderTargets.PropertyChanged += OnNeurayRenderTargetsOnPropertyChanged;
            mainWindowViewModel.PropertyChanged += OnMainWindowViewModelPropertyChanged;

            // On the first run of one particular product, easy mode is switched on and also set to
            // start that way on later runs.
            if (userSettings.FirstRun && productSettings.ProductName == "Shot")
            {
                mainWindowViewModel.IsEasyModeActive = true;
                userSettings.StartEasyMode = true;
            }

            // Cleared in memory on every construction, so the first-run branch above can be taken
            // only once per settings store. Nothing in the constructor calls Save.
            userSettings.FirstRun = false;

            //Fix saved render mode on load
            if (userSettings.RendererSelection == RenderingMethodEnum.Cluster)
            {
                // A saved Cluster selection is turned back into Accurate at startup, the same
                // fallback that UserCancelled applies.
                userSettings.RendererSelection = RenderingMethodEnum.Accurate;
            }

            // Cluster status events update only BoostStatus, through the handler below.
            neurayRenderDriver.ClusterStatusChanged += neurayRenderDriver_ClusterStatusChanged;

            NetworkStatus.AvailabilityChanged += NetworkAvailabilityChanged;
        }

        /// <summary>
        /// Relayed so that IsInternetAvailable, which reads a static status, is re-read by
        /// bindings.
        /// </summary>
        private void NetworkAvailabilityChanged(object sender, NetworkStatusChangeEventArgs e)
        {
            //Notify all network dependent state information
            RaisePropertyChanged(() => IsInternetAvailable);
        }

        /// <summary>
        /// Maps four bridge error codes to localized boost messages. Any other result code leaves
        /// BoostStatus unchanged.
        /// </summary>
        void neurayRenderDriver_ClusterStatusChanged(object sender, ClusterStatusEventArgs e)
        {
            switch (e.Result)
            {   
                case RendererErrorCodeEnum.BridgeVideoError:
                    BoostStatus = MainResource.MW_Bridge_VideoError;
                    break;
                case RendererErrorCodeEnum.BridgeServerUnresponsive:
                    BoostStatus = MainResource.MW_Bridge_Unresponsive;
                    break;
                case RendererErrorCodeEnum.BridgeStreamingDisabled:
                    BoostStatus = MainResource.MW_Bridge_Streaming_Disabled;
                    break;
                case RendererErrorCodeEnum.BridgeConnectionError:
                    BoostStatus = MainResource.MW_Bridge_Connection_Failed;
                    break;
            }
        }

        /// <summary>
        /// Does nothing when there is no driver or no renderer yet. quickStop is passed on to the
        /// renderer unchanged.
        /// </summary>
        public void CancelAllRenders(bool quickStop)
        {
            if (neurayRenderDriver != null && neurayRenderDriver.Renderer != null)
                neurayRenderDriver.Renderer.Cancel(quickStop);
        }

        /// <summary>
        /// Callers run this after the camera changes, because FocalLength is computed on read and
        /// has no other notification source.
        /// </summary>
        public void UpdateFocalLength()
        {
            RaisePropertyChanged(() => FocalLength);
        }

        /// <summary>
        /// Build-up callback. It must run before the members that use easyModeViewModel, the
        /// viewport settings view model or the match camera view model. It wires statistics, frame,
        /// pause, settings and mode events, then sets the initial initialization state.
        /// </summary>
        public void OnBuiltUp(string id)
        {
            _statistics.PropertyChanged += StatisticsPropertyChanged;
            neurayRenderDriver.FrameRendered += NeurayRenderDriverFrameRendered;
            _renderViewportManager.IsPausedChanged += RenderViewportManagerIsPausedChanged;
            userSettings.PropertyChanged += UserSettingsPropertyChanged;

            // The lambda is stored so that OnTearingDown can remove exactly this handler.
            manipulateModeChanged = (s, e) => RaisePropertyChanged(() => Cursor);
            manipulateMode.ModeChanged += manipulateModeChanged;

            // The diagnostics overlay starts on only when the process was launched with the
            // "-diagnostics" argument. The backing field is set directly, so no notification is
            // raised here.
            enableDiagnosticsOverlay = Environment.GetCommandLineArgs().Contains("-diagnostics");

            // The observer calls a registered handler when the named document property changes.
            // UpdateTitle runs once straight away so the title does not wait for a first change.
            documentViewModelObserver = new PropertyObserver<DocumentViewModel>(documentViewModel);

            documentViewModelObserver.RegisterHandler(x => x.AllModels, x => HandleDocumentViewModelAllModelsChanged());
            documentViewModelObserver.RegisterHandler(x => x.ProjectName, x => UpdateTitle());
            documentViewModelObserver.RegisterHandler(x => x.PolygonCount, x => RaisePropertyChanged(() => PolygonCount));
            UpdateTitle();
            
            // Constructed here with services taken from the context, then given a back reference
            // to this view model.
            easyModeViewModel = context.Get<EasyModeViewModel>();
            easyModeViewModel.Construct(context.Get<UserFolders>(), context.Get<IUserApplicationDataFolders>(),userSettings, context.Get<ILibraryFileTypesProvider>(), context.Get<ILongJobManager>(), context.Get<RenderProfilesDataProvider>(), context.Get<IDocumentBaseContext>(), context.Get<INotifications>());
            easyModeViewModel.ViewportViewModel = this;
            
            _viewportSettingsViewModel = context.Get<ViewportSettingsViewModel>();
            _matchCameraViewModel = context.Get<MatchCameraViewModel>();

            // The Stellar engine with Raster display needs no render start-up, so initialization
            // is switched off. Every other combination shows the initializing state and unpauses
            // the viewport manager.
            if (userSettings.RenderEngine == RenderEngine.Stellar &&
                userSettings.DisplayMethod == DisplayMethodEnum.Raster)
            {
                IsInitializing = false;
            }
            else
            {
                IsInitializing = true;
                _renderViewportManager.Unpause();
            }
        }

        /// <summary>
        /// Reverses the subscriptions made in OnBuiltUp and shuts down the match camera view model.
        /// The handlers added in the constructor stay subscribed.
        /// </summary>
        public void OnTearingDown()
        {
            _statistics.PropertyChanged -= StatisticsPropertyChanged;
            neurayRenderDriver.FrameRendered -= NeurayRenderDriverFrameRendered;
            _renderViewportManager.IsPausedChanged -= RenderViewportManagerIsPausedChanged;
            userSettings.PropertyChanged -= UserSettingsPropertyChanged;
            manipulateMode.ModeChanged -= manipulateModeChanged;
            
            if (documentViewModelObserver != null)
            {
                documentViewModelObserver.UnregisterHandler(x => x.AllModels);
                documentViewModelObserver.UnregisterHandler(x => x.ProjectName);
                documentViewModelObserver = null;
            }

            if (_matchCameraViewModel != null) _matchCameraViewModel.Shutdown();
        }

        /// <summary>
        /// Pass-through to the easy-mode view model. It raises no notification of its own and needs
        /// OnBuiltUp to have run first.
        /// </summary>
        public bool ShowMaterials
        {
            get
            {
                return easyModeViewModel.ShowMaterials;
            }
            set
            {
                easyModeViewModel.ShowMaterials = value;
            }
        }

        public bool ShowScenes
        {
            get
            {
                return easyModeViewModel.ShowScenes;
            }
            set
            {
                easyModeViewModel.ShowScenes = value;
            }
        }
        public bool ShowRenderProfiles
        {
            get
            {
                return easyModeViewModel.ShowRenderProfiles;
            }
            set
            {
                easyModeViewModel.ShowRenderProfiles = value;
            }
        }

        /// <summary>
        /// Saves the floating camera panel position, which is kept only in fields while the view is
        /// alive.
        /// </summary>
        public void Shutdown()
        {
            userSettings.FloatingCameraPanelPosition = new Point(floatingCameraPanelRight, floatingCameraPanelTop);
            userSettings.Save();
        }

        public bool ShowModelImportHint
        {
            get
            {
                return showModelImportHint;
            }
            set
            {
                if (showModelImportHint == value)
                {
                    return;
                }

                showModelImportHint = value;
                RaiseThisPropertyChanged(() => ShowModelImportHint);
            }
        }

        public bool NeverShowModelImportHint
        {
            get { return userSettings.NeverShowModelImportHint; }
            set
            {
                userSettings.NeverShowModelImportHint = value;
                // needed because no notification event was raised when user doesn't click the checkbox but the X
                RaiseThisPropertyChanged(() => NeverShowModelImportHint);
                userSettings.Save();
            }
        }

        public bool ShowCameraManipulationHint
        {
            get
            {
                return userSettings.ShowCameraManipulationHint;
            }
            set
            {
                if (userSettings.ShowCameraManipulationHint == value)
                    return;
                userSettings.ShowCameraManipulationHint = value;
                RaiseThisPropertyChanged(() => ShowCameraManipulationHint);
            }
        }

        /// <summary>
        /// No equality check, so every assignment raises a notification.
        /// </summary>
        public bool ShowPartSplittingHint
        {
            get
            {
                return showPartSplittingHint;
            }
            set
            {
                showPartSplittingHint = value;
                RaiseThisPropertyChanged(() => ShowPartSplittingHint);
            }
        }

        public string SnapshotInfo
        {
            get
            {
                return snapshotInfo;
            }
            set
            {
                snapshotInfo = value;
                RaiseThisPropertyChanged(() => SnapshotInfo);
            }
        }

        public string SnapshotFilename
        {
            get
            {
                return snapshotFilename;
            }
            set
            {
                snapshotFilename = value;
                RaiseThisPropertyChanged(() => SnapshotFilename);
            }
        }

        public ImageSource SnapshotImage
        {
            get
            {
                return snapshotImage;
            }
            set
            {
                snapshotImage = value;
                RaiseThisPropertyChanged(() => SnapshotImage);
            }
        }

        public ClusterProfilesViewModel ClusterProfilesViewModel
        {
            get
            {
                return clusterProfilesViewModel;
            }
        }

        /// <summary>
        /// Only a change to the render target size refreshes the resolution text.
        /// </summary>
        private void OnNeurayRenderTargetsOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "CurrentSize")
            {
                RaisePropertyChanged(() => ResolutionInfo);
            }
        }

        /// <summary>
        /// Relays the main window's change notifications under this view model's own property
        /// names, so views bound here see them.
        /// </summary>
        private void OnMainWindowViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "UserPausedRendering")
            {
                RaisePropertyChanged(() => UserPausedRendering);
            }
            else if (e.PropertyName == "AllRenderersPaused")
            {
                RaisePropertyChanged(() => AutoPausedRendering);
            }
            else if (e.PropertyName == "IsEasyModeActive")
            {
                RaisePropertyChanged(() => IsEasyModeActive);
            }
        }

        /// <summary>
        /// If a pause arrives while still initializing, the busy cursor is dropped but the
        /// initializing flag stays set. The paused text then takes priority in both status strings.
        /// </summary>
        private void RenderViewportManagerIsPausedChanged(object sender, EventArgs e)
        {
            if (_renderViewportManager.IsPaused && isInitializing)
            {
                SetInitBusyCursor(false);
            }

            UpdateFramesPerSecondText();
            UpdateProgressMessage();
        }

        /// <summary>
        /// Translates user-setting changes into notifications for the properties derived from them.
        /// Matching is done on property names as strings.
        /// </summary>
        private void UserSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MaximumResolutionWidth" || e.PropertyName == "MaximumResolutionHeight")
            {
                // Routed through the MaximumResolution setter, so only the components that
                // actually differ raise notifications.
                MaximumResolution = new Size(userSettings.MaximumResolutionWidth,
                                             userSettings.MaximumResolutionHeight);
            }
            else if (e.PropertyName == "MaximumResolution")
            {
                MaximumResolution = new Size(userSettings.MaximumResolution.X, userSettings.MaximumResolution.Y);
            }
            else if (e.PropertyName == "IsCameraPanelMinimized")
            {
                RaisePropertyChanged(() => IsCameraPanelMinimized);
            }
            else if (e.PropertyName == "ShowCameraPanel")
            {
                RaisePropertyChanged(() => ShowCameraPanel);
            }
            else if (e.PropertyName == "EnableMultiViewportHighlighting")
            {
                RaisePropertyChanged(() => ShowSelectedMultiViewportHighlight);
            }
            else if (e.PropertyName == "RendererSelection" || e.PropertyName == "DisplayMethod")
            {
                RaisePropertyChanged(() => RenderMethod);
                RaisePropertyChanged(() => RenderDeviceName);
                RaisePropertyChanged(() => DisplayMethod);
                RaisePropertyChanged(() => SampleCount);
                RaisePropertyChanged(() => SampleCountTooltip);
            }
            else if (e.PropertyName == "FastRenderingSampleCount")
            {
                RaisePropertyChanged(() => IRTSampleCount);
                RaisePropertyChanged(() => SampleCount);
            }
            else if (e.PropertyName == "AccurateRenderingSampleCount")
            {
                RaisePropertyChanged(() => IraySampleCount);
                RaisePropertyChanged(() => SampleCount);
            }
            else if (e.PropertyName?.EndsWith("IsCpuEnabled") == true || e.PropertyName?.EndsWith("GpuDevices") == true)
            {
                // Names are matched by suffix, so any setting whose name ends in "IsCpuEnabled" or
                // "GpuDevices" refreshes the device mode and the device name.
                RaisePropertyChanged(() => CurrentRenderDeviceMode);
                RaisePropertyChanged(() => RenderDeviceName);
            }
            else if (e.PropertyName == "RenderEngine")
            {
                RaisePropertyChanged(() => RenderDeviceName);
            }
        }

        /// <summary>
        /// Re-raised from the driver's FrameRendered event with the driver as sender.
        /// </summary>
        public event EventHandler<FrameReadyEventArgs> FrameReady;

        public int NeurayPasses
        {
            get { return _statistics.Passes; }
        }

        /// <summary>
        /// The first frame ends initialization and re-checks the model import hint, which is hidden
        /// while initializing.
        /// </summary>
        private void NeurayRenderDriverFrameRendered(object sender, FrameReadyEventArgs e)
        {
            if (IsInitializing)
            {
                IsInitializing = false;
                UpdateShowModelImportHint();
            }

            if(FrameReady != null)
                FrameReady(sender, e);
        }
        
        public string ClusterToolTip
        {
            get
            {
                return _clusterTooltip;
            }
            set
            {
                _clusterTooltip = value;
                RaiseThisPropertyChanged(() => ClusterToolTip);
            }
        }

        /// <summary>
        /// Only StatisticsPropertyChanged sets this, and only when the Cluster renderer is not
        /// selected.
        /// </summary>
        public Exception Exception
        {
            get { return _exception; }
            private set
            {
                if (value == _exception)
                    return;
                _exception = value;
                RaiseThisPropertyChanged(() => Exception);
            }
        }

        /// <summary>
        /// Turns each statistics change into view state, matched on the property name.
        /// </summary>
        private void StatisticsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ConnectionStatus")
            {
                UpdateConnectionStatus();
                // Returns early, so the raster-mode clearing at the end of this method is skipped
                // for connection status changes.
                return;
            }
            if (e.PropertyName == "FramesPerSecond")
            {
                FramesPerSecond = _statistics.FramesPerSecond;
                // A fresh frame rate counts as activity, so any pending boost message is cleared.
                BoostStatus = string.Empty;
            }
            else if (e.PropertyName == "RasterFramesPerSecond")
            {
                RasterFramesPerSecond = _statistics.RasterFramesPerSecond;
                BoostStatus = string.Empty;
            }
            else if (e.PropertyName == "Exception")
            {
                // Outside Cluster mode the exception is exposed as it is, and null clears it. In
                // Cluster mode an exception turns into the tooltip text and the Error state, while
                // null resets the tooltip and the boost status and returns to the Good state.
                if (userSettings.RendererSelection != RenderingMethodEnum.Cluster)
                {
                    Exception = _statistics.Exception;
                }
                else if (_statistics.Exception != null)
                {
                    if( _statistics.Exception != null )
                    {
                        
                        ClusterToolTip = _statistics.Exception.Message;
                        HandleClusterException();
                    }
                    ClusterState = ClusterStateEnum.Error;
                }
                else
                {
                    ClusterToolTip = String.Empty;
                    BoostStatus = string.Empty;
                    ClusterState = ClusterStateEnum.Good;
                    
                }
            }
            else if (e.PropertyName == "FrameSinceLastRestart"
                     || e.PropertyName == "FrameComplete")
            {
                BoostStatus = string.Empty;
                // Pass text and time estimate are refreshed together on each new frame and when a
                // frame completes.
                FramesText = string.Format(RenderingOptionsResource.VVM_Passes_FramesText,
                                           _statistics.Passes);
                NextEstimate = GetNextEstimate();
            }
            else if (e.PropertyName == "Progress")
            {
                BoostStatus = string.Empty;
                // Reaching 1.0, or getting an empty status, ends the cached progress job.
                // Otherwise the status becomes the job label. For example, progress 0.4 with
                // status "Loading" sets the "Loading" task to 0.4.
                if(_statistics.Progress >= 1.0f || string.IsNullOrEmpty(_statistics.Status))
                {
                    ProgressFinish();
                }
                else
                {
                    Progress = _statistics.Progress;
                    Status = _statistics.Status;
                    ProgressTask(Status).SetProgress(Progress);
                }
            }
            else if (e.PropertyName == "BridgeUploadState")
            {
                // Any upload state change is shown as uploading, including a change to
                // UploadCompleted. The cluster state stays Uploading until a later event sets it
                // otherwise.
                BoostStatus = ApplicationLayerResource.EVM_Uploading_UploadState;
                ClusterState = ClusterStateEnum.Uploading;
            }
            else if (e.PropertyName == "BridgeUploadTotalBytesToSend" ||
                     e.PropertyName == "BridgeUploadTotalBytesSent")
            {
                BoostStatus = ApplicationLayerResource.EVM_Uploading_UploadState;
                ClusterState = ClusterStateEnum.Uploading;
            }
            // In Raster display the pass text and the estimate are cleared after the branch above
            // has run, so they end up empty there whatever property changed, except for connection
            // status.
            if (DisplayMethod == DisplayMethodEnum.Raster)
            {
                NextEstimate = string.Empty;
                FramesText = string.Empty;
            }
        }

        /// <summary>
        /// Builds a text that gives the time until the next target pass count, plus a quality word.
        /// It is empty once the frame is complete or when the statistics give no duration.
        /// </summary>
        private string GetNextEstimate()
        {
            if (_statistics.FrameComplete)
                return string.Empty;

            int framesToGuessFor = GetFrameToGuessFor();
            TimeSpan duration = _statistics.TimeUntilFrameCount(framesToGuessFor);
            if (duration == TimeSpan.Zero)
                return string.Empty;
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat(RenderingOptionsResource.VVM_until_NextTimeEstimate, duration.ToNeatString(), framesToGuessFor);
            // The word depends on the target. Fast, or reaching the full Accurate count, gives
            // Complete. Up to 500 gives OK, up to 2000 gives Normal, and above that gives Good.
            // For example, a target of 750 that is below the full count gives Normal.
            if (RenderMethod == RenderingMethodEnum.Fast)
                builder.Append(" (" + CommonResource.C_Complete + ") ");
            else if (framesToGuessFor == IraySampleCount)
                builder.Append(" (" + CommonResource.C_Complete + ") ");
            else if (framesToGuessFor <= 500)
                builder.Append(" (" + CommonResource.C_OK + ") ");
            else if (framesToGuessFor <= 2000)
                builder.Append(" (" + CommonResource.C_Normal + ") ");
            else
                builder.Append(" (" + CommonResource.C_Good + ") ");
            return builder.ToString();
        }

        /// <summary>
        /// Fast targets its full sample count. Other methods target the next multiple of 250 above
        /// the frames since the last restart, capped at IraySampleCount.
        /// </summary>
        private int GetFrameToGuessFor()
        {
            if (RenderMethod == RenderingMethodEnum.Fast)
                return IRTSampleCount;
            else
            {
                // Integer division rounds down first. With 600 frames, 600/250=2, and
                // (2+1)*250=750. With a sample count of 1000 the target is 750, and with 700 it is
                // 700. At 0 frames the target is 250.
                int nextQuarter500 = ((_statistics.FrameSinceLastRestart / 250) + 1) * 250;
                if (IraySampleCount > nextQuarter500)
                    return nextQuarter500;
                else
                    return IraySampleCount;
            }
        }

        /// <summary>
        /// Does nothing when no exception is present. Otherwise it copies the message into the
        /// tooltip and sets the Error state.
        /// </summary>
        private void HandleClusterException()
        {
            if (_statistics.Exception != null)
            {
                ClusterToolTip = _statistics.Exception.Message;
                ClusterState = ClusterStateEnum.Error;
            }
        }

        /// <summary>
        /// Every state counted as active sets Good and clears the boost message. The three failure
        /// states each set Error with their own tooltip. Transfers show as uploading. Any state not
        /// listed leaves the cluster display unchanged.
        /// </summary>
        private void UpdateConnectionStatus()
        {
            switch (_statistics.ConnectionStatus)
            {
                case ConnectionStatus.Connecting:
                case ConnectionStatus.Idle:
                case ConnectionStatus.Connected:
                case ConnectionStatus.Rendering:
                    ClusterToolTip = TooltipResource.VP_Cluster_Connected;
                    ClusterState = ClusterStateEnum.Good;
                    BoostStatus = string.Empty;
                    break;
                case ConnectionStatus.Error:
                    ClusterToolTip = TooltipResource.VP_Cluster_NotConnected;
                    ClusterState = ClusterStateEnum.Error;
                    break;
                case ConnectionStatus.Refused:
                    ClusterToolTip = TooltipResource.VP_Cluster_Connect_Refused;
                    ClusterState = ClusterStateEnum.Error;
                    break;
                case ConnectionStatus.Timeout:
                    ClusterToolTip = TooltipResource.VP_Cluster_Connect_Timeout;
                    ClusterState = ClusterStateEnum.Error;
                    break;
                case ConnectionStatus.Uploading:
                case ConnectionStatus.Downloading:
                    BoostStatus = ApplicationLayerResource.EVM_Uploading_UploadState;
                    ClusterState = ClusterStateEnum.Uploading;
                    break;
            }
        }

        /// <summary>
        /// Runs when the document replaces its model collection. It re-checks the hint, then
        /// listens to the new collection so that added models hide it. Removals do not trigger a
        /// re-check.
        /// </summary>
        private void HandleDocumentViewModelAllModelsChanged()
        {
            UpdateShowModelImportHint();

            Document.AllModels.CollectionChanged +=
                (s, args) =>
                    {
                        if (args.NewItems != null && args.NewItems.Count > 0)
                        {
                            UpdateShowModelImportHint();
                        }
                    };
        }

        /// <summary>
        /// Visible only after initialization, when the user has not turned the hint off
        /// permanently, and while the document has no models.
        /// </summary>
        private void UpdateShowModelImportHint()
        {
            ShowModelImportHint = !IsInitializing && !NeverShowModelImportHint && Document.AllModels.Count == 0;
        }

        private void UpdateTitle()
        {
            Title = Document.ProjectName;
        }

        /// <summary>
        /// Raster shows the raster rate. Render shows, in order of priority, the paused text, the
        /// complete text, or passes per second. Hybrid shows both rates. No other display method
        /// changes the text.
        /// </summary>
        private void UpdateFramesPerSecondText()
        {
            if (userSettings.DisplayMethod == DisplayMethodEnum.Raster)
            {
                FramesPerSecondText = string.Format(ApplicationLayerResource.VVM_Frames_per_second_Text, rasterFramesPerSecond);
            }
            else if (userSettings.DisplayMethod == DisplayMethodEnum.Render)
            {
                if (_renderViewportManager.IsPaused)
                {
                    FramesPerSecondText = MainResource.M_Rendering_Paused;
                }
                else if (_statistics.FrameComplete)
                {
                    FramesPerSecondText = CommonResource.C_Complete;
                }
                else
                {
                    FramesPerSecondText = string.Format(ApplicationLayerResource.VVM_Passes_per_second_Text, framesPerSecond);
                }
            }
            else if (userSettings.DisplayMethod == DisplayMethodEnum.Hybrid)
            {
                FramesPerSecondText = string.Format(ApplicationLayerResource.VVM_FPS_Text, framesPerSecond, rasterFramesPerSecond);
            }
        }
        
        /// <summary>
        /// Paused takes priority over initializing, so a viewport paused during start-up reads as
        /// paused.
        /// </summary>
        private void UpdateProgressMessage()
        {
            if (_renderViewportManager.IsPaused)
            {
                ProgressMessage = MainResource.M_Rendering_Paused;
            }
            else if (isInitializing)
            {
                ProgressMessage = ApplicationLayerResource.VVM_Initializing_ProgressState;
            }
            else
            {
                ProgressMessage = ApplicationLayerResource.VVM_Running_ProgressState;
            }
        }

        /// <summary>
        /// Sets both this view model's cursor override and the global mouse override. The busy
        /// cursor is applied only when no global override exists, so another override is not
        /// replaced. Clearing removes whatever global override is present.
        /// </summary>
        private void SetInitBusyCursor(bool busy)
        {
            if (busy)
            {
                if (Mouse.OverrideCursor == null)
                {
                    CursorOverride = System.Windows.Input.Cursors.Wait;
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                }
            }
            else
            {
                if (Mouse.OverrideCursor != null)
                {
                    CursorOverride = null;
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// The cast throws an InvalidCastException if the injected main window view model is not
        /// this concrete class.
        /// </summary>
        public MainWindowViewModel MainWindowViewModel
        {
            get { return (MainWindowViewModel)mainWindowViewModel; }
        }
        
        public IUserSettings GetUserSettings()
        {
            return userSettings;
        }

        /// <summary>
        /// Callers run this after a device change, because CurrentRenderDeviceMode is computed on
        /// read and otherwise changes only through device-setting notifications.
        /// </summary>
        public void UpdateCurrentRenderDeviceMode()
        {
            RaisePropertyChanged(() => CurrentRenderDeviceMode);
        }
        
        private static readonly ILog log = LogManager.GetLogger();
    }
}
