/*
 * Backs the render options dialog by turning the selected render profile into bindable properties,
 * writing each edit back into that profile's RenderDefinition, and persisting the whole profile
 * list through RenderProfilesDataProvider. The constructor loads and filters the profiles and
 * selects one. InitializeForRender refreshes camera, timeline and name data before the dialog is
 * shown. BuildRenderDefinition then produces the definition and capture command that is submitted.
 * Writes go through SaveRenderProfiles, which does nothing while the enableSaving flag is off;
 * LoadRenderProfile and InitializeForRender turn it off while they assign many properties at once.
 * Chains of setters keep related values in step: pixels with physical size and print resolution,
 * and frame counts with durations and frame rates for turntable, sun study and animation.
 */
using Daldarix.Common.AppFramework.Modes;
using CaptureMode = Daldarix.Common.AppFramework.Modes.CaptureMode;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.TypeConverters;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.Image.MovieWriter;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.Offline;
using Daldarix.Common.Interfaces.Playback;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Cloud.Common;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.RenderingResources;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.ViewModels;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.RenderOutput;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Microsoft.Practices.ObjectBuilder;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using RenderLocation = Daldarix.Common.Interfaces.Offline.RenderLocation;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    [Obfuscation(Exclude=true)]
    public partial class RenderingOptionsViewModel: BaseViewModel
    {
        /// <summary>
        /// Converts between per-inch and per-centimetre figures. For example, 96 pixels per inch
        /// divided by 2.54 gives about 37.8 pixels per centimetre, and a 20 inch width times 2.54
        /// is 50.8 cm.
        /// </summary>
        private const double CENTIMETERS_PER_INCH = 2.54;
        /// <summary>
        /// Tolerance for the float setters (frame rates, turntable angles) and for the 360 aspect
        /// check. A new value within 0.0001 of the stored one counts as unchanged, so the setter
        /// returns without raising a change notification.
        /// </summary>
        private const float EPSILON = 0.0001f;

        // 360 adjustment settings
        private readonly Dictionary<ResolutionPresetsFor360, Int2> _adjustFor360ResolutionPresets;
        /// <summary>
        /// The target state applied by MakeAdjustmentsFor360: JPG stills, MP4 movies and a 2.0
        /// aspect ratio. IsAdjustedFor360 compares the live settings with these same values to
        /// decide whether the 360 adjustment still holds.
        /// </summary>
        private readonly ImageOutputFormats _adjustFor360OutputFormat;
        private readonly AnimationOutputFormats _adjustFor360AnimationOutput;
        private readonly float _adjustFor360AspectRatio;

        // Document View Model for current Tab
        private readonly DocumentViewModel documentViewModel;

        // User Settings
        private readonly IUserSettings userSettings;

        // Renderer Settings
        private readonly RenderDeviceModeViewModel _renderDeviceModeViewModel;
        private RenderingMethodModeViewModel renderingMethodViewModel;

        // Main Window Controller
        private readonly IMainWindowController mainWindowController;

        // Product Settings
        private readonly IComposerProductSettings productSettings;

        // Animation Playback Manager
        private readonly IAnimationPlaybackManager animationPlaybackManager;

        //render profiles
        private readonly RenderProfilesDataProvider renderProfilesDataProvider;

        private readonly INotifications notifications;
        private readonly ICommandLine commandLine;
        private readonly IRendererApiProvider rendererApiProvider;

        /// <summary>
        /// Taken from the visible viewport context in the constructor as a SnapshotManager. It can
        /// be null, so every use below is null-checked.
        /// </summary>
        private SnapshotManager snapshotManager;
        /// <summary>
        /// Remembers the still format when movie encoding is switched on, which forces PNG.
        /// Switching encoding off restores this value.
        /// </summary>
        private ImageOutputFormats previousOutputFormat;
        private IEnumerable<CaptureMode> captureModes;
        private IEnumerable<CaptureMode> _multiRenderOutputModes;
        /// <summary>
        /// Raised by the frame setters while they push a derived time into the time setters. It
        /// stops those time setters from recomputing the frame from the time, which would round
        /// differently and could move the frame the user typed.
        /// </summary>
        private bool isInternalChange;
        /// <summary>
        /// One-shot flag: the SaveSettingsOnly getter returns it and clears it in the same read.
        /// </summary>
        private bool saveSettingsOnly;
        /// <summary>
        /// Gate checked by SaveRenderProfiles. It stays false through construction until a profile
        /// is loaded. LoadRenderProfile and InitializeForRender also clear it while they assign
        /// many properties, so the list is not written once per property, and set it back to true
        /// at their end.
        /// </summary>
        private bool enableSaving;
        private readonly TimeSpanViewModel renderTime = new TimeSpanViewModel(0, 5, 0);
        /// <summary>
        /// Serialises the profile command handlers (delete, load, add) so that one cannot run in
        /// the middle of another's reload and reselect.
        /// </summary>
        private object locker = new object();
        /// <summary>
        /// Pixel-area budget from product settings. PopulateMaxSizeDictionary splits it into a
        /// width and a height that keep the current aspect ratio.
        /// </summary>
        private int maximumResolution;
        /// <summary>
        /// Maximum width (X) and height (Y) for each SizeUnit at the current aspect ratio and print
        /// resolution. The MaxResolution*ForAspect getters and CalculateMaxResolution read it.
        /// </summary>
        private Dictionary<SizeUnits, Float2> _maxSizes;

        private bool isSnapshotEnabled;
        private bool isRenderEnabled;
        private bool isAnimationEnabled;
        private bool _isTurntableEnabled;
        private bool isSunStudyEnabled;

        /// <summary>
        /// Backing store for RenderProfilesView. It holds only the profiles the edition's features
        /// allow, while AllRenderProfiles holds every valid profile.
        /// </summary>
        public ObservableCollection<RenderProfile> renderProfilesView;
        private RenderProfile selectedRenderProfile;

        private string _resultDisplayString;
        /// <summary>
        /// Format string for the size boxes: "{0:g}" in pixels, "{0:f2}" (two decimals) in inch, cm
        /// and mm. SizeUnit switches it.
        /// </summary>
        private string _sizeFormat = "{0:g}";
        private double _maxResolution = 1200;
        /// <summary>
        /// Starts at 16:9 and is replaced by the current camera's aspect ratio in the constructor
        /// and in InitializeForRender.
        /// </summary>
        private float aspectRatio = 1.7777778f;
        private float _sizeWidth;
        private float _sizeHeight;
        /// <summary>
        /// Print resolution in the unit chosen by ResolutionUnit. It starts at 96 with
        /// PixelsPerInch, the zero value of that enum.
        /// </summary>
        private double _resolution = 96;
        private int _pixelWidth;
        private int _pixelHeight;
        private ResultUnits _resultUnits;
        private ResolutionUnits _resolutionUnits;
        private SizeUnits _sizeUnit;

        private long renderMilliSeconds;
        /// <summary>
        /// Defaults that apply until a profile's RenderDefinition overwrites them in
        /// LoadRenderProfile.
        /// </summary>
        private RefineUntils refineUntil = RefineUntils.TimeLimit;
        private int qualityLevel = 5;
        private int frameCount = 500;

        private IEnumerable<ImageOutputFormats> allImageOutputFormats;
        private IEnumerable<ImageOutputFormats> ldrImageOutputFormats;
        private IEnumerable<ImageOutputFormats> imageOutputFormats;
        private List<RenderPassesOptionsViewModel> _outputRenderPassesOptions;
        private bool areAnyOutputRenderPassesOptionsEnabled;
        private ImageOutputFormats outputFormat;
        private bool supportsAlpha;
        private int supportedCaptureModesCount;
        private ImageOutputFormats screenshotOutputFormat;
        private bool screenshotSaveCamera;
        private bool isForQueuedRender;
        /// <summary>
        /// Starts with the single entry "Local". Nothing shown here adds to it.
        /// </summary>
        private readonly ObservableCollection<string> availableQueueHosts;

        /// <summary>
        /// Turntable defaults: frames 1 to 150 of 150 at 30 fps, which the constructor turns into a
        /// 5 second duration, sweeping from 0 to 360 degrees clockwise.
        /// </summary>
        private TimeSpan _turntableDuration;
        private bool asTurntableRender;
        private int startTurntableFrame = 1;
        private int endTurntableFrame = 150;
        private int totalTurntableFrames = 150;
        private float turntableFramesPerSecond = 30;
        private float startTurntableAngle;
        private float endTurntableAngle = 360;
        private bool isCounterClockwise;

        /// <summary>
        /// Sun study defaults run from 04:00 to 20:00. The matching minute fields hold 240 and
        /// 1200. The maximum is 48 hours minus one second, truncated to 2879 minutes.
        /// </summary>
        private TimeSpan _sunStudyStart = new TimeSpan(0, 4, 0, 0);
        private TimeSpan _sunStudyEnd = new TimeSpan(0, 20, 0, 0);
        private int _sunStudyStartMinutes = (int)TimeSpan.FromHours(4).TotalMinutes;
        private int _sunStudyMinutesEnd = (int)TimeSpan.FromHours(20).TotalMinutes;
        private int _sunStudyMinutesMax = (int)(TimeSpan.FromHours(48) - TimeSpan.FromSeconds(1)).TotalMinutes;
        private int _sunStudyMinutesMin;
        private TimeSpan _sunstudyDuration;
        private int startSunStudyFrame = 1;
        private int endSunStudyFrame = 60;
        private int totalSunStudyFrames = 60;
        private float sunStudyFramesPerSecond = 30;

        /// <summary>
        /// Animation range state. InitializeForRender writes these fields directly from the
        /// playback manager's timeline, and afterwards the paired time and frame setters keep them
        /// in step.
        /// </summary>
        private TimeSpan startAnimationTime;
        private TimeSpan endAnimationTime;
        private int totalAnimationFrames;
        private int startAnimationFrame;
        private int endAnimationFrame;
        private TimeSpan maxEndAnimationTime;
        /// <summary>
        /// The movie containers offered for animation, turntable and sun study encoding.
        /// </summary>
        private readonly IEnumerable<AnimationOutputFormats> animationExtensions = new[]
        {
            AnimationOutputFormats.MP4,
            AnimationOutputFormats.MKV,
            AnimationOutputFormats.FLV
        };
        private AnimationOutputFormats selectedAnimationExtension;
        private float animationFramesPerSecond = 30;

        /// <summary>
        /// True while the 360 adjustment is applied. Only AdjustFor360CommandHandler and
        /// CheckAdjustFor360 change it.
        /// </summary>
        private bool _adjustFor360;
        private int cameraCount;
        private bool _useDenoiser;

        private RelayCommand _adjustFor360Command;
        private ICommand deleteProfileCommand;
        private ICommand loadRenderProfileComboBoxCommand;
        private ICommand duplicateProfileCommand;
        private ICommand addRenderProfileCommand;
        private ICommand editCompleteCommand;
        private ICommand resetOutputFolderCommand;

        /// <summary>
        /// Tab enable flags, driven by UpdateTabs and by the constructor for unlocked profiles.
        /// Their setters raise a change on every assignment, even when the value is the same.
        /// </summary>
        public bool IsSnapshotEnabled {
            get => isSnapshotEnabled;
            set {
                isSnapshotEnabled = value;
                this.RaiseThisPropertyChanged(nameof(IsSnapshotEnabled));
            }
        }
        public bool IsRenderEnabled {
            get => isRenderEnabled;
            set {
                isRenderEnabled = value;
                this.RaiseThisPropertyChanged(nameof(IsRenderEnabled));
            }
        }
        public bool IsAnimationEnabled {
            get => isAnimationEnabled;
            set {
                isAnimationEnabled = value;
                this.RaiseThisPropertyChanged(nameof(IsAnimationEnabled));
            }
        }
        public bool IsTurntableEnabled {
            get => _isTurntableEnabled;
            set {
                _isTurntableEnabled = value;
                this.RaiseThisPropertyChanged(nameof(IsTurntableEnabled));
            }
        }

        public bool IsSunStudyEnabled {
            get => isSunStudyEnabled;
            set {
                isSunStudyEnabled = value;
                this.RaiseThisPropertyChanged(nameof(IsSunStudyEnabled));
            }
        }

        /// <summary>
        /// Exact string comparison. Any flavour other than "Professional", including a different
        /// letter case, gives false.
        /// </summary>
        public bool IsProfessionalEdition => productSettings.ProductFlavour == "Professional";

        /// <summary>
        /// Wires the child view models and event handlers, builds the option lists and loads the
        /// first visible profile. It then derives durations, default pixel size and size limits,
        /// and hooks up the snapshot manager. The profile must be loaded before the durations and
        /// sizes are derived, because loading overwrites frames, pixels and resolution.
        /// </summary>
        [InjectionConstructor]
        public RenderingOptionsViewModel(
            DocumentViewModel documentViewModel,
            IUserSettings userSettings,
            ISystemInfo systemInfo,
            IMainWindowController mainWindowController,
            IComposerProductSettings productSettings,
            IAnimationPlaybackManager animationPlaybackManager,
            RenderProfilesDataProvider renderProfilesDataProvider,
            INotifications notifications,
            ICommandLine commandLine,
            IRendererApiProvider rendererApiProvider)
        {
            this.documentViewModel = documentViewModel;
            this.animationPlaybackManager = animationPlaybackManager;
            this.renderProfilesDataProvider = renderProfilesDataProvider;
            this.notifications = notifications;
            this.userSettings = userSettings;
            this.mainWindowController = mainWindowController;
            this.productSettings = productSettings;
            this.commandLine = commandLine;
            this.rendererApiProvider = rendererApiProvider;

            _maxSizes = new Dictionary<SizeUnits, Float2>();

            _adjustFor360ResolutionPresets = new Dictionary<ResolutionPresetsFor360, Int2>
            {
                { ResolutionPresetsFor360.Res4096X2048, new Int2(4096, 2048) },
                { ResolutionPresetsFor360.Res5120X2560, new Int2(5120, 2560) },
                { ResolutionPresetsFor360.Res7168X3584, new Int2(7168, 3584) },
                { ResolutionPresetsFor360.Res8192X4096, new Int2(8192, 4096) },
            };
            _adjustFor360OutputFormat = ImageOutputFormats.JPG;
            _adjustFor360AnimationOutput = AnimationOutputFormats.MP4;
            _adjustFor360AspectRatio = 2.0f;
            maximumResolution = productSettings.RenderingSettings.MaximumRenderSize;
            // The device view model starts from a copy of the user's device configuration for the
            // active renderer API.
            _renderDeviceModeViewModel = new RenderDeviceModeViewModel(systemInfo)
            {
                DeviceConfiguration = RenderDeviceConfiguration.CopyFromUserSettings(userSettings, rendererApiProvider.RendererApi),
                UseforOffline = userSettings.UseForOffline
            };
            // The handler is attached before RenderEngine is assigned. Any change notification
            // from that assignment therefore reaches RenderDeviceModeViewModel_PropertyChanged,
            // which refreshes IRT availability and the denoise flag.
            _renderDeviceModeViewModel.PropertyChanged += RenderDeviceModeViewModel_PropertyChanged;
            _renderDeviceModeViewModel.RenderEngine = userSettings.RenderEngine;

            // Fast (IRT) rendering is offered only when the current device mode supports it.
            // RenderDeviceModeViewModel_PropertyChanged keeps this up to date afterwards.
            renderingMethodViewModel = new RenderingMethodModeViewModel(userSettings, productSettings.FeatureSettings)
            {
                AllowIrtRenderingMode = GetFastModeAvailability()
            };
            renderingMethodViewModel.PropertyChanged += renderingMethodViewModel_PropertyChanged;
            // Cluster rendering is offered only while a cluster address is set.
            // UserSettingsPropertyChanged re-evaluates this on every user-settings change.
            renderingMethodViewModel.AllowClusterRenderingMode = !string.IsNullOrEmpty(userSettings.ClusterAddress);
            userSettings.PropertyChanged += UserSettingsPropertyChanged;
            // The viewport context is fetched now and used at the end of the constructor to find
            // the snapshot manager.
            var context = mainWindowController.FindVisibleViewportViewContext();
            saveSettingsOnly = false;
            enableSaving = false;
            // Must run before profiles are loaded. It creates _outputRenderPassesOptions and the
            // format lists that LoadRenderProfile and UpdatePropertiesForCurrentCaptureMode read.
            Initialize();
            availableQueueHosts = new ObservableCollection<string> { "Local" };
            ReloadRenderProfiles();
            // From here on, profiles added to or removed from the view are mirrored into
            // AllRenderProfiles.
            RenderProfilesView.CollectionChanged += OnRenderProfilesViewChanged;
            if(SelectedRenderProfile == null)
            {
                // Picks the first profile in creation-date order. With an empty list nothing is
                // selected or loaded, and the fields keep their defaults.
                SelectedRenderProfile = RenderProfilesView.FirstOrDefault();
                if(SelectedRenderProfile != null)
                {
                    LoadRenderProfile(SelectedRenderProfile);
                }
            }
            // Rebuilds the format list for the selected capture mode. With no profile,
            // CurrentCaptureMode is Undefined and the non-animated branch applies, which offers
            // every browsable format.
            UpdatePropertiesForCurrentCaptureMode();
            // Subscribes each pass option so that ticking it writes the combined mask into the
            // profile. LoadRenderProfile replaces this list and subscribes the new items itself.
            foreach (var item in _outputRenderPassesOptions)
            {
                item.PropertyChanged += outputRenderPassesOptionsPropertyChanged;
            }

            // Every tab is enabled only for an unlocked profile. For a locked one, the flags keep
            // what UpdateTabs set during loading: only the tab of the profile's capture mode.
            if (SelectedRenderProfile != null && !SelectedRenderProfile.Locked)
            {
                enableSaving = true;
                IsAnimationEnabled = true;
                IsSnapshotEnabled = true;
                IsRenderEnabled = true;
                IsTurntableEnabled = true;
            }
            // Derives the turntable duration from the frame count. For example, 150 frames / 30
            // fps = 5 s. The duration setter then recomputes round(30 × 5) = 150 frames, the same
            // value, so nothing changes.
            double turntableDuration = ((float)totalTurntableFrames / turntableFramesPerSecond);
            TurntableDuration = TimeSpan.FromSeconds(turntableDuration);

            // Same derivation for the sun study: 60 frames / 30 fps gives 2 s.
            double sunstudyDuration = ((float)totalSunStudyFrames / sunStudyFramesPerSecond);
            SunstudyDuration = TimeSpan.FromSeconds(sunstudyDuration);
            // Takes the camera's aspect ratio before the default-size step below, so that default
            // pixels are clamped to the limits for this aspect.
            aspectRatio = documentViewModel.CurrentCamera.AspectRatio;
            maximumResolution = productSettings.RenderingSettings.MaximumRenderSize;
            // Runs only when the loaded profile gave a zero dimension or no profile was loaded.
            // The SizeWidth and SizeHeight setters run in the current unit, which is Pixels on a
            // new instance. With 1920 × 1080 at 1.7778, SizeWidth derives a height of 1080 and
            // SizeHeight derives a width of 1920 again.
            if (PixelWidth == 0 || PixelHeight == 0)
            {
                PixelWidth = Math.Min(userSettings.DefaultResolutionWidth, (int)MaxResolutionWidthForAspect);
                PixelHeight = Math.Min(userSettings.DefaultResolutionHeight, (int)MaxResolutionHeightForAspect);
                SizeWidth = PixelWidth;
                SizeHeight = PixelHeight;
            }
            // Refreshes the per-unit limits for the camera aspect and current resolution, then
            // derives the highest print resolution from them.
            PopulateMaxSizeDictionary();
            CalculateMaxResolution();



            // Attach handler to snapshot manager
            snapshotManager = context.Get<ISnapshotManager>() as SnapshotManager;
            if (snapshotManager != null)
            {
                // If the profile's output folder cannot be created, falls back to the user's
                // images folder. The OutputFolder setter ignores that folder too if it does not
                // exist.
                if (!FileHelpers.CreateDirectorySafe(OutputFolder))
                {
                    ResetOutputFolderHandler();
                }
                // Forwards the manager's file-name change as a SnapshotFileName change so the
                // bound label refreshes.
                snapshotManager.CurrentSnapshotFileNameChanged += (s, e) => RaisePropertyChanged("SnapshotFileName");
                snapshotManager.RefreshSnapshotFileName(OutputFolder);
            }

        }
        /// <summary>
        /// Any property change on a pass option rebuilds the mask from the selected options visible
        /// for the current rendering method. It stores that mask on the selected profile and saves,
        /// subject to enableSaving.
        /// </summary>
        void outputRenderPassesOptionsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SelectedRenderProfile.RenderDefinition.RenderPassesOptions = GetCurrentRenderPassesOptions();
            SaveRenderProfiles();
        }

        #region The Resolution Related Properties

        /// <summary>
        /// Splits the pixel-area budget by aspect ratio. For example, with aspect 2.0 and a budget
        /// of 8,000,000, sqrt(2 × 8e6) = 4000 and sqrt(8e6 / 2) = 2000. The Pixels entry stores X =
        /// 4000 (from aspect × budget) and Y = 2000.
        /// </summary>
        private void PopulateMaxSizeDictionary()
        {
            var maxAspectRatioWidth = (int)Math.Sqrt((1.0 / aspectRatio) * maximumResolution);
            var maxAspectRatioHeight = (int)Math.Sqrt(aspectRatio * maximumResolution);
            _maxSizes.Clear();
            // Every unit in _sizeUnitsEnumerable gets an entry, so the getters below always find
            // the current SizeUnit.
            foreach (var sizeUnit in _sizeUnitsEnumerable.ToList())
            {
                if (sizeUnit == SizeUnits.Pixels)
                {
                    _maxSizes.Add(sizeUnit, new Float2(maxAspectRatioHeight, maxAspectRatioWidth));
                }
                else
                {
                    // Converts the pixel limits into the physical unit through the current print
                    // resolution. At 96 pixels per inch, a 4000-pixel limit becomes about 41.67
                    // inches.
                    CalculateDimensionsFromPixels(maxAspectRatioHeight, maxAspectRatioWidth, sizeUnit,
                                                  out var width, out var height);
                    _maxSizes.Add(sizeUnit, new Float2(width, height));
                }
            }
        }
        /// <summary>
        /// Persists the whole AllRenderProfiles list, not just the selected profile. It does
        /// nothing while enableSaving is off or no profile is selected.
        /// </summary>
        private void SaveRenderProfiles()
        {
           if(enableSaving && SelectedRenderProfile != null)
            {
                renderProfilesDataProvider.SaveRenderProfiles(AllRenderProfiles);
            }
        }
        /// <summary>
        /// Computes the highest print resolution at which the current physical print size still
        /// fits inside the pixel limits. For example, 1920 × 1080 pixels at 96 ppi is 20 inches
        /// wide; with a 4000-pixel limit this gives 4000 / 20 = 200 ppi. Nothing is computed while
        /// _maxSizes lacks the needed unit.
        /// </summary>
        private void CalculateMaxResolution()
        {
            if (ResolutionUnit == ResolutionUnits.PixelsPerCm)
            {
                if (_maxSizes.ContainsKey(SizeUnits.Cm))
                {
                    CalculateDimensionsFromPixels(PixelWidth, PixelHeight, SizeUnits.Cm, out var resWidth,
                                                  out var resHeight);
                    var maxRes = Math.Max(resWidth, resHeight);
                    var sizeMax = Math.Max(_maxSizes[SizeUnits.Pixels].X, _maxSizes[SizeUnits.Pixels].Y);
                    MaxResolution = sizeMax / maxRes;
                }
            }
            else
            {
                if (_maxSizes.ContainsKey(SizeUnits.Inch))
                {
                    CalculateDimensionsFromPixels(PixelWidth, PixelHeight, SizeUnits.Inch, out var resWidth, out var resHeight);
                    var maxRes = Math.Max(resWidth, resHeight);

                    var sizeMax = Math.Max(_maxSizes[SizeUnits.Pixels].X, _maxSizes[SizeUnits.Pixels].Y);
                    MaxResolution = sizeMax / maxRes;
                }
            }
        }

        /// <summary>
        /// Suggests a name for a new profile from the localized base text, avoiding the names
        /// already in the visible list.
        /// </summary>
        public string NewProfileName => new ObjectNameManager().CreateName(RenderingOptionsResource.RO_RenderProfile,
                                                renderProfilesView.Select(r => r.Name).ToList(), false);

        /// <summary>
        /// Keeps profiles that have a capture mode different from the given one. Those with the
        /// given mode, and those with no mode, are dropped.
        /// </summary>
        static IEnumerable<RenderProfile> FilterRenderProfilesByCaptureMode(IEnumerable<RenderProfile> renderProfiles, CaptureMode captureMode)
        {
            return renderProfiles.Where(x => x.CaptureMode != null && ((CaptureMode)x.CaptureMode) != captureMode);
        }

        /// <summary>
        /// Chains one lazy filter per feature the edition lacks. With every feature supported, the
        /// input sequence is returned unfiltered.
        /// </summary>
        static IEnumerable<RenderProfile> FilterRenderProfilesByFeature(IEnumerable<RenderProfile> renderProfiles, IFeatureSettings featureSettings)
        {
            if (!featureSettings.SupportsAnimation)
            {
                renderProfiles = FilterRenderProfilesByCaptureMode(renderProfiles, CaptureMode.Animation);
            }
            if (!featureSettings.SupportsTurntables)
            {
                renderProfiles = FilterRenderProfilesByCaptureMode(renderProfiles, CaptureMode.Turntable);
            }
            if (!featureSettings.SupportsSkyFeatures)
            {
                renderProfiles = FilterRenderProfilesByCaptureMode(renderProfiles, CaptureMode.SunStudy);
            }
            if (!featureSettings.SupportsConfigurations)
            {
                renderProfiles = FilterRenderProfilesByCaptureMode(renderProfiles, CaptureMode.AllConfigurations);
            }
            if (!featureSettings.SupportsHdrOutput)
            {
                // Decides HDR from the profile's stored output extension, so a profile saved as an
                // HDR format is hidden in editions without HDR output.
                renderProfiles = renderProfiles.Where(x => !x.RenderDefinition.OutputExtension.GetOutputFormat().IsHDR());
            }

            return renderProfiles;
        }

        /// <summary>
        /// Mirrors adds and removes in the visible list into AllRenderProfiles. Replace, move and
        /// reset actions are not mirrored.
        /// </summary>
        void OnRenderProfilesViewChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if(e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach(RenderProfile item in e.NewItems)
                {
                    AllRenderProfiles.Add(item);
                }
            }
            else if(e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (RenderProfile item in e.OldItems)
                {
                    AllRenderProfiles.Remove(item);
                }
            }
        }
        /// <summary>
        /// ReloadRenderProfiles replaces this collection as a whole rather than editing it, and
        /// raises a change so bindings pick up the new instance.
        /// </summary>
        public ObservableCollection<RenderProfile> RenderProfilesView
        {
            get => renderProfilesView;
            private set
            {
                renderProfilesView = value;
                this.RaiseThisPropertyChanged(nameof(RenderProfilesView));
            }
        }

        /// <summary>
        /// Every valid profile, including those hidden by feature filtering. This is the list that
        /// gets saved, so hidden profiles are written back along with the visible ones.
        /// </summary>
        public IList<RenderProfile> AllRenderProfiles { get; private set; }

        /// <summary>
        /// Changing the selection only raises notifications for the properties read straight from
        /// the profile. The rest of the view model is refreshed by LoadRenderProfile, which callers
        /// invoke after setting this.
        /// </summary>
        public RenderProfile SelectedRenderProfile
        {
            get => selectedRenderProfile;
            set
            {
                // Null and re-selecting the same profile are both ignored. Clearing the selection
                // therefore needs the field to be written directly, as DeleteProfileHandler does.
                if (value == null || selectedRenderProfile == value)
                    return;
                selectedRenderProfile = value;
                this.RaiseThisPropertyChanged(nameof(SelectedRenderProfile));
                RaisePropertyChanged(nameof(CurrentCaptureMode));
                RaisePropertyChanged(nameof(CurrentRenderMode));

                RaisePropertyChanged(nameof(IsLocked));
                RaisePropertyChanged(nameof(OutputFilenamePrefix));
                RaisePropertyChanged(nameof(OutputFormat));
                RaisePropertyChanged(nameof(OutputAlpha));
                RaisePropertyChanged(nameof(OutputFolder));
                RaisePropertyChanged(nameof(DoMovieEncoding));
                RaisePropertyChanged(nameof(CanEncodeMovie));
                RaisePropertyChanged(nameof(UpdateInterval));
                RaisePropertyChanged(nameof(CanShowSendToQueue));
            }
        }

        /// <summary>
        /// The queue option shows only when the edition supports a queue and the selected profile
        /// does not use the raster method. With no profile selected it shows whenever the queue
        /// feature exists.
        /// </summary>
        public bool CanShowSendToQueue
        {
            get
            {
                if (!FeatureSettings.SupportsQueue)
                {
                    return false;
                }
                if(SelectedRenderProfile != null && SelectedRenderProfile.RenderDefinition.RendererSelection == RenderingMethodEnum.Raster)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Rounds each odd pixel dimension up by one, so 1921 × 1081 becomes 1922 × 1082. Each
        /// setter that changes writes the pair to the profile and saves.
        /// </summary>
        public void FixAnimationResolution()
        {
            if (PixelWidth % 2 != 0)
                PixelWidth += 1;
            if (PixelHeight % 2 != 0)
                PixelHeight += 1;
        }

        /// <summary>
        /// Reads the mode from the selected profile and falls back to Undefined when none is
        /// selected.
        /// </summary>
        public CaptureMode CurrentCaptureMode
        {
            get => SelectedRenderProfile?.CaptureModeVal ?? CaptureMode.Undefined;
            set
            {
                // A mode the edition lacks is ignored silently, with no change notification, so a
                // bound control shows the previous mode again only when something else raises this
                // property.
                if((!productSettings.FeatureSettings.SupportsTurntables && value == CaptureMode.Turntable) ||
                    (!productSettings.FeatureSettings.SupportsSkyFeatures && value == CaptureMode.SunStudy) ||
                    (!productSettings.FeatureSettings.SupportsAnimation && value == CaptureMode.Animation) ||
                    (!productSettings.FeatureSettings.SupportsPanoramic && value == CaptureMode.Panoramic) ||
                    (!productSettings.FeatureSettings.SupportsPanoramic && value == CaptureMode.PanoTurntable) ||
                    (!productSettings.FeatureSettings.SupportsConfigurations && value == CaptureMode.AllConfigurations))
                {
                    return;
                }

                // The new mode is stored on the profile and saved before the format lists are
                // recomputed, so the recomputation sees it.
                if (SelectedRenderProfile == null || SelectedRenderProfile.CaptureModeVal == value)
                    return;
                SelectedRenderProfile.CaptureModeVal = value;
                SaveRenderProfiles();
                UpdatePropertiesForCurrentCaptureMode();
                RaiseThisPropertyChanged(nameof(CurrentCaptureMode));
                
            }
        }

        /// <summary>
        /// The sub-mode of a still render (single frame, all cameras, all configurations,
        /// panoramic). Unlike CurrentCaptureMode, the setter applies no feature check.
        /// </summary>
        public CaptureMode CurrentRenderMode
        {
            get => SelectedRenderProfile?.RenderMode ?? CaptureMode.Undefined;
            set
            {
                if (SelectedRenderProfile == null || SelectedRenderProfile.RenderMode == value)
                {
                    return;
                }
                SelectedRenderProfile.RenderMode = value;
                SaveRenderProfiles();
                UpdatePropertiesForCurrentCaptureMode();
                RaiseThisPropertyChanged(nameof(CurrentRenderMode));
            }
        }

        //Context for CaptureMode ComboBox
        public IEnumerable<CaptureMode> CaptureModes => captureModes;

        public IEnumerable<CaptureMode> MultiRenderOutputModes => _multiRenderOutputModes;

        /// <summary>
        /// True when CreateandUpdateRendermodes found more than the plain Render mode to offer.
        /// </summary>
        public bool ShowMultiRenderOutputModes { get; private set; }

        // used to show the height and width of the chosen resolution
        public string ResultDisplayString
        {
            get => _resultDisplayString;
            // Written as a side effect of the ResultTooltipString getter, which picks a full or
            // shortened form.
            set
            {
                if (_resultDisplayString != value)
                {
                    _resultDisplayString = value;
                    RaiseThisPropertyChanged(nameof(ResultDisplayString));
                }
            }
        }

        /// <summary>
        /// Formats pixel size plus the physical size in ResultsUnit at the current print
        /// resolution. Reading it also sets ResultDisplayString: the full text when shorter than 38
        /// characters, otherwise a shortened form. For example, 10000 × 5000 pixels in mm at 96 ppi
        /// is "10000 x 5000 pixels, 2645.83 x 1322.92", which is 38 characters, so the display gets
        /// "10000 x 5000, 2645.83 x 1322.92...".
        /// </summary>
        public string ResultTooltipString
        {
            get
            {
              
                float resultWidth = 0;
                float resultHeight = 0;
                switch (ResultsUnit)
                {
                    case ResultUnits.Cm:
                        CalculateDimensionsFromPixels(PixelWidth, PixelHeight, SizeUnits.Cm, out resultWidth, out resultHeight);
                        break;
                    case ResultUnits.Inch:
                        CalculateDimensionsFromPixels(PixelWidth, PixelHeight, SizeUnits.Inch, out resultWidth, out resultHeight);
                        break;
                    case ResultUnits.Mm:
                        CalculateDimensionsFromPixels(PixelWidth, PixelHeight, SizeUnits.Mm, out resultWidth, out resultHeight);
                        break;
                }
                var result = string.Format("{0} x {1} pixels, {2:f2} x {3:f2}", PixelWidth, PixelHeight,  resultWidth, resultHeight);
                if(result.Length < 38)
                {
                    ResultDisplayString = string.Format("{0} x {1} pixels, {2:f2} x {3:f2}", PixelWidth, PixelHeight, resultWidth, resultHeight);
                }
                else
                {
                    ResultDisplayString = string.Format("{0} x {1}, {2:f2} x {3:f2}...", PixelWidth, PixelHeight, resultWidth, resultHeight);
                }
                return string.Format("{0} x {1} pixels, {2:f2} x {3:f2}", PixelWidth, PixelHeight, resultWidth, resultHeight);

            }
        }

        // used to control the formatting of the size textbox (2 decimal -> cm/inch or 0 -> Pixels)
        public string SizeFormat
        {
            get => _sizeFormat;
            set
            {
                if (_sizeFormat != value)
                {
                    _sizeFormat = value;
                    RaiseThisPropertyChanged(nameof(SizeFormat));
                }
            }
        }

        // The maximum resolution supported (actual height not size)
        public double MaxResolution
        {
            get => _maxResolution;
            set
            {
                _maxResolution = value;
                RaiseThisPropertyChanged(nameof(MaxResolution));
            }
        }
        /// <summary>
        /// Changing the aspect ratio refreshes the size limits but leaves the current size and
        /// pixels alone. UpdateSizeFromAspectRatio or a size setter reapplies the ratio.
        /// </summary>
        public float AspectRatio
        {
            get => aspectRatio;
            set
            {
                aspectRatio = value;
                PopulateMaxSizeDictionary();
                RaisePropertyChanged(nameof(MaxResolutionWidthForAspect));
                RaisePropertyChanged(nameof(MaxResolutionHeightForAspect));
            }
        }

        // The width value shown in the size textbox
        public float SizeWidth
        {
            get => _sizeWidth;
            set
            {
                // In pixels, the width is rounded and the height follows from the aspect ratio.
                // For example, 1921.4 at 1.7778 gives a width of 1921 and a height of
                // round(1080.56) = 1081.
                if (SizeUnit == SizeUnits.Pixels)
                {
                    _sizeWidth = (int)Math.Round(value);
                    _sizeHeight = (int)Math.Round(_sizeWidth / AspectRatio);
                    PixelHeight = (int)_sizeHeight;
                    PixelWidth = (int)_sizeWidth;
                }
                else
                {
                    // Physical units keep the fractional value. The pixel count is derived from it
                    // by CalculatePixelsFromSize below.
                    _sizeWidth = value;
                    _sizeHeight = _sizeWidth / AspectRatio;
                }

                RaiseThisPropertyChanged(nameof(SizeWidth));
                RaisePropertyChanged(nameof(SizeHeight));
                // Recomputes pixels from the new size in the current unit. In pixel mode this
                // writes back the same rounded values, so the pixel setters see no change.
                CalculatePixelsFromSize();
                CalculateMaxResolution();
                RaisePropertyChanged(nameof(ResultTooltipString));
                SaveRenderProfiles();
            }
        }

        // The height value shown in the size textbox
        public float SizeHeight
        {
            get => _sizeHeight;
            set
            {
                // Height leads here: in pixels, 1000 at 1.7778 gives a width of round(1777.8) =
                // 1778.
                if (SizeUnit == SizeUnits.Pixels)
                {
                    _sizeHeight = (int)Math.Round(value);
                    _sizeWidth = (int)Math.Round(_sizeHeight * AspectRatio);
                    PixelHeight = (int)_sizeHeight;
                    PixelWidth = (int)_sizeWidth;
                }
                else
                {
                    _sizeHeight = value;
                    _sizeWidth = _sizeHeight * AspectRatio;
                }

                RaiseThisPropertyChanged(nameof(SizeHeight));
                RaisePropertyChanged(nameof(SizeWidth));
                CalculatePixelsFromSize();
                CalculateMaxResolution();
                RaisePropertyChanged(nameof(ResultTooltipString));
                SaveRenderProfiles();
            }
        }

        /// <summary>
        /// Re-sets the current height through its setter, so width and pixels are rebuilt from the
        /// present aspect ratio while the height is kept.
        /// </summary>
        private void UpdateSizeFromAspectRatio()
        {
            SizeHeight = _sizeHeight;
        }

        /// <summary>
        /// Turns a pixel size into the given unit at the current print resolution. For example,
        /// 1920 pixels at 96 ppi is 20 in, 50.8 cm or 508 mm. Any unit without a case yields 0 × 0.
        /// </summary>
        private void CalculateDimensionsFromPixels(int pixelWidth, int pixelHeight, SizeUnits units, out float width, out float height)
        {
            float resW = 0;
            float resH = 0;
            switch (units)
            {
                case SizeUnits.Cm:
                    if (ResolutionUnit == ResolutionUnits.PixelsPerCm)
                    {
                        resW = pixelWidth / (float)Resolution;
                        resH = pixelHeight / (float)Resolution;
                    }
                    else
                    {
                        // Converts pixels per inch into pixels per centimetre: 96 / 2.54 ≈ 37.8,
                        // so 1920 pixels ≈ 50.8 cm.
                        var inden = (float)(Resolution / CENTIMETERS_PER_INCH);
                        resH = pixelHeight / inden;
                        resW = pixelWidth / inden;
                    }
                    break;
                case SizeUnits.Inch:
                    if (ResolutionUnit == ResolutionUnits.PixelsPerInch)
                    {
                        resW = pixelWidth / (float)Resolution;
                        resH = pixelHeight / (float)Resolution;
                    }
                    else
                    {
                        // Converts pixels per centimetre into pixels per inch: 37.8 × 2.54 ≈ 96.
                        var inden = (float)(Resolution * 2.54);
                        resH = pixelHeight / inden;
                        resW = pixelWidth / inden;
                    }
                    break;
                case SizeUnits.Mm:
                    if (ResolutionUnit == ResolutionUnits.PixelsPerCm)
                    {
                        // Millimetres are the centimetre figure times 10.
                        resW = pixelWidth / (float)Resolution * 10;
                        resH = pixelHeight / (float)Resolution * 10;
                    }
                    else
                    {
                        var inden = (float)(Resolution / CENTIMETERS_PER_INCH);
                        resH = pixelHeight / inden * 10;
                        resW = pixelWidth / inden * 10;
                    }
                    break;
                case SizeUnits.Pixels:
                    resH = pixelHeight;
                    resW = pixelWidth;
                    break;
            }

            width = resW;
            height = resH;
        }

        /// <summary>
        /// Inverse of CalculateDimensionsFromPixels. It rounds the current size times the
        /// resolution to whole pixels and assigns them through the setters, which store them on the
        /// profile and save.
        /// </summary>
        private void CalculatePixelsFromSize()
        {
            switch (SizeUnit)
            {
                case SizeUnits.Cm:
                    if (ResolutionUnit == ResolutionUnits.PixelsPerCm)
                    {
                        PixelWidth = (int)Math.Round(_sizeWidth * Resolution);
                        PixelHeight = (int)Math.Round(_sizeHeight * Resolution);
                    }
                    else
                    {
                        // For example, 50.8 cm at 96 ppi: 96 × 50.8 / 2.54 = 1920 pixels.
                        PixelWidth = (int)Math.Round(Resolution * _sizeWidth / 2.54);
                        PixelHeight = (int)Math.Round(Resolution * _sizeHeight / 2.54);
                    }
                    break;
                case SizeUnits.Mm:
                    if (ResolutionUnit == ResolutionUnits.PixelsPerCm)
                    {
                        PixelWidth = (int)Math.Round(_sizeWidth * Resolution / 10);
                        PixelHeight = (int)Math.Round(_sizeHeight * Resolution / 10);
                    }
                    else
                    {
                        // 25.4 mm per inch: 508 mm at 96 ppi gives 96 × 508 / 25.4 = 1920 pixels.
                        PixelWidth = (int)Math.Round(Resolution * _sizeWidth / 25.4);
                        PixelHeight = (int)Math.Round(Resolution * _sizeHeight / 25.4);
                    }
                    break;
                case SizeUnits.Inch:
                    if (ResolutionUnit == ResolutionUnits.PixelsPerInch)
                    {
                        PixelWidth = (int)Math.Round(_sizeWidth * Resolution);
                        PixelHeight = (int)Math.Round(_sizeHeight * Resolution);
                    }
                    else
                    {
                        // Dividing by 0.3937… (inches per centimetre) is the same as multiplying
                        // by 2.54. So 20 in at 37.8 pixels per cm gives about 1920 pixels.
                        PixelWidth = (int)Math.Round(_sizeWidth * Resolution / 0.39370078740157477);
                        PixelHeight = (int)Math.Round(_sizeHeight * Resolution / 0.39370078740157477);
                    }
                    break;
                case SizeUnits.Pixels:
                    PixelWidth = (int)Math.Round(_sizeWidth);
                    PixelHeight = (int)Math.Round(_sizeHeight);
                    break;
            }
        }

        /// <summary>
        /// Pixels is the zero value, so a new instance starts in pixel mode.
        /// </summary>
        [Obfuscation(Exclude = true)]
        [TypeConverter(typeof(EnumLocalizedConverter))]
        public enum SizeUnits
        {
            [Description("EnumResources.EnumResource.SizeResolution_Pixels")]
            Pixels,
            [Description("EnumResources.EnumResource.SizeResolution_Inches")]
            Inch,
            [Description("EnumResources.EnumResource.SizeResolution_Cm")]
            Cm,
            [Description("EnumResources.EnumResource.SizeResolution_Mm")]
            Mm,
        }
        /// <summary>
        /// Also drives PopulateMaxSizeDictionary, so every unit listed here gets a limit entry. A
        /// unit without a case in CalculateDimensionsFromPixels would get zero limits.
        /// </summary>
        public static readonly IEnumerable<SizeUnits> _sizeUnitsEnumerable =
           new List<SizeUnits>
            {
                // Order must align with _resultUnit
                SizeUnits.Pixels,
                SizeUnits.Inch,
                SizeUnits.Cm,
                SizeUnits.Mm
            };

        // The maximum size available based on the currently selected aspect ratio and unit
        public double MaxResolutionWidthForAspect
        {
            get
            {
                // Fills the limits lazily when they are still empty. Every SizeUnits value is
                // listed in _sizeUnitsEnumerable, so the lookup always finds the current unit.
                if (_maxSizes.Count < 1)
                {
                    PopulateMaxSizeDictionary();
                }
                return _maxSizes[SizeUnit].X;
            }
        }

        // The maximum size available based on the currently selected aspect ratio and unit
        public double MaxResolutionHeightForAspect
        {
            get
            {
                if (_maxSizes.Count < 1)
                {
                    PopulateMaxSizeDictionary();
                }
                return _maxSizes[SizeUnit].Y;
            }
        }
        /// <summary>
        /// A change refreshes the limits and recomputes pixels from the current physical size. For
        /// example, in inches, 20 in at 96 ppi is 1920 pixels, and switching to 192 ppi gives 3840.
        /// In pixel mode the pixel count stays the same.
        /// </summary>
        public double Resolution
        {
            get => _resolution;
            set
            {
                if (!_resolution.DoubleEqual(value))
                {
                    _resolution = value;
                    RaiseThisPropertyChanged(nameof(Resolution));
                    PopulateMaxSizeDictionary();
                    RaisePropertyChanged(nameof(MaxResolutionWidthForAspect));
                    RaisePropertyChanged(nameof(MaxResolutionHeightForAspect));
                    CalculatePixelsFromSize();
                    RaisePropertyChanged(nameof(ResultTooltipString));
                    // Stores the print resolution and the recomputed pixel pair on the selected
                    // profile, so a profile must be selected when this runs.
                    SelectedRenderProfile.RenderDefinition.PrintDPI = Resolution;
                    SelectedRenderProfile.RenderDefinition.Resolution = new Int2(PixelWidth, PixelHeight);
                    SaveRenderProfiles();
                }
            }
        }

        /// <summary>
        /// Each change writes the current width and height pair into the profile's resolution. A
        /// change to one side stores the other side's present value along with it.
        /// </summary>
        public int PixelWidth
        {
            get => _pixelWidth;
            set
            {
                if (_pixelWidth != value)
                {
                    _pixelWidth = value;
                    RaiseThisPropertyChanged(nameof(PixelWidth));
                    if (SelectedRenderProfile != null)
                    {
                        SelectedRenderProfile.RenderDefinition.Resolution = new Int2(PixelWidth, PixelHeight);
                    }
                    SaveRenderProfiles();
                }
            }
        }

        public int PixelHeight
        {
            get => _pixelHeight;
            set
            {
                if (_pixelHeight != value)
                {
                    _pixelHeight = value;
                    RaiseThisPropertyChanged(nameof(PixelHeight));
                    if (SelectedRenderProfile != null)
                    {
                        SelectedRenderProfile.RenderDefinition.Resolution = new Int2(PixelWidth, PixelHeight);
                    }
                    SaveRenderProfiles();
                }
            }
        }

        public IEnumerable<ResultUnits> ResultUnitsEnumerable => _resultUnitsEnumerable;

        /// <summary>
        /// Unit of the physical figures shown in the tooltip only. A change refreshes the tooltip
        /// and nothing else.
        /// </summary>
        public ResultUnits ResultsUnit
        {
            get => _resultUnits;
            set
            {
                if (_resultUnits == value) return;
                _resultUnits = value;
                RaiseThisPropertyChanged(nameof(ResultsUnit));
                RaisePropertyChanged(nameof(ResultTooltipString));
            }
        }

        /// <summary>
        /// Inch is the zero value, so the tooltip starts in inches.
        /// </summary>
        [Obfuscation(Exclude = true)]
        [TypeConverter(typeof(EnumLocalizedConverter))]
        public enum ResultUnits
        {
            [Description("EnumResources.EnumResource.ResolutionResults_Inches")]
            Inch,
            [Description("EnumResources.EnumResource.ResolutionResults_Cm")]
            Cm,
            [Description("EnumResources.EnumResource.ResolutionResults_Mm")]
            Mm,
        }
        // the available units to resolutions can be made in                  
        private static readonly IEnumerable<ResultUnits> _resultUnitsEnumerable =
        new List<ResultUnits>
            {
                // Order must align with _resultUnit Enum
                ResultUnits.Inch,
                ResultUnits.Cm,
                ResultUnits.Mm
            };

        private static readonly IEnumerable<ResolutionUnits> _resolutionUnitsEnumerable =
        new List<ResolutionUnits>
            {
                ResolutionUnits.PixelsPerInch,
                ResolutionUnits.PixelsPerCm
            };
        public IEnumerable<ResolutionUnits> ResolutionUnitsEnumerable => _resolutionUnitsEnumerable;

        /// <summary>
        /// Converts the stored resolution so the physical size keeps its pixel count. The new unit
        /// is stored before Resolution is set, so CalculatePixelsFromSize uses it. For example,
        /// 50.8 cm at 96 ppi is 1920 pixels; after switching, the resolution is 37.795 per cm and
        /// 50.8 × 37.795 is again 1920.
        /// </summary>
        public ResolutionUnits ResolutionUnit
        {
            get => _resolutionUnits;
            set
            {
                if (_resolutionUnits == value) return;
                var oldResolutionUnit = _resolutionUnits;
                _resolutionUnits = value;
                if (oldResolutionUnit == ResolutionUnits.PixelsPerInch)
                {
                    // Per inch to per cm: 96 / 2.54 ≈ 37.795. The else branch goes back: 37.795 ×
                    // 2.54 ≈ 96.
                    Resolution = _resolution / CENTIMETERS_PER_INCH;
                }
                else
                {
                    Resolution = _resolution * CENTIMETERS_PER_INCH;
                }
                CalculateMaxResolution();
                RaiseThisPropertyChanged(nameof(ResolutionUnit));
                RaisePropertyChanged(nameof(ResultTooltipString));
            }
        }

        [Obfuscation(Exclude = true)]
        [TypeConverter(typeof(EnumLocalizedConverter))]
        public enum ResolutionUnits
        {
            [Description("EnumResources.EnumResource.Resolution_PixelPerInch")]
            PixelsPerInch,
            [Description("EnumResources.EnumResource.Resolution_PixelPerCm")]
            PixelsPerCm,
        }

        // the total size of the render.  the update to this value will trigger updating of the maximum resolution
        public IEnumerable<SizeUnits> SizeUnitsEnumerable => _sizeUnitsEnumerable;

        /// <summary>
        /// Switching units recomputes the displayed size from the pixel count instead of converting
        /// the previous figures, so pixels never change here. For example, 1920 pixels at 96 ppi
        /// shows 20 in, 50.8 cm, 508 mm or 1920.
        /// </summary>
        public SizeUnits SizeUnit
        {
            get => _sizeUnit;
            set
            {
                if (value == _sizeUnit) return;
                _sizeUnit = value;
                if (_sizeUnit == SizeUnits.Pixels)
                {
                    SizeFormat = "{0:g}";
                }
                else
                {
                    SizeFormat = "{0:f2}";
                }

                switch (_sizeUnit)
                {
                    case SizeUnits.Cm:
                        // The backing fields are written directly, so the size setters (which
                        // would recompute pixels, save and apply the aspect ratio) are skipped.
                        // Only change notifications are raised.
                        _sizeWidth = WidthSizeInCm();
                        _sizeHeight = HeightSizeInCm();
                        break;
                    case SizeUnits.Mm:
                        _sizeWidth = WidthSizeInCm() * 10;
                        _sizeHeight = HeightSizeInCm() * 10;
                        break;
                    case SizeUnits.Pixels:
                        _sizeWidth = PixelWidth;
                        _sizeHeight = PixelHeight;
                        break;
                    case SizeUnits.Inch:
                        _sizeWidth = WidthSizeInInches();
                        _sizeHeight = HeightSizeInInches();
                        break;
                }
               
                RaisePropertyChanged(nameof(SizeHeight));
                RaisePropertyChanged(nameof(SizeWidth));
                RaiseThisPropertyChanged(nameof(SizeUnit));
                RaisePropertyChanged(nameof(MaxResolutionWidthForAspect));
                RaisePropertyChanged(nameof(MaxResolutionHeightForAspect));

            }
        }

        /// <summary>
        /// With per-cm resolution, converts through centimetres: 1920 pixels at 37.8 per cm is 50.8
        /// cm, which is 20 in.
        /// </summary>
        private float WidthSizeInInches()
        {
            float size;
            if (ResolutionUnit == ResolutionUnits.PixelsPerInch)
            {
                size = PixelWidth / (float)Resolution;
            }
            else
            {

                size = PixelWidth / (float)Resolution / 2.54f;
            }
            return size;

        }
        /// <summary>
        /// With per-inch resolution, converts through inches: 1920 / 96 × 2.54 = 50.8 cm.
        /// </summary>
        private float WidthSizeInCm()
        {
            float size;
            if (ResolutionUnit == ResolutionUnits.PixelsPerInch)
            {
                size = PixelWidth / (float)Resolution * 2.54f;
            }
            else
            {
                size = PixelWidth / (float)Resolution;
            }
            return size;

        }
        /// <summary>
        /// Height counterpart of WidthSizeInCm.
        /// </summary>
        private float HeightSizeInCm()
        {
            float size;
            if (ResolutionUnit == ResolutionUnits.PixelsPerInch)
            {
                size = PixelHeight / (float)Resolution * 2.54f;
            }
            else
            {
                size = PixelHeight / (float)Resolution;
            }
            return size;
        }
        /// <summary>
        /// Height counterpart of WidthSizeInInches.
        /// </summary>
        private float HeightSizeInInches()
        {
            float size;
            if (ResolutionUnit == ResolutionUnits.PixelsPerInch)
            {
                size = PixelHeight / (float)Resolution;
            }
            else
            {
                size = PixelHeight / (float)Resolution / 2.54f;
            }
            return size;
        }
        #endregion

        public RenderDeviceModeViewModel RenderDeviceModeViewModel => _renderDeviceModeViewModel;

        public RenderingMethodModeViewModel RenderingMethodViewModel => renderingMethodViewModel;

        /// <summary>
        /// Milliseconds of render time, stored on the selected profile both as a TimeSpan and as a
        /// raw number. For example, 300000 ms is 5 minutes. This setter does not call
        /// SaveRenderProfiles, so the change is held in memory until the next save.
        /// </summary>
        public long RenderMilliSeconds
        {
            get => renderMilliSeconds;
            set
            {
                if (renderMilliSeconds == value) return;
                renderMilliSeconds = value;
                SelectedRenderProfile.RenderDefinition.RenderTime = TimeSpan.FromMilliseconds(value);
                SelectedRenderProfile.RenderDefinition.RenderTimeInMilli = renderMilliSeconds;                
                RaiseThisPropertyChanged(nameof(RenderMilliSeconds));
            }
        }

        /// <summary>
        /// Locking limits the enabled tabs to the profile's capture mode (through UpdateTabs) and
        /// disables movie encoding (CanEncodeMovie). With no profile selected it reads as unlocked
        /// and the setter does nothing.
        /// </summary>
        public bool IsLocked
        {
            get => SelectedRenderProfile != null && SelectedRenderProfile.Locked;
            set
            {
                if (SelectedRenderProfile == null || SelectedRenderProfile.Locked == value)
                    return;
                SelectedRenderProfile.Locked = value;
                RaiseThisPropertyChanged(nameof(IsLocked));
                RaisePropertyChanged(nameof(CanEncodeMovie));
                SaveRenderProfiles();
                UpdateTabs();
            }
        }

        /// <summary>
        /// Stored on the profile's definition and saved. BuildRenderDefinition copies it into the
        /// submitted definition.
        /// </summary>
        public RefineUntils RefineUntil
        {
            get => refineUntil;
            set
            {
                if (refineUntil == value) return;
                refineUntil = value;
                SelectedRenderProfile.RenderDefinition.RefineUntil = value;
                SaveRenderProfiles();
                RaiseThisPropertyChanged(nameof(RefineUntil));
            }
        }

        /// <summary>
        /// The two stopping rules offered for progressive rendering.
        /// </summary>
        private static readonly IEnumerable<RefineUntils> _liveRenderModes =
            new List<RefineUntils>
            {
                RefineUntils.FrameCount,
                RefineUntils.TimeLimit
            };

        public IEnumerable<RefineUntils> RefineUntilsEnumerable => _liveRenderModes;

        /// <summary>
        /// Held only on this view model; neither profiles nor BuildRenderDefinition read it.
        /// </summary>
        public int QualityLevel
        {
            get => qualityLevel;
            set
            {
                if (qualityLevel == value) return;
                qualityLevel = value;
                RaiseThisPropertyChanged(nameof(QualityLevel));
            }
        }

        /// <summary>
        /// Stored on the profile's definition and saved, and copied into the submitted definition
        /// by BuildRenderDefinition.
        /// </summary>
        public int FrameCount
        {
            get => frameCount;
            set
            {
                if (frameCount == value) return;
                frameCount = value;
                RaiseThisPropertyChanged(nameof(FrameCount));
                SelectedRenderProfile.RenderDefinition.FrameCount = value;
                SaveRenderProfiles();
            }
        }

        public IFeatureSettings FeatureSettings => productSettings.FeatureSettings;
        // The name of this render's output file.

        public string OutputFilenamePrefix
        {
            // Every read rewrites the profile's prefix with a name not already used by a subfolder
            // of the output folder or by a project render job, so the prefix shown is always one
            // that is free.
            get
            {
                SelectedRenderProfile.RenderDefinition.OutputPrefix = GetOutputFilenamePrefix(OutputFolder, SelectedRenderProfile != null ? SelectedRenderProfile.RenderDefinition.OutputPrefix : string.Empty, mainWindowController);
                return SelectedRenderProfile.RenderDefinition.OutputPrefix;
            }
            set
            {
                if (SelectedRenderProfile?.RenderDefinition == null || SelectedRenderProfile.RenderDefinition.OutputPrefix == value)
                    return;
                SelectedRenderProfile.RenderDefinition.OutputPrefix = value;
                SaveRenderProfiles();
                RaiseThisPropertyChanged(nameof(OutputFilenamePrefix));
            }
        }

        /// <summary>
        /// Collects the names already taken: the output folder's subfolder names plus the job names
        /// of the project's render jobs. It passes them with the requested prefix to
        /// ObjectNameManager.CreateName. Directory.GetDirectories throws if the folder does not
        /// exist.
        /// </summary>
        public static string GetOutputFilenamePrefix(string outputFolder, string outputPrefix, IMainWindowController mwc)
        {
            var context = mwc.FindVisibleViewportViewContext();
            var project = context.Get<IUndoRedoDataProvider>().Project;
            var nonAvailableFilenames = Directory.GetDirectories(outputFolder).Select(item => new DirectoryInfo(item).Name).ToList();
            nonAvailableFilenames.AddRange(project.RenderJobs.ToList().Select(x => x.JobInfoDm.JobName));
            return new ObjectNameManager().CreateName(
                outputPrefix,
                nonAvailableFilenames,
                true);
        }

        // The list of formats that can be selected for output
        public IEnumerable<ImageOutputFormats> AllImageOutputFormats => imageOutputFormats;

        public IEnumerable<ImageOutputFormats> LdrImageOutputFormats => ldrImageOutputFormats;

        /// <summary>
        /// Rebuilt on every read as a new list of the options whose method list contains the
        /// current rendering method. For example, raster shows Beauty, Shadow, Specular, Depth,
        /// AmbientOcclusion and ObjectId.
        /// </summary>
        public SelectableList<RenderPassesOptionsViewModel> OutputRenderPassesOptions => new SelectableList<RenderPassesOptionsViewModel>(_outputRenderPassesOptions.Where(x => x.Methods.Contains(renderingMethodViewModel.RenderingMethodMode)));


        /// <summary>
        /// Kept up to date by the handler each option gets in GetInitialRenderPassesOptions.
        /// </summary>
        public bool AreAnyOutputRenderPassesOptionsEnabled
        {
            get => areAnyOutputRenderPassesOptionsEnabled; private set
            {
                areAnyOutputRenderPassesOptionsEnabled = value;
                RaiseThisPropertyChanged(nameof(AreAnyOutputRenderPassesOptionsEnabled));
            }
        }

        // the output format used to save the render
        public ImageOutputFormats OutputFormat
        {
            // Re-reads the format from the profile's stored extension on each access, so the
            // cached field follows whichever profile is selected.
            get
            {
                if (SelectedRenderProfile != null)
                {
                    outputFormat = SelectedRenderProfile.RenderDefinition.OutputExtension.GetOutputFormat();
                }
                return outputFormat;
            }
            set
            {
                outputFormat = value;
                if (SelectedRenderProfile != null) 
                {
                    SelectedRenderProfile.RenderDefinition.OutputExtension = outputFormat.GetExtension();
                }


                // Formats without alpha also switch alpha output off, so a profile never keeps
                // alpha on for JPG.
                SupportsAlpha = ImageFormatSupportsAlpha(outputFormat);
                if(!SupportsAlpha)
                {
                    OutputAlpha = false;
                }

                SaveRenderProfiles();

                RaiseThisPropertyChanged(nameof(OutputFormat));
            }
        }

        // if the OutputFormat supports holding an image with an alpha channel then this value will be used in the render process.
        public bool OutputAlpha
        {
            // Reads false with no profile selected. The setter ignores the write when there is no
            // profile or definition.
            get => SelectedRenderProfile != null && SelectedRenderProfile.RenderDefinition.ShowAlpha;
            set
            {
                if (SelectedRenderProfile?.RenderDefinition == null || SelectedRenderProfile.RenderDefinition.ShowAlpha == value)
                    return;
                SelectedRenderProfile.RenderDefinition.ShowAlpha = value;
                SaveRenderProfiles();
                RaiseThisPropertyChanged(nameof(OutputAlpha));
            }
        }

        public bool SupportsAlpha
        {
            get => supportsAlpha;
            set
            {
                if (supportsAlpha == value)
                    return;
                supportsAlpha = value;
                RaiseThisPropertyChanged(nameof(SupportsAlpha));
            }
        }

        /// <summary>
        /// JPG and EXR report no alpha support; every other format reports support.
        /// </summary>
        private static bool ImageFormatSupportsAlpha(ImageOutputFormats format)
        {
            // these formats only hold non-alpha images
            if (format == ImageOutputFormats.JPG ||
                format == ImageOutputFormats.EXR ||
                format == ImageOutputFormats.EXR)
            {
                return false;
            }
            return true;
        }

        // Indicates whether a background plate is currently visible
        public bool BackplateIsVisible
        {
            // Also the can-execute test of MatchBackplateResolutionCommand.
            get
            {
                return documentViewModel != null && documentViewModel.CurrentBackplate != null && documentViewModel.CurrentBackplate.IsVisible;
            }
        }

        public int SupportedCaptureModesCount => supportedCaptureModesCount;



        // the file path where this render should be saved.
        public string OutputFolder
        {
            // Blank paths and folders that do not exist are ignored, as is an unchanged path. A
            // valid new folder is saved to the profile and the snapshot file name is recomputed
            // for it.
            get
            {
                if(SelectedRenderProfile == null)
                {
                    return string.Empty;
                }
                return SelectedRenderProfile.RenderDefinition.OutputPath;
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value) || !Directory.Exists(value))
                    return;
                if (SelectedRenderProfile?.RenderDefinition == null || SelectedRenderProfile.RenderDefinition.OutputPath == value)
                    return;
                SelectedRenderProfile.RenderDefinition.OutputPath = value;
                SaveRenderProfiles();
                RaiseThisPropertyChanged(nameof(OutputFolder));
                snapshotManager?.RefreshSnapshotFileName(value);
            }
        }

       
        /// <summary>
        /// The number of orbits to capture with a VR Turntable
        /// </summary>
        public int VrNumOrbits
        {
            // Writes straight into user settings and saves them on each change. Values below 1
            // become 1.
            get => userSettings.VrNumOrbits;
            set
            {
                userSettings.VrNumOrbits = Math.Max(1, value);
                userSettings.Save();
                this.RaiseThisPropertyChanged(nameof(VrNumOrbits));
            }
        }
        public int VrNumOrbitImages
        {
            get => userSettings.VrNumOrbitImages;
            set
            {
                // As with the orbit count, 0 or negatives are stored as 1.
                userSettings.VrNumOrbitImages = Math.Max(1, value);
                userSettings.Save();
                this.RaiseThisPropertyChanged(nameof(VrNumOrbitImages));
            }
        }
        public float VrStartAngle
        {
            get => userSettings.VrStartAngle;
            set
            {
                // Clamped to -180..180 degrees before it is stored, so 270 becomes 180.
                userSettings.VrStartAngle = Clamp180(value);
                userSettings.Save();
                this.RaiseThisPropertyChanged(nameof(VrStartAngle));
            }
        }

        /// <summary>
        /// Returns min when val is below it, max when above, otherwise val. For example,
        /// Clamp(-180, 180, -200) = -180.
        /// </summary>
        public static T Clamp<T>(T min, T max, T val) where T : IComparable<T>
        {
            if (val.CompareTo(min) < 0)
            {
                return min;
            }
            return val.CompareTo(max) > 0 ? max : val;
        }

        public static float Clamp180(float val)
        {
            return Clamp(-180.0f, 180.0f, val);
        }

        public float VrEndAngle
        {
            get => userSettings.VrEndAngle;
            set
            {
                userSettings.VrEndAngle = Clamp180(value);
                userSettings.Save();
                this.RaiseThisPropertyChanged(nameof(VrEndAngle));
            }
        }

        /// <summary>
        /// Gets the name of the snapshot file
        /// </summary>
        public string SnapshotFileName
        {
            get
            {
                // Each read asks the manager to recompute the name for the current output folder.
                // With no manager it is empty.
                snapshotManager?.RefreshSnapshotFileName(OutputFolder);
                return snapshotManager != null ? snapshotManager.CurrentSnapshotFileName : string.Empty;
            }
        }
       

        public ImageOutputFormats ScreenshotOutputFormat
        {
            // Stored in user settings as the enum's name, and the snapshot file name is recomputed
            // because the format changes it.
            get => screenshotOutputFormat;
            set
            {
                if (screenshotOutputFormat == value)
                {
                    return;
                }
                screenshotOutputFormat = value;

                userSettings.OutputFormat = screenshotOutputFormat.ToString();
                if (snapshotManager != null)
                {
                    snapshotManager.RefreshSnapshotFileName(OutputFolder);
                }
                SaveRenderProfiles();
                RaiseThisPropertyChanged(nameof(ScreenshotOutputFormat));
                RaisePropertyChanged(nameof(SnapshotFileName));
            }
        }

        public bool ScreenshotSaveCamera
        {
            get => screenshotSaveCamera;
            // Copied to user settings; this setter does not call Save on them.
            set
            {
                if (screenshotSaveCamera == value)
                {
                    return;
                }
                screenshotSaveCamera = value;
                userSettings.ScreenshotSaveCamera = screenshotSaveCamera;
                RaiseThisPropertyChanged(nameof(ScreenshotSaveCamera));
            }
        }

        public bool IsForQueuedRender
        {
            get => isForQueuedRender;
            // Maps onto the profile's render location (Queued or Local) and saves.
            // InitializeForRender resets the field to local without touching the profile.
            set
            {
                if (isForQueuedRender == value)
                {
                    return;
                }
                isForQueuedRender = value;
                SelectedRenderProfile.RenderDefinition.RenderLocation = value ? RenderLocation.Queued : RenderLocation.Local;
                SaveRenderProfiles();
                RaiseThisPropertyChanged(nameof(IsForQueuedRender));
                RaisePropertyChanged(nameof(QueueHost));
            }
        }

        public string QueueHost
        {
            // Kept in application settings, not in a profile. A blank or unchanged value still
            // raises a change so a bound editor shows the stored host again.
            get { return Properties.Settings.Default.QueueHost; }
            set
            {
                if (Properties.Settings.Default.QueueHost == value || string.IsNullOrWhiteSpace(value))
                {
                    RaiseThisPropertyChanged(nameof(QueueHost));
                    return;
                }
                Properties.Settings.Default.QueueHost = value;
                Properties.Settings.Default.Save();
                RaiseThisPropertyChanged(nameof(QueueHost));
            }
        }
        public ObservableCollection<string> AvailableQueueHosts => availableQueueHosts;

        /// <summary>
        /// Derives the frame total from duration and frame rate. For example, 5.5 s at 30 fps gives
        /// round(165) = 165 frames. TotalTurntableFrames then sets the duration back to 165 / 30 =
        /// 5.5 s, which leads to the same total, so the cycle stops.
        /// </summary>
        public TimeSpan TurntableDuration
        {
            get => _turntableDuration;
            set
            {
                _turntableDuration = value;
                TotalTurntableFrames = (int)Math.Round(turntableFramesPerSecond * _turntableDuration.TotalSeconds);
                RaiseThisPropertyChanged(nameof(TurntableDuration));
            }
        }
        public bool AsTurntableRender
        {
            // Set by UpdatePropertiesForCurrentCaptureMode to whether the capture mode is
            // Turntable.
            get => asTurntableRender;
            set
            {
                if (asTurntableRender == value)
                {
                    return;
                }
                asTurntableRender = value;
                RaiseThisPropertyChanged(nameof(AsTurntableRender));
            }
        }
        /// <summary>
        /// 1-based like the dialog. BuildRenderDefinition subtracts one for the command, and
        /// LoadRenderProfile adds one back.
        /// </summary>
        public int StartTurntableFrame
        {
            get => startTurntableFrame;
            set
            {
                if (startTurntableFrame == value)
                {
                    return;
                }
                startTurntableFrame = value;
                RaiseThisPropertyChanged(nameof(StartTurntableFrame));
            }
        }

        public int EndTurntableFrame
        {
            get => endTurntableFrame;
            set
            {
                if (endTurntableFrame == value)
                {
                    return;
                }
                endTurntableFrame = value;
                RaiseThisPropertyChanged(nameof(EndTurntableFrame));
            }
        }

        /// <summary>
        /// An end frame that was sitting at the old total moves with it. Otherwise the end is
        /// clamped to the new total. For example, end 150 of 150, new total 90: end becomes 90 and
        /// the duration becomes 90 / 30 = 3 s. End 100 of 150, new total 120: end stays 100.
        /// </summary>
        public int TotalTurntableFrames
        {
            get => totalTurntableFrames;
            set
            {
                if (totalTurntableFrames == value)
                {
                    return;
                }

                if (totalTurntableFrames == endTurntableFrame)
                {
                    EndTurntableFrame = value;
                }
                totalTurntableFrames = value;
                if (endTurntableFrame > totalTurntableFrames)
                {
                    EndTurntableFrame = totalTurntableFrames;
                }

                RaiseThisPropertyChanged(nameof(TotalTurntableFrames));
                var duration = (float)totalTurntableFrames / turntableFramesPerSecond;
                TurntableDuration = TimeSpan.FromSeconds(duration);

            }
        }
        public float TurntableFramesPerSecond
        {
            get => turntableFramesPerSecond;
            // Keeps the frame count and stretches the duration: 150 frames at 25 fps becomes 6 s.
            // The field is written directly so the duration setter does not recompute the frame
            // count.
            set
            {
                if (Math.Abs(turntableFramesPerSecond - value) < EPSILON)
                {
                    return;
                }
                turntableFramesPerSecond = value;
                _turntableDuration = TimeSpan.FromSeconds((float)totalTurntableFrames / turntableFramesPerSecond);
                RaiseThisPropertyChanged(nameof(TurntableFramesPerSecond));
                RaisePropertyChanged(nameof(TurntableDuration));
            }
        }
        public float StartTurntableAngle
        {
            // Angles are in degrees here. BuildRenderDefinition converts them to radians.
            get => startTurntableAngle;
            set
            {
                if (Math.Abs(startTurntableAngle - value) < EPSILON)
                {
                    return;
                }
                startTurntableAngle = value;
                RaiseThisPropertyChanged(nameof(StartTurntableAngle));
            }
        }

        public float EndTurntableAngle
        {
            get => endTurntableAngle;
            set
            {
                if (Math.Abs(endTurntableAngle - value) < EPSILON)
                {
                    return;
                }
                endTurntableAngle = value;
                RaiseThisPropertyChanged(nameof(EndTurntableAngle));
            }
        }

        public bool IsCounterClockwise
        {
            get => isCounterClockwise;
            // When set, BuildRenderDefinition swaps start and end angles.
            set
            {
                if (isCounterClockwise == value)
                {
                    return;
                }
                isCounterClockwise = value;
                RaiseThisPropertyChanged(nameof(IsCounterClockwise));
            }
        }

        /// <summary>
        /// Turning encoding on remembers the current still format, forces PNG and clears every
        /// visible render pass. For turntable and sun study it also passes the duration through
        /// TruncateMilliseconds and back through its setter, which recomputes the frame total.
        /// Turning it off restores the remembered format.
        /// </summary>
        public bool DoMovieEncoding
        {
            get => SelectedRenderProfile != null && SelectedRenderProfile.DoMovieEncoding;
            set
            {
                if (SelectedRenderProfile == null || SelectedRenderProfile.DoMovieEncoding == value)
                    return;
                SelectedRenderProfile.DoMovieEncoding = value;
                RaiseThisPropertyChanged(nameof(DoMovieEncoding));
                if (SelectedRenderProfile.DoMovieEncoding) 
                {
                    previousOutputFormat = outputFormat;
                    OutputFormat = ImageOutputFormats.PNG;
                    SelectNoOutputRenderPassesOptionsHandler();
                    RaisePropertyChanged(nameof(OutputRenderPassesOptions));
                    if (CurrentCaptureMode == CaptureMode.Turntable)
                    {
                        TurntableDuration = TurntableDuration.TruncateMilliseconds();
                    }
                    else if (CurrentCaptureMode == CaptureMode.SunStudy)
                    {
                        SunstudyDuration = SunstudyDuration.TruncateMilliseconds();
                    }

                }
                else
                {
                    OutputFormat = previousOutputFormat;
                }
            }
        }

        public bool CanEncodeMovie
        {
            get
            {
                // Depends on MovieEncoder.CanEncodeMovie and, when a profile is selected, on that
                // profile being unlocked.
                if (SelectedRenderProfile == null)
                {
                    return MovieEncoder.CanEncodeMovie();
                }
                else
                {
                    return MovieEncoder.CanEncodeMovie() && !SelectedRenderProfile.Locked;
                }

            }
        }

        /// <summary>
        /// The sun study range spans two days, up to 47:59:59.
        /// </summary>
        public TimeSpan SunStudyMaxTime => TimeSpan.FromHours(48) - TimeSpan.FromSeconds(1.0);
        public TimeSpan SunStudyMinTime => TimeSpan.FromHours(0);

        public TimeSpan SunStudyStartTime
        {
            get => _sunStudyStart;
            set
            {
                // A start that is not earlier than the current end is ignored. An accepted value
                // also updates the minute field; the minute setter's call back into this setter
                // stops because the value is unchanged.
                if (_sunStudyStart != value && value < SunStudyEndTime)
                {
                    _sunStudyStart = value;
                    RaiseThisPropertyChanged(nameof(SunStudyStartTime));
                    SunStudyStartMinutes = (int)value.TotalMinutes;
                }
            }
        }

        public TimeSpan SunStudyEndTime
        {
            get => _sunStudyEnd;
            set
            {
                // Mirror of the start rule: an end not later than the current start is ignored.
                if (_sunStudyEnd != value && value > SunStudyStartTime)
                {
                    _sunStudyEnd = value;
                    RaiseThisPropertyChanged(nameof(SunStudyEndTime));
                    SunStudyEndMinutes = (int)value.TotalMinutes;
                }
            }
        }
        public int SunStudyStartMinutes
        {
            get => _sunStudyStartMinutes;
            set
            {
                // The minute field is stored first and the time setter then applies its own
                // start-before-end rule. For example, 300 minutes gives 05:00.
                if (_sunStudyStartMinutes != value)
                {
                    _sunStudyStartMinutes = value;
                    RaiseThisPropertyChanged(nameof(SunStudyStartMinutes));
                    SunStudyStartTime = TimeSpan.FromMinutes(value);
                }
            }
        }
        public int SunStudyEndMinutes
        {
            get => _sunStudyMinutesEnd;
            set
            {
                if (_sunStudyMinutesEnd != value)
                {
                    _sunStudyMinutesEnd = value;
                    RaiseThisPropertyChanged(nameof(SunStudyEndMinutes));
                    SunStudyEndTime = TimeSpan.FromMinutes(value);
                }
            }
        }
        public int SunStudyMaxMinutes
        {
            get => _sunStudyMinutesMax;
            set
            {
                if (_sunStudyMinutesMax != value)
                {
                    _sunStudyMinutesMax = value;
                    RaiseThisPropertyChanged(nameof(SunStudyMaxMinutes));
                    SunStudyEndTime = TimeSpan.FromMinutes(value);
                }
            }
        }
        public int SunStudyMinMinutes
        {
            get => _sunStudyMinutesMin;
            set
            {
                if (_sunStudyMinutesMin != value)
                {
                    _sunStudyMinutesMin = value;
                    RaiseThisPropertyChanged(nameof(SunStudyMinMinutes));
                    SunStudyEndTime = TimeSpan.FromMinutes(value);
                }
            }
        }


        public TimeSpan SunstudyDuration
        {
            get => _sunstudyDuration;
            set
            {
                // Derives the frame total as round(rate × seconds). For example, 2.5 s at 30 fps
                // gives 75 frames.
                _sunstudyDuration = value;
                var actualSeconds = _sunstudyDuration.TotalSeconds;
                TotalSunStudyFrames = (int)Math.Round(sunStudyFramesPerSecond * actualSeconds);
                RaiseThisPropertyChanged(nameof(SunstudyDuration));
            }
        }

        public int StartSunStudyFrame
        {
            get => startSunStudyFrame;
            set
            {
                if (startSunStudyFrame == value)
                {
                    return;
                }
                startSunStudyFrame = value;
                RaiseThisPropertyChanged(nameof(StartSunStudyFrame));
            }
        }

        public int EndSunStudyFrame
        {
            get => endSunStudyFrame;
            set
            {
                if (endSunStudyFrame == value)
                {
                    return;
                }
                endSunStudyFrame = value;
                RaiseThisPropertyChanged(nameof(EndSunStudyFrame));
            }
        }

        public int TotalSunStudyFrames
        {
            get => totalSunStudyFrames;
            set
            {
                if (totalSunStudyFrames == value)
                {
                    return;
                }

                // Same tracking rule as TotalTurntableFrames: an end frame at the old total
                // follows the new total, and any end beyond the new total is clamped to it.
                if (totalSunStudyFrames == endSunStudyFrame)
                {
                    EndSunStudyFrame = value;
                }

                totalSunStudyFrames = value;
                if (endSunStudyFrame > totalSunStudyFrames)
                {
                    EndSunStudyFrame = totalSunStudyFrames;
                }

                RaiseThisPropertyChanged(nameof(TotalSunStudyFrames));
                var duration = (float)totalSunStudyFrames / sunStudyFramesPerSecond;

                SunstudyDuration = TimeSpan.FromSeconds(duration);

            }
        }

        public float SunStudyFramesPerSecond
        {
            get => sunStudyFramesPerSecond;
            // Stores only the rate. The duration and frame total are left as they are.
            set
            {
                if (Math.Abs(sunStudyFramesPerSecond - value) < EPSILON)
                {
                    return;
                }
                sunStudyFramesPerSecond = value;
                RaiseThisPropertyChanged(nameof(SunStudyFramesPerSecond));

            }
        }

        public string FormatedDuration
        {
            // Shows the span plus its bounds. For example, start 00:00:01 and end 00:00:05.5 read
            // "00:00:04.500  (00:00:01.000 / 00:00:05.500)".
            get
            {
                var duration = EndAnimationTime.Subtract(StartAnimationTime);
                return
                    $@"{duration:hh\:mm\:ss\.fff}  ({StartAnimationTime:hh\:mm\:ss\.fff} / {EndAnimationTime:hh\:mm\:ss\.fff})";
            }
        }
        public TimeSpan StartAnimationTime
        {
            get => startAnimationTime;
            set
            {
                if (startAnimationTime == value)
                {
                    return;
                }
                // Frames are 1-based, so the start frame is the truncated seconds × rate plus one.
                // For example, 1 s at 30 fps is frame 31, and 0 s is frame 1.
                if (!isInternalChange)
                {
                    startAnimationFrame = (int)(value.TotalSeconds * animationFramesPerSecond) + 1;
                    RaisePropertyChanged(nameof(StartAnimationFrame));
                }

                startAnimationTime = value;
                RaiseThisPropertyChanged(nameof(StartAnimationTime));
                RaisePropertyChanged(nameof(FormatedDuration));
            }
        }
        public TimeSpan EndAnimationTime
        {
            get => endAnimationTime;
            set
            {
                if (endAnimationTime == value)
                {
                    return;
                }
                // Times beyond MaxEndAnimationTime are clamped to it before anything else uses
                // them.
                if (value.TotalSeconds > MaxEndAnimationTime.TotalSeconds)
                {
                    value = TimeSpan.FromSeconds(MaxEndAnimationTime.TotalSeconds);
                }
                if (!isInternalChange)
                {
                    // The end frame carries no +1: 5 s at 30 fps is frame 150, so frames 1 to 150
                    // cover 0 to 5 s.
                    endAnimationFrame = (int)(value.TotalSeconds * animationFramesPerSecond);
                    RaisePropertyChanged(nameof(EndAnimationFrame));
                }
                endAnimationTime = value;
                RaiseThisPropertyChanged(nameof(EndAnimationTime));
                RaisePropertyChanged(nameof(FormatedDuration));
            }
        }
        public int TotalAnimationFrames
        {
            get => totalAnimationFrames;
            set
            {
                // Always raises a change, even for an unchanged value.
                totalAnimationFrames = value;
                RaiseThisPropertyChanged(nameof(TotalAnimationFrames));
            }
        }
        public int StartAnimationFrame
        {
            get => startAnimationFrame;
            set
            {
                if (startAnimationFrame == value)
                {
                    return;
                }
                // The frame is clamped to at least 1, and the time is derived as (frame − 1) /
                // rate. For example, frame 31 at 30 fps is 1 s.
                startAnimationFrame = Math.Max(1, value);
                isInternalChange = true;
                StartAnimationTime = TimeSpan.FromSeconds((startAnimationFrame - 1) / animationFramesPerSecond);
                isInternalChange = false;
                RaiseThisPropertyChanged(nameof(StartAnimationFrame));
                RaisePropertyChanged(nameof(EndAnimationFrame));
            }
        }
        public int EndAnimationFrame
        {
            get => endAnimationFrame;
            set
            {
                if (endAnimationFrame == value)
                {
                    return;
                }
                // Also clamped to at least 1. The time is frame / rate, so frame 150 at 30 fps is
                // 5 s. The time setter may clamp that time to the maximum while the frame keeps
                // the typed value.
                endAnimationFrame = Math.Max(1, value);
                isInternalChange = true;
                EndAnimationTime = TimeSpan.FromSeconds(endAnimationFrame / animationFramesPerSecond);
                isInternalChange = false;
                RaiseThisPropertyChanged(nameof(EndAnimationFrame));
                RaisePropertyChanged(nameof(StartAnimationFrame));
            }
        }

        public TimeSpan MaxEndAnimationTime
        {
            // Set by InitializeForRender from the playback manager's overall end time. It caps
            // EndAnimationTime and is the span AnimationFramesPerSecond spreads frames over.
            get => maxEndAnimationTime;
            private set
            {
                maxEndAnimationTime = value;
                RaiseThisPropertyChanged(nameof(MaxEndAnimationTime));
            }
        }

        public IEnumerable<AnimationOutputFormats> AnimationExtensions => animationExtensions;

        public AnimationOutputFormats SelectedAnimationExtension
        {
            get => selectedAnimationExtension;
            set
            {
                if (selectedAnimationExtension == value)
                {
                    return;
                }

                selectedAnimationExtension = value;

                RaiseThisPropertyChanged(nameof(SelectedAnimationExtension));
            }
        }

        public float AnimationFramesPerSecond
        {
            get => animationFramesPerSecond;
            // A new rate resets the range to the whole timeline. For example, a 10 s maximum at 24
            // fps gives 240 frames, with end frame 240 and start frame 1.
            set
            {
                if (Math.Abs(animationFramesPerSecond - value) < EPSILON)
                {
                    return;
                }

                animationFramesPerSecond = value;
                RaiseThisPropertyChanged(nameof(AnimationFramesPerSecond));
                TotalAnimationFrames = (int)Math.Round(animationFramesPerSecond * MaxEndAnimationTime.TotalSeconds);
                EndAnimationFrame = TotalAnimationFrames;
                StartAnimationFrame = 1;
            }
        }

        /// <summary>
        /// These camera checks read false when there is no current camera.
        /// </summary>
        public bool IsStereoCamera => documentViewModel.CurrentCamera != null && documentViewModel.CurrentCamera.StereoMode != CameraStereoTypes.Mono;

        public bool Is360Camera => documentViewModel.CurrentCamera != null && documentViewModel.CurrentCamera.IsSpherical;

        public bool IsOrthoCamera => documentViewModel.CurrentCamera != null && documentViewModel.CurrentCamera.IsOrthographic;

        public bool IsToonCamera => documentViewModel.CurrentCamera != null && documentViewModel.CurrentCamera.EnableToonFilter;

        public bool AdjustFor360
        {
            get => _adjustFor360;
            private set
            {
                _adjustFor360 = value;
                RaiseThisPropertyChanged(nameof(AdjustFor360));
            }
        }

        /// <summary>
        /// The lowercase renderingMethodViewModel_PropertyChanged handler raises these flags on any
        /// change of the method view model.
        /// </summary>
        public bool IsRasterRender => renderingMethodViewModel.RenderingMethodMode == RenderingMethodEnum.Raster;

        public bool IsIRayRender => renderingMethodViewModel.RenderingMethodMode == RenderingMethodEnum.Accurate;

        public bool IsIRTRender => renderingMethodViewModel.RenderingMethodMode == RenderingMethodEnum.Fast;

        public bool IsClusterRender => renderingMethodViewModel.RenderingMethodMode == RenderingMethodEnum.Cluster;

        /// <summary>
        /// True for every rendering method except raster.
        /// </summary>
        public bool SupportsQualityControl => IsIRayRender || IsIRTRender || IsClusterRender;

        public bool IsStellar => RenderDeviceModeViewModel.RenderDeviceMode == RenderDeviceMode.Stellar;

        public int CameraCount
        {
            get => cameraCount;
            // Set by InitializeForRender from the document's camera count.
            // CreateandUpdateRendermodes offers AllCameras only when it is above 1.
            set
            {
                if (cameraCount == value)
                {
                    return;
                }
                cameraCount = value;
                RaiseThisPropertyChanged(nameof(CameraCount));
            }
        }

        public string ConnectedClusterName => userSettings.ConnectedClusterName;
        public bool UseDenoiser
        {
            get => _useDenoiser;
            // Stored on the profile. BuildRenderDefinition enables the denoiser only when
            // CanDenoise also holds.
            set
            {
                if (_useDenoiser == value)
                {
                    return;
                }
                _useDenoiser = value;
                SelectedRenderProfile.RenderDefinition.DenoiserEnabled = value;
                SaveRenderProfiles();
                RaiseThisPropertyChanged(nameof(UseDenoiser));
            }
        }
        public bool CanDenoise
        {
            // With the Stellar engine only the denoiser's initialisation counts. Otherwise the
            // method must not be raster, the GPU must be enabled and the denoiser must be
            // initialised.
            get
            {
                if (userSettings.RenderEngine == RenderEngine.Stellar)
                {
                    return userSettings.DenoiserInitialized;
                }
                return renderingMethodViewModel.RenderingMethodMode != RenderingMethodEnum.Raster && _renderDeviceModeViewModel.IsGpuEnabled && userSettings.DenoiserInitialized;
            }
        }

        /// <summary>
        /// Refreshes everything that depends on the document and timeline before a render dialog is
        /// shown: aspect ratio, output prefix, camera count, 360 state, render modes and the
        /// animation range. Saving is off throughout, so the bulk assignments do not write the
        /// profile list.
        /// </summary>
        public void InitializeForRender()
        {
            // Throws ApplicationException when there is no document or current camera, because the
            // aspect ratio and camera-dependent modes cannot be set up.
            if (documentViewModel == null || documentViewModel.CurrentCamera == null)
                throw new ApplicationException("Couldn't determine current camera");
            enableSaving = false;
            aspectRatio = documentViewModel.CurrentCamera.AspectRatio;
            maximumResolution = productSettings.RenderingSettings.MaximumRenderSize;
            var context = mainWindowController.FindVisibleViewportViewContext();
            RaisePropertyChanged(nameof(CurrentCaptureMode));
            // The project name has invalid characters removed and is trimmed to fit the output
            // folder's path budget before it becomes the requested prefix. The
            // OutputFilenamePrefix getter later replaces it with a free name.
            OutputFilenamePrefix = CleanUpOutputFilename(documentViewModel.GetRealProjectName(), OutputFolder);
            CameraCount = documentViewModel.Cameras.Count;
            // Reapplies the camera's aspect ratio to the current height, so width and pixels
            // follow the camera.
            UpdateSizeFromAspectRatio();
            CheckAdjustFor360();
            CreateandUpdateRendermodes();
            isForQueuedRender = false;
            // The maximum is at least one frame long at the current rate. For example, an empty
            // timeline at 30 fps gives 1/30 s. The rate from user settings is applied only on the
            // next line.
            MaxEndAnimationTime = TimeSpan.FromSeconds(Math.Max(animationPlaybackManager.OverallMaxTime, 1 / animationFramesPerSecond));
            animationFramesPerSecond = (float)userSettings.AnimationFramesPerSecond;

            if (animationPlaybackManager.EnableWorkspaceTime)
            {
                // Use the minimum time and maximum time in the timeline of the workspace
                startAnimationTime = TimeSpan.FromSeconds(animationPlaybackManager.WorkspaceMinTime);
                endAnimationTime = TimeSpan.FromSeconds(Math.Max(animationPlaybackManager.WorkspaceMaxTime, 1 / animationFramesPerSecond));

                startAnimationFrame = (int)(animationPlaybackManager.WorkspaceMinTime * userSettings.AnimationFramesPerSecond) + 1;
                endAnimationFrame = (int)(animationPlaybackManager.WorkspaceMaxTime * userSettings.AnimationFramesPerSecond);

            }
            else
            {
                startAnimationTime = TimeSpan.FromSeconds(animationPlaybackManager.OverallMinTime);
                endAnimationTime = maxEndAnimationTime;

                startAnimationFrame = (int)(animationPlaybackManager.OverallMinTime * userSettings.AnimationFramesPerSecond) + 1;
                // The end frame is kept at least 1 even for an empty timeline.
                endAnimationFrame = (int)Math.Max(animationPlaybackManager.OverallMaxTime * userSettings.AnimationFramesPerSecond, 1);
            }
            // The total is taken as the end frame, so a range starting at frame 1 covers the whole
            // total.
            totalAnimationFrames = EndAnimationFrame;

            // The backing fields were written directly above, so the bindings are told about every
            // affected property here.
            RaisePropertyChanged(nameof(AnimationFramesPerSecond));
            RaisePropertyChanged(nameof(StartAnimationTime));
            RaisePropertyChanged(nameof(EndAnimationTime));
            RaisePropertyChanged(nameof(StartAnimationFrame));
            RaisePropertyChanged(nameof(EndAnimationFrame));
            RaisePropertyChanged(nameof(TotalAnimationFrames));
            RaisePropertyChanged(nameof(QueueHost));
            RaisePropertyChanged(nameof(OutputFolder));
            UpdatePropertiesForCurrentCaptureMode();
            RaisePropertyChanged(nameof(OutputFormat));
            RaisePropertyChanged(nameof(IsForQueuedRender));
            enableSaving = true;
        }

        public bool SaveSettingsOnly
        {
            // One-shot flag: reading it returns the stored value and clears it, so a second read
            // gives false.
            get
            {
                var result = saveSettingsOnly;
                saveSettingsOnly = false;
                return result;
            }
            set => saveSettingsOnly = value;
        }

        /// <summary>
        /// Builds the definition submitted for rendering from the selected profile and the dialog's
        /// current values. It then attaches the command for the capture mode, or for the render
        /// sub-mode when the capture mode is Render. A profile must be selected.
        /// </summary>
        public RenderDefinition BuildRenderDefinition(string projectName, string inputFile, bool emptyOutputPath)
        {
            var outputExtension = OutputFormat.GetExtension();
            var renderPassesOptions = GetCurrentRenderPassesOptions();

            if (projectName == null)
            {
                // A missing project name becomes "New Project". A name or prefix that becomes
                // empty after cleaning becomes "InvalidName".
                projectName = "New Project";
            }
            var projectNameClean = CleanUpName(projectName);
            var outputPrefixClean = CleanUpName(SelectedRenderProfile.RenderDefinition.OutputPrefix.Trim());

            if (string.IsNullOrEmpty(projectNameClean))
            {
                projectNameClean = "InvalidName";
            }
            if (string.IsNullOrEmpty(outputPrefixClean))
            {
                outputPrefixClean = "InvalidName";
            }
            // An update interval below 1 is replaced with 5. This writes to the profile and saves
            // as well.
            if(UpdateInterval < 1)
            {
                UpdateInterval = 5;
            }
            // Resolution goes through the Int2 overload below, which makes odd dimensions even for
            // encoded animations. Alpha is kept only if the format supports it, and the denoiser
            // only if CanDenoise holds. Passes are enabled whenever the mask is not None.
            var renderDefinition = new RenderDefinition
            {
                ProjectName = projectNameClean,
                Filename = inputFile,
                OutputPath = emptyOutputPath ? string.Empty : SelectedRenderProfile.RenderDefinition.OutputPath,
                OutputPrefix = outputPrefixClean,
                OutputExtension = outputExtension,
                Resolution = FixAnimationResolution(new Int2(PixelWidth, PixelHeight)),
                RefineUntil = RefineUntil,
                FrameCount = FrameCount,
                RenderTime = TimeSpan.FromMilliseconds(RenderMilliSeconds),
                RenderEngine = RenderDeviceModeViewModel.RenderEngine,
                AnimationTime = animationPlaybackManager.CurrentTime,
                ShowAlpha = supportsAlpha && SelectedRenderProfile.RenderDefinition.ShowAlpha,
                EnableRenderPasses = renderPassesOptions != RenderLayers.None,
                RenderPassesOptions = renderPassesOptions,
                RendererSelection = renderingMethodViewModel.RenderingMethodMode,
                IrtInteractiveMode = userSettings.IRTInteractiveMode,
                UpdateInterval = UpdateInterval,

                PrintDPI = Resolution,
                DenoiserEnabled = CanDenoise && SelectedRenderProfile.RenderDefinition.DenoiserEnabled,
                AllCameras = CurrentRenderMode == CaptureMode.AllCameras,
                AllConfigurations = CurrentRenderMode == CaptureMode.AllConfigurations,
                TilingStrategy = userSettings.TilingStrategy
            };
            if (IsClusterRender)
            {
                // Builds the cluster head text from the address. The username is appended after a
                // space when set, and the password after another space only when a username was
                // added.
                string clusterHeadInfo = userSettings.ClusterAddress ?? "";
                if (!string.IsNullOrEmpty(userSettings.ClusterUsername))
                {
                    clusterHeadInfo += " " + userSettings.ClusterUsername;

                    if (!string.IsNullOrEmpty(userSettings.ClusterPassword))
                    {
                        clusterHeadInfo += " " + userSettings.ClusterPassword;
                    }
                }
                renderDefinition.ClusterHeadNode = clusterHeadInfo;
                renderDefinition.MaxClusterNodesToReserve = userSettings.MaxClusterNodesToReserve;
            }
            // Snapshot and Undefined fall through to a single-frame command.
            switch (CurrentCaptureMode)
            {
                case CaptureMode.Render:
                    switch (CurrentRenderMode)
                    {
                        case CaptureMode.AllCameras:
                            renderDefinition.Command = new AllCamerasRenderDefinitionCommand();
                            break;
                        case CaptureMode.Panoramic:
                            renderDefinition.Command = new PanoramicRenderDefinitionCommand();
                            // Panoramic output is made square from the width. For example, 4096 ×
                            // 2048 becomes 4096 × 4096.
                            renderDefinition.Resolution = new Int2(renderDefinition.Resolution.X,
                                                                   renderDefinition.Resolution.X);
                            break;
                        case CaptureMode.PanoTurntable:
                            {
                                // The VR turntable settings come from user settings, not from the
                                // profile.
                                var vrcommand = new PanoTurntableRenderDefinitionCommand
                                {
                                    StartAngle = VrStartAngle,
                                    EndAngle = VrEndAngle,
                                    NumOrbits = VrNumOrbits,
                                    NumOrbitalImages = VrNumOrbitImages
                                };
                                renderDefinition.Command = vrcommand;
                            }
                            break;

                        case CaptureMode.AllConfigurations:
                            renderDefinition.Command = new AllConfigurationsRenderDefinitionCommand();
                            break;
                        default:
                            renderDefinition.Command = new SingleFrameRenderDefinitionCommand();
                            break;
                    }
                    break;

                case CaptureMode.Animation:
                    {
                        // Animation frames are passed as the 1-based values shown, unlike
                        // turntable and sun study, which subtract one. The total is inclusive:
                        // frames 1 to 150 give 150.
                        var startFrame = StartAnimationFrame;
                        var endFrame = EndAnimationFrame;
                        var command = new AnimationRenderDefinitionCommand
                        {
                            StartFrame = startFrame,
                            EndFrame = endFrame,
                            TotalFrames = endFrame - startFrame + 1,
                            OutputFPS = animationFramesPerSecond,
                            DoMovieEncoding = DoMovieEncoding,
                            AnimationExtension = selectedAnimationExtension
                        };
                        renderDefinition.Command = command;
                        break;
                    }

                case CaptureMode.Turntable:
                    {
                        float startRad, endRad;
                        // Degrees become radians. Counter-clockwise swaps the ends, so 0 to 360
                        // gives a start of 2π and an end of 0.
                        if (IsCounterClockwise)
                        {
                            startRad = endTurntableAngle * (float)Math.PI / 180.0f;
                            endRad = startTurntableAngle * (float)Math.PI / 180.0f;
                        }
                        else
                        {
                            startRad = startTurntableAngle * (float)Math.PI / 180.0f;
                            endRad = endTurntableAngle * (float)Math.PI / 180.0f;
                        }
                        // Frames become 0-based: 1 to 150 become 0 to 149, with the start never
                        // below 0.
                        var command = new TurntableRenderDefinitionCommand
                        {
                            StartFrame = Math.Max(0, startTurntableFrame - 1),
                            EndFrame = endTurntableFrame - 1,
                            TotalFrames = totalTurntableFrames,
                            StartAngle = startRad,
                            EndAngle = endRad,
                            OutputFPS = turntableFramesPerSecond,
                            DoMovieEncoding = DoMovieEncoding,
                            AnimationExtension = selectedAnimationExtension,
                            CameraStereoType = documentViewModel.CurrentCamera.StereoMode
                        };
                        renderDefinition.Command = command;
                        break;
                    }
                case CaptureMode.SunStudy:
                    {
                        // Times become fractional hours: 04:30 becomes 4.5 and 20:00 becomes 20.
                        var command = new SkyStudyRenderDefinitionCommand
                        {
                            StartFrame = Math.Max(0, startSunStudyFrame - 1),
                            EndFrame = endSunStudyFrame - 1,
                            TotalFrames = totalSunStudyFrames,
                            StartHour = (float)(SunStudyStartTime.TotalHours),
                            EndHour = (float)(SunStudyEndTime.TotalHours),
                            OutputFPS = sunStudyFramesPerSecond,
                            DoMovieEncoding = DoMovieEncoding,
                            AnimationExtension = selectedAnimationExtension,
                            CameraStereoType = documentViewModel.CurrentCamera.StereoMode
                        };
                        renderDefinition.Command = command;
                        break;
                    }
                default:
                    renderDefinition.Command = new SingleFrameRenderDefinitionCommand();
                    break;
            }
            return renderDefinition;
        }

        /// <summary>
        /// Defaults for a newly added profile: a 1920 × 1080 single frame as JPG at 96 dpi, saved
        /// to the user's images folder, with 300000 ms (5 minutes) of render time and the user's
        /// accurate sample count as frame count.
        /// </summary>
        private RenderDefinition BuildNewRenderDefinition()
        {
            return new RenderDefinition
            {
                Resolution = new Int2(1920, 1080),
                PrintDPI = 96,
                EnableRenderPasses = false,
                RenderPassesOptions = RenderLayers.None,
                RenderEngine = RenderEngine.Stellar,
                EnableStellar = false,
                RendererSelection = RenderingMethodEnum.Accurate,

                EnableFinalThumbnail = false,
                ThumbnailResolution = new Int2(128, 72),
                AnimationTime = 0,

                Filename = string.Empty,
                ProjectName = string.Empty,
                DeleteFileWhenComplete = false,
                OutputPath = userSettings.ImagesFolder,
                OutputPrefix = "Untitled Project",
                OutputExtension = ".jpg",
                ShowAlpha = false,
                Command = new SingleFrameRenderDefinitionCommand(),


                RenderTimeInMilli = 300000,
                FrameCount = userSettings.AccurateRenderingSampleCount,

                MaxClusterNodesToReserve = 1,
                RefineUntil = RefineUntils.TimeLimit,
                UpdateInterval = 10f,
                IrtInteractiveMode = userSettings.IRTInteractiveMode,
                RenderLocation = RenderLocation.Local,
                FrameComplexityEstimate = 0,

                
                DenoiserEnabled = false
            };
        }
        /// <summary>
        /// Pushes a profile's stored values through the public setters and then refreshes the
        /// dependent state. Callers select the profile first, so the setters' write-backs land on
        /// the same profile. Null is ignored.
        /// </summary>
        public void LoadRenderProfile(RenderProfile renderProfile)
        {
            if(renderProfile == null)
            {
                return;
            }
            // The outgoing state is saved before saving is switched off, so pending edits are not
            // lost. Saving is switched back on at the end regardless of its earlier state.
            SaveRenderProfiles();
            enableSaving = false;
            var renderDefinition = renderProfile.RenderDefinition;
            // The render sub-mode is set before the capture mode, because the capture-mode update
            // reads both when it decides on panoramic format limits.
            CurrentRenderMode = renderProfile.RenderMode;
            if (renderProfile.CaptureMode != null)
            {
                CurrentCaptureMode = (CaptureMode)renderProfile.CaptureMode;
            }
            OutputFilenamePrefix = renderProfile.RenderDefinition.OutputPrefix;
            OutputFolder = renderProfile.RenderDefinition.OutputPath;
            OutputFormat = renderDefinition.OutputExtension.GetOutputFormat();
            RenderingMethodViewModel.RenderingMethodMode = renderDefinition.RendererSelection;
            // renderTime mirrors the same value as RenderMilliSeconds, as a TimeSpan.
            renderTime.TimeSpan = TimeSpan.FromMilliseconds(renderDefinition.RenderTimeInMilli);
            RenderMilliSeconds = renderDefinition.RenderTimeInMilli;
            RenderingMethodViewModel.PropertyChanged += RenderingMethodViewModel_PropertyChanged;
            RefineUntil = renderDefinition.RefineUntil;
            FrameCount = renderDefinition.FrameCount;
            // This relies on the OutputFormat assignment above having updated supportsAlpha for
            // this profile's format.
            OutputAlpha = supportsAlpha && renderDefinition.ShowAlpha;
            UseDenoiser = renderDefinition.DenoiserEnabled;
            UpdateInterval = renderDefinition.UpdateInterval;
            

          
            // Rebuilds the pass list and ticks each visible option whose bits are all in the
            // stored mask. For example, a mask of Beauty|Depth ticks exactly Beauty and Depth.
            // Options hidden for the current method stay unticked.
            renderDefinition.EnableRenderPasses = renderDefinition.RenderPassesOptions != RenderLayers.None;
            _outputRenderPassesOptions = new List<RenderPassesOptionsViewModel>(GetInitialRenderPassesOptions());
            foreach (var item in OutputRenderPassesOptions)
            {
                if (renderDefinition.EnableRenderPasses)
                {
                    item.IsSelected = (item.Value & renderDefinition.RenderPassesOptions) == item.Value;
                }
                else
                {
                    item.IsSelected = false;
                }
            }
            
            // Restores the settings stored in the profile's command, depending on the command's
            // type. Other command types leave these values as they are.
            if(renderDefinition.Command is AnimationRenderDefinitionCommand)
            {
                AnimationRenderDefinitionCommand renderDefCommand = (AnimationRenderDefinitionCommand)renderDefinition.Command;
                AnimationFramesPerSecond = renderDefCommand.OutputFPS;
                DoMovieEncoding = renderDefCommand.DoMovieEncoding;
                SelectedAnimationExtension = renderDefCommand.AnimationExtension;
            }
            else if(renderDefinition.Command is TurntableRenderDefinitionCommand)
            {
                TurntableRenderDefinitionCommand renderDefCommand = (TurntableRenderDefinitionCommand)renderDefinition.Command;
                // Stored frames are 0-based; the dialog shows them 1-based.
                StartTurntableFrame = renderDefCommand.StartFrame + 1;
                EndTurntableFrame = renderDefCommand.EndFrame + 1;
                TotalTurntableFrames = renderDefCommand.TotalFrames;
                // Radians back to degrees: π becomes 180.
                float convertedStartAngle = (renderDefCommand.StartAngle) / ((float)Math.PI) * 180;
                float convertedEndAngle = (renderDefCommand.EndAngle) / ((float)Math.PI) * 180;
                StartTurntableAngle = convertedStartAngle;
                EndTurntableAngle = convertedEndAngle;
                TurntableFramesPerSecond = renderDefCommand.OutputFPS;
                DoMovieEncoding = renderDefCommand.DoMovieEncoding;
                SelectedAnimationExtension = renderDefCommand.AnimationExtension;
            }
            else if(renderDefinition.Command is SkyStudyRenderDefinitionCommand)
            {
                SkyStudyRenderDefinitionCommand renderDefCommand = (SkyStudyRenderDefinitionCommand)renderDefinition.Command;
                StartSunStudyFrame = renderDefCommand.StartFrame + 1;
                EndSunStudyFrame = renderDefCommand.EndFrame + 1;
                TotalSunStudyFrames = renderDefCommand.TotalFrames;
                var sunStudyStart = TimeSpan.FromHours(renderDefCommand.StartHour);
                var sunStudyEnd = TimeSpan.FromHours(renderDefCommand.EndHour);
                // Each sun study setter rejects a value that breaks start < end, so the order
                // matters. For example, from 04:00–20:00 to 21:00–23:00: setting the start first
                // would be refused (21:00 ≥ 20:00), so the end is set to 23:00 first.
                if (sunStudyStart >= SunStudyEndTime)
                {
                    SunStudyEndTime = sunStudyEnd;
                    SunStudyStartTime = sunStudyStart;
                }
                else
                {
                    SunStudyStartTime = sunStudyStart;
                    SunStudyEndTime = sunStudyEnd;
                }
                SunStudyFramesPerSecond = renderDefCommand.OutputFPS;
                DoMovieEncoding = renderDefCommand.DoMovieEncoding;
                SelectedAnimationExtension = renderDefCommand.AnimationExtension;
            }
            // Re-applies the capture mode from CaptureModeVal after the command-specific setters,
            // then refreshes tabs and render modes.
            CurrentCaptureMode = renderProfile.CaptureModeVal;
            UpdateTabs();
            CreateandUpdateRendermodes();
            // Pixels and DPI are written to the fields directly, so the setters do not save or
            // recompute from a stale size.
            _pixelWidth = renderDefinition.Resolution.X;
            _pixelHeight = renderDefinition.Resolution.Y;
            _resolution = renderDefinition.PrintDPI;

            // Rebuilds the size in the current unit, then reapplies the camera aspect ratio to the
            // height. For example, a 1920 × 1080 profile with a 2.0 camera in pixel mode becomes
            // 2160 × 1080.
            CalculateDimensionsFromPixels(PixelWidth, PixelHeight, SizeUnit, out _sizeWidth, out _sizeHeight);
            UpdateSizeFromAspectRatio();
            CheckAdjustFor360();

            RaisePropertyChanged(nameof(PixelWidth));
            RaisePropertyChanged(nameof(PixelHeight));
            RaisePropertyChanged(nameof(Resolution));
            RaisePropertyChanged(nameof(SizeWidth));
            RaisePropertyChanged(nameof(SizeHeight));
            RaisePropertyChanged(nameof(ResultTooltipString));
            // Stores the pixel pair, which the aspect step may have changed, back on the profile.
            if (SelectedRenderProfile != null)
            {
                SelectedRenderProfile.RenderDefinition.Resolution = new Int2(PixelWidth, PixelHeight);
            }
            // Subscribes the freshly built options so later ticks write the mask back.
            foreach (var item in _outputRenderPassesOptions)
            {
                item.PropertyChanged += outputRenderPassesOptionsPropertyChanged;
            }

            if (renderProfile.Locked)
            {
                IsLocked = true;
            }
            enableSaving = true;
        }

        /// <summary>
        /// Only a change of the rendering method is written to the profile and saved. The visible
        /// passes and the queue option depend on the method, so both are refreshed.
        /// </summary>
        void RenderingMethodViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(renderingMethodViewModel.RenderingMethodMode))
            {
                SelectedRenderProfile.RenderDefinition.RendererSelection = RenderingMethodViewModel.RenderingMethodMode;
                SaveRenderProfiles();
                RaisePropertyChanged(nameof(OutputRenderPassesOptions));
                RaisePropertyChanged(nameof(CanShowSendToQueue));
            }
        }
        void RenderPassesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (OutputRenderPassesOptions.Any(r => r.IsSelected))
            {
                DoMovieEncoding = false;
            }
            else
            {
                DoMovieEncoding = true;
            }
        }

        /// <summary>
        /// Trims the name and removes invalid file-name characters plus '~'. For example, "
        /// My~Project " becomes "MyProject".
        /// </summary>
        private string CleanUpName(string name)
        {
            return new string(name.Trim().Where(c => !_invalidCharacters.Contains(c)).ToArray());
        }

        /// <summary>
        /// Keeps the name within half of what remains of the 260-character path budget after the
        /// folder and a 50-character reserve. For example, a 40-character folder allows (260 − 40 −
        /// 50) / 2 = 85 characters. Folders over 208 characters leave less than 1, and then the
        /// name is returned untrimmed.
        /// </summary>
        private static string TrimOutputFilename(string outputFilename, string outputFolder)
        {
            int max = (MaxPath - outputFolder.Length - PathBuffer) / 2;
            if (max < 1)
            {
                return outputFilename;
            }
            if (outputFilename.Length <= max)
            {
                return outputFilename;
            }
            return outputFilename.Substring(0, max);
        }
        private string CleanUpOutputFilename(string outputFilename, string outputFolder)
        {

            return TrimOutputFilename(CleanUpName(outputFilename), outputFolder);
        }

        /// <summary>
        /// Picks the format list and related limits for the capture and render modes. Animated
        /// modes get JPG and PNG, plus EXR with HDR support. Other modes get every browsable format
        /// and lose movie encoding. Panoramic sub-modes then narrow the list to JPG only.
        /// </summary>
        private void UpdatePropertiesForCurrentCaptureMode()
        {
            if (SupportsAnimation(CurrentCaptureMode))
            {
                if (FeatureSettings.SupportsHdrOutput)
                {
                    imageOutputFormats = new[]
                {
                    ImageOutputFormats.JPG,
                    ImageOutputFormats.PNG,
                    ImageOutputFormats.EXR
                };
                }
                else
                {
                    imageOutputFormats = new[]
                {
                    ImageOutputFormats.JPG,
                    ImageOutputFormats.PNG
                };
                }






                RaisePropertyChanged(nameof(AllImageOutputFormats));

                // A format missing from the narrowed list is replaced by the first entry, JPG.
                if (!imageOutputFormats.Contains(outputFormat))
                {
                    OutputFormat = imageOutputFormats.First();
                }

                if (DoMovieEncoding)
                {
                    // Movie encoding and render passes exclude each other, so any selected visible
                    // pass is cleared.
                    foreach (var item in OutputRenderPassesOptions)
                    {
                        item.IsSelected = false;
                    }

                }
            }
            else
            {
                DoMovieEncoding = false;
                imageOutputFormats = allImageOutputFormats;
                RaisePropertyChanged(nameof(AllImageOutputFormats));
            }

            AsTurntableRender = CurrentCaptureMode == CaptureMode.Turntable;

            // Panoramic and VR turntable output is limited to JPG with no passes, but only while
            // the capture mode is Render or the same mode.
            if(CurrentRenderMode == CaptureMode.Panoramic || CurrentRenderMode == CaptureMode.PanoTurntable)
            {
                if (CurrentCaptureMode == CaptureMode.Render || CurrentCaptureMode == CurrentRenderMode)
                {
                    foreach (var item in OutputRenderPassesOptions)
                    {
                        item.IsSelected = false;
                    }
                    imageOutputFormats = new[] { ImageOutputFormats.JPG };
                    OutputFormat = imageOutputFormats.First();
                    SaveRenderProfiles();
                    RaisePropertyChanged(nameof(AllImageOutputFormats));
                }               
            }
        }

        /// <summary>
        /// Builds the lists the dialog offers: the browsable image formats (HDR ones only when the
        /// edition writes HDR), the capture modes the edition supports, the render passes and the
        /// render modes.
        /// </summary>
        private void Initialize()
        {
            allImageOutputFormats = Enum.GetValues(typeof(ImageOutputFormats)).Cast<ImageOutputFormats>()
                .Where(format => format.IsBrowsable() && (FeatureSettings.SupportsHdrOutput || !format.IsHDR())).ToList();
            // The LDR list leaves out HDR formats.
            ldrImageOutputFormats = allImageOutputFormats.Where(format => !format.IsHDR()).ToList();
            imageOutputFormats = allImageOutputFormats;

            // Snapshot and Render are always offered. Each other mode depends on its feature flag.
            var modes = new List<CaptureMode> { CaptureMode.Snapshot, CaptureMode.Render };
            if (FeatureSettings.SupportsAnimation)
            {
                modes.Add(CaptureMode.Animation);
            }
            if (FeatureSettings.SupportsTurntables)
            {
                modes.Add(CaptureMode.Turntable);
            }
            if (FeatureSettings.SupportsSkyFeatures)
            {
                modes.Add(CaptureMode.SunStudy);
            }
            captureModes = modes;
            supportedCaptureModesCount = modes.Count;

            _outputRenderPassesOptions = new List<RenderPassesOptionsViewModel>(GetInitialRenderPassesOptions());
            CreateandUpdateRendermodes();
        }

        /// <summary>
        /// The modes of a still render: one frame, every camera when there is more than one,
        /// every configuration and the panoramic outputs when the edition supports them.
        /// </summary>
        private void CreateandUpdateRendermodes()
        {
            // On construction CameraCount is still 0, so AllCameras appears only after
            // InitializeForRender has counted the cameras.
            var modes = new List<CaptureMode> { CaptureMode.Render };
            if (CameraCount > 1)
            {
                modes.Add(CaptureMode.AllCameras);
            }
            if (FeatureSettings.SupportsConfigurations)
            {
                modes.Add(CaptureMode.AllConfigurations);
            }
            if (FeatureSettings.SupportsPanoramic)
            {
                modes.Add(CaptureMode.Panoramic);
                modes.Add(CaptureMode.PanoTurntable);
            }
            _multiRenderOutputModes = modes;
            ShowMultiRenderOutputModes = modes.Count > 1;
            RaisePropertyChanged(nameof(MultiRenderOutputModes));
            RaisePropertyChanged(nameof(ShowMultiRenderOutputModes));
        }

        /// <summary>
        /// A locked profile enables only the tab of its own capture mode, and an unlocked one
        /// enables all five. The capture-mode properties are refreshed in both cases, even with no
        /// profile selected.
        /// </summary>
        private void UpdateTabs()
        {
            if (SelectedRenderProfile != null)
            {
                if (IsLocked)
                {
                    IsAnimationEnabled = false;
                    IsRenderEnabled = false;
                    IsSnapshotEnabled = false;
                    IsTurntableEnabled = false;
                    IsSunStudyEnabled = false;
                    switch (CurrentCaptureMode)
                    {
                        case CaptureMode.Animation:
                            IsAnimationEnabled = true;
                            break;
                        case CaptureMode.Render:
                            IsRenderEnabled = true;
                            break;
                        case CaptureMode.Snapshot:
                            IsSnapshotEnabled = true;
                            break;
                        case CaptureMode.Turntable:
                            IsTurntableEnabled = true;
                            break;
                        case CaptureMode.SunStudy:
                            IsSunStudyEnabled = true;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    IsAnimationEnabled = true;
                    IsRenderEnabled = true;
                    IsSnapshotEnabled = true;
                    IsTurntableEnabled = true;
                    IsSunStudyEnabled = true;
                }

            }

            UpdatePropertiesForCurrentCaptureMode();
        }
        /// <summary>
        /// Keeps dependent state in line with user-setting changes. The frame rate is copied into
        /// the field without rescaling the animation range. Any property ending in "GpuDevices" may
        /// reload the device configuration.
        /// </summary>
        private void UserSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(userSettings.AnimationFramesPerSecond))
            {
                animationFramesPerSecond = (float)userSettings.AnimationFramesPerSecond;
                RaisePropertyChanged(nameof(AnimationFramesPerSecond));
            }
            else if (e.PropertyName == nameof(userSettings.UseForOffline))
            {
                if (_renderDeviceModeViewModel != null)
                {
                    _renderDeviceModeViewModel.UseforOffline = userSettings.UseForOffline;
                }
            }
            else if (e.PropertyName?.EndsWith("GpuDevices") == true)
            {
                CheckUpdateGpuDevicesFromUserSettings();
            }
            else if(e.PropertyName == nameof(userSettings.RenderEngine))
            {
                _renderDeviceModeViewModel.RenderEngine = userSettings.RenderEngine;
            }
            // Runs after every user-settings change, whichever property changed.
            renderingMethodViewModel.AllowClusterRenderingMode = !string.IsNullOrEmpty(userSettings.ClusterAddress);
        }

        /// <summary>
        /// Raised for any property change of the method view model, so the method flags and denoise
        /// state stay current.
        /// </summary>
        void renderingMethodViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsRasterRender));
            RaisePropertyChanged(nameof(IsIRayRender));
            RaisePropertyChanged(nameof(IsIRTRender));
            RaisePropertyChanged(nameof(IsClusterRender));
            RaisePropertyChanged(nameof(SupportsQualityControl));
            RaisePropertyChanged(nameof(CanDenoise));
        }

        /// <summary>
        /// A device change can add or remove support for fast mode, and it affects denoising.
        /// </summary>
        void RenderDeviceModeViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            renderingMethodViewModel.AllowIrtRenderingMode = GetFastModeAvailability();
            RaisePropertyChanged(nameof(IsStellar)); RaisePropertyChanged(nameof(CanDenoise));
        }


        public bool NeverShowAdjust360Warning
        {
            // Persisted to user settings immediately on each write.
            get => userSettings.NeverShowAdjust360Warning;
            set
            {
                userSettings.NeverShowAdjust360Warning = value;
                userSettings.Save();
                this.RaiseThisPropertyChanged(nameof(NeverShowAdjust360Warning));
            }
        }

        public ICommand AdjustFor360Command => _adjustFor360Command ?? (_adjustFor360Command = new RelayCommand(AdjustFor360CommandHandler));

        /// <summary>
        /// Expects a bool. Anything else does nothing, and false simply clears the flag. True shows
        /// an informational notice unless the user opted out, stores the notice's don't-show-again
        /// answer, then applies the 360 settings.
        /// </summary>
        private void AdjustFor360CommandHandler(object parameter)
        {
            if (!(parameter is bool adjust))
            {
                return;
            }

            if (!adjust)
            {
                AdjustFor360 = false;
                return;
            }

            if (!NeverShowAdjust360Warning)
            {
                var results = notifications.Show(RenderingOptionsResource.RS_Adjust_for_360_Ask,
                               NotificationButtons.OK,
                               NotificationTypes.GenericInformation,
                               new NotificationOptions(true));
                NeverShowAdjust360Warning = results.DontShowAgain;
            }

            AdjustFor360 = true;

            MakeAdjustmentsFor360();
        }

        /// <summary>
        /// Chooses the preset whose pixel count is nearest the given size, keeping the first preset
        /// on ties. For example, 1920 × 1080 (2,073,600) is nearest 4096 × 2048 (8,388,608), so
        /// Res4096X2048.
        /// </summary>
        private ResolutionPresetsFor360 FindClosestResolutionPreset(Int2 size)
        {
            var closestPreset = ResolutionPresetsFor360.Res4096X2048;
            var numPixels = GetNumPixels(size);
            var numPixelDiff = int.MaxValue;

            foreach (var preset in _adjustFor360ResolutionPresets)
            {
                var diff = Math.Abs(GetNumPixels(preset.Value) - numPixels);
                if (diff < numPixelDiff)
                {
                    numPixelDiff = diff;
                    closestPreset = preset.Key;
                }
            }

            return closestPreset;
        }

        private static int GetNumPixels(Int2 size)
        {
            // The products fit in an int; the largest preset, 8192 × 4096, is 33,554,432.
            return size.x * size.y;
        }

        /// <summary>
        /// The preset is chosen from the size before the aspect change. The aspect ratio is set
        /// first, so the preset's width and height conversion in ResolutionPresetFor360 already
        /// uses 2:1.
        /// </summary>
        private void MakeAdjustmentsFor360()
        {
            var size = new Int2(PixelWidth, PixelHeight);
            AspectRatio = _adjustFor360AspectRatio;
            ResolutionPresetFor360 = FindClosestResolutionPreset(size);
            SelectedAnimationExtension = _adjustFor360AnimationOutput;
            OutputFormat = _adjustFor360OutputFormat;
        }

        /// <summary>
        /// All four must match: aspect within EPSILON of 2.0, pixels equal to a preset, MP4 movies
        /// and JPG stills.
        /// </summary>
        private bool IsAdjustedFor360()
        {
            var match = true;

            if (Math.Abs(AspectRatio - _adjustFor360AspectRatio) >= EPSILON)
            {
                match = false;
            }
            else if (!_adjustFor360ResolutionPresets.ContainsValue(new Int2(PixelWidth, PixelHeight)))
            {
                match = false;
            }
            else if (SelectedAnimationExtension != _adjustFor360AnimationOutput)
            {
                match = false;
            }
            else if (OutputFormat != _adjustFor360OutputFormat)
            {
                match = false;
            }

            return match;
        }

        [Obfuscation(Exclude = true)]
        [TypeConverter(typeof(EnumLocalizedConverter))]
        public enum ResolutionPresetsFor360
        {
            [Description("EnumResources.EnumResource.ResolutionPresetsFor360_4096")]
            Res4096X2048,
            [Description("EnumResources.EnumResource.ResolutionPresetsFor360_5120")]
            Res5120X2560,
            [Description("EnumResources.EnumResource.ResolutionPresetsFor360_7168")]
            Res7168X3584,
            [Description("EnumResources.EnumResource.ResolutionPresetsFor360_8192")]
            Res8192X4096,
        }

        public IEnumerable<ResolutionPresetsFor360> ResolutionPresetFor360Enumerable => _adjustFor360ResolutionPresets.Keys;

        public ResolutionPresetsFor360 ResolutionPresetFor360
        {
            // Reads the first preset unless a 360 camera is adjusted. When the pixels match no
            // preset, the default key (Res4096X2048, the zero value) is returned.
            get
            {
                if (!Is360Camera || !AdjustFor360)
                {
                    return _adjustFor360ResolutionPresets.First().Key;
                }
                var size = new Int2(PixelWidth, PixelHeight);
                return _adjustFor360ResolutionPresets.FirstOrDefault(x => x.Value == size).Key;
            }
            set
            {
                // Converts the preset's pixels into the current unit and applies width then
                // height. The height setter rederives width from the aspect ratio, so the result
                // equals the preset only at 2:1.
                var preset = value;
                var resolutionPxToSet = _adjustFor360ResolutionPresets[preset];

                CalculateDimensionsFromPixels(resolutionPxToSet.x, resolutionPxToSet.y, SizeUnit, out var width, out var height);
                SizeWidth = width;
                SizeHeight = height;

                RaiseThisPropertyChanged(nameof(ResolutionPresetFor360));
            }
        }

        /// <summary>
        /// Only acts when the adjustment is on. It switches off if the camera is no longer
        /// spherical or the settings drifted; otherwise it snaps the pixels to the closest preset.
        /// </summary>
        private void CheckAdjustFor360()
        {
            if (!AdjustFor360)
                return;

            if (!Is360Camera || !IsAdjustedFor360())
            {
                AdjustFor360 = false;
            }
            else
            {
                ResolutionPresetFor360 = FindClosestResolutionPreset(new Int2(PixelWidth, PixelHeight));
            }
        }

        /// <summary>
        /// Turntable, sun study and animation are the modes that produce frame sequences and can be
        /// encoded to a movie.
        /// </summary>
        private static bool SupportsAnimation(CaptureMode mode)
        {
            return mode == CaptureMode.Turntable || mode == CaptureMode.SunStudy || mode == CaptureMode.Animation;
        }
        private Int2 FixAnimationResolution(Int2 resolution)
        {
            // Returns a copy. Odd dimensions are rounded up only when movie encoding is on in an
            // animated mode. For example, 1921 × 1081 becomes 1922 × 1082.
            var newResolution = new Int2(resolution.X, resolution.Y);
            if (DoMovieEncoding && SupportsAnimation(CurrentCaptureMode))
            {
                if (resolution.X % 2 != 0)
                    newResolution.X += 1;
                if (resolution.Y % 2 != 0)
                    newResolution.Y += 1;
            }

            return newResolution;
        }

        private static RenderPassesOptionsViewModel NewRenderPassesOptionsViewModel(RenderLayers pass, IEnumerable<RenderingMethodEnum> methods)
        {
            // Each option carries its localized name, its flag value and the rendering methods it
            // is shown for. It starts unticked.
            return new RenderPassesOptionsViewModel
            {
                Name = new EnumLocalizedValueConverter().Convert(pass),
                Value = pass,
                Methods = methods,
                IsSelected = false

            };
        }
        private IEnumerable<RenderPassesOptionsViewModel> GetInitialRenderPassesOptions()
        {
            var options = new List<RenderPassesOptionsViewModel>
            {
            NewRenderPassesOptionsViewModel(RenderLayers.Beauty, All),
            NewRenderPassesOptionsViewModel(RenderLayers.Alpha, AllIray),
            NewRenderPassesOptionsViewModel(RenderLayers.Shadow, All),
            NewRenderPassesOptionsViewModel(RenderLayers.Diffuse, AllIray),
            NewRenderPassesOptionsViewModel(RenderLayers.Uvw, AllIray),
            NewRenderPassesOptionsViewModel(RenderLayers.Specular, All),
            NewRenderPassesOptionsViewModel(RenderLayers.Glossy, AllIray),
            NewRenderPassesOptionsViewModel(RenderLayers.Depth, All),
            NewRenderPassesOptionsViewModel(RenderLayers.AmbientOcclusion, All),
            NewRenderPassesOptionsViewModel(RenderLayers.Albedo, AllIray),
            NewRenderPassesOptionsViewModel(RenderLayers.Normal, OnlyIrt),
            NewRenderPassesOptionsViewModel(RenderLayers.ObjectId, IrtAndRaster),
            NewRenderPassesOptionsViewModel(RenderLayers.Emission, AllIray),

            };
            foreach (var item in options)
            {
                // Every option updates AreAnyOutputRenderPassesOptionsEnabled from the visible
                // options whenever any of its properties changes.
                item.PropertyChanged += (s, e) =>
                {
                    AreAnyOutputRenderPassesOptionsEnabled = OutputRenderPassesOptions.Any(x => x.IsSelected); ;
                };
            }
            return options;
        }
        /// <summary>
        /// ORs the flags of the ticked visible options. For example, Beauty and Shadow give
        /// Beauty|Shadow, and none gives None.
        /// </summary>
        private RenderLayers GetCurrentRenderPassesOptions()
        {
            var renderPassesOptions = RenderLayers.None;
            foreach (var item in OutputRenderPassesOptions.Where(x => x.IsSelected))
            {
                renderPassesOptions |= item.Value;
            }
            return renderPassesOptions;
        }
        private bool GetFastModeAvailability()
        {
            return _renderDeviceModeViewModel.RenderDeviceMode.SupportsFastMode();
        }


        public string ClusterHeadNode
        {
            // The address lives in user settings. Writes also copy it to the selected profile and
            // save.
            get => userSettings.ClusterAddress;
            set
            {
                if (userSettings.ClusterAddress == value)
                    return;
                userSettings.ClusterAddress = value;
                SelectedRenderProfile.RenderDefinition.ClusterHeadNode = value;
                SaveRenderProfiles();
                RaiseThisPropertyChanged(nameof(ClusterHeadNode));
            }
        }
        public float UpdateInterval
        {
            get => SelectedRenderProfile.RenderDefinition.UpdateInterval;
            set
            {
                // Single.Epsilon is the smallest positive float, so this is effectively an exact
                // comparison: any different value is stored and saved.
                if (SelectedRenderProfile?.RenderDefinition == null || Math.Abs(SelectedRenderProfile.RenderDefinition.UpdateInterval - value) < Single.Epsilon)
                    return;
                SelectedRenderProfile.RenderDefinition.UpdateInterval = value;
                SaveRenderProfiles();
                RaiseThisPropertyChanged(nameof(UpdateInterval));
            }
        }

        private void CheckUpdateGpuDevicesFromUserSettings()
        {
            // Reloads the device configuration from user settings only when the device list exists
            // and is empty.
            if (RenderDeviceModeViewModel?.GpuDevices?.Count == 0)
            {
                RenderDeviceModeViewModel.DeviceConfiguration = RenderDeviceConfiguration.CopyFromUserSettings(userSettings, rendererApiProvider.RendererApi);
            }

        }

        public ICommand LockCommand => lockCommand ?? (lockCommand = new RelayCommand(LockCommandHandler));
        private RelayCommand lockCommand;

        private void LockCommandHandler(object obj)
        {
            // Casts the parameter to bool, so the command must be bound with a bool value.
            var value = (bool)obj;
            IsLocked = value;
        }

        public ICommand MatchBackplateResolutionCommand
        {
            get
            {
                // Executable only while a backplate is visible.
                return matchBackplateResolutionCommand ??
                       (matchBackplateResolutionCommand = new RelayCommand(x => MatchBackplateResolution(), x => BackplateIsVisible));
            }
        }
        private RelayCommand matchBackplateResolutionCommand;

        /// <summary>
        /// Takes the backplate's pixel size, rebuilds the size in the current unit and sets the
        /// aspect ratio from the image. For example, 3000 × 2000 gives 1.5.
        /// </summary>
        private void MatchBackplateResolution()
        {
            var backplate = documentViewModel.CurrentBackplate;

            if (backplate == null)
            {
                return;
            }

            PixelWidth = backplate.ImageWidth;
            PixelHeight = backplate.ImageHeight;

            // recalculate the size in the current unit
            CalculateDimensionsFromPixels(PixelWidth, PixelHeight, SizeUnit, out _sizeWidth, out _sizeHeight);
            RaisePropertyChanged(nameof(SizeWidth));
            RaisePropertyChanged(nameof(SizeHeight));
            AspectRatio = (float)((double)backplate.ImageWidth / (double)backplate.ImageHeight);
            RaisePropertyChanged(nameof(ResultTooltipString));
        }

        private RelayCommand openOutputPathInExplorerCommand;
        public RelayCommand OpenOutputPathInExplorerCommand => openOutputPathInExplorerCommand ?? (openOutputPathInExplorerCommand = new RelayCommand(x => OpenOutputPathInExplorer()));

        private void OpenOutputPathInExplorer()
        {
            // Quotes the folder so paths with spaces reach the shell as one argument.
            var arguments = string.Format("\"{0}\"", OutputFolder);
            System.Diagnostics.Process.Start("explorer.exe", arguments);
        }

        /// <summary>
        /// Can-execute test for renaming: a profile must be selected.
        /// </summary>
        bool IsItemSelected(object o)
        {
            return SelectedRenderProfile != null;
        }

        public ICommand SelectAllOutputRenderPassesOptions
        {
            get
            {
                return selectAllOutputRenderPassesOptions ?? (selectAllOutputRenderPassesOptions = new DelegateCommand(SelectAllOutputRenderPassesOptionsHandler));
            }
        }
        private ICommand selectAllOutputRenderPassesOptions;


        /// <summary>
        /// Ticks only the options visible for the current method, then saves.
        /// </summary>
        private void SelectAllOutputRenderPassesOptionsHandler()
        {
            foreach (var item in OutputRenderPassesOptions)
            {
                item.IsSelected = true;
            }
            SaveRenderProfiles();
            RaisePropertyChanged(nameof(OutputRenderPassesOptions));
        }

        public ICommand SelectNoOutputRenderPassesOptions
        {
            get
            {
                return selectNoOutputRenderPassesOptions ?? (selectNoOutputRenderPassesOptions = new DelegateCommand(SelectNoOutputRenderPassesOptionsHandler));
            }
        }
        private ICommand selectNoOutputRenderPassesOptions;

        /// <summary>
        /// Also run when movie encoding is switched on. It clears only the visible options.
        /// </summary>
        private void SelectNoOutputRenderPassesOptionsHandler()
        {
            foreach (var item in OutputRenderPassesOptions)
            {
                item.IsSelected = false;
            }
            SaveRenderProfiles();
            RaisePropertyChanged(nameof(OutputRenderPassesOptions));
        }


        public ICommand DeleteProfileCommand
        {
            get { return deleteProfileCommand ?? (deleteProfileCommand = new RelayCommand(DeleteProfileHandler)); }
        }

        
        /// <summary>
        /// At least one profile must remain. Deletion needs an explicit Yes; No or Cancel leave
        /// everything as it was. Afterwards the list is saved, reloaded and the first visible
        /// profile loaded. If none is visible, the field is cleared directly because the setter
        /// ignores null.
        /// </summary>
        void DeleteProfileHandler(object parameter)
        {
            lock (locker)
            {
                var renderProfileItem = parameter as RenderProfile;
                if (renderProfileItem != null)
                {
                    if (AllRenderProfiles.Count == 1)
                    {
                        notifications.Show(RenderingOptionsResource.RO_AtLeastOneProfile, NotificationButtons.OK, NotificationTypes.GenericError);
                        return;
                    }
                    var yesNoResult = notifications.Show(RenderingOptionsResource.RO_DeleteAsk, NotificationButtons.YesNoCancel, NotificationTypes.GenericQuestion);
                    if (yesNoResult == NotificationResult.Yes)
                    {
                        AllRenderProfiles.Remove(renderProfileItem);
                        renderProfilesDataProvider.SaveRenderProfiles(AllRenderProfiles);
                        ReloadRenderProfiles();
                        if (RenderProfilesView.Count > 0)
                        {
                            SelectedRenderProfile = RenderProfilesView.FirstOrDefault();
                            LoadRenderProfile(SelectedRenderProfile);
                        }
                        else
                        {
                            selectedRenderProfile = null;
                            RaisePropertyChanged(nameof(SelectedRenderProfile));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops null profiles, profiles without a capture mode and profiles with an empty name,
        /// and orders the rest by creation date. Only the visible list applies the feature filters.
        /// </summary>
        private void ReloadRenderProfiles()
        {
            var profiles = renderProfilesDataProvider.GetRenderProfiles().Where(x => x != null && x.CaptureMode != null && !string.IsNullOrEmpty(x.Name)).OrderBy(x => x.CreationDate);
            var filteredProfiles = FilterRenderProfilesByFeature(profiles, productSettings.FeatureSettings);
            AllRenderProfiles = new List<RenderProfile>(profiles);
            RenderProfilesView = new ObservableCollection<RenderProfile>(filteredProfiles);
        }
        public ICommand LoadRenderProfileComboBoxCommand
        {
            get { return loadRenderProfileComboBoxCommand ?? (loadRenderProfileComboBoxCommand = new RelayCommand(LoadRenderProfileComboBoxHandler)); }
        }

        /// <summary>
        /// Selects before loading, so LoadRenderProfile's setters write into the chosen profile.
        /// </summary>
        void LoadRenderProfileComboBoxHandler(object parameter)
        {
            lock (locker)
            {
                var renderProfileItem = parameter as RenderProfile;
                if (renderProfileItem != null)
                {
                    SelectedRenderProfile = renderProfileItem;
                    LoadRenderProfile(renderProfileItem);
                }
            }
        }

        /// <summary>
        /// Holds the name given to the last duplicate, so confirming that same name in
        /// EditCompleteHandler is not reported as a clash.
        /// </summary>
        string duplicateName = string.Empty;
        public ICommand DuplicateProfileCommand
        {
            get { return duplicateProfileCommand ?? (duplicateProfileCommand = new DelegateCommand(DuplicateProfileHandler)); }
        }
        /// <summary>
        /// Appends the localized copy suffix unless the name already contains it, then makes the
        /// name unique among visible profiles. The duplicate gets a clone of the definition and the
        /// current time as its creation date, so reloads list it last.
        /// </summary>
        private void DuplicateProfileHandler()
        {
            string newName;
            if (!SelectedRenderProfile.Name.Contains(" " + CommonResource.C_Copy))
            {
                newName = SelectedRenderProfile.Name + " " + CommonResource.C_Copy;
            }
            else
            {
                newName = SelectedRenderProfile.Name;
            }
            var objectNameManager = new ObjectNameManager();
            var nonAvailableNames = RenderProfilesView.Select(p => p.Name).ToList();
            var autoGeneratedName = objectNameManager.CreateName(newName, nonAvailableNames, false);
            var newRenderProfile = new RenderProfile
            {
                Name = autoGeneratedName,
                RenderDefinition = (RenderDefinition)SelectedRenderProfile.RenderDefinition.Clone(),
                CaptureMode = SelectedRenderProfile.CaptureMode,
                RenderMode = SelectedRenderProfile.RenderMode,
                CreationDate = DateTime.Now,
                CaptureModeVal = SelectedRenderProfile.CaptureModeVal,
                CaptureModeDisplayString = SelectedRenderProfile.CaptureModeDisplayString
            };
            RenderProfilesView.Add(newRenderProfile);
            // The view's change handler may already have added the profile to AllRenderProfiles,
            // so the Contains check keeps a single entry.
            if (!AllRenderProfiles.Contains(newRenderProfile))
            {
                AllRenderProfiles.Add(newRenderProfile);
            }
            renderProfilesDataProvider.SaveRenderProfiles(AllRenderProfiles);
            Properties.Settings.Default.Save();
            // enable save when selecting newly auto duplicated profile
            SelectedRenderProfile = newRenderProfile;
            if (SelectedRenderProfile != null)
            {
                LoadRenderProfile(SelectedRenderProfile);
            }
            duplicateName = newRenderProfile.Name;           
        }

        /// <summary>
        /// Cleared while AddRenderProfileHandler runs, so the command's can-execute reports false
        /// during an add.
        /// </summary>
        private bool _canAdd = true;
        public ICommand AddRenderProfileCommand
        {
            get { return addRenderProfileCommand ?? (addRenderProfileCommand = new RelayCommand(AddRenderProfileHandler, CanAddRenderProfile)); }
        }

        private bool CanAddRenderProfile(object obj)
        {
            return _canAdd;
        }

        /// <summary>
        /// Creates a profile named by the command parameter, using the current capture and render
        /// modes and default definition values. After saving and reloading, the profile is found
        /// again by name. If feature filtering hides it, nothing is loaded.
        /// </summary>
        private void AddRenderProfileHandler(object obj)
        {
            lock (locker)
            {
                _canAdd = false;
                var converter = new EnumLocalizedValueConverter();
                var newProfile = new RenderProfile
                {
                    Name = obj as string,

                    Locked = false,
                    CreationDate = DateTime.Now,
                    CaptureMode = CurrentCaptureMode,
                    CaptureModeVal = CurrentCaptureMode,
                    CaptureModeDisplayString = converter.Convert(CurrentCaptureMode),
                    RenderMode = CurrentRenderMode,
                    RenderDefinition = BuildNewRenderDefinition()
                };
                AllRenderProfiles.Add(newProfile);
                renderProfilesDataProvider.SaveRenderProfiles(AllRenderProfiles);
                ReloadRenderProfiles();
                SelectedRenderProfile = RenderProfilesView.FirstOrDefault(x => x.Name == newProfile.Name);
                if (SelectedRenderProfile != null)
                {
                    LoadRenderProfile(SelectedRenderProfile);
                    
                }
                _canAdd = true;
            }       
        }

        public ICommand EditCompleteCommand
        {
            get { return editCompleteCommand ?? (editCompleteCommand = new RelayCommand(EditCompleteHandler, IsItemSelected)); }
        }
        /// <summary>
        /// Renames the selected profile unless another profile already uses the name, in which case
        /// a warning is shown. The name of a fresh duplicate is exempt. The duplicate marker is
        /// cleared after every rename attempt.
        /// </summary>
        void EditCompleteHandler(object obj)
        {
            var newName = obj as string;
            if (newName != null)
            {
                if (SelectedRenderProfile != null)
                {
                    if (duplicateName != newName && AllRenderProfiles.Any(x => x.Name == newName))
                    {
                        notifications.Show(string.Format(RenderingOptionsResource.RO_DuplicateProfileName, newName), NotificationButtons.OK, NotificationTypes.GenericWarning);
                    }
                    else
                    {
                        SelectedRenderProfile.Name = newName;
                        renderProfilesDataProvider.SaveRenderProfiles(AllRenderProfiles);
                        Properties.Settings.Default.Save();
                        LoadRenderProfile(SelectedRenderProfile);
                    }
                }

                duplicateName = string.Empty;
            }

        }
        /// <summary>
        /// The characters removed by CleanUpName: the platform's invalid file-name characters plus
        /// '~'.
        /// </summary>
        private readonly List<char> _invalidCharacters = Path.GetInvalidFileNameChars().Concat(new[]
                {
                    '~',
                }).ToList();
        /// <summary>
        /// Path budget for TrimOutputFilename: 260 characters in all, with 50 reserved.
        /// </summary>
        const int MaxPath = 260;
        const int PathBuffer = 50;

        /// <summary>
        /// Method lists used to decide which render passes are shown for each rendering method.
        /// </summary>
        private static readonly IEnumerable<RenderingMethodEnum> All = new List<RenderingMethodEnum>
        {
            RenderingMethodEnum.Fast,
            RenderingMethodEnum.Accurate,
            RenderingMethodEnum.Raster,
            RenderingMethodEnum.Cluster
        };
        private static readonly IEnumerable<RenderingMethodEnum> AllIray = new List<RenderingMethodEnum>
        {
            RenderingMethodEnum.Fast,
            RenderingMethodEnum.Accurate,
            RenderingMethodEnum.Cluster
        };
        private static readonly IEnumerable<RenderingMethodEnum> IrtAndRaster = new List<RenderingMethodEnum>
        {
            RenderingMethodEnum.Fast,
            RenderingMethodEnum.Raster
        };
        private static readonly IEnumerable<RenderingMethodEnum> OnlyIrt = new List<RenderingMethodEnum>
        {
            RenderingMethodEnum.Fast
        };

        private void OnSnapshotFileNameChanged(object s, EventArgs e) => RaisePropertyChanged(nameof(SnapshotFileName));
        public ICommand ResetOutputFolderCommand
        {
            get { return resetOutputFolderCommand ?? (resetOutputFolderCommand = new DelegateCommand(ResetOutputFolderHandler)); }
        }

        /// <summary>
        /// Points the profile back at the user's images folder. The OutputFolder setter ignores it
        /// if that folder does not exist.
        /// </summary>
        void ResetOutputFolderHandler()
        {
            OutputFolder = userSettings.ImagesFolder;
        }
    }
}
