/*
 * Declares the program's persistent preferences on top of ApplicationSettingsBase. Each property
 * forwards to Get or Set, which use the property's own name as the settings key, so a property
 * with a scope attribute is all it takes to add a setting. User-scoped values come from
 * user.config or, when absent, from their DefaultSettingValue text. Application-scoped values come
 * from the program's configuration and have no setter. Besides the plain settings, a static map
 * ties library types to folder properties, and the folder helpers walk that map to fill in, create
 * and show or hide the library folders.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using Daldarix.Common.Base.Animation;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.ViewModels;

namespace Daldarix.Common.AppFramework.Environment
{
    /// <summary>
    /// The user's settings in the .NET settings store (the program's user.config); a setting the
    /// interface makes read-only is application-scoped, read from the program's configuration. A
    /// value changes in memory and raises PropertyChanged; Save writes the store.
    /// </summary>
    public class UserSettings : ApplicationSettingsBase, IUserSettings
    {
        /// <summary>
        /// The library folder settings, by library type.
        /// </summary>
        private static readonly Dictionary<LibraryType, PropertyInfo> folderDictionary = new Dictionary<LibraryType, PropertyInfo>
        {
            { LibraryType.Cameras, typeof(UserSettings).GetProperty(nameof(CamerasFolder)) },
            { LibraryType.Environments, typeof(UserSettings).GetProperty(nameof(EnvironmentsFolder)) },
            { LibraryType.Images, typeof(UserSettings).GetProperty(nameof(ImagesFolder)) },
            { LibraryType.Appearances, typeof(UserSettings).GetProperty(nameof(MaterialsFolder)) },
            { LibraryType.Models, typeof(UserSettings).GetProperty(nameof(ModelsFolder)) },
            { LibraryType.Plates, typeof(UserSettings).GetProperty(nameof(PlatesFolder)) },
            { LibraryType.Projects, typeof(UserSettings).GetProperty(nameof(ProjectsFolder)) },
            { LibraryType.Textures, typeof(UserSettings).GetProperty(nameof(TexturesFolder)) },
            { LibraryType.Palettes, typeof(UserSettings).GetProperty(nameof(PalettesFolder)) },
            { LibraryType.Lights, typeof(UserSettings).GetProperty(nameof(LightsFolder)) },
        };

        /// <summary>
        /// The DefaultSettingValue text is converted to the property's type when user.config holds
        /// no value, so "True" becomes true and stays the result of every read until a new value is
        /// set. A setting without this attribute starts at its type's zero value, or at null for
        /// strings and other reference types.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")] public bool FirstRun { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// Must stay a long, because its default of 10737418240 is larger than int.MaxValue and
        /// would not convert to an int.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("10737418240")] public long CacheMaxSize { get => Get<long>(); set => Set(value); }
        /// <summary>
        /// Null until set. SetAllFolders and ConfigureAndCreateAnyMissingPaths build the library,
        /// autosave and cache folders below it, and UserFolders derives more folders from it on
        /// every read.
        /// </summary>
        [UserScopedSetting] public string DocumentsFolder { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// This setting, the folder settings after it up to LightsFolder except
        /// ImagesFolderForRenderWizard, and PalettesFolder are reached through folderDictionary,
        /// which both folder helpers walk by reflection. A folder setting without an entry in that
        /// map is neither filled in nor created by them.
        /// </summary>
        [UserScopedSetting] public string CamerasFolder { get => Get<string>(); set => Set(value); }
        [UserScopedSetting] public string EnvironmentsFolder { get => Get<string>(); set => Set(value); }
        [UserScopedSetting] public string ImagesFolder { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// Not in folderDictionary. SetAllFolders copies ImagesFolder into it, while
        /// ConfigureAndCreateAnyMissingPaths neither fills it in nor creates it.
        /// </summary>
        [UserScopedSetting] public string ImagesFolderForRenderWizard { get => Get<string>(); set => Set(value); }
        [UserScopedSetting] public string MaterialsFolder { get => Get<string>(); set => Set(value); }
        [UserScopedSetting] public string ModelsFolder { get => Get<string>(); set => Set(value); }
        [UserScopedSetting] public string PlatesFolder { get => Get<string>(); set => Set(value); }
        [UserScopedSetting] public string ProjectsFolder { get => Get<string>(); set => Set(value); }
        [UserScopedSetting] public string TexturesFolder { get => Get<string>(); set => Set(value); }
        [UserScopedSetting] public string LightsFolder { get => Get<string>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("True")] public bool EnableAutosave { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("True")] public bool AutoRecover { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("10")] public int AutosaveFrequency { get => Get<int>(); set => Set(value); }
        /// <summary>
        /// SetAllFolders sets it to the Autosave folder below the documents folder.
        /// ConfigureAndCreateAnyMissingPaths does the same only when it is null or empty, and then
        /// creates the directory either way.
        /// </summary>
        [UserScopedSetting] public string AutosaveFolder { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// The default text 9.81 is converted to a float. Like every setting, a new value is kept
        /// in memory and reaches user.config only through Save.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("9.81")] public float Gravity { get => Get<float>(); set => Set(value); }
        /// <summary>
        /// A plain string with the default png. Nothing in this class checks it against a list of
        /// formats.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("png")] public string OutputFormat { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// Also the base of UserFolders.SwatchPaletteFolder, which appends Swatches to it on every
        /// read.
        /// </summary>
        [UserScopedSetting] public string PalettesFolder { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// Unlike DefaultCachePath, this setting and DefaultLibraryPath are not touched by the
        /// folder helpers and stay null until something sets them.
        /// </summary>
        [UserScopedSetting] public string DefaultProjectPath { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// Both folder helpers fill it with the Cache folder below the documents folder, in the
        /// same way as AutosaveFolder.
        /// </summary>
        [UserScopedSetting] public string DefaultCachePath { get => Get<string>(); set => Set(value); }
        [UserScopedSetting] public string DefaultLibraryPath { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// The path and its filter index are two separate settings, and the index reads 0 while
        /// nothing is stored.
        /// </summary>
        [UserScopedSetting] public string LastOpenedProjectPath { get => Get<string>(); set => Set(value); }
        [UserScopedSetting] public int LastOpenedProjectFilterIndex { get => Get<int>(); set => Set(value); }
        [UserScopedSetting] public string LastImportedDocumentPath { get => Get<string>(); set => Set(value); }
        [UserScopedSetting] public int LastImportedDocumentFilterIndex { get => Get<int>(); set => Set(value); }
        /// <summary>
        /// Serialized in user.config as an XML element instead of a converted string. The other
        /// Point and Size settings marked this way are stored the same way.
        /// </summary>
        [UserScopedSetting, SettingsSerializeAs(SettingsSerializeAs.Xml)] public Point MainWindowPosition { get => Get<Point>(); set => Set(value); }
        /// <summary>
        /// Before anything is stored, it reads as a size with width and height 0.
        /// </summary>
        [UserScopedSetting, SettingsSerializeAs(SettingsSerializeAs.Xml)] public Size MainWindowSize { get => Get<Size>(); set => Set(value); }
        [UserScopedSetting] public bool MainWindowMaximized { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// The library window's size and position are four separate doubles that read 0 until
        /// stored. Nothing in this class checks them against the screen.
        /// </summary>
        [UserScopedSetting] public double LibraryWindowWidth { get => Get<double>(); set => Set(value); }
        [UserScopedSetting] public double LibraryWindowHeight { get => Get<double>(); set => Set(value); }
        [UserScopedSetting] public double LibraryWindowPositionX { get => Get<double>(); set => Set(value); }
        [UserScopedSetting] public double LibraryWindowPositionY { get => Get<double>(); set => Set(value); }
        /// <summary>
        /// Enum settings without a default start at the enum's zero value, and user.config stores
        /// them by member name.
        /// </summary>
        [UserScopedSetting] public SelectingModes SelectionMode { get => Get<SelectingModes>(); set => Set(value); }
        [UserScopedSetting] public SortProperties LibrarySortProperty { get => Get<SortProperties>(); set => Set(value); }
        /// <summary>
        /// Ascending is the zero value of ListSortDirection, so every sort order without a default
        /// reads ascending until set.
        /// </summary>
        [UserScopedSetting] public ListSortDirection LibrarySortOrder { get => Get<ListSortDirection>(); set => Set(value); }
        [UserScopedSetting] public ViewModes LibraryViewMode { get => Get<ViewModes>(); set => Set(value); }
        [UserScopedSetting] public RenderOutputCaptureMode RenderWizardCaptureMode { get => Get<RenderOutputCaptureMode>(); set => Set(value); }
        [UserScopedSetting] public SizeUnits RenderWizardReferenceSizeUnit { get => Get<SizeUnits>(); set => Set(value); }
        [UserScopedSetting] public ResolutionUnits RenderWizardPrintResolutionUnit { get => Get<ResolutionUnits>(); set => Set(value); }
        [UserScopedSetting] public SizeUnits RenderWizardActualSizeUnit { get => Get<SizeUnits>(); set => Set(value); }
        [UserScopedSetting] public bool RenderWizardLinkToAspectRatio { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// The default is an XML-serialized empty string array, so the collection is empty rather
        /// than null before anything is stored. The other StringCollection settings with this
        /// default behave the same way.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("<ArrayOfString></ArrayOfString>")] public StringCollection RenderWizardSelectedProfiles { get => Get<StringCollection>(); set => Set(value); }
        [UserScopedSetting] public ViewModes TimelineViewMode { get => Get<ViewModes>(); set => Set(value); }
        [UserScopedSetting] public ListSortDirection TimelineSortOrder { get => Get<ListSortDirection>(); set => Set(value); }
        [UserScopedSetting] public SortProperties TimelineSortProperty { get => Get<SortProperties>(); set => Set(value); }
        /// <summary>
        /// The timeline window's geometry is four independent doubles, all 0 until stored.
        /// </summary>
        [UserScopedSetting] public double TimelineWindowWidth { get => Get<double>(); set => Set(value); }
        [UserScopedSetting] public double TimelineWindowHeight { get => Get<double>(); set => Set(value); }
        [UserScopedSetting] public double TimelineWindowLeft { get => Get<double>(); set => Set(value); }
        [UserScopedSetting] public double TimelineWindowTop { get => Get<double>(); set => Set(value); }
        /// <summary>
        /// Stored as a double although its default is a whole number, so fractional rates are kept
        /// as given.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("30")] public double AnimationFramesPerSecond { get => Get<double>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("True")] public bool AutoOpenTimelineInAnimationMode { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool IsTimelineMinimized { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool EnableAutoKeyframingByDefault { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public AnimationWizardType AnimationWizardType { get => Get<AnimationWizardType>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("True")] public bool ShowLightNodesPerformanceWarning { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("True")] public bool EnableDynamicallyBuiltThumbnails { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("True")] public bool EnableTooltips { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// The default text 1 converts to 1.0f, and TurntableSpeedStepSize below takes the same
        /// default.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("1")] public float TurntableTransitionDuration { get => Get<float>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("1")] public float TurntableSpeedStepSize { get => Get<float>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("True")] public bool ShowHeadsUpDisplayIcons { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("True")] public bool EnableCameraMoveUndo { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// RenderEngine and PendingRenderEngine are two independent settings of the same enum.
        /// Nothing in this class copies one into the other.
        /// </summary>
        [UserScopedSetting] public RenderEngine RenderEngine { get => Get<RenderEngine>(); set => Set(value); }
        [UserScopedSetting] public RenderEngine PendingRenderEngine { get => Get<RenderEngine>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("True")] public bool ShowCameraManipulationHint { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("512")] public int SmallModeResolution { get => Get<int>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("<ArrayOfString></ArrayOfString>")] public StringCollection MissingAssetAutoSearchPaths { get => Get<StringCollection>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("<ArrayOfString></ArrayOfString>")] public StringCollection CommentsList { get => Get<StringCollection>(); set => Set(value); }
        [UserScopedSetting] public bool AutoSizeImportedModelsByDefault { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// The minimum and maximum default to 0.1 and 100 and are stored separately. Nothing in
        /// this class keeps the minimum below the maximum.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0.1")] public float AutoSizeMinLongestEdge { get => Get<float>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("100")] public float AutoSizeMaxLongestEdge { get => Get<float>(); set => Set(value); }
        [UserScopedSetting] public bool AutoSizeUsingPowerOfTenFactors { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool StoreAutoPaintInformation { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// Both read 0 until stored. They are separate from CacheMaxSize, which has its own long
        /// default.
        /// </summary>
        [UserScopedSetting] public float MaximumAutoPaintStorage { get => Get<float>(); set => Set(value); }
        [UserScopedSetting] public float MaximumCacheStorage { get => Get<float>(); set => Set(value); }
        [UserScopedSetting] public DisplayMethodEnum DisplayMethod { get => Get<DisplayMethodEnum>(); set => Set(value); }
        [UserScopedSetting] public RenderingMethodEnum RendererSelection { get => Get<RenderingMethodEnum>(); set => Set(value); }
        /// <summary>
        /// The blend start and end times both start at 0, and nothing in this class orders them.
        /// </summary>
        [UserScopedSetting] public float DisplayBlendStartTime { get => Get<float>(); set => Set(value); }
        [UserScopedSetting] public float DisplayBlendEndTime { get => Get<float>(); set => Set(value); }
        [UserScopedSetting] public bool IsLiveRender { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("True")] public bool AutoPauseRendering { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("True")] public bool ImageFiltering { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// Width and height are separate int settings with no combined accessor, unlike the maximum
        /// resolution pair below.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("1920")] public int DefaultResolutionWidth { get => Get<int>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("1080")] public int DefaultResolutionHeight { get => Get<int>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("2")] public float MaximumCudaKernelTime { get => Get<float>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("2")] public float TimeoutSafetyFactor { get => Get<float>(); set => Set(value); }
        /// <summary>
        /// An int that defaults to 30, kept apart from the double AnimationFramesPerSecond.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("30")] public int InteractiveFramerate { get => Get<int>(); set => Set(value); }
        [UserScopedSetting] public bool MaximusRenderingMode { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// These two have no default, so both read 0 until set. MaximumResolution reads and writes
        /// them as one Int2.
        /// </summary>
        [UserScopedSetting] public int MaximumResolutionWidth { get => Get<int>(); set => Set(value); }
        [UserScopedSetting] public int MaximumResolutionHeight { get => Get<int>(); set => Set(value); }
        [UserScopedSetting] public bool RebuildRasterGroundShadowsInteractively { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("True")] public bool ScreenshotSaveCamera { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// VrNumOrbits defaults to 1 and VrNumOrbitImages to 36. VrStartAngle has no default and
        /// starts at 0, while VrEndAngle starts at 360. Nothing in this class checks these values
        /// against each other.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("1")] public int VrNumOrbits { get => Get<int>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("36")] public int VrNumOrbitImages { get => Get<int>(); set => Set(value); }
        [UserScopedSetting] public float VrStartAngle { get => Get<float>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("360")] public float VrEndAngle { get => Get<float>(); set => Set(value); }
        [UserScopedSetting] public bool AutomaticallyOpenOutputVideoFiles { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// Stored in binary-serialized form rather than as text. It is null until set, so readers
        /// must allow for a missing value.
        /// </summary>
        [UserScopedSetting, SettingsSerializeAs(SettingsSerializeAs.Binary)] public Version SkipVersion { get => Get<Version>(); set => Set(value); }
        [UserScopedSetting] public bool IsCameraPanelMinimized { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("True")] public bool ShowCameraPanel { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting, SettingsSerializeAs(SettingsSerializeAs.Xml)] public Point FloatingCameraPanelPosition { get => Get<Point>(); set => Set(value); }
        [UserScopedSetting] public bool NeverShowModelImportHint { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool NeverShowWelcomeWindow { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool DoNotShowPhysicsWizardWelcomeScreenAgain { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool NeverShowAdjust360Warning { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool ClosePartSplitterAfterSplit { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool EnableMultiViewportHighlighting { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool EnableRestrictedRealismMode { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool EnableProgressiveRenderingFiltering { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// Defaults to 100. The degrain settings that follow have no default and read 0.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("100")] public int ProgressiveRenderingFrames { get => Get<int>(); set => Set(value); }
        [UserScopedSetting] public int DegrainFilteringMode { get => Get<int>(); set => Set(value); }
        [UserScopedSetting] public int DegrainRadius { get => Get<int>(); set => Set(value); }
        [UserScopedSetting] public float DegrainBlurDifference { get => Get<float>(); set => Set(value); }
        [UserScopedSetting] public bool AutoOpenQueueClient { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool IsEasyModeActive { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool StartEasyMode { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// These window settings are strings without a default, so they are null until stored.
        /// </summary>
        [UserScopedSetting] public string EasyModeMaterialsWindow { get => Get<string>(); set => Set(value); }
        [UserScopedSetting] public string EasyModeEnvironmentsWindow { get => Get<string>(); set => Set(value); }
        [UserScopedSetting] public string EasyModeCameraWindow { get => Get<string>(); set => Set(value); }
        [UserScopedSetting] public string EasyModeRenderWindow { get => Get<string>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("True")] public bool UseDefaultTurntableSize { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("1")] public float DefaultTurntableSize { get => Get<float>(); set => Set(value); }
        /// <summary>
        /// String and string are the same type, so these settings are stored like the other text
        /// settings and are null until set.
        /// </summary>
        [UserScopedSetting] public String ConnectedClusterName { get => Get<String>(); set => Set(value); }
        [UserScopedSetting] public String ClusterName { get => Get<String>(); set => Set(value); }
        [UserScopedSetting] public String ClusterAddress { get => Get<String>(); set => Set(value); }
        [UserScopedSetting] public String ClusterUsername { get => Get<String>(); set => Set(value); }
        [UserScopedSetting] public String ClusterPassword { get => Get<String>(); set => Set(value); }
        [UserScopedSetting] public ClusterTransmissionFormat ClusterTransmissionFormat { get => Get<ClusterTransmissionFormat>(); set => Set(value); }
        [UserScopedSetting] public ClusterTransmissionMode ClusterTransmissionMode { get => Get<ClusterTransmissionMode>(); set => Set(value); }
        [UserScopedSetting] public float ClusterBitrate { get => Get<float>(); set => Set(value); }
        [UserScopedSetting] public float ClusterLatency { get => Get<float>(); set => Set(value); }
        /// <summary>
        /// Defaults to 30, while the bitrate and latency above start at 0.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("30")] public int ClusterFrameRate { get => Get<int>(); set => Set(value); }
        [UserScopedSetting, SettingsSerializeAs(SettingsSerializeAs.Xml)] public Point PositionClusterPanel { get => Get<Point>(); set => Set(value); }
        [UserScopedSetting] public int MaxClusterNodesToReserve { get => Get<int>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("50")] public int FastRenderingSampleCount { get => Get<int>(); set => Set(value); }
        [UserScopedSetting] public bool FastModeAutoCameraMotionBlur { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public int UpscalingMode { get => Get<int>(); set => Set(value); }
        /// <summary>
        /// The fast and accurate sample counts are separate settings, with defaults of 50 and 500.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("500")] public int AccurateRenderingSampleCount { get => Get<int>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("1")] public int DenoiserPassCount { get => Get<int>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("True")] public bool DenoiserEnabled { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public int MinimumGraphicsMemoryForDenoiser { get => Get<int>(); set => Set(value); }
        [UserScopedSetting] public bool DenoiserInitialized { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("True")] public bool DenoiserShowButton { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool IRTInteractiveMode { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool UseForOffline { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool IsVcaCluster { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public Interfaces.Iray.ClusterRenderMode ClusterRenderMode { get => Get<Interfaces.Iray.ClusterRenderMode>(); set => Set(value); }
        [UserScopedSetting] public bool ExportAllCameras { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("300")] public double PaletteSize { get => Get<double>(); set => Set(value); }
        /// <summary>
        /// Each presentation flag below is paired with an int order setting. All the orders default
        /// to 0, so they tie until distinct values are stored.
        /// </summary>
        [UserScopedSetting] public bool PresentationCameraMode { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool PresentationTransformMode { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool PresentationSelectionMode { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool PresentationRenderingMode { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool PresentationCameraNavigator { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool PresentationConfigurationNavigator { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool PresentationModelSetNavigator { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool PresentationAnimationNavigator { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool PresentationTurntableNavigator { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public int PresentationCameraModeOrder { get => Get<int>(); set => Set(value); }
        [UserScopedSetting] public int PresentationTransformModeOrder { get => Get<int>(); set => Set(value); }
        [UserScopedSetting] public int PresentationSelectionModeOrder { get => Get<int>(); set => Set(value); }
        [UserScopedSetting] public int PresentationRenderingModeOrder { get => Get<int>(); set => Set(value); }
        [UserScopedSetting] public int PresentationCameraNavigatorOrder { get => Get<int>(); set => Set(value); }
        [UserScopedSetting] public int PresentationConfigurationNavigatorOrder { get => Get<int>(); set => Set(value); }
        [UserScopedSetting] public int PresentationModelSetNavigatorOrder { get => Get<int>(); set => Set(value); }
        [UserScopedSetting] public int PresentationAnimationNavigatorOrder { get => Get<int>(); set => Set(value); }
        [UserScopedSetting] public int PresentationTurntableNavigatorOrder { get => Get<int>(); set => Set(value); }
        /// <summary>
        /// The expanded-state flags from here onward have no default and read false until a value
        /// is stored.
        /// </summary>
        [UserScopedSetting] public bool ModelTabTransformExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool ModelTabFollowExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool ModelTabPreviewOptionsExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool ModelTabMaterialPropertiesExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool ModelTabVehicleSetupExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool ModelTabAdvancedVehiclePropertiesExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool ModelTabFormationToolExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool ModelTabOriginalSourceExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool ModelTabTessellationSettingsExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool ModelTabVehicleExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool ModelTabBakedLightingExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool ModelTabPartControlExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool ModelTabTextureMappingExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool ModelTabTextureMappingTransformExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool MaterialTabTextureExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool MaterialTabTextureMappingExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool MaterialTabSaveAppeareanceExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool TextureMappingTabTextureMappingExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool TextureMappingTabDisplacementExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool TextureTabBrightnessExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool TextureTabHSVExpanded { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// AutoLoadAskUser defaults to true and AutoLoadAlways to false. They are separate
        /// settings, and nothing in this class keeps them consistent.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")] public bool AutoLoadAskUser { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool AutoLoadAlways { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public SortProperties MaterialTabSortProperty { get => Get<SortProperties>(); set => Set(value); }
        [UserScopedSetting] public ListSortDirection MaterialTabSortOrder { get => Get<ListSortDirection>(); set => Set(value); }
        [UserScopedSetting] public ViewModes MaterialViewMode { get => Get<ViewModes>(); set => Set(value); }
        [UserScopedSetting] public bool SceneTabLightStudioExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool SceneTabPreviewOptionsExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool SceneTabTransformExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool SceneTabFloorEffectsExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool SceneTabSceneSettingsExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool SceneTabLocationSettingsExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool SceneTabToneMappingExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool SceneTabLightFollowExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool SceneTabLightTransformExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool SceneTabLightPreviewOptionsExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public SortProperties SceneTabSortProperty { get => Get<SortProperties>(); set => Set(value); }
        [UserScopedSetting] public ListSortDirection SceneTabSortOrder { get => Get<ListSortDirection>(); set => Set(value); }
        [UserScopedSetting] public ViewModes SceneViewMode { get => Get<ViewModes>(); set => Set(value); }
        [UserScopedSetting] public bool CameraTabPostProcessingExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool CameraTabBloomExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool CameraTabToonExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool CameraTabDepthOfFieldExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool CameraTabFollowExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool CameraTabRenderRegionExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool CameraTabMotionBlurExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool CameraTabMotionCameraPositioningExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool CameraTabRuleOfThirdsExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool CameraTabStereoExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool CameraTabLensExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public SortProperties CameraTabSortProperty { get => Get<SortProperties>(); set => Set(value); }
        [UserScopedSetting] public ListSortDirection CameraTabSortOrder { get => Get<ListSortDirection>(); set => Set(value); }
        [UserScopedSetting] public ViewModes CameraViewMode { get => Get<ViewModes>(); set => Set(value); }
        [UserScopedSetting] public bool DecalViewMaskingExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool DecalViewBasicMappingExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool DecalViewAdvancedMappingExpanded { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public ModelTabTabItem SelectedModelTabTabItem { get => Get<ModelTabTabItem>(); set => Set(value); }
        [UserScopedSetting] public PatternTabTabItem SelectedPatternTabTabItem { get => Get<PatternTabTabItem>(); set => Set(value); }
        [UserScopedSetting] public CutPlaneTabTabItem SelectedCutPlaneTabTabItem { get => Get<CutPlaneTabTabItem>(); set => Set(value); }
        [UserScopedSetting] public MaterialTabTabItem SelectedMaterialTabTabItem { get => Get<MaterialTabTabItem>(); set => Set(value); }
        [UserScopedSetting] public CameraTabTabItem SelectedCameraTabTabItem { get => Get<CameraTabTabItem>(); set => Set(value); }
        [UserScopedSetting] public LightTabTabItem SelectedLightTabTabItem { get => Get<LightTabTabItem>(); set => Set(value); }
        [UserScopedSetting] public BackgroundTabTabItem SelectedBackgroundTabTabItem { get => Get<BackgroundTabTabItem>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("<ArrayOfString></ArrayOfString>")] public StringCollection CollapsedGenericMaterialGroups { get => Get<StringCollection>(); set => Set(value); }
        /// <summary>
        /// Each suffix list's default is an XML string array that is parsed into the collection. A
        /// list stored in user.config is used instead of this default, not merged with it, so
        /// entries added to the default do not reach a user who already has a stored list.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("<ArrayOfString><string>_bump</string><string>_normal</string><string>_nrm</string></ArrayOfString>")] public StringCollection BumpSuffixList { get => Get<StringCollection>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("<ArrayOfString><string>_diffuse</string><string>_albedo</string><string>_color</string><string>_basecolor</string></ArrayOfString>")] public StringCollection DiffuseSuffixList { get => Get<StringCollection>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("<ArrayOfString><string>_metallic</string><string>_metalness</string></ArrayOfString>")] public StringCollection MetallicSuffixList { get => Get<StringCollection>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("<ArrayOfString><string>_roughness</string></ArrayOfString>")] public StringCollection RoughnessSuffixList { get => Get<StringCollection>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("<ArrayOfString><string>_specular</string></ArrayOfString>")] public StringCollection SpecularSuffixList { get => Get<StringCollection>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("<ArrayOfString><string>_alpha</string><string>_opacity</string></ArrayOfString>")] public StringCollection AlphaSuffixList { get => Get<StringCollection>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("<ArrayOfString><string>_gloss</string><string>_glossiness</string></ArrayOfString>")] public StringCollection GlossinessSuffixList { get => Get<StringCollection>(); set => Set(value); }
        [UserScopedSetting] public DecalTabTabItem SelectedDecalTabTabItem { get => Get<DecalTabTabItem>(); set => Set(value); }
        /// <summary>
        /// Width and height default to 1024 each and are stored separately.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("1024")] public int DistillerTextureWidth { get => Get<int>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("1024")] public int DistillerTextureHeight { get => Get<int>(); set => Set(value); }
        /// <summary>
        /// The text en-US is converted to a CultureInfo when no value is stored.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("en-US")] public CultureInfo CurrentCulture { get => Get<CultureInfo>(); set => Set(value); }
        /// <summary>
        /// Defaults to Dark, the same fallback that SharedApplicationSettings uses for its own
        /// CurrentUITheme. The two are separate stores, and nothing in this class keeps them in
        /// step.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Dark")] public string CurrentUITheme { get => Get<string>(); set => Set(value); }
        [UserScopedSetting] public SpacemouseNavigationModes SpacemouseNavigationMode { get => Get<SpacemouseNavigationModes>(); set => Set(value); }
        [UserScopedSetting] public ViewportNavigationModes ViewportNavigationMode { get => Get<ViewportNavigationModes>(); set => Set(value); }
        [UserScopedSetting] public bool PreviewMaterialAssignment { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting, SettingsSerializeAs(SettingsSerializeAs.Xml)] public Point PresentationToolbarPosition { get => Get<Point>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("True")] public bool EnableLiveThumbnailUpdate { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public InteractivityAccelerationModes InteractivityAccelerationMode { get => Get<InteractivityAccelerationModes>(); set => Set(value); }
        [UserScopedSetting] public RenderLayers RenderLayer { get => Get<RenderLayers>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("True")] public bool AutomaticRenderDevice { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public string SLDWKSSerialNumber { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// These counters start at 0. An increment stays in memory and reaches user.config only
        /// when Save is called.
        /// </summary>
        [UserScopedSetting] public int TimesAppLaunched { get => Get<int>(); set => Set(value); }
        [UserScopedSetting] public int TimesRenderLaunched { get => Get<int>(); set => Set(value); }
        [UserScopedSetting] public bool SurveyCompleted { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public String SurveyEventId { get => Get<String>(); set => Set(value); }
        [UserScopedSetting] public int OpsCounter { get => Get<int>(); set => Set(value); }
        [UserScopedSetting] public bool CaughtInTheAct { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool StellarRenderIsCpuEnabled { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("True")] public bool ShowStellarDriverWarning { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("True")] public bool ShowStellarAxfWarning { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// A float that defaults to 100, as ProRenderCpuLoad and MaximumCpuLoad further down also
        /// do.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("100")] public float StellarRenderCpuLoad { get => Get<float>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("<ArrayOfString></ArrayOfString>")] public StringCollection StellarGpuDevices { get => Get<StringCollection>(); set => Set(value); }
        /// <summary>
        /// The application-scoped settings from here on are read from the program's configuration
        /// file, not from user.config. They have only getters, Save does not write them, and Reset
        /// leaves them as they are. Those without a default read 0, false or null when the
        /// configuration holds no value.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("<ArrayOfString></ArrayOfString>")] public StringCollection StellarRenderOptions { get => Get<StringCollection>(); }
        /// <summary>
        /// Defaults to 1, the only non-collection application-scoped setting in this class that has
        /// a default.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("1")] public float StellarBrightness { get => Get<float>(); }
        [ApplicationScopedSetting] public float StellarClampColorValue { get => Get<float>(); }
        /// <summary>
        /// String application-scoped settings without a default read null, and readers have to
        /// handle that.
        /// </summary>
        [ApplicationScopedSetting] public string StellarClampColorMethod { get => Get<string>(); }
        [ApplicationScopedSetting] public float StellarClampColorHeuristicValue { get => Get<float>(); }
        [ApplicationScopedSetting] public float StellarClampColorHeuristicMultiplier { get => Get<float>(); }
        [ApplicationScopedSetting] public int StellarRayTerminationStartDepth { get => Get<int>(); }
        [ApplicationScopedSetting] public int StellarRayTerminationMaxBounces { get => Get<int>(); }
        [ApplicationScopedSetting] public float StellarGlossyThreshold { get => Get<float>(); }
        [ApplicationScopedSetting] public float StellarReconstructionFilterRadius { get => Get<float>(); }
        [ApplicationScopedSetting] public float StellarReconstructionFilterAlpha { get => Get<float>(); }
        [ApplicationScopedSetting] public float StellarReconstructionGauss { get => Get<float>(); }
        [ApplicationScopedSetting] public int StellarFinalGatheringPhotonPaths { get => Get<int>(); }
        [ApplicationScopedSetting] public int StellarFinalGatheringMaxBounces { get => Get<int>(); }
        [ApplicationScopedSetting] public float StellarFinalGatheringRadius { get => Get<float>(); }
        [ApplicationScopedSetting] public int StellarCausticMapPhotonPaths { get => Get<int>(); }
        [ApplicationScopedSetting] public int StellarCausticMapMaxBounces { get => Get<int>(); }
        [ApplicationScopedSetting] public float StellarCausticMapRadius { get => Get<float>(); }
        [ApplicationScopedSetting] public string StellarLightSamplingMode { get => Get<string>(); }
        [ApplicationScopedSetting] public float StellarLightSamplingMeshlightRatio { get => Get<float>(); }
        [ApplicationScopedSetting] public float StellarAmbientOcclusionMaxDistance { get => Get<float>(); }
        [ApplicationScopedSetting] public int StellarAmbientOcclusionSamples { get => Get<int>(); }
        [ApplicationScopedSetting] public int StellarBaseSeed { get => Get<int>(); }
        [ApplicationScopedSetting] public float StellarBakingOffset { get => Get<float>(); }
        [ApplicationScopedSetting] public float StellarVoxelAmbientOcclusionDarkness { get => Get<float>(); }
        [ApplicationScopedSetting] public float StellarVoxelAmbientOcclusionEdgeIntensity { get => Get<float>(); }
        [ApplicationScopedSetting] public float StellarVoxelAmbientOcclusionEdgeDepthThreshold { get => Get<float>(); }
        [ApplicationScopedSetting] public bool StellarRoundEdgesEnabled { get => Get<bool>(); }
        [ApplicationScopedSetting] public int StellarAntialiasingMultisampling { get => Get<int>(); }
        [ApplicationScopedSetting] public string StellarHighlightBackfacesColor { get => Get<string>(); }
        [ApplicationScopedSetting] public float StellarWhittedRayTerminationContributionThreshold { get => Get<float>(); }
        [ApplicationScopedSetting] public int StellarWhittedRayTerminationMaxBounces { get => Get<int>(); }
        [ApplicationScopedSetting] public float StellarWhittedSpecularThreshold { get => Get<float>(); }
        [ApplicationScopedSetting] public int StellarPixelSubsampling { get => Get<int>(); }
        [ApplicationScopedSetting] public string StellarPixelSubsamplingRenderTechnique { get => Get<string>(); }
        [ApplicationScopedSetting] public bool StellarProgressiveIBLEnabled { get => Get<bool>(); }
        [ApplicationScopedSetting] public int StellarProgressiveIBLSamples { get => Get<int>(); }
        [ApplicationScopedSetting] public string StellarProgressiveIBLRenderTechnique { get => Get<string>(); }
        /// <summary>
        /// User-scoped again. These settings are written to user.config like the ones before the
        /// application-scoped block.
        /// </summary>
        [UserScopedSetting] public bool ProRenderIsCpuEnabled { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("True")] public bool ShowProRenderDriverWarning { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("100")] public float ProRenderCpuLoad { get => Get<float>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("<ArrayOfString></ArrayOfString>")] public StringCollection ProRenderGpuDevices { get => Get<StringCollection>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("100")] public float MaximumCpuLoad { get => Get<float>(); set => Set(value); }
        [UserScopedSetting] public string SelectedHotKeyProfile { get => Get<string>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("True")] public bool ShowDecalFacingUI { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("True")] public bool InstancingEnabled { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool ShadowTerminatorForceOn { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// Each depth setting comes in a pair: the full one defaults to 8 and its Fast partner to
        /// 4.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("8")] public int Depth { get => Get<int>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("4")] public int DepthFast { get => Get<int>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("8")] public int DepthReflect { get => Get<int>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("4")] public int DepthReflectFast { get => Get<int>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("8")] public int DepthRefract { get => Get<int>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("4")] public int DepthRefractFast { get => Get<int>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("8")] public int DepthShadow { get => Get<int>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("4")] public int DepthShadowFast { get => Get<int>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("8")] public int DepthCutout { get => Get<int>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("4")] public int DepthCutoutFast { get => Get<int>(); set => Set(value); }
        [UserScopedSetting] public bool LockRotation { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("True")] public bool ShowHorizon { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool ShowDashedLineExtensions { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool ShowVanishingPoints { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public NumberOfVanishingPoints NumVanishingPoints { get => Get<NumberOfVanishingPoints>(); set => Set(value); }
        /// <summary>
        /// Both axes start at the same zero value of VehicleBuilderOrientation, and nothing in this
        /// class keeps them apart.
        /// </summary>
        [UserScopedSetting] public VehicleBuilderOrientation FirstVanishingPointAxis { get => Get<VehicleBuilderOrientation>(); set => Set(value); }
        [UserScopedSetting] public VehicleBuilderOrientation SecondVanishingPointAxis { get => Get<VehicleBuilderOrientation>(); set => Set(value); }
        [UserScopedSetting] public SortProperties OutputViewSortProperty { get => Get<SortProperties>(); set => Set(value); }
        [UserScopedSetting] public ListSortDirection OutputViewSortOrder { get => Get<ListSortDirection>(); set => Set(value); }
        [UserScopedSetting] public ColorPickerMode ColorPickerColorMode { get => Get<ColorPickerMode>(); set => Set(value); }
        /// <summary>
        /// A collection edited in place changes the stored object directly, without passing through
        /// Set, so no PropertyChanged is raised. SetLibraryFolderVisibility avoids this by
        /// assigning a new collection.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("<ArrayOfString></ArrayOfString>")] public StringCollection ColorPickerRecentColors { get => Get<StringCollection>(); set => Set(value); }
        [UserScopedSetting] public ColorPickerTabItem ColorPickerCurrentTabItem { get => Get<ColorPickerTabItem>(); set => Set(value); }
        /// <summary>
        /// The default text Default is converted to the enum member of that name.
        /// FindAppropriateTilingStrategy only computes a strategy; storing it here is left to the
        /// caller.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Default")] public TilingStrategy TilingStrategy { get => Get<TilingStrategy>(); set => Set(value); }
        [UserScopedSetting] public bool ShowAllPartGroupingChoicesForSW { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool UseOldPartNamingOnImport { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool UseComputeShadersForImageConversion { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("True")] public bool ConvertLegacyAssetsAskUser { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public bool EnableUvEditing { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting, DefaultSettingValue("<ArrayOfString></ArrayOfString>")] public StringCollection CustomLocationPresets { get => Get<StringCollection>(); set => Set(value); }
        [UserScopedSetting] public bool UseAbsoluteManipulation { get => Get<bool>(); set => Set(value); }
        [UserScopedSetting] public String BoostAddress { get => Get<String>(); set => Set(value); }
        /// <summary>
        /// Defaults to 8030, the same number that SharedApplicationSettings falls back to for its
        /// ports. The two are stored separately, and nothing in this class keeps them in sync.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("8030")] public int BoostPort { get => Get<int>(); set => Set(value); }
        /// <summary>
        /// Optimal is converted by name to the CompressionLevel member of that name.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Optimal")] public CompressionLevel ZipCompressionLevel { get => Get<CompressionLevel>(); set => Set(value); }

        /// <summary>
        /// The library types whose folders the user has hidden.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("<ArrayOfString></ArrayOfString>")] public StringCollection HiddenLibraryFolders { get => Get<StringCollection>(); set => Set(value); }

        /// <summary>
        /// Combines two stored settings into one Int2. Having no scope attribute, this property is
        /// not a setting itself and gets no entry in user.config.
        /// </summary>
        public Int2 MaximumResolution
        {
            // Builds a new Int2 on each read, so changing the returned value does not change the
            // settings.
            get { return new Int2(MaximumResolutionWidth, MaximumResolutionHeight); }
            set
            {
                // Writes the width and then the height through their own setters. Listeners get
                // two PropertyChanged events named after those settings and none named
                // MaximumResolution.
                MaximumResolutionWidth = value.X;
                MaximumResolutionHeight = value.Y;
            }
        }

        /// <summary>
        /// Returns the one static map that all instances share, not a copy. Callers use its entries
        /// with GetValue or SetValue on a settings object, as UserFolders does.
        /// </summary>
        public IDictionary<LibraryType, PropertyInfo> FolderDictionary => folderDictionary;

        /// <summary>
        /// Each library folder becomes the documents folder plus the library type's name (for
        /// example Documents\Appearances for the materials), as do the autosave and cache folders.
        /// </summary>
        public void SetAllFolders(string documentsFolder, IComposerProductSettings productSettings)
        {
            DocumentsFolder = documentsFolder;
            // The folder name is the LibraryType member name, so renaming an enum member changes
            // the folder path for every later call. Every mapped folder is overwritten whether it
            // was set or not, and nothing is created on disk or saved.
            foreach (var folder in folderDictionary)
            {
                folder.Value.SetValue(this, Path.Combine(documentsFolder, folder.Key.ToString()));
            }
            // Runs after the loop, so it copies the new images folder and not the old one.
            ImagesFolderForRenderWizard = ImagesFolder;
            AutosaveFolder = Path.Combine(documentsFolder, "Autosave");
            DefaultCachePath = Path.Combine(documentsFolder, "Cache");
        }

        /// <summary>
        /// Gives every unset folder its place below the documents folder and creates the folders
        /// that do not exist.
        /// </summary>
        public void ConfigureAndCreateAnyMissingPaths()
        {
            foreach (var folder in folderDictionary)
            {
                // A folder that is already set is kept, and only empty entries move below the
                // documents folder. With DocumentsFolder set to Docs and an empty TexturesFolder,
                // TexturesFolder becomes Docs\Textures. DocumentsFolder must be set whenever an
                // entry is empty, since Path.Combine throws on null.
                if (string.IsNullOrEmpty((string)folder.Value.GetValue(this)))
                {
                    folder.Value.SetValue(this, Path.Combine(DocumentsFolder, folder.Key.ToString()));
                }
                // Directory.CreateDirectory also creates missing parent folders and does nothing
                // for a folder that already exists. A path that cannot be created throws, and the
                // remaining folders are then skipped.
                Directory.CreateDirectory((string)folder.Value.GetValue(this));
            }
            if (string.IsNullOrEmpty(AutosaveFolder))
            {
                AutosaveFolder = Path.Combine(DocumentsFolder, "Autosave");
            }
            if (string.IsNullOrEmpty(DefaultCachePath))
            {
                DefaultCachePath = Path.Combine(DocumentsFolder, "Cache");
            }
            // Created after being filled in above, so both exist even when the settings held
            // nothing for them.
            Directory.CreateDirectory(AutosaveFolder);
            Directory.CreateDirectory(DefaultCachePath);
        }

        public bool GetLibraryFolderVisibility(LibraryType type)
        {
            // StringCollection.Contains compares exactly, so the stored names must match the
            // LibraryType names, including case. A type counts as visible unless its name is in
            // the list.
            return !HiddenLibraryFolders.Contains(type.ToString());
        }

        public void SetLibraryFolderVisibility(LibraryType type, bool value)
        {
            // A new collection is built and assigned instead of editing the stored one, so the
            // change passes through Set and raises PropertyChanged for HiddenLibraryFolders.
            var hidden = new StringCollection();
            foreach (var name in HiddenLibraryFolders)
            {
                // Drops every copy of the type's name and adds one back only when hiding. Example:
                // with Models and Textures hidden, hiding Models gives Textures, Models, and
                // showing it gives Textures.
                if (name != type.ToString())
                {
                    hidden.Add(name);
                }
            }
            if (!value)
            {
                hidden.Add(type.ToString());
            }
            HiddenLibraryFolders = hidden;
        }

        public void ResetAndSave()
        {
            // Reset returns the user-scoped settings to their defaults and reloads them, and Save
            // then writes that state to user.config.
            Reset();
            Save();
        }

        /// <summary>
        /// Below 8 GiB of graphics memory the conservative strategy, below 16 GiB the default one,
        /// else the optimistic one.
        /// </summary>
        public TilingStrategy FindAppropriateTilingStrategy(long bytesGpuMemory)
        {
            // Example: 8589934592 bytes is exactly 8.0, which is not below 8, so it gives the
            // default strategy. 6 GiB gives the conservative strategy and 24 GiB the optimistic
            // one, and zero or negative input gives the conservative one.
            double gigabytes = (double)bytesGpuMemory / (1024 * 1024 * 1024);
            if (gigabytes < 8.0d)
            {
                return TilingStrategy.Conservative;
            }
            return gigabytes < 16.0d ? TilingStrategy.Default : TilingStrategy.Optimistic;
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so Get must be called from the
        /// accessor of the setting it reads. That name is also the key in user.config, so renaming
        /// a property loses its stored value. A name that has no setting property throws in the
        /// indexer.
        /// </summary>
        private T Get<T>([CallerMemberName] string name = null)
        {
            return (T)this[name];
        }

        private void Set(object value, [CallerMemberName] string name = null)
        {
            // The indexer first raises SettingChanging, and a handler that cancels it keeps the
            // value from being stored. It then raises PropertyChanged even when the new value
            // equals the old one.
            this[name] = value;
        }
    }
}
