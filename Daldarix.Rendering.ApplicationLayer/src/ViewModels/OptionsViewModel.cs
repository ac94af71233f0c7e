/*
 * Backs the options dialog. It keeps editable copies of user, shared, drawing, animation, queue
 * and render-device settings as bindable properties, and each property raises PropertyChanged when
 * set. The constructor stores the settings services and creates a RenderDeviceModeViewModel. When
 * the related products include a queue it also creates a LocalQueueSettings, then calls
 * CopyDataModelToViewModel and records the denoiser and renderer state. Edits stay in this
 * object's fields until CopyViewModelToDataModel writes them back to the services and calls their
 * Save methods. Folder moves, culture, tooltip, engine and autosave changes raise the
 * RestartModification flag, and queue edits mark the queue as modified so its settings are saved
 * only when touched.
 */
namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Input;
    using LANLETRA.ProRender.Visualize.Api;
    using Daldarix.Cloud.Common;
    using Daldarix.Cloud.Common.Server;
    using Daldarix.Common.AppFramework.ProductSettings;
    using Daldarix.Common.Base;
    using Daldarix.Common.Base.Diagnostics;
    using Daldarix.Common.Base.Services;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.Interfaces;
    using Daldarix.Common.Interfaces;
    using Daldarix.Common.Interfaces.Animation;
    using Daldarix.Common.Interfaces.Contexts;
    using Daldarix.Common.Interfaces.Framework;
    using Daldarix.Common.Interfaces.Raytrace;
    using Daldarix.Common.Interfaces.System;
    using Daldarix.Common.Interfaces.UI;
    using Daldarix.LocalizationResources.ApplicationLayerResources;
    using Daldarix.Presentation.BasicControls;
    using Daldarix.Rendering.ApplicationLayer.ClusterProfiles;
    using Daldarix.Rendering.ApplicationLayer.Contexts;
    using Daldarix.LorbeTra.Manipulate.Manage;
    using Daldarix.Common.Base.Animation;

    /// <summary>
    /// Provides access to information about the application's current rendering options, and allows them to be modified.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public partial class OptionsViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts true. If a later assignment through EnableTooltips equals this value, the setter
        /// returns early and RestartModification is not set.
        /// </summary>
        private bool enableTooltips = true;
        #region Constructor

        /// <summary>
        /// Order matters here. The device view model and the optional queue settings exist before
        /// CopyDataModelToViewModel runs. initialDenoiserInitializedState is read only after that
        /// call, through the DenoiserInitialized getter, which also requires hardware support.
        /// </summary>
        public OptionsViewModel(IDocumentBaseContext documentContext, IGlobalDrawingSettings globalDrawingSettings, IUserSettings userSettings, IComposerProductSettings productSettings, MainWindowViewModel mainWindowViewModel, ISharedApplicationSettings sharedSettings, IAutoPaintingManager autoPaintingManager, IAnimationSettings animationSettings, ICudaInfo cudaInfo, ClusterProfilesXMLDataProvider clusterProfilesDataProvider, INotifications notifications, ISystemInfo systemInfo)
        {
            this.documentContext = documentContext;
            this.notifications = notifications;
            this.clusterProfilesDataProvider = clusterProfilesDataProvider;
            this.globalDrawingSettings = globalDrawingSettings;
            this.userSettings = userSettings;
            this._productSettings = productSettings;
            this.mainWindowViewModel = mainWindowViewModel;
            this.sharedSettings = sharedSettings;
            this.autoPaintingManager = autoPaintingManager;
            this.animationSettings = animationSettings;
            this.systemInfo = systemInfo;
            this._renderDeviceModeViewModel = new RenderDeviceModeViewModel(systemInfo);
            // From here on, every property change on the device view model re-runs the denoiser
            // and restart checks in RenderDeviceModeViewModel_PropertyChanged, whichever property
            // changed.
            this._renderDeviceModeViewModel.PropertyChanged += this.RenderDeviceModeViewModel_PropertyChanged;

            // Only create the local queue settings if the product is support it
            if (RelatedProductsHelper.RelatedProductsHasQueue(this._productSettings.RelatedProducts))
            {
                // When the products have no queue, localQueueSettings stays null.
                // CopyViewModelToDataModel then skips every queue write, but
                // LocateQueueOutputDirectory still calls into this object.
                this.localQueueSettings = new LocalQueueSettings(this._productSettings);
            }

            this.CopyDataModelToViewModel();

            // The getter returns denoiserInitialized combined with HardwareSupportsDenoiser. On
            // hardware below MinimumGraphicsMemoryForDenoiser the remembered state therefore
            // starts false even when the stored flag is true.
            this.initialDenoiserInitializedState = this.DenoiserInitialized;

            // FirstOrDefault yields null when neither the document context nor any descendant is
            // an IMainViewContext, and rendererActive then keeps its default of false.
            IMainViewContext mainViewContext = documentContext.FindAllDescendentsInclusive<IMainViewContext>().FirstOrDefault();
            if (mainViewContext != null)
            {
                // True only when a render driver exists and reports IsInitialized. It gates the
                // ProRender restart check in RenderDeviceModeViewModel_PropertyChanged.
                this.rendererActive = mainViewContext.NeurayRenderDriver != null && mainViewContext.NeurayRenderDriver.IsInitialized;
            }

            // This command line argument is hidden and a developer option (so we know)
            this.hotSwapRenderEngine = Environment.GetCommandLineArgs().Contains("-hotswaprenderengine");
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Copies any modified user interface data to the underlying model data.
        /// </summary>
        public void CopyViewModelToDataModel()
        {
            // Values go out in groups: drawing settings, user folders and preferences, shared
            // settings, then animation, queue, device configuration and cluster profiles. The
            // userSettings and sharedSettings Save calls come last, after every group has been
            // assigned, and IsQueueModified is cleared after them.
            this.globalDrawingSettings.ShowWorldAxes = this.DisplayWorldAxes;
            this.globalDrawingSettings.UseGlossMappingBins = this.UseGlossMapBins;
            this.globalDrawingSettings.ShowModelBoundingBoxes = this.DisplayModelBoundingBoxes;
            this.globalDrawingSettings.ShowPartBoundingBoxes = this.DisplayPartsBoundingBoxes;
            // The dialog holds a positive show-outline flag while the drawing settings hold its
            // inverse, so ShowSelectionOutline true is stored as ForceHideSelections false.
            this.globalDrawingSettings.ForceHideSelections = !this.ShowSelectionOutline;

            // EnablePackedNormals is written again further down from the enablePackedNormals
            // field. That later write is the value globalDrawingSettings ends up holding.
            this.globalDrawingSettings.EnablePackedNormals = this.CompressMeshes;
            this.globalDrawingSettings.EnableRealTimePerformanceMode = this.EnableRealTimePerformanceMode;
            this.globalDrawingSettings.EnablePostMoveAccumulation = this.EnableAutoAccumulation;
            this.globalDrawingSettings.PostMoveAccumulationTimeDelay = this.AutoAccumulationDelayTime;
            this.globalDrawingSettings.ShowCameras = this.ShowCameras;
            // Folder paths go to userSettings here. ProjectsPath and ImagesPath are written to
            // sharedSettings as well further down.
            this.userSettings.DefaultProjectPath = this.DefaultProjectPath;
            this.userSettings.CamerasFolder = this.CamerasPath;
            this.userSettings.EnvironmentsFolder = this.EnvironmentsPath;
            this.userSettings.ImagesFolder = this.ImagesPath;
            this.userSettings.MaterialsFolder = this.MaterialsPath;
            this.userSettings.ModelsFolder = this.ModelsPath;
            this.userSettings.PlatesFolder = this.PlatesPath;
            this.userSettings.ProjectsFolder = this.ProjectsPath;
            this.userSettings.TexturesFolder = this.TexturesPath;
            this.userSettings.LightsFolder = this.LightsPath;
            this.userSettings.AutoSizeImportedModelsByDefault = this.AutoSizeImportedModelsByDefault;
            this.userSettings.AutoSizeMinLongestEdge = this.AutoSizeMinLongestEdge;
            this.userSettings.AutoSizeMaxLongestEdge = this.AutoSizeMaxLongestEdge;
            this.userSettings.AutoSizeUsingPowerOfTenFactors = this.AutoSizeUsingPowerOfTenFactors;
            this.userSettings.AutosaveFolder = this.AutosaveFolder;
            this.userSettings.EnableAutosave = this.IsAutosaveEnabled;
            this.userSettings.AutosaveFrequency = this.AutosaveFrequency;
            this.userSettings.StoreAutoPaintInformation = this.StoreAutoPaintInformation;
            this.userSettings.MaximumAutoPaintStorage = this.MaximumAutoPaintStorage;
            this.userSettings.MaximumCacheStorage = this.MaximumCacheStorage;

            this.userSettings.IsLiveRender = this.IsLiveRender;
            this.userSettings.DisplayMethod = this.DisplayMethod;
            this.userSettings.AutoPauseRendering = this.AutoPauseRendering;
            this.userSettings.ImageFiltering = this.ImageFiltering;
            this.userSettings.EnableTooltips = this.EnableTooltips;
            this.userSettings.EnableCameraMoveUndo = this.UndoCameraMovements;
            this.userSettings.ViewportNavigationMode = this.ViewportNavigationMode;
            this.userSettings.EnableMultiViewportHighlighting = this.EnableMultiViewportHighlighting;
            // Width and height are doubles in the view model and are truncated by the int cast, so
            // 1920.9 is saved as 1920.
            this.userSettings.DefaultResolutionWidth = (int)this.DefaultResolutionWidth;
            this.userSettings.DefaultResolutionHeight = (int)this.DefaultResolutionHeight;

            this.sharedSettings.PowerboostUserName = this.PowerboostUserName;
            this.sharedSettings.PowerboostServer = this.PowerboostServer;
            this.sharedSettings.PowerboostPort = this.PowerboostPort;
            this.sharedSettings.ShowWatermark = this.ShowWatermark;
            // The kernel time and the safety factor are held as doubles for binding and narrowed
            // to float for storage.
            this.userSettings.MaximumCudaKernelTime = (float)this.MaxCudaKernelTime;
            this.userSettings.TimeoutSafetyFactor = (float)this.TimeoutSafetyFactor;
            this.userSettings.AutoOpenQueueClient = this.AutoOpenQueueClient;
            this.userSettings.FastRenderingSampleCount = this.IrtSampleCount;
            this.userSettings.AccurateRenderingSampleCount = this.IraySampleCount;
            // Because the DenoiserInitialized getter already requires HardwareSupportsDenoiser,
            // the stored flag is false on unsupported hardware whatever the user chose.
            this.userSettings.DenoiserInitialized = this.DenoiserInitialized && this.HardwareSupportsDenoiser;
            this.userSettings.DenoiserPassCount = this.DenoiserPassCount;
            this.userSettings.DenoiserShowButton = this.DenoiserShowButton;
            this.userSettings.MinimumGraphicsMemoryForDenoiser = this.MinimumGraphicsMemoryForDenoiser;
            this.userSettings.InteractivityAccelerationMode = this.InteractivityAccelerationMode;
            this.userSettings.ExportAllCameras = this.ExportAllCameras;
            this.userSettings.AutomaticallyOpenOutputVideoFiles = this.AutomaticallyOpenOutputVideoFiles;
            this.userSettings.StartEasyMode = this.StartEasyMode;

            this.userSettings.SpacemouseNavigationMode = this.SpacemouseNavigationMode;
            this.userSettings.PreviewMaterialAssignment = this.PreviewMaterialAssignment;
            this.userSettings.EnableLiveThumbnailUpdate = this.EnableLiveThumbnailUpdate;
            this.userSettings.TilingStrategy = this.TilingStrategy;
            this.userSettings.ShowDecalFacingUI = this.ShowDecalFacingUi;
            this.userSettings.InstancingEnabled = this.InstancingEnabled;
            this.userSettings.ShadowTerminatorForceOn = this.ShadowTerminatorForceOn;
            this.userSettings.Depth = this.Depth;
            this.userSettings.DepthFast = this.DepthFast;
            this.userSettings.DepthReflect = this.DepthReflect;
            this.userSettings.DepthReflectFast = this.DepthReflectFast;
            this.userSettings.DepthRefract = this.DepthRefract;
            this.userSettings.DepthRefractFast = this.DepthRefractFast;
            this.userSettings.DepthShadow = this.DepthShadow;
            this.userSettings.DepthShadowFast = this.DepthShadowFast;
            this.userSettings.DepthCutout = this.DepthCutout;
            this.userSettings.DepthCutoutFast = this.DepthCutoutFast;

            // sharedSettings keeps its own copy of the projects and images folders, so both stores
            // receive the same two paths.
            this.sharedSettings.ProjectsFolder = this.ProjectsPath;
            this.sharedSettings.ImagesFolder = this.ImagesPath;

            // Turns the selected MaximumResolution value into an explicit width and height on
            // userSettings.
            SaveResolutionPropertiesToDataModel();

            // The level stays null until an anti-aliasing entry has been selected. In that case
            // the AntialiasingLevel already in globalDrawingSettings is kept.
            if (this.selectedAntiAliasingLevel != null)
            {
                this.globalDrawingSettings.AntialiasingLevel = this.selectedAntiAliasingLevel.Value;
            }

            // These three writes read the backing fields directly. The matching properties return
            // the same fields.
            this.globalDrawingSettings.BloomIntensity = this.bloomIntensity;
            this.globalDrawingSettings.EnableBandingRemovalNoise = this.enableBandingRemovalNoise;
            this.globalDrawingSettings.EnablePackedNormals = this.enablePackedNormals;

            // Added this for the new UI where its no longer one control
            this.globalDrawingSettings.ShadowMapQuality = Math.Min(this.shadowQuality, this.MaxShadowQuality);
            // One slider value feeds two settings. ShadowMapQuality is clamped to MaxShadowQuality
            // on the line above, and any value past that maximum turns on colored shadows. With
            // MaxShadowQuality 3, a slider value of 4 stores quality 3 with colored shadows on,
            // while 2 stores quality 2 with them off.
            this.globalDrawingSettings.EnableColoredShadows = this.shadowQuality > this.MaxShadowQuality;

            // Each selected Int2 is written into the CurrentResolution of the matching entry on
            // globalDrawingSettings.Resolutions.
            this.globalDrawingSettings.Resolutions.ShadowMapSetting.CurrentResolution = this.selectedShadowResolution;
            this.globalDrawingSettings.Resolutions.EnvironmentMapSetting.CurrentResolution = this.selectedEnvironmentResolution;
            this.globalDrawingSettings.Resolutions.GlossMapSetting.CurrentResolution = this.selectedGlossResolution;
            this.globalDrawingSettings.Resolutions.MaximumTextureSizeSetting.CurrentResolution = this.selectedMaximumTextureResolution;

            // Turntable defaults are written only when the product's feature settings support
            // turntable presentation. Otherwise the stored values are left as they were.
            if(this.FeatureSettings.SupportsTurntablePresentation)
            {
                this.userSettings.UseDefaultTurntableSize = this.UseDefaultTurntableSize;
                this.userSettings.DefaultTurntableSize = this.DefaultTurntableSize;
            }

            // animationSettings may be null. When it is present its defaults are assigned and
            // saved at once through its own Save, apart from the two saves at the end of this
            // method.
            if (this.animationSettings != null)
            {
                this.animationSettings.DefaultAnimationTangentRuleIn = this.DefaultAnimationTangentRuleIn;
                this.animationSettings.DefaultAnimationTangentRuleOut = this.DefaultAnimationTangentRuleOut;
                this.animationSettings.DefaultTensionIn = this.DefaultTensionIn;
                this.animationSettings.DefaultTensionOut = this.DefaultTensionOut;
                this.animationSettings.DefaultMotionEaseIn = this.DefaultMotionEaseIn;
                this.animationSettings.DefaultMotionEaseOut = this.DefaultMotionEaseOut;
                this.animationSettings.Save();
            }

            if (this.localQueueSettings != null)
            {
                int j;
                // The queue port is edited as text. If it does not parse as an int, sharedSettings
                // gets 8070 instead, so "abc" stores 8070 and "9000" stores 9000.
                if (!int.TryParse(this.queuePort, out j))
                {
                    j = 8070;
                }

                this.sharedSettings.LocalQueuePort = j;

                // localQueueSettings receives the raw, unparsed port text, not the parsed number.
                this.localQueueSettings.QueuePort = this.queuePort;
                this.localQueueSettings.DeleteAfterDays = this.deleteAfterDays;
                this.localQueueSettings.DeleteBelowPercent = this.deleteBelowPercent;
                // The deletion thresholds go to both the queue settings and sharedSettings, so
                // both stores hold the same numbers.
                this.sharedSettings.DeleteAfterDays = this.deleteAfterDays;
                this.sharedSettings.DeleteBelowPercent = this.deleteBelowPercent;
                this.localQueueSettings.RenderTimeout = this.renderTimeout;
                this.localQueueSettings.QueueOutputDirectory = this.queueOutputDirectory;

                // localQueueSettings.Save runs only when a queue setter has marked the queue as
                // modified since the last save. The flag is reset at the end of this method.
                if (this.IsQueueModified)
                {
                    this.localQueueSettings.Save();
                }
            }

            // Stores the culture picked through CurrentCulture. That setter has already flagged
            // the restart.
            this.sharedSettings.UserUICulture = this.currentCulture;

            // Copies the device view model's configuration into userSettings, using the renderer
            // API taken from the document context's IRendererApiManager.
            RenderDeviceConfiguration.CopyToUserSettings(this._renderDeviceModeViewModel.DeviceConfiguration, this.userSettings, this.documentContext.Get<Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IRendererApiManager>().RendererApi);

            this.userSettings.UseForOffline = this._renderDeviceModeViewModel.UseforOffline;
            // Only _renderEngine is saved as the active engine. The dialog's pending choice is
            // stored separately on the next assignment.
            this.userSettings.RenderEngine = this._renderEngine;

            // Used for informative use only, when the switch happens on save, it actually gets written to Render Engine above
            this.userSettings.PendingRenderEngine = this._pendingRenderEngine;


            // Reading ClusterProfilesViewModel may look it up from the main view context. When
            // nothing is found, no cluster profiles are saved.
            var clusterProfilesViewModel = this.ClusterProfilesViewModel;
            if (clusterProfilesViewModel != null)
            {
                this.clusterProfilesDataProvider.SaveClusterProfiles(clusterProfilesViewModel.ClusterProfilesCollection);
            }

            // Both stores are saved only after all assignments above, so each Save sees the
            // complete set of new values.
            this.userSettings.Save();
            this.sharedSettings.Save();
            // Cleared through the property, so bindings see the queue as unmodified once the save
            // has run.
            this.IsQueueModified = false;
        }

        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether the renderer user interface is currently loaded on a .evo or .mcp file.
        /// </summary>
        public bool ProjectIsloaded { get; set; }

        /// <summary>
        /// Gets or sets the currently active render engine.
        /// </summary>
        /// <remarks>
        /// Shouldn't be switched while rendering.
        /// </remarks>
        public RenderEngine RenderEngine
        {
            get
            {
                return this._renderEngine;
            }
            set
            {
                // An equal value returns before notifying. Unlike PendingRenderEngine, setting
                // this property never raises RestartModification.
                if (this._renderEngine == value)
                    return;
                this._renderEngine = value;
                RaiseThisPropertyChanged("RenderEngine");
            }
        }

        /// <summary>
        /// Holds the engine chosen in the dialog. CopyViewModelToDataModel saves it apart from
        /// RenderEngine, and ShowBoostUi, ShowBoostOpenProjectMessage and IsProRenderPendingEngine
        /// are all derived from it.
        /// </summary>
        public RenderEngine PendingRenderEngine
        {
            get
            {
                return this._pendingRenderEngine;
            }
            set
            {
                if (this._pendingRenderEngine == value)
                    return;
                this._pendingRenderEngine = value;
                RaiseThisPropertyChanged("PendingRenderEngine");
                // The three derived flags have no backing fields of their own, so their bindings
                // are refreshed from here.
                RaisePropertyChanged("ShowBoostUi");
                RaisePropertyChanged("ShowBoostOpenProjectMessage");
                RaisePropertyChanged("IsProRenderPendingEngine");

                // A restart is requested only outside initialization and only when the process was
                // not started with -hotswaprenderengine. With that switch, changing the pending
                // engine leaves RestartModification untouched.
                if (!this.initializing && !this.hotSwapRenderEngine)
                {
                    this.RestartModification = true;
                }
            }
        }

        /// <summary>
        /// True once AntiAliasingLevels holds at least one entry, which
        /// GetAntiAliasingPropertiesFromViewModel provides whenever MaximumAntialiasingQuality is 0
        /// or more.
        /// </summary>
        public bool AntiAliasingLevelsInitialized
        {
            get
            {
                return this.AntiAliasingLevels.Any();
            }
        }

        /// <summary>
        /// The null-conditional makes this null when _productSettings is null, instead of throwing.
        /// </summary>
        public IFeatureSettings FeatureSettings => this._productSettings?.FeatureSettings;

        public IProductSettings ProductSettings
        {
            // We don't need to check _productSettings for null here because the selection of products should be assuming these values, and will NRE if not initialized.
            get
            {
                return this._productSettings;
            }
        }

        /// <summary>
        /// When something in the queue UI changes we need to be able to reopen it (i.e. clear caches, change
        /// ports, etc.)
        /// </summary>
        public bool IsQueueModified
        {
            get
            {
                return this.isQueueModified;
            }
            // The queue setters further down write the isQueueModified field directly. This
            // notification therefore fires only when the property itself is assigned, as
            // CopyViewModelToDataModel does when clearing it.
            set
            {
                if (this.isQueueModified == value) return;
                this.isQueueModified = value;
                RaiseThisPropertyChanged("IsQueueModified");
            }
        }

        /// <summary>
        /// When something in the earlier versions of the dropdown changes we need to restart(i.e. clear caches, change
        /// ports, etc.)
        /// We wont need this once if we move to the dynamic binding
        /// </summary>
        public bool RestartModification
        {
            get
            {
                return this.restartModification;
            }
            // Every assignment made by this class sets the flag to true, so clearing it is left to
            // callers. An equal value raises nothing.
            set
            {
                if (this.restartModification == value) return;
                this.restartModification = value;
                RaiseThisPropertyChanged("RestartModification");
            }
        }

        /// <summary>
        /// Creating an instance is how live mode is applied. The constructor's only effect is to
        /// set ForceUseForOffline to true on the given device view model, and IsLiveRender discards
        /// the object.
        /// </summary>
        public class LiveRenderMode : IRenderMode
        {
            public LiveRenderMode(RenderDeviceModeViewModel renderDeviceModeViewModel)
            {
                // Set render device to CPU for live rendering
                renderDeviceModeViewModel.ForceUseForOffline = true;
            }

        }
        /// <summary>
        /// Counterpart of LiveRenderMode. Its constructor sets ForceUseForOffline to false, and the
        /// created object is not kept.
        /// </summary>
        public class BackGroundRenderMode : IRenderMode
        {
            public BackGroundRenderMode(RenderDeviceModeViewModel renderDeviceModeViewModel)
            {
                // Set render device to GPU for background rendering

                renderDeviceModeViewModel.ForceUseForOffline = false;
            }

        }
        #region IsLiveRender

        // This boolean is used to manage mode GPU for interactive and CPU for offline and vice-verse.
        private bool _isLiveRender;

        /// <summary>
        /// Gets or sets a value that controls whether LiveRenderUI is turned on or off.
        /// </summary>
        public bool IsLiveRender
        {
            get
            {
                return this._isLiveRender;
            }
            set
            {
                // There is no equality check. Every assignment, even of the same value, re-applies
                // ForceUseForOffline through a new mode object and raises IsLiveRender.
                this._isLiveRender = value;

                if (this._isLiveRender)
                    new LiveRenderMode(this._renderDeviceModeViewModel);
                else
                    new BackGroundRenderMode(this._renderDeviceModeViewModel);

                RaiseThisPropertyChanged("IsLiveRender");
            }
        }
        #endregion
        /// <summary>
        /// Gets or sets the display method type that the viewport should be using. The available values for this properties are defined in the DisplayMethodEnum enumeration.
        /// </summary>
        public DisplayMethodEnum DisplayMethod
        {
            get
            {
                return this.displayMethod;
            }
            set
            {
                // Like AutoPauseRendering and ImageFiltering below, this setter notifies on every
                // assignment, including one that repeats the current value.
                this.displayMethod = value;
                RaiseThisPropertyChanged("DisplayMethod");
            }
        }

        /// <summary>
        /// Gets or sets a value that controls whether Auto Pausing is turned on or off.
        /// </summary>
        public Boolean AutoPauseRendering
        {
            get { return this.autoPauseRendering; }
            set
            {
                this.autoPauseRendering = value;
                RaiseThisPropertyChanged("AutoPauseRendering");
            }
        }

        /// <summary>
        /// Gets or sets a value that controls whether Image Filtering is turned on or off.
        /// </summary>
        public Boolean ImageFiltering
        {
            get
            {
                return this.imageFiltering;
            }
            set
            {
                this.imageFiltering = value;
                RaiseThisPropertyChanged("ImageFiltering");
            }
        }


        /// <summary>
        /// Saved to EnablePackedNormals in CopyViewModelToDataModel, where the EnablePackedNormals
        /// property's value is written afterwards and replaces it.
        /// </summary>
        public bool CompressMeshes
        {
            get
            {
                return this.compressMeshes;
            }
            set
            {
                this.compressMeshes = value;
                RaiseThisPropertyChanged("CompressMeshes");
            }
        }

        /// <summary>
        /// Gets or sets the SelfShadows
        /// </summary>
        public Boolean SelfShadows
        {
            get { return this.selfShadows; }
            set
            {
                if (this.selfShadows == value) return;
                this.selfShadows = value;
                RaiseThisPropertyChanged("SelfShadows");
            }
        }

        /// <summary>
        /// Gets or sets the AdvancedLighting
        /// </summary>
        public Boolean AdvancedLighting
        {
            get { return this.advancedLighting; }
            set
            {
                if (this.advancedLighting == value) return;
                this.advancedLighting = value;
                RaiseThisPropertyChanged("AdvancedLighting");
            }
        }

        /// <summary>
        /// Gets or sets the FastUpdates
        /// </summary>
        public Boolean FastUpdates
        {
            get { return this.fastUpdates; }
            set
            {
                if (this.fastUpdates == value) return;
                this.fastUpdates = value;
                RaiseThisPropertyChanged("FastUpdates");
            }
        }

        /// <summary>
        /// Gets or sets the ProjectFilePath
        /// </summary>
        public string ProjectFilePath
        {
            get { return this.projectFilePath; }
            set
            {
                if (this.projectFilePath == value) return;
                this.projectFilePath = value;
                RaiseThisPropertyChanged("ProjectFilePath");
            }
        }

        /// <summary>
        /// Gets or sets the AutoPerformanceDuringCameraManipulation
        /// </summary>
        public Boolean AutoPerformanceDuringCameraManipulation
        {
            get { return this.autoPerformanceDuringCameraManipulation; }
            set
            {
                if (this.autoPerformanceDuringCameraManipulation == value) return;
                this.autoPerformanceDuringCameraManipulation = value;
                RaiseThisPropertyChanged("AutoPerformanceDuringCameraManipulation");
            }
        }
        /// <summary>
        /// Gets or sets the AutoPerformanceDuringObjectManipulation
        /// </summary>
        public Boolean AutoPerformanceDuringObjectManipulation
        {
            get { return this.autoPerformanceDuringObjectManipulation; }
            set
            {
                if (this.autoPerformanceDuringObjectManipulation == value) return;
                this.autoPerformanceDuringObjectManipulation = value;
                RaiseThisPropertyChanged("AutoPerformanceDuringObjectManipulation");
            }
        }
        /// <summary>
        /// Gets or sets the AutoPerformanceDuringMaterialDragAndDrop
        /// </summary>
        public Boolean AutoPerformanceDuringMaterialDragAndDrop
        {
            get { return this.autoPerformanceDuringMaterialDragAndDrop; }
            set
            {
                if (this.autoPerformanceDuringMaterialDragAndDrop == value) return;
                this.autoPerformanceDuringMaterialDragAndDrop = value;
                RaiseThisPropertyChanged("AutoPerformanceDuringMaterialDragAndDrop");
            }
        }
        /// <summary>
        /// Gets or sets the UpdateMaterialSphere
        /// </summary>
        public Boolean UpdateMaterialSphere
        {
            get { return this.updateMaterialSphere; }
            set
            {
                if (this.updateMaterialSphere == value) return;
                this.updateMaterialSphere = value;
                RaiseThisPropertyChanged("UpdateMaterialSphere");
            }
        }
        /// <summary>
        /// Gets or sets the DynamicMaterialSphere
        /// </summary>
        public Boolean DynamicMaterialSphere
        {
            get { return this.dynamicMaterialSphere; }
            set
            {
                if (this.dynamicMaterialSphere == value) return;
                this.dynamicMaterialSphere = value;
                RaiseThisPropertyChanged("DynamicMaterialSphere");
            }
        }
        /// <summary>
        /// Gets or sets the PreviewMaterial
        /// </summary>
        public Boolean PreviewMaterial
        {
            get { return this.previewMaterial; }
            set
            {
                if (this.previewMaterial == value) return;
                this.previewMaterial = value;
                RaiseThisPropertyChanged("PreviewMaterial");
            }
        }

        /// <summary>
        /// Gets or sets the DefaultProjectPath
        /// </summary>
        public string DefaultProjectPath
        {
            get { return this.defaultProjectPath; }
            set
            {
                // Unlike most folder setters that follow, changing this path does not set
                // RestartModification.
                if (this.defaultProjectPath == value) return;
                this.defaultProjectPath = value;
                RaiseThisPropertyChanged("DefaultProjectPath");
            }
        }
        /// <summary>
        /// Gets or sets the CamerasPath
        /// </summary>
        public string CamerasPath
        {
            get { return this.camerasPath; }
            set
            {
                if (this.camerasPath == value) return;
                // The null check skips the first assignment, so filling the field from its initial
                // null does not request a restart. Any later change to a different path does.
                if (this.camerasPath != null)
                {
                    // If we change the folder location then new uploads will go into the
                    // new folder.  This should clear the upload cache and prevent that 
                    // from happening
                    this.RestartModification = true;
                }

                this.camerasPath = value;
                RaiseThisPropertyChanged("CamerasPath");
            }
        }
        /// <summary>
        /// Gets or sets the LightsPath
        /// </summary>
        public string LightsPath
        {
            get { return this.lightsPath; }
            set
            {
                // This folder setter has no RestartModification step, so moving the lights folder
                // leaves the restart flag as it was.
                if (this.lightsPath == value) return;
                this.lightsPath = value;
                RaiseThisPropertyChanged("LightsPath");
            }
        }
        /// <summary>
        /// Gets or sets the EnvironmentsPath
        /// </summary>
        public string EnvironmentsPath
        {
            get { return this.environmentsPath; }
            set
            {
                if (this.environmentsPath == value) return;
                // Same rule as CamerasPath: a change from one non-null path to another, such as
                // one environments folder to a different one, flags a restart.
                if (this.environmentsPath != null)
                {
                    // If we change the folder location then new uploads will go into the
                    // new folder.  This should clear the upload cache and prevent that 
                    // from happening
                    this.RestartModification = true;
                }

                this.environmentsPath = value;
                RaiseThisPropertyChanged("EnvironmentsPath");
            }
        }
        /// <summary>
        /// Gets or sets the ImagesPath
        /// </summary>
        public string ImagesPath
        {
            get { return this.imagesPath; }
            set
            {
                if (this.imagesPath == value) return;
                // ImagesPath is also saved to sharedSettings.ImagesFolder, so a change here
                // reaches both stores when the options are saved.
                if (this.imagesPath != null)
                {
                    // If we change the folder location then new uploads will go into the
                    // new folder.  This should clear the upload cache and prevent that 
                    // from happening
                    this.RestartModification = true;
                }

                this.imagesPath = value;
                RaiseThisPropertyChanged("ImagesPath");
            }
        }
        /// <summary>
        /// Gets or sets the MaterialsPath
        /// </summary>
        public string MaterialsPath
        {
            get { return this.materialsPath; }
            set
            {
                if (this.materialsPath == value) return;
                if (this.materialsPath != null)
                {
                    // If we change the folder location then new uploads will go into the
                    // new folder.  This should clear the upload cache and prevent that 
                    // from happening
                    this.RestartModification = true;
                }

                this.materialsPath = value;
                RaiseThisPropertyChanged("MaterialsPath");
            }
        }
        /// <summary>
        /// Gets or sets the ModelsPath
        /// </summary>
        public string ModelsPath
        {
            get { return this.modelsPath; }
            set
            {
                if (this.modelsPath == value) return;
                // Assigning the same string returns at the equality check before the null check,
                // so re-selecting the current models folder never flags a restart.
                if (this.modelsPath != null)
                {
                    // If we change the folder location then new uploads will go into the
                    // new folder.  This should clear the upload cache and prevent that 
                    // from happening
                    this.RestartModification = true;
                }

                this.modelsPath = value;
                RaiseThisPropertyChanged("ModelsPath");
            }
        }
        /// <summary>
        /// Gets or sets the PlatesPath
        /// </summary>
        public string PlatesPath
        {
            get { return this.platesPath; }
            set
            {
                if (this.platesPath == value) return;
                if (this.platesPath != null)
                {
                    // If we change the folder location then new uploads will go into the
                    // new folder.  This should clear the upload cache and prevent that 
                    // from happening
                    this.RestartModification = true;
                }

                this.platesPath = value;
                RaiseThisPropertyChanged("PlatesPath");
            }
        }
        /// <summary>
        /// Gets or sets the ProjectsPath
        /// </summary>
        public string ProjectsPath
        {
            get { return this.projectsPath; }
            set
            {
                if (this.projectsPath == value) return;
                // Like ImagesPath, this path is written to both userSettings.ProjectsFolder and
                // sharedSettings.ProjectsFolder on save.
                if (this.projectsPath != null)
                {
                    // If we change the folder location then new uploads will go into the
                    // new folder.  This should clear the upload cache and prevent that 
                    // from happening
                    this.RestartModification = true;
                }

                this.projectsPath = value;
                RaiseThisPropertyChanged("ProjectsPath");
            }
        }
        /// <summary>
        /// Gets or sets the TexturesPath
        /// </summary>
        public string TexturesPath
        {
            get { return this.texturesPath; }
            set
            {
                if (this.texturesPath == value) return;
                // The same null-then-compare rule applies as for the other folders that flag
                // restarts.
                if (this.texturesPath != null)
                {
                    // If we change the folder location then new uploads will go into the
                    // new folder.  This should clear the upload cache and prevent that 
                    // from happening
                    this.RestartModification = true;
                }

                this.texturesPath = value;
                RaiseThisPropertyChanged("TexturesPath");
            }
        }

        public string DefaultCachePath
        {
            // Read live from userSettings on each access. It is the root that
            // GetCacheDirectorySize walks.
            get { return this.userSettings.DefaultCachePath; }
        }

        public bool AllowAutoPaint
        {
            get;
            private set;
        }

        public bool AutoPaintDataPresent
        {
            get
            {
                return this.autoPaintDataPresent;
            }
            set
            {
                if (this.autoPaintDataPresent == value) return;
                this.autoPaintDataPresent = value;
                RaiseThisPropertyChanged("AutoPaintDataPresent");
            }
        }

        public bool CacheDataAvailable
        {
            get
            {
                // Evaluating this reads CurrentCacheStorage, which walks the whole cache folder
                // tree on disk each time. The result is true when that size is above zero.
                return this.CurrentCacheStorage > 0;
            }
        }

        /// <summary>
        /// Gets or sets the AutoSizeImportedModelsByDefault
        /// </summary>
        public Boolean AutoSizeImportedModelsByDefault
        {
            get { return this.autoSizeImportedModelsByDefault; }
            set
            {
                if (this.autoSizeImportedModelsByDefault == value) return;
                this.autoSizeImportedModelsByDefault = value;
                RaiseThisPropertyChanged("AutoSizeImportedModelsByDefault");
            }
        }
        /// <summary>
        /// Gets or sets the AutoSizeMinLongestEdge
        /// </summary>
        public float AutoSizeMinLongestEdge
        {
            get { return this.autoSizeMinLongestEdge; }
            set
            {
                if (this.autoSizeMinLongestEdge == value) return;
                this.autoSizeMinLongestEdge = value;
                RaiseThisPropertyChanged("AutoSizeMinLongestEdge");
            }
        }
        /// <summary>
        /// Gets or sets the AutoSizeMaxLongestEdge
        /// </summary>
        public float AutoSizeMaxLongestEdge
        {
            get { return this.autoSizeMaxLongestEdge; }
            set
            {
                if (this.autoSizeMaxLongestEdge == value) return;
                this.autoSizeMaxLongestEdge = value;
                RaiseThisPropertyChanged("AutoSizeMaxLongestEdge");
            }
        }
        /// <summary>
        /// Gets or sets the AutoSizeUsingPowerOfTenFactors
        /// </summary>
        public Boolean AutoSizeUsingPowerOfTenFactors
        {
            get { return this.autoSizeUsingPowerOfTenFactors; }
            set
            {
                if (this.autoSizeUsingPowerOfTenFactors == value) return;
                this.autoSizeUsingPowerOfTenFactors = value;
                RaiseThisPropertyChanged("AutoSizeUsingPowerOfTenFactors");
            }
        }

        public bool StoreAutoPaintInformation
        {
            get
            {
                return this.storeAutoPaintInformation;
            }
            set
            {
                if (this.storeAutoPaintInformation == value) return;
                this.storeAutoPaintInformation = value;
                RaiseThisPropertyChanged("StoreAutoPaintInformation");
            }
        }

        /// <summary>
        /// Gets or sets the maximum auto paint storage
        /// </summary>
        public int MaximumAutoPaintStorage
        {
            get
            {
                return this.maximumAutoPaintStorage;
            }
            set
            {
                if (this.maximumAutoPaintStorage == value) return;
                this.maximumAutoPaintStorage = value;
                RaiseThisPropertyChanged("MaximumAutoPaintStorage");
                // AutoPaintStorageUsedPercentage divides by this maximum, so its binding is
                // refreshed as well.
                RaisePropertyChanged("AutoPaintStorageUsedPercentage");
            }
        }

        public float MaximumCacheStorage
        {
            get { return this._maximumCacheStorage; }
            set
            {
                // Values within 0.01 of the current one count as equal. Moving from 10.000 to
                // 10.005 raises nothing, while 10.02 is stored and notified.
                if (Math.Abs(this._maximumCacheStorage - value) < 0.01) return;
                this._maximumCacheStorage = value;
                RaiseThisPropertyChanged("MaximumCacheStorage");
                RaisePropertyChanged("CacheStorageUsedPercentage");
            }
        }

        /// <summary>
        /// This is the size of the current auto paint data folder
        /// </summary>
        public float CurrentAutoPaintStorage
        {
            get
            {
                // Only the concrete AutoPaintingManager exposes AutoPaintDataFilePath. Any other
                // IAutoPaintingManager implementation makes this property read 0.
                var autoPaintingManager1 = this.autoPaintingManager as AutoPaintingManager;

                // GetDirectorySize already divides the .bmf byte total by 1024, and this divides
                // by 1024 again. So 3,145,728 bytes becomes 3072 and then 3.
                if (autoPaintingManager1 != null)
                    return GetDirectorySize(autoPaintingManager1.AutoPaintDataFilePath) / 1024f;

                return 0;
            }
            // Assignments are ignored. The getter recomputes the size from disk on every read.
            set
            {
            }
        }

        public float CurrentCacheStorage
        {
            get
            {
                // GetCacheDirectorySize returns the byte total divided by 1024, and this divides
                // by 1024 twice more. So 2,147,483,648 bytes becomes 2,097,152 and then 2.
                var size = this.GetCacheDirectorySize();

                return size / (1024.0f * 1024.0f);
            }
            set
            {
            }
        }

        public float AutoPaintStorageUsedPercentage
        {
            get
            {
                // The int maximum is promoted to float, so 512 used against a maximum of 2048
                // gives 25. A maximum of 0 gives positive infinity under IEEE float rules, or NaN
                // when usage is also 0.
                return this.CurrentAutoPaintStorage / this.maximumAutoPaintStorage * 100.0f;
            }
            set
            {
            }
        }

        public float CacheStorageUsedPercentage
        {
            get
            {
                // Each evaluation scans the cache tree through CurrentCacheStorage. A
                // MaximumCacheStorage of 0 yields infinity or NaN in the same way as the
                // auto-paint percentage.
                return this.CurrentCacheStorage / this.MaximumCacheStorage * 100.0f;
            }
            set
            {
            }
        }

        /// <summary>
        /// Get the size of the provided path
        /// </summary>
        /// <param name="p">The path to get the size from</param>
        /// <returns>The size of the directory at the provided path</returns>
        private static long GetDirectorySize(string p)
        {
            // Counts only files matching *.bmf directly inside the folder, without searching
            // subfolders, and a missing folder gives 0. The byte sum is divided by 1024 in float
            // and truncated to long, so 1,500 bytes returns 1.
            if (!Directory.Exists(p))
            {
                return 0;
            }

            // Get the size?
            return (long)(Directory.GetFiles(p, "*.bmf").Select(name => new FileInfo(name)).Select(info => info.Length).Sum() / 1024.0f);
        }

        public long GetCacheDirectorySize()
        {
            // Unlike GetDirectorySize, this counts every file at any depth under DefaultCachePath.
            // A missing cache folder gives 0, and the total is divided by 1024 and truncated, so
            // 10,240 bytes gives 10.
            if (!Directory.Exists(this.DefaultCachePath))
            {
                return 0;
            }

            List<string> files = new List<string>();

            // The list is filled in place by the recursive walk before any file sizes are read.
            this.ProcessDirectoryRecursively(this.DefaultCachePath, ref files);

            // Get the size?
            return (long)(files.Select(name => new FileInfo(name)).Select(info => info.Length).Sum() / 1024.0f);
        }

        /// <summary>
        /// Walks depth-first: it adds the files in rootPath, then recurses into each subdirectory
        /// with the same list, so the list ends up holding every file below the root. Any exception
        /// from Directory.GetFiles or GetDirectories is not caught here and reaches the caller.
        /// </summary>
        private void ProcessDirectoryRecursively(string rootPath,
                                  ref List<string> files)
        {
            files.AddRange(Directory.GetFiles(rootPath));
            foreach (string directory in Directory.GetDirectories(rootPath))
            {
                this.ProcessDirectoryRecursively(directory, ref files);
            }
        }

        public Boolean AutomaticallyOpenOutputVideoFiles
        {
            get { return this._automaticallyOpenOutputVideoFiles; }
            set
            {
                // This setter has no equality check, so bindings are notified on every assignment.
                this._automaticallyOpenOutputVideoFiles = value;
                RaiseThisPropertyChanged("AutomaticallyOpenOutputVideoFiles");
            }
        }

        /// <summary>
        /// Gets or sets the UseGlossMapBins
        /// </summary>
        public Boolean UseGlossMapBins
        {
            get { return this.useGlossMapBins; }
            set
            {
                if (this.useGlossMapBins == value) return;
                this.useGlossMapBins = value;
                RaiseThisPropertyChanged("UseGlossMapBins");
            }
        }

        /// <summary>
        /// Gets or sets the DisplayWorldAxes
        /// </summary>
        public Boolean DisplayWorldAxes
        {
            // This and the display flags around it start false and reach globalDrawingSettings
            // only when CopyViewModelToDataModel runs.
            get { return this.displayWorldAxes; }
            set
            {
                if (this.displayWorldAxes == value) return;
                this.displayWorldAxes = value;
                RaiseThisPropertyChanged("DisplayWorldAxes");
            }
        }
        /// <summary>
        /// Gets or sets the DisplayModelBoundingBoxes
        /// </summary>
        public Boolean DisplayModelBoundingBoxes
        {
            get { return this.displayModelBoundingBoxes; }
            set
            {
                if (this.displayModelBoundingBoxes == value) return;
                this.displayModelBoundingBoxes = value;
                RaiseThisPropertyChanged("DisplayModelBoundingBoxes");
            }
        }
        /// <summary>
        /// Gets or sets the DisplayPartsBoundingBoxes
        /// </summary>
        public Boolean DisplayPartsBoundingBoxes
        {
            get { return this.displayPartsBoundingBoxes; }
            set
            {
                if (this.displayPartsBoundingBoxes == value) return;
                this.displayPartsBoundingBoxes = value;
                RaiseThisPropertyChanged("DisplayPartsBoundingBoxes");
            }
        }
        /// <summary>
        /// Gets or sets the ShowSelectionOutline
        /// </summary>
        public Boolean ShowSelectionOutline
        {
            get { return this.showSelectionOutline; }
            set
            {
                if (this.showSelectionOutline == value) return;
                this.showSelectionOutline = value;
                RaiseThisPropertyChanged("ShowSelectionOutline");
            }
        }

        /// <summary>
        /// Gets or sets the ShowCameras
        /// </summary>
        public Boolean ShowCameras
        {
            get { return this.showCameras; }
            set
            {
                if (this.showCameras == value) return;
                this.showCameras = value;
                RaiseThisPropertyChanged("ShowCameras"); ;
            }
        }

        /// <summary>
        /// Gets or sets the ShowWatermark value
        /// </summary>
        public Boolean ShowWatermark
        {
            get { return this.showWatermark; }
            set
            {
                // Unlike the other display flags, this one is saved to sharedSettings rather than
                // globalDrawingSettings.
                if (this.showWatermark == value) return;
                this.showWatermark = value;
                RaiseThisPropertyChanged("ShowWatermark"); ;
            }
        }

        #region Tooltip Settings

        /// <summary>
        /// Gets or sets the EnableTooltips setting
        /// </summary>
        public Boolean EnableTooltips
        {
            get { return this.enableTooltips; }
            set
            {
                // RestartModification is set before the field changes, and only when the value
                // really differs.
                if (this.enableTooltips == value) return;
                this.RestartModification = true;
                this.enableTooltips = value;
                RaiseThisPropertyChanged("EnableTooltips"); ;
            }
        }
        #endregion

        #region Interaction Settings

        /// <summary>
        /// Gets or sets the enable multi viewport highlighting
        /// </summary>
        public bool EnableMultiViewportHighlighting
        {
            get
            {
                return this.enableMultiViewportHighlighting;
            }
            set
            {
                if (this.enableMultiViewportHighlighting == value) return;
                this.enableMultiViewportHighlighting = value;
                RaiseThisPropertyChanged("EnableMultiViewportHighlighting");
            }
        }

        public bool StartEasyMode
        {
            get { return this._startEasyMode; }
            set
            {
                // No equality check: any assignment notifies, and the value is saved as
                // userSettings.StartEasyMode.
                this._startEasyMode = value;
                RaiseThisPropertyChanged("StartEasyMode");
            }
        }

        /// <summary>
        /// Gets or sets the SpacemouseNavigationMode
        /// </summary>
        public SpacemouseNavigationModes SpacemouseNavigationMode
        {
            get { return this._spacemouseNavigationMode; }
            set
            {
                if (this._spacemouseNavigationMode == value) return;
                this._spacemouseNavigationMode = value;
                RaiseThisPropertyChanged("SpacemouseNavigationMode");
            }
        }

        /// <summary>
        /// Gets or sets the ViewportNavigationMode
        /// </summary>
        public ViewportNavigationModes ViewportNavigationMode
        {
            get { return this.viewportNavigationMode; }
            set
            {
                if (this.viewportNavigationMode == value) return;
                this.viewportNavigationMode = value;
                RaiseThisPropertyChanged("ViewportNavigationMode");
            }
        }

        /// <summary>
        /// Gets or sets the UndoCameraMovements
        /// </summary>
        public Boolean UndoCameraMovements
        {
            get { return this.undoCameraMovements; }
            set
            {
                if (this.undoCameraMovements == value) return;
                this.undoCameraMovements = value;
                RaiseThisPropertyChanged("UndoCameraMovements"); ;
            }
        }

        /// <summary>
        /// Gets or sets the ViewportResolutionScale
        /// </summary>
        public float ViewportResolutionScale
        {
            get { return this.viewportResolutionScale; }
            set
            {
                if (this.viewportResolutionScale == value) return;
                this.viewportResolutionScale = value;
                RaiseThisPropertyChanged("ViewportResolutionScale"); ;
            }
        }
        #endregion

        public double DefaultResolutionWidth
        {
            get { return this.defaultResolutionWidth; }
            set
            {
                // Filled from userSettings by GetResolutionPropertiesFromViewModel and saved back
                // as an int.
                if (this.defaultResolutionWidth == value) return;
                this.defaultResolutionWidth = value;
                RaiseThisPropertyChanged("DefaultResolutionWidth"); ;
            }
        }


        public double DefaultResolutionHeight
        {
            get { return this.defaultResolutionHeight; }
            set
            {
                if (this.defaultResolutionHeight == value) return;
                this.defaultResolutionHeight = value;
                RaiseThisPropertyChanged("DefaultResolutionHeight"); ;
            }
        }

        /// <summary>
        /// Holds one of the values in MaximumResolutions. On save it becomes a width and height
        /// pair through MaxResolutionsToUserSettings.
        /// </summary>
        public MaxResolutions MaximumResolution
        {
            get { return this.maximumResolution; }
            set
            {
                if (this.maximumResolution == value) return;
                this.maximumResolution = value;
                RaiseThisPropertyChanged("MaximumResolution"); ;
            }
        }

        public IEnumerable<MaxResolutions> MaximumResolutions
        {
            get { return _maximumResolutions; }
        }

        /// <summary>
        /// Ordered from largest to smallest for display. Each value here has a matching case in
        /// MaxResolutionsToUserSettings, so any selection from this list converts without throwing.
        /// </summary>
        private static readonly IEnumerable<MaxResolutions> _maximumResolutions = new List<MaxResolutions>
        {
            MaxResolutions.Unlimited,
            MaxResolutions.Max3840X2160,
            MaxResolutions.Max2880X1620,
            MaxResolutions.Max1920X1080,
            MaxResolutions.Max1280X720,
            MaxResolutions.Max960X540,
            MaxResolutions.Max640X360,
            MaxResolutions.Max480X270
        };

        /// <summary>
        /// Gets or sets the TilingStrategy
        /// </summary>
        public TilingStrategy TilingStrategy
        {
            get { return this.tilingStrategy; }
            set
            {
                if (this.tilingStrategy == value) return;
                this.tilingStrategy = value;
                RaiseThisPropertyChanged("TilingStrategy"); ;
            }
        }

        /// <summary>
        /// Gets the list of TilingStrategies
        /// </summary>
        public IEnumerable<TilingStrategy> TilingStrategies
        {
            get { return tilingStrategies; }
        }

        /// <summary>
        /// Static and shared by every instance. FindAppropriateTilingStrategy selects only
        /// Conservative, Optimistic or Disable from this set.
        /// </summary>
        private static readonly IEnumerable<TilingStrategy> tilingStrategies = new List<TilingStrategy>
            {
                TilingStrategy.Default,
                TilingStrategy.Disable,
                TilingStrategy.Optimistic,
                TilingStrategy.Conservative
            };

        /// <summary>
        /// Gets or sets The Powerboost's Server Address
        /// </summary>
        public string PowerboostServer
        {
            get { return this.powerboostServer; }
            set
            {
                if (this.powerboostServer == value) return;
                this.powerboostServer = value;
                RaiseThisPropertyChanged("PowerboostServer");
            }
        }
        /// <summary>
        /// Gets or sets The Powerboost's UserName
        /// </summary>
        public string PowerboostUserName
        {
            get { return this.powerboostUserName; }
            set
            {
                if (this.powerboostUserName == value) return;
                this.powerboostUserName = value;
                RaiseThisPropertyChanged("PowerboostUserName");
            }
        }

        /// <summary>
        /// Gets or sets the PowerboostPort
        /// </summary>
        public Int32 PowerboostPort
        {
            get { return this.powerboostPort; }
            set
            {
                // Saved to sharedSettings together with the server and the user name.
                if (this.powerboostPort == value) return;
                this.powerboostPort = value;
                RaiseThisPropertyChanged("PowerboostPort");
            }
        }

        public WindowsServiceState CurrentQueueState
        {
            get
            {
                // Each read queries the service state afresh and overwrites the field without
                // raising PropertyChanged. The setter's notification fires only on an explicit
                // assignment.
                this.currentQueueState = ServicesUtility.GetCurrentServiceState(ServicesUtility.QUEUE_SERVICE_NAME);

                return this.currentQueueState;
            }
            set
            {
                if (this.currentQueueState == value) return;
                this.currentQueueState = value;
                RaiseThisPropertyChanged("CurrentQueueState");
            }
        }

        public DelegateCommand ToggleQueueState { get; set; }

        public string QueueOutputDirectory
        {
            get { return this.queueOutputDirectory; }
            set
            {
                if (this.queueOutputDirectory == value) return;
                this.queueOutputDirectory = value;
                // Writes the field rather than IsQueueModified. On the next save
                // localQueueSettings.Save will run, but no IsQueueModified notification is raised
                // now.
                this.isQueueModified = true;
                RaiseThisPropertyChanged("QueueOutputDirectory");
            }
        }

        /// <summary>
        /// Kept as text for the editor. CopyViewModelToDataModel parses it for sharedSettings,
        /// falling back to 8070 when parsing fails.
        /// </summary>
        public string QueuePort
        {
            get { return this.queuePort; }
            set
            {
                if (this.queuePort == value) return;
                this.queuePort = value;
                this.isQueueModified = true;
                RaiseThisPropertyChanged("QueuePort");
            }
        }

        public Int32 DeleteAfterDays
        {
            get { return this.deleteAfterDays; }
            set
            {
                if (this.deleteAfterDays == value) return;
                this.deleteAfterDays = value;
                this.isQueueModified = true;
                RaiseThisPropertyChanged("DeleteAfterDays");
            }
        }

        public Int32 DeleteBelowPercent
        {
            get { return this.deleteBelowPercent; }
            set
            {
                if (this.deleteBelowPercent == value) return;
                this.deleteBelowPercent = value;
                this.isQueueModified = true;
                RaiseThisPropertyChanged("DeleteBelowPercent");
            }
        }

        public int RenderTimeout
        {
            get { return this.renderTimeout; }
            set
            {
                if (this.renderTimeout == value) return;
                this.renderTimeout = value;
                // Like the other queue settings, any real change marks the queue as modified, so
                // the next save writes localQueueSettings.
                this.isQueueModified = true;
                RaiseThisPropertyChanged("RenderTimeout");
            }
        }

        /// <summary>
        /// Starts at 1.6 from its field initializer until a value is assigned, and is saved as a
        /// float.
        /// </summary>
        public double MaxCudaKernelTime
        {
            get { return this.maxCudaKernelTime; }
            set
            {
                if (this.maxCudaKernelTime == value) return;
                this.maxCudaKernelTime = value;
                RaiseThisPropertyChanged("MaxCudaKernelTime");
            }
        }

        public double TimeoutSafetyFactor
        {
            get { return this.timeoutSafetyFactor; }
            set
            {
                if (this.timeoutSafetyFactor == value) return;
                this.timeoutSafetyFactor = value;
                RaiseThisPropertyChanged("TimeoutSafetyFactor");
            }
        }

        public bool AutoOpenQueueClient
        {
            get { return this.autoOpenQueueClient; }
            set
            {
                if (this.autoOpenQueueClient == value) return;
                this.autoOpenQueueClient = value;
                RaiseThisPropertyChanged("AutoOpenQueueClient");
            }
        }

        public bool ExportAllCameras
        {
            get { return this.exportAllCameras; }
            set
            {
                if (this.exportAllCameras == value) return;
                this.exportAllCameras = value;
                RaiseThisPropertyChanged("ExportAllCameras");
            }
        }

        /// <summary>
        /// Built by GetAntiAliasingPropertiesFromViewModel, with one entry per level from 0 up to
        /// MaximumAntialiasingQuality.
        /// </summary>
        public IEnumerable<NameIntegerPair> AntiAliasingLevels { get; private set; }

        public NameIntegerPair SelectedAntiAliasingLevel
        {
            get
            {
                return this.selectedAntiAliasingLevel;
            }
            set
            {
                if (this.selectedAntiAliasingLevel == value) return;
                this.selectedAntiAliasingLevel = value;
                RaiseThisPropertyChanged("SelectedAntiAliasingLevel");
            }
        }

        /// <summary>
        /// Read live from globalDrawingSettings. ShadowQuality values above it select colored
        /// shadows when the options are saved.
        /// </summary>
        public int MaxShadowQuality
        {
            get
            {
                return this.globalDrawingSettings.MaxShadowMapQuality;
            }
        }

        /// <summary>
        /// Holds the combined slider value without clamping. CopyViewModelToDataModel splits it
        /// into ShadowMapQuality and EnableColoredShadows.
        /// </summary>
        public int ShadowQuality
        {
            get
            {
                return this.shadowQuality;
            }
            set
            {
                if (this.shadowQuality == value) return;
                this.shadowQuality = value;
                RaiseThisPropertyChanged("ShadowQuality");
            }
        }

        /// <summary>
        /// Upper bound exposed through MaxBloomIntensity. The BloomIntensity setter itself does not
        /// clamp to it.
        /// </summary>
        const float MAX_BLOOM_Brightness = 4.0f;
        public float MaxBloomIntensity { get { return MAX_BLOOM_Brightness; } }

        public float BloomIntensity
        {
            get
            {
                return this.bloomIntensity;
            }
            set
            {
                if (this.bloomIntensity == value)
                    return;
                this.bloomIntensity = value;
                RaiseThisPropertyChanged("BloomIntensity");
            }
        }

        public bool EnableBandingRemovalNoise
        {
            get
            {
                return this.enableBandingRemovalNoise;
            }
            set
            {
                if (this.enableBandingRemovalNoise == value)
                    return;
                this.enableBandingRemovalNoise = value;
                RaiseThisPropertyChanged("EnableBandingRemovalNoise");
            }
        }

        public bool EnablePackedNormals
        {
            get
            {
                return this.enablePackedNormals;
            }
            set
            {
                if (this.enablePackedNormals == value)
                    return;
                this.enablePackedNormals = value;
                RaiseThisPropertyChanged("EnablePackedNormals");
            }
        }

        public IEnumerable<PostProcessingType> PostProcessingTypes { get; private set; }

        public PostProcessingType SelectedPostProcessingType
        {
            get
            {
                return this.selectedPostProcessingType;
            }
            set
            {
                if (this.selectedPostProcessingType == value) return;
                this.selectedPostProcessingType = value;
                RaiseThisPropertyChanged("SelectedPostProcessingType");
            }
        }

        public IEnumerable<Int2> ShadowResolutions { get; private set; }

        /// <summary>
        /// The selected value is written to ShadowMapSetting.CurrentResolution on save. The
        /// environment, gloss and maximum texture selections below follow the same pattern with
        /// their own settings.
        /// </summary>
        public Int2 SelectedShadowResolution
        {
            get
            {
                return this.selectedShadowResolution;
            }
            set
            {
                if (this.selectedShadowResolution == value) return;
                this.selectedShadowResolution = value;
                RaiseThisPropertyChanged("SelectedShadowResolution");
            }
        }

        public IEnumerable<Int2> EnvironmentResolutions { get; private set; }

        public Int2 SelectedEnvironmentResolution
        {
            get
            {
                return this.selectedEnvironmentResolution;
            }
            set
            {
                if (this.selectedEnvironmentResolution == value) return;
                this.selectedEnvironmentResolution = value;
                RaiseThisPropertyChanged("SelectedEnvironmentResolution");
            }
        }

        public IEnumerable<Int2> GlossResolutions { get; private set; }

        public Int2 SelectedGlossResolution
        {
            get
            {
                return this.selectedGlossResolution;
            }
            set
            {
                if (this.selectedGlossResolution == value) return;
                this.selectedGlossResolution = value;
                RaiseThisPropertyChanged("SelectedGlossResolution");
            }
        }

        public IEnumerable<Int2> MaximumTextureResolutions { get; private set; }

        public Int2 SelectedMaximumTextureResolution
        {
            get
            {
                return this.selectedMaximumTextureResolution;
            }
            set
            {
                if (this.selectedMaximumTextureResolution == value) return;
                this.selectedMaximumTextureResolution = value;
                RaiseThisPropertyChanged("SelectedMaximumTextureResolution");
            }
        }

        public bool EnableRealTimePerformanceMode
        {
            get
            {
                return this.enableRealTimePerformanceMode;
            }
            set
            {
                if (this.enableRealTimePerformanceMode == value) return;
                this.enableRealTimePerformanceMode = value;
                RaiseThisPropertyChanged("EnableRealTimePerformanceMode");
            }
        }

        public bool EnableAutoAccumulation
        {
            get
            {
                return this.enableAutoAccumulation;
            }
            set
            {
                if (this.enableAutoAccumulation == value) return;
                this.enableAutoAccumulation = value;
                RaiseThisPropertyChanged("EnableAutoAccumulation");
            }
        }

        /// <summary>
        /// Defaults to 1.0 and is saved as PostMoveAccumulationTimeDelay in globalDrawingSettings.
        /// </summary>
        private float autoAccumulationDelayTime = 1.0f;
        public float AutoAccumulationDelayTime
        {
            get
            {
                return this.autoAccumulationDelayTime;
            }
            set
            {
                if (this.autoAccumulationDelayTime == value) return;
                this.autoAccumulationDelayTime = value;
                RaiseThisPropertyChanged("AutoAccumulationDelayTime");
            }
        }

        public IEnumerable<AnimationKeyframeTangentRule> AnimationTangentRules { get; private set; }

        /// <summary>
        /// The tangent rules and the tension and ease values below are saved only when
        /// animationSettings is not null.
        /// </summary>
        public AnimationKeyframeTangentRule DefaultAnimationTangentRuleIn
        {
            get
            {
                return this.defaultAnimationTangentRuleIn;
            }
            set
            {
                if (this.defaultAnimationTangentRuleIn == value) return;
                this.defaultAnimationTangentRuleIn = value;
                RaiseThisPropertyChanged("DefaultAnimationTangentRuleIn");
            }
        }

        public AnimationKeyframeTangentRule DefaultAnimationTangentRuleOut
        {
            get
            {
                return this.defaultAnimationTangentRuleOut;
            }
            set
            {
                if (this.defaultAnimationTangentRuleOut == value) return;
                this.defaultAnimationTangentRuleOut = value;
                RaiseThisPropertyChanged("DefaultAnimationTangentRuleOut");
            }
        }

        /// <summary>
        /// This and the next three animation floats notify on every assignment, equal or not,
        /// unlike the tangent rules above.
        /// </summary>
        public float DefaultTensionOut
        {
            get
            {
                return this._defaultTensionOut;
            }
            set
            {
                this._defaultTensionOut = value;
                RaiseThisPropertyChanged("DefaultTensionOut");
            }
        }

        public float DefaultTensionIn
        {
            get
            {
                return this._defaultTensionIn;
            }
            set
            {
                this._defaultTensionIn = value;
                RaiseThisPropertyChanged("DefaultTensionIn");
            }
        }

        public float DefaultMotionEaseIn
        {
            get
            {
                return this._defaultMotionEaseIn;
            }
            set
            {
                this._defaultMotionEaseIn = value;
                RaiseThisPropertyChanged("DefaultMotionEaseIn");
            }
        }

        public float DefaultMotionEaseOut
        {
            get
            {
                return this._defaultMotionEaseOut;
            }
            set
            {
                this._defaultMotionEaseOut = value;
                RaiseThisPropertyChanged("DefaultMotionEaseOut");
            }
        }

        /// <summary>
        /// Saved together with DefaultTurntableSize, and only when
        /// FeatureSettings.SupportsTurntablePresentation is true.
        /// </summary>
        public bool UseDefaultTurntableSize
        {
            get
            {
                return this.useDefaultTurntableSize;
            }
            set
            {
                this.useDefaultTurntableSize = value;
                RaiseThisPropertyChanged("UseDefaultTurntableSize");
            }
        }

        public float DefaultTurntableSize
        {
            get
            {
                return this.defaultTurntableSize;
            }
            set
            {
                this.defaultTurntableSize = value;
                RaiseThisPropertyChanged("DefaultTurntableSize");
            }
        }

        /// <summary>
        /// Saved as userSettings.FastRenderingSampleCount.
        /// </summary>
        public int IrtSampleCount
        {
            get
            {
                return this.irtSampleCount;
            }
            set
            {
                if (this.irtSampleCount == value) return;
                this.irtSampleCount = value;
                RaiseThisPropertyChanged("IrtSampleCount");
            }
        }

        /// <summary>
        /// Saved as userSettings.AccurateRenderingSampleCount.
        /// </summary>
        public int IraySampleCount
        {
            get
            {
                return this.iraySampleCount;
            }
            set
            {
                if (this.iraySampleCount == value) return;
                this.iraySampleCount = value;
                RaiseThisPropertyChanged("IraySampleCount");
            }
        }

        public bool DenoiserInitialized
        {
            // Reads true only when the user flag is on and HardwareSupportsDenoiser holds, so on
            // unsupported hardware it reads false even right after being set to true.
            get { return this.denoiserInitialized && this.HardwareSupportsDenoiser; }
            set
            {
                // The early return compares against the raw field, not the combined value the
                // getter returns.
                if (this.denoiserInitialized == value) return;

                if (this._renderDeviceModeViewModel.RenderDeviceMode != Common.Interfaces.Raytrace.RenderDeviceMode.CPU)
                {
                    // below prevents flip flopping between denoiser unavailability and denoiser available seeming, 
                    // since GPU device is not availabe at the time when this readonly property is inspected
                    this.initialDenoiserInitializedState = value;
                }

                // In CPU mode the remembered state above is left alone. So the sequence true, then
                // CPU (forced false, memory still true), then back to GPU restores true through
                // the change handler.
                this.denoiserInitialized = value;
                RaiseThisPropertyChanged("DenoiserInitialized");
            }
        }

        public int DenoiserPassCount
        {
            get { return this.denoiserPassCount; }
            set
            {
                if (this.denoiserPassCount == value) return;
                this.denoiserPassCount = value;
                RaiseThisPropertyChanged("DenoiserPassCount");
            }
        }

        public bool DenoiserShowButton
        {
            get
            {
                return this.denoiserShowButton;
            }
            set
            {
                if (this.denoiserShowButton == value)
                    return;
                this.denoiserShowButton = value;
                RaiseThisPropertyChanged("DenoiserShowButton");
            }
        }

        /// <summary>
        /// HardwareSupportsDenoiser compares available video memory against this value, so changing
        /// it can change what DenoiserInitialized reads. Only MinimumGraphicsMemoryForDenoiser is
        /// notified here.
        /// </summary>
        public int MinimumGraphicsMemoryForDenoiser
        {
            get
            {
                return this.minimumGraphicsMemoryForDenoiser;
            }
            set
            {
                if (this.minimumGraphicsMemoryForDenoiser == value)
                    return;
                this.minimumGraphicsMemoryForDenoiser = value;
                RaiseThisPropertyChanged("MinimumGraphicsMemoryForDenoiser");
            }
        }

        public bool ShowDecalFacingUi
        {
            get { return false; }
            set
            {
                if (this.showDecalFacingUi == value) return;
                this.showDecalFacingUi = value;
                RaiseThisPropertyChanged("ShowDecalFacingUi");
            }
        }

        public bool HardwareSupportsDenoiser
        {
            get
            {
                // For ProRender only the memory reported by RprVizApi is compared. Other engines
                // also need a valid CUDA driver and take memory from systemInfo.MaxGpuMemory. A
                // memory figure equal to the minimum counts as supported.
                if (this.RenderEngine == RenderEngine.ProRender)
                {
                    return RprVizApi.MaxVideoMemory >= this.MinimumGraphicsMemoryForDenoiser;
                }
                else
                {
                    return this._renderDeviceModeViewModel.CudaDriverIsValid
                    && this.systemInfo.MaxGpuMemory >= this.MinimumGraphicsMemoryForDenoiser;
                }
            }
        }

        public bool PreviewMaterialAssignment
        {
            get { return this._previewMaterialAssignment; }
            set
            {
                // No equality check, so every assignment notifies.
                this._previewMaterialAssignment = value;
                RaiseThisPropertyChanged("PreviewMaterialAssignment");
            }
        }

        /// <summary>
        /// Gets or sets the state of enable live thumbnail update.
        /// </summary>
        public bool EnableLiveThumbnailUpdate
        {
            get
            {
                return this.enableLiveThumbnailUpdate;
            }
            set
            {
                if (this.enableLiveThumbnailUpdate == value)
                    return;
                this.enableLiveThumbnailUpdate = value;
                RaiseThisPropertyChanged("EnableLiveThumbnailUpdate");
            }
        }

        public bool InstancingEnabled
        {
            get
            {
                return this.instancingEnabled;
            }
            set
            {
                if (this.instancingEnabled == value)
                    return;
                this.instancingEnabled = value;
                RaiseThisPropertyChanged("InstancingEnabled");
            }
        }

        public bool ShadowTerminatorForceOn
        {
            get
            {
                return this.shadowTerminatorForceOn;
            }
            set
            {
                if (this.shadowTerminatorForceOn == value) return;
                this.shadowTerminatorForceOn = value;
                RaiseThisPropertyChanged("ShadowTerminatorForceOn");
            }
        }

        /// <summary>
        /// Each of the ten depth values here is saved under the same name in userSettings. The Fast
        /// variants are separate values, not derived from the others.
        /// </summary>
        public int Depth
        {
            get
            {
                return this.depth;
            }
            set
            {
                if (this.depth == value)
                    return;
                this.depth = value;
                RaiseThisPropertyChanged("Depth");
            }
        }

        public int DepthFast
        {
            get
            {
                return this.depthFast;
            }
            set
            {
                if (this.depthFast == value)
                    return;
                this.depthFast = value;
                RaiseThisPropertyChanged("DepthFast");
            }
        }

        public int DepthReflect
        {
            get
            {
                return this.depthReflect;
            }
            set
            {
                if (this.depthReflect == value)
                    return;
                this.depthReflect = value;
                RaiseThisPropertyChanged("DepthReflect");
            }
        }

        public int DepthReflectFast
        {
            get
            {
                return this.depthReflectFast;
            }
            set
            {
                if (this.depthReflectFast == value)
                    return;
                this.depthReflectFast = value;
                RaiseThisPropertyChanged("DepthReflectFast");
            }
        }

        public int DepthRefract
        {
            get
            {
                return this.depthRefract;
            }
            set
            {
                if (this.depthRefract == value)
                    return;
                this.depthRefract = value;
                RaiseThisPropertyChanged("DepthRefract");
            }
        }

        public int DepthRefractFast
        {
            get
            {
                return this.depthRefractFast;
            }
            set
            {
                if (this.depthRefractFast == value)
                    return;
                this.depthRefractFast = value;
                RaiseThisPropertyChanged("DepthRefractFast");
            }
        }

        public int DepthShadow
        {
            get
            {
                return this.depthShadow;
            }
            set
            {
                if (this.depthShadow == value)
                    return;
                this.depthShadow = value;
                RaiseThisPropertyChanged("DepthShadow");
            }
        }

        public int DepthShadowFast
        {
            get
            {
                return this.depthShadowFast;
            }
            set
            {
                if (this.depthShadowFast == value)
                    return;
                this.depthShadowFast = value;
                RaiseThisPropertyChanged("DepthShadowFast");
            }
        }

        public int DepthCutout
        {
            get
            {
                return this.depthCutout;
            }
            set
            {
                if (this.depthCutout == value)
                    return;
                this.depthCutout = value;
                RaiseThisPropertyChanged("DepthCutout");
            }
        }

        public int DepthCutoutFast
        {
            get
            {
                return this.depthCutoutFast;
            }
            set
            {
                if (this.depthCutoutFast == value)
                    return;
                this.depthCutoutFast = value;
                RaiseThisPropertyChanged("DepthCutoutFast");
            }
        }

        public IEnumerable<CultureInfo> SupportedCultures
        {
            get
            {
                // Builds a new list on every read, sorted by culture name, so de-DE comes before
                // en-US. Which cultures appear depends on the license's Is3DxWorks flag.
                return
                    Daldarix.UI.Helpers.LanguageSupportInfo.SupportedLanguages(this._productSettings.License.Is3DxWorks)
                        .OrderBy(ci => ci.Name)
                        .ToList();
            }
        }

        public CultureInfo CurrentCulture
        {
            get
            {
                return this.currentCulture;
            }
            set
            {
                // CultureInfo.Equals makes re-selecting the culture already held return early,
                // without flagging a restart.
                if (this.currentCulture.Equals(value))
                    return;

                this.RestartModification = true;
                this.currentCulture = value;
                RaiseThisPropertyChanged("CurrentCulture");
            }
        }

        /// <summary>
        /// Starts from the current UI culture, so the selection matches the running language until
        /// another value is assigned.
        /// </summary>
        private CultureInfo currentCulture = CultureInfo.CurrentUICulture;

        /// <summary>
        /// CurrentUITheme builds the theme file name from the member names, so Bright loads
        /// BrightTheme.xaml, and renaming a member changes which resource is loaded.
        /// </summary>
        [Obfuscation(Exclude = true)]
        [TypeConverter(typeof(Common.Base.TypeConverters.EnumLocalizedConverter))]
        public enum SupportedUIThemeTypes
        {
            /// <summary>
            /// Dark Theme
            /// </summary>
            [Description("OptionsResources.OptionsResource.OW_Dark_Label")]
            Dark,

            /// <summary>
            /// Light Theme
            /// </summary>
            [Description("OptionsResources.OptionsResource.OW_Light_Theme_Label")]
            Bright,
        }

        public IEnumerable<SupportedUIThemeTypes> SupportedUIThemes
        {
            // Yields the members in declaration order: Dark, then Bright.
            get { return Enum.GetValues(typeof(SupportedUIThemeTypes)).Cast<SupportedUIThemeTypes>(); }
        }

        public SupportedUIThemeTypes CurrentUITheme
        {
            get
            {
                SupportedUIThemeTypes enumValue;
                // Parsing ignores case. An unrecognized or null stored string leaves enumValue at
                // its default, which is Dark as the first member.
                Enum.TryParse(this.sharedSettings.CurrentUITheme, true, out enumValue);
                return enumValue;
            }
            set
            {
                // No equality check: every assignment swaps the theme dictionary, even to the same
                // theme. Bright points to BrightTheme.xaml under Themes in the
                // Daldarix.Presentation.BasicControls assembly.
                Uri themeUri =
                    new Uri(
                        $"pack://application:,,,/Daldarix.Presentation.BasicControls;component/Themes/{value}Theme.xaml",
                        UriKind.Absolute);

                // In the app.xaml for all of the projects, the last member of the merged dicitonaries is the theme
                Application.Current.Resources.MergedDictionaries.RemoveAt(5);
                // Removing index 5 and appending depends on the current theme dictionary sitting
                // at that index. After these two calls the new theme is the last merged
                // dictionary.
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = themeUri });

                // Both stores receive the theme name as text, which the getter parses back from
                // sharedSettings.
                this.sharedSettings.CurrentUITheme = value.ToString();
                this.userSettings.CurrentUITheme = value.ToString();
                RaiseThisPropertyChanged("CurrentUITheme");
            }
        }

        /// <summary>
        /// Gets the OptionsViewModel View's RenderDeviceMode memeber so that it is 
        /// more easily bindable from the view.
        /// </summary>
        public RenderDeviceModeViewModel RenderDeviceMode
        {
            get
            {
                return this._renderDeviceModeViewModel;
            }
        }

        public InteractivityAccelerationModes InteractivityAccelerationMode
        {
            get { return this.interactivityAccelerationMode; }
            set
            {
                if (this.interactivityAccelerationMode == value)
                    return;
                this.interactivityAccelerationMode = value;
                RaiseThisPropertyChanged("InteractivityAccelerationMode");
            }
        }

        private void RenderDeviceModeViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs for any property of the device view model, not only RenderDeviceMode. CPU mode
            // forces the denoiser off, and any other mode restores
            // initialDenoiserInitializedState. The explicit notifications follow because the
            // setter stays silent when the raw field is unchanged, even though the
            // hardware-dependent getter may now report something else.
            if (this._renderDeviceModeViewModel.RenderDeviceMode == Common.Interfaces.Raytrace.RenderDeviceMode.CPU)
            {
                this.DenoiserInitialized = false;
                RaisePropertyChanged("DenoiserInitialized");
            }
            else
            {
                this.DenoiserInitialized = this.initialDenoiserInitializedState;
                RaisePropertyChanged("DenoiserInitialized");
            }
            // True when hot-swap mode is on and a switch to ProRender is pending but not yet
            // active. In that case the restart flag is suppressed.
            var hackToFixProRenderActionPropertyChanged = this.hotSwapRenderEngine && this.PendingRenderEngine == RenderEngine.ProRender && this.RenderEngine != RenderEngine.ProRender;
            // A restart is flagged only for a RenderDeviceMode change, outside initialization,
            // with an active renderer and ProRender pending and not suppressed above. Moving from
            // GPU to CPU while ProRender is pending sets RestartModification, while the same move
            // with Stellar pending does not.
            if (!this.initializing && this.rendererActive && !hackToFixProRenderActionPropertyChanged && this.PendingRenderEngine == RenderEngine.ProRender && e.PropertyName == "RenderDeviceMode")
            {
                this.RestartModification = true;
            }
        }

        public static MaxResolutions MaxResolutionsFromUserSettings(IUserSettings s)
        {
            // Unlimited needs both the width above 3840 and the height above 2160. Otherwise only
            // the exact preset pairs match, so 8192 by 8192 maps back to Unlimited, while 2560 by
            // 1440 or 4096 by 2000 fall through to Max480X270.
            if (s.MaximumResolutionWidth > 3840 && s.MaximumResolutionHeight > 2160)
            {
                return MaxResolutions.Unlimited;
            }
            if (s.MaximumResolutionWidth == 3840 && s.MaximumResolutionHeight == 2160)
            {
                return MaxResolutions.Max3840X2160;
            }
            if (s.MaximumResolutionWidth == 2880 && s.MaximumResolutionHeight == 1620)
            {
                return MaxResolutions.Max2880X1620;
            }
            if (s.MaximumResolutionWidth == 1920 && s.MaximumResolutionHeight == 1080)
            {
                return MaxResolutions.Max1920X1080;
            }
            if (s.MaximumResolutionWidth == 1280 && s.MaximumResolutionHeight == 720)
            {
                return MaxResolutions.Max1280X720;
            }
            if (s.MaximumResolutionWidth == 960 && s.MaximumResolutionHeight == 540)
            {
                return MaxResolutions.Max960X540;
            }
            if (s.MaximumResolutionWidth == 640 && s.MaximumResolutionHeight == 360)
            {
                return MaxResolutions.Max640X360;
            }
            return MaxResolutions.Max480X270;
        }



        public static void MaxResolutionsToUserSettings(MaxResolutions r, IUserSettings s)
        {
            // Unlimited is stored as 8192 by 8192, which MaxResolutionsFromUserSettings maps back
            // to Unlimited. A value outside the listed cases throws ArgumentOutOfRangeException.
            switch (r)
            {
                case MaxResolutions.Unlimited:
                    s.MaximumResolutionWidth = 8192;
                    s.MaximumResolutionHeight = 8192;
                    break;
                case MaxResolutions.Max3840X2160:
                    s.MaximumResolutionWidth = 3840;
                    s.MaximumResolutionHeight = 2160;
                    break;
                case MaxResolutions.Max2880X1620:
                    s.MaximumResolutionWidth = 2880;
                    s.MaximumResolutionHeight = 1620;
                    break;
                case MaxResolutions.Max1920X1080:
                    s.MaximumResolutionWidth = 1920;
                    s.MaximumResolutionHeight = 1080;
                    break;
                case MaxResolutions.Max1280X720:
                    s.MaximumResolutionWidth = 1280;
                    s.MaximumResolutionHeight = 720;
                    break;
                case MaxResolutions.Max960X540:
                    s.MaximumResolutionWidth = 960;
                    s.MaximumResolutionHeight = 540;
                    break;
                case MaxResolutions.Max640X360:
                    s.MaximumResolutionWidth = 640;
                    s.MaximumResolutionHeight = 360;
                    break;
                case MaxResolutions.Max480X270:
                    s.MaximumResolutionWidth = 480;
                    s.MaximumResolutionHeight = 270;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void GetResolutionPropertiesFromViewModel()
        {
            // Reads userSettings into the resolution properties and turns the stored maximum width
            // and height into a MaxResolutions value. Assigning through the properties raises
            // their notifications.
            this.DefaultResolutionWidth = this.userSettings.DefaultResolutionWidth;
            this.DefaultResolutionHeight = this.userSettings.DefaultResolutionHeight;
            this.MaximumResolution = MaxResolutionsFromUserSettings(this.userSettings);
        }

        private void SaveResolutionPropertiesToDataModel()
        {
            // Only the maximum resolution is written here. CopyViewModelToDataModel saves the
            // default width and height directly.
            MaxResolutionsToUserSettings(this.MaximumResolution, this.userSettings);
        }

        private void GetAntiAliasingPropertiesFromViewModel()
        {
            List<NameIntegerPair> antiAliasingLevels = new List<NameIntegerPair>();

            // Levels run from 0 to MaximumAntialiasingQuality inclusive, so a maximum of 4 gives
            // five entries. Level 0 uses the no-antialiasing name, and each other level formats
            // the quality-level name with its number.
            for (int level = 0; level <= this.globalDrawingSettings.MaximumAntialiasingQuality; level++)
            {
                string levelName;

                if (level == 0)
                {
                    levelName = ApplicationLayerResource.OVM_No_Antialiasing_Name;
                }
                else
                {
                    levelName = string.Format(ApplicationLayerResource.OVM_Quality_Level_Name, level);
                }

                antiAliasingLevels.Add(new NameIntegerPair
                {
                    Name = levelName,
                    Value = level
                });
            }

            this.AntiAliasingLevels = antiAliasingLevels;

            // The current drawing-settings level is selected through the field, without a
            // notification. If no entry matches, the property setter picks the first entry, level
            // 0, and does notify.
            this.selectedAntiAliasingLevel = antiAliasingLevels.
                                                 FirstOrDefault(x => x.Value == this.globalDrawingSettings.AntialiasingLevel);
            if (this.selectedAntiAliasingLevel == null)
            {
                this.SelectedAntiAliasingLevel = antiAliasingLevels.FirstOrDefault();
            }
        }

        private readonly IDocumentBaseContext documentContext;
        private readonly IGlobalDrawingSettings globalDrawingSettings;
        private readonly IUserSettings userSettings;
        private readonly ISharedApplicationSettings sharedSettings;
        private readonly MainWindowViewModel mainWindowViewModel;
        private readonly IAutoPaintingManager autoPaintingManager;
        private readonly IAnimationSettings animationSettings;
        private readonly ISystemInfo systemInfo;

        /// <summary>
        /// Public field holding the product settings. FeatureSettings, ProductSettings,
        /// SupportedCultures and the constructor's queue check all read it.
        /// </summary>
        public readonly IComposerProductSettings _productSettings;
        /// <summary>
        /// Null when the related products have no queue. Every use in CopyViewModelToDataModel is
        /// guarded by a null check.
        /// </summary>
        private readonly LocalQueueSettings localQueueSettings;
        
        /// <summary>
        /// Created in the constructor and subscribed to for this instance's lifetime. It supplies
        /// the device mode, the device configuration and the offline flag.
        /// </summary>
        private readonly RenderDeviceModeViewModel _renderDeviceModeViewModel;

        private readonly INotifications notifications;
        private readonly ClusterProfilesXMLDataProvider clusterProfilesDataProvider;

        /// <summary>
        /// Remembers the denoiser flag to restore when the device mode leaves CPU. Only
        /// DenoiserInitialized assignments made outside CPU mode update it.
        /// </summary>
        private bool initialDenoiserInitializedState;

        // We only need this logic for interactive first
        /// <summary>
        /// Gets a value indicating whether this view model is still in its initializing phase.  We need to know if we are in the middle of 
        /// construction, in which case we should be able to utilize binding updates without executing the restart logic
        /// </summary>
        private bool initializing;

        /// <summary>
        /// Set in the constructor from whether the main view's render driver exists and is
        /// initialized.
        /// </summary>
        private bool rendererActive;

        /// <summary>
        /// True when the process was started with the exact argument -hotswaprenderengine. It
        /// suppresses the restart flag for engine changes.
        /// </summary>
        private readonly bool hotSwapRenderEngine;

        #region Private fields

        private bool autoPauseRendering;
        private Boolean imageFiltering;
        private Boolean compressMeshes;
        private bool selfShadows;
        private bool advancedLighting;
        private bool fastUpdates;
        private string projectFilePath;
        private bool autoPerformanceDuringCameraManipulation;
        private bool autoPerformanceDuringObjectManipulation;
        private bool autoPerformanceDuringMaterialDragAndDrop;
        private bool updateMaterialSphere;
        private bool dynamicMaterialSphere;
        private bool previewMaterial;
        private RenderEngine _renderEngine;
        private RenderEngine _pendingRenderEngine;
        private string defaultProjectPath;
        private string camerasPath;
        private string lightsPath;
        private string environmentsPath;
        private string imagesPath;
        private string materialsPath;
        private string modelsPath;
        private string platesPath;
        private string projectsPath;
        private string texturesPath;
        private bool autoPaintDataPresent;
        private Boolean autoSizeImportedModelsByDefault;
        private float autoSizeMinLongestEdge;
        private float autoSizeMaxLongestEdge;
        private Boolean autoSizeUsingPowerOfTenFactors;
        private bool storeAutoPaintInformation;
        private int maximumAutoPaintStorage;
        private float _maximumCacheStorage;
        private Boolean _automaticallyOpenOutputVideoFiles;
        private Boolean useGlossMapBins = false;
        private Boolean displayWorldAxes = false;
        private Boolean displayModelBoundingBoxes = false;
        private Boolean displayPartsBoundingBoxes = false;
        private Boolean showSelectionOutline = false;
        private Boolean showCameras = false;
        private Boolean showWatermark = false;
        private bool enableMultiViewportHighlighting = false;
        private DisplayMethodEnum displayMethod;
        private bool _startEasyMode;
        private SpacemouseNavigationModes _spacemouseNavigationMode;
        private ViewportNavigationModes viewportNavigationMode;
        private Boolean undoCameraMovements;
        private float viewportResolutionScale;

        double defaultResolutionWidth;
        double defaultResolutionHeight;
        MaxResolutions maximumResolution;

        private TilingStrategy tilingStrategy;

        private string powerboostServer;
        private string powerboostUserName;
        private Int32 powerboostPort;

        private WindowsServiceState currentQueueState;
        private string queueOutputDirectory;
        private string queuePort;
        private int deleteAfterDays;
        private int deleteBelowPercent;
        private int renderTimeout;
        /// <summary>
        /// Defaults used until values are assigned through the matching properties.
        /// </summary>
        private double maxCudaKernelTime = 1.6;
        private double timeoutSafetyFactor = 1.0;
        bool autoOpenQueueClient;
        bool exportAllCameras;

        NameIntegerPair selectedAntiAliasingLevel;
        int shadowQuality;
        float bloomIntensity;
        bool enableBandingRemovalNoise;
        bool enablePackedNormals;
        PostProcessingType selectedPostProcessingType;
        Int2 selectedShadowResolution;
        Int2 selectedEnvironmentResolution;
        Int2 selectedGlossResolution;
        Int2 selectedMaximumTextureResolution;

        bool enableRealTimePerformanceMode;
        bool enableAutoAccumulation;
        AnimationKeyframeTangentRule defaultAnimationTangentRuleIn;
        AnimationKeyframeTangentRule defaultAnimationTangentRuleOut;
        float _defaultTensionOut;
        float _defaultTensionIn;
        float _defaultMotionEaseIn;
        float _defaultMotionEaseOut;
        bool useDefaultTurntableSize;
        float defaultTurntableSize;

        int irtSampleCount;
        int iraySampleCount;
        /// <summary>
        /// Starts true, so on supporting hardware the denoiser reads as on until a false value is
        /// assigned.
        /// </summary>
        private bool denoiserInitialized = true;
        private int denoiserPassCount;
        private bool denoiserShowButton;
        private int minimumGraphicsMemoryForDenoiser;

        private bool showDecalFacingUi;
        private bool _previewMaterialAssignment;
        private bool enableLiveThumbnailUpdate;
        private bool instancingEnabled;
        private bool shadowTerminatorForceOn;
        private int depth;
        private int depthFast;
        private int depthReflect;
        private int depthReflectFast;
        private int depthRefract;
        private int depthRefractFast;
        private int depthShadow;
        private int depthShadowFast;
        private int depthCutout;
        private int depthCutoutFast;
        private InteractivityAccelerationModes interactivityAccelerationMode;
        private bool _isAutosaveEnabled;
        private int _autosaveFreq;
        private string _autosaveFolder;
        #endregion
        private bool isQueueModified;
        /// <summary>
        /// Created on first read of FindAppropriateTilingStrategyCommand and reused afterwards.
        /// </summary>
        private RelayCommand findAppropriateTilingStrategyCommand;
        private ClusterProfilesViewModel clusterProfilesViewModel;
        private bool restartModification = false;
        private RelayCommand locateQueueOutputDirectoryCommand;

        /// <summary>
        /// Gets or sets the _isAutosaveEnabled
        /// </summary>
        public bool IsAutosaveEnabled
        {
            get { return this._isAutosaveEnabled; }
            set
            {
                if (this._isAutosaveEnabled == value) return;
                // A restart is requested only when a project is loaded and the new value differs
                // from what userSettings currently holds. Switching back to the stored value later
                // does not clear the flag.
                if (this.userSettings.EnableAutosave != value && this.ProjectIsloaded)
                    this.RestartModification = true;

                this._isAutosaveEnabled = value;
                RaiseThisPropertyChanged("IsAutosaveEnabled");
            }
        }
        /// <summary>
        /// Gets or sets the AutosaveFrequency
        /// </summary>
        public int AutosaveFrequency
        {
            get { return this._autosaveFreq; }
            set
            {
                if (this._autosaveFreq == value) return;
                // Same rule as IsAutosaveEnabled, compared against userSettings.AutosaveFrequency.
                if (this.userSettings.AutosaveFrequency != value && this.ProjectIsloaded)
                    this.RestartModification = true;

                this._autosaveFreq = value;
                RaiseThisPropertyChanged("AutosaveFrequency");
            }
        }
        /// <summary>
        /// Gets or sets the AutosaveFolder
        /// </summary>
        public string AutosaveFolder
        {
            get { return this._autosaveFolder; }
            set
            {
                if (this._autosaveFolder == value) return;
                // A folder that TestDrive rejects leaves the old folder in place and raises no
                // change. The only feedback is the notification TestDrive shows.
                if (TestDrive(value))
                {
                    this._autosaveFolder = value;
                    RaiseThisPropertyChanged("AutosaveFolder");
                }
            }
        }

        private bool TestDrive(string fullPath)
        {
            // Rejects any path beginning with a backslash, which includes UNC paths. Each
            // rejection here or below shows the network-drive error notification and returns
            // false.
            if (fullPath.StartsWith("\\"))
            {
                this.notifications.Show(LocalizationResources.OptionsResources.OptionsResource.OW_Network_Drive,
                    NotificationButtons.Ok,
                    NotificationTypes.GenericError);
                return false;
            }
            // Matching is a case-insensitive substring test against each drive's root name. If Z:\
            // is a network drive, z:\saves is rejected, and drives of other types never reject a
            // path.
            foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
            {
                if (fullPath.ToUpper().Contains(driveInfo.Name.ToUpper()))
                {
                    if (driveInfo.DriveType == DriveType.Network ||
                        driveInfo.DriveType == DriveType.NoRootDirectory)
                    {
                        this.notifications.Show(LocalizationResources.OptionsResources.OptionsResource.OW_Network_Drive,
                            NotificationButtons.Ok,
                            NotificationTypes.GenericError);
                        return false;
                    }
                }
            }
            return true;
        }
        public ICommand FindAppropriateTilingStrategyCommand
        {
            // Created on first read and reused afterwards. FindAppropriateTilingStrategy ignores
            // the command parameter.
            get { return this.findAppropriateTilingStrategyCommand ?? (this.findAppropriateTilingStrategyCommand = new RelayCommand(FindAppropriateTilingStrategy)); }
        }

        public ICommand LocateQueueOutputDirectoryCommand
        {
            get { return this.locateQueueOutputDirectoryCommand ?? (this.locateQueueOutputDirectoryCommand = new RelayCommand(LocateQueueOutputDirectory)); }
        }

        private void FindAppropriateTilingStrategy(object obj)
        {
            List<IGpuDevice> cudaGpuDevices = this._renderDeviceModeViewModel.DeviceConfiguration.GpuDevices;
            List<IGpuDevice> proRenderGpuDevices = this._renderDeviceModeViewModel.DeviceConfiguration.ProRenderGpuDevices;

            // Takes the first enabled device, with CUDA devices before ProRender devices. When no
            // device is enabled the strategy is left unchanged.
            IGpuDevice gpuDevice = cudaGpuDevices.Concat(proRenderGpuDevices).FirstOrDefault(x => x.IsEnabled);
            if (gpuDevice != null)
            {
                // Divides by 1024 cubed in double, so a MemorySize of 8,589,934,592 gives exactly
                // 8.0 and lands in the Optimistic band. Below 8 selects Conservative, from 8 up to
                // below 16 selects Optimistic, and 16 or more selects Disable, so a 12 GiB card
                // gets Optimistic.
                double gpuDeviceMemoryGigabytes = (double)gpuDevice.MemorySize / (1024 * 1024 * 1024);
                if (gpuDeviceMemoryGigabytes < 8.0d)
                {
                    this.TilingStrategy = TilingStrategy.Conservative;
                }
                else
                {
                    if (gpuDeviceMemoryGigabytes < 16.0d)
                        this.TilingStrategy = TilingStrategy.Optimistic;
                    else
                        this.TilingStrategy = TilingStrategy.Disable;
                }
            }
        }

        /// <summary>
        /// Gets or sets the cluster profiles view model data.
        /// </summary>
        public ClusterProfilesViewModel ClusterProfilesViewModel
        {
            get
            {
                // Looked up lazily and cached once found. While no main view context exists the
                // result stays null and every read repeats the search.
                if (this.clusterProfilesViewModel == null)
                {
                    // Added null check in case it is the main window doc context
                    var mainViewContext = this.documentContext.FindAllDescendentsInclusive<IMainViewContext>().FirstOrDefault();
                    if (mainViewContext != null)
                        this.clusterProfilesViewModel = mainViewContext.Get<ClusterProfilesViewModel>();
                }
                return this.clusterProfilesViewModel;
            }
            set
            {
                // object.Equals treats two nulls as equal and returns early. Both boost flags
                // depend on this value, so they are refreshed along with it.
                if (Equals(this.clusterProfilesViewModel, value))
                    return;
                this.clusterProfilesViewModel = value;
                RaiseThisPropertyChanged("ClusterProfilesViewModel");
                RaisePropertyChanged("ShowBoostUi");
                RaisePropertyChanged("ShowBoostOpenProjectMessage");
            }
        }

        public bool ShowBoostUi
        {
            get
            {
                // With Stellar pending, exactly one of ShowBoostUi and ShowBoostOpenProjectMessage
                // is true, depending on whether cluster profiles are available. Under any other
                // pending engine both are false.
                return this.ClusterProfilesViewModel != null && this.PendingRenderEngine == RenderEngine.Stellar;
            }
        }

        public bool ShowBoostOpenProjectMessage
        {
            get
            {
                return this.ClusterProfilesViewModel == null && this.PendingRenderEngine == RenderEngine.Stellar;
            }
        }

        public bool IsProRenderPendingEngine
        {
            get
            {
                return this.PendingRenderEngine == RenderEngine.ProRender;
            }
        }
        private void LocateQueueOutputDirectory(object obj)
        {
            // Requires localQueueSettings, which exists only when the products include a queue.
            // The chosen directory is copied back through QueueOutputDirectory, which marks the
            // queue as modified.
            this.localQueueSettings.LocateQueueOutputDirectory();
            this.QueueOutputDirectory = this.localQueueSettings.QueueOutputDirectory;
        }

        public bool StellarOptionVisible
        {
            // Forwards the main window view model's value. This property raises no notification of
            // its own when that value changes.
            get { return this.mainWindowViewModel.StellarOptionVisible; }
        }
        
    }
}
