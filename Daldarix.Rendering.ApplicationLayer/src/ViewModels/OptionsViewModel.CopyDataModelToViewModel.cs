/*
 * Copies every stored option from the global drawing settings, the user settings, the shared
 * settings and, when present, the animation and local queue settings into the options view model.
 * The whole copy runs inside the initializing window opened at the start and closed at the end, so
 * setters that check the flag see a load rather than a user edit. Most values pass straight
 * across, but a few are renamed, inverted, cast or merged. The render device configuration is
 * rebuilt from the user settings and the renderer API held by the document context.
 */
namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    using System.Linq;
    using Daldarix.Cloud.Common;
    using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

    public partial class OptionsViewModel
    {
        /// <summary>
        /// Loads the settings into the view model, the reverse of CopyViewModelToDataModel. While
        /// it runs, a changed engine or device requests no restart; queue values go to their
        /// fields, so loading does not mark the queue settings modified.
        /// </summary>
        public void CopyDataModelToViewModel()
        {
            // Set before the first assignment and cleared only by the last line, so every setter
            // below runs with the flag raised, including the engine setters at the end.
            this.initializing = true;

            // From here down to the Powerboost block the values come from the global drawing
            // settings and then the user settings. Several view properties carry a different name
            // from their setting, for example EnableAutoAccumulation, which reads
            // EnablePostMoveAccumulation.
            this.DisplayWorldAxes = this.globalDrawingSettings.ShowWorldAxes;
            this.UseGlossMapBins = this.globalDrawingSettings.UseGlossMappingBins;
            this.DisplayModelBoundingBoxes = this.globalDrawingSettings.ShowModelBoundingBoxes;
            this.DisplayPartsBoundingBoxes = this.globalDrawingSettings.ShowPartBoundingBoxes;
            this.EnableRealTimePerformanceMode = this.globalDrawingSettings.EnableRealTimePerformanceMode;
            this.EnableAutoAccumulation = this.globalDrawingSettings.EnablePostMoveAccumulation;
            this.AutoAccumulationDelayTime = this.globalDrawingSettings.PostMoveAccumulationTimeDelay;
            this.ShowCameras = this.globalDrawingSettings.ShowCameras;
            this.DefaultProjectPath = this.userSettings.DefaultProjectPath;
            this.CamerasPath = this.userSettings.CamerasFolder;
            this.EnvironmentsPath = this.userSettings.EnvironmentsFolder;
            this.ImagesPath = this.userSettings.ImagesFolder;
            this.MaterialsPath = this.userSettings.MaterialsFolder;
            this.ModelsPath = this.userSettings.ModelsFolder;
            this.PlatesPath = this.userSettings.PlatesFolder;
            this.ProjectsPath = this.userSettings.ProjectsFolder;
            this.TexturesPath = this.userSettings.TexturesFolder;
            this.LightsPath = this.userSettings.LightsFolder;
            this.AutoSizeImportedModelsByDefault = this.userSettings.AutoSizeImportedModelsByDefault;
            this.AutoSizeMinLongestEdge = this.userSettings.AutoSizeMinLongestEdge;
            this.AutoSizeMaxLongestEdge = this.userSettings.AutoSizeMaxLongestEdge;
            this.AutoSizeUsingPowerOfTenFactors = this.userSettings.AutoSizeUsingPowerOfTenFactors;
            this.AutosaveFolder = this.userSettings.AutosaveFolder;
            this.IsAutosaveEnabled = this.userSettings.EnableAutosave;
            this.AutosaveFrequency = this.userSettings.AutosaveFrequency;
            this.StoreAutoPaintInformation = this.userSettings.StoreAutoPaintInformation;
            // The explicit cast turns the stored value into an int before it is assigned.
            this.MaximumAutoPaintStorage = (int)this.userSettings.MaximumAutoPaintStorage;
            this.MaximumCacheStorage = this.userSettings.MaximumCacheStorage;
            this.IsLiveRender = this.userSettings.IsLiveRender;
            this.DisplayMethod = this.userSettings.DisplayMethod;
            this.AutoPauseRendering = this.userSettings.AutoPauseRendering;
            this.ImageFiltering = this.userSettings.ImageFiltering;
            this.EnableTooltips = this.userSettings.EnableTooltips;
            this.UndoCameraMovements = this.userSettings.EnableCameraMoveUndo;
            this.ViewportNavigationMode = this.userSettings.ViewportNavigationMode;
            this.EnableMultiViewportHighlighting = this.userSettings.EnableMultiViewportHighlighting;
            // The Powerboost connection values and the watermark flag come from the shared
            // settings; the lines after this block return to the user settings.
            this.PowerboostUserName = this.sharedSettings.PowerboostUserName;
            this.PowerboostServer = this.sharedSettings.PowerboostServer;
            this.PowerboostPort = this.sharedSettings.PowerboostPort;
            this.ShowWatermark = this.sharedSettings.ShowWatermark;
            this.MaxCudaKernelTime = this.userSettings.MaximumCudaKernelTime;
            this.TimeoutSafetyFactor = this.userSettings.TimeoutSafetyFactor;
            this.AutoOpenQueueClient = this.userSettings.AutoOpenQueueClient;
            this.IrtSampleCount = this.userSettings.FastRenderingSampleCount;
            this.IraySampleCount = this.userSettings.AccurateRenderingSampleCount;
            this.DenoiserPassCount = this.userSettings.DenoiserPassCount;
            this.DenoiserShowButton = this.userSettings.DenoiserShowButton;
            this.MinimumGraphicsMemoryForDenoiser = this.userSettings.MinimumGraphicsMemoryForDenoiser;
            this.InteractivityAccelerationMode = this.userSettings.InteractivityAccelerationMode;
            this.ExportAllCameras = this.userSettings.ExportAllCameras;
            this.AutomaticallyOpenOutputVideoFiles = this.userSettings.AutomaticallyOpenOutputVideoFiles;
            this.StartEasyMode = this.userSettings.StartEasyMode;
            this.SpacemouseNavigationMode = this.userSettings.SpacemouseNavigationMode;
            this.PreviewMaterialAssignment = this.userSettings.PreviewMaterialAssignment;
            this.EnableLiveThumbnailUpdate = this.userSettings.EnableLiveThumbnailUpdate;
            this.TilingStrategy = this.userSettings.TilingStrategy;
            this.ShowDecalFacingUi = this.userSettings.ShowDecalFacingUI;
            this.InstancingEnabled = this.userSettings.InstancingEnabled;
            this.ShadowTerminatorForceOn = this.userSettings.ShadowTerminatorForceOn;
            // Each ray depth setting comes as a pair, the normal value and its Fast counterpart,
            // and each is copied one to one.
            this.Depth = this.userSettings.Depth;
            this.DepthFast = this.userSettings.DepthFast;
            this.DepthReflect = this.userSettings.DepthReflect;
            this.DepthReflectFast = this.userSettings.DepthReflectFast;
            this.DepthRefract = this.userSettings.DepthRefract;
            this.DepthRefractFast = this.userSettings.DepthRefractFast;
            this.DepthShadow = this.userSettings.DepthShadow;
            this.DepthShadowFast = this.userSettings.DepthShadowFast;
            this.DepthCutout = this.userSettings.DepthCutout;
            this.DepthCutoutFast = this.userSettings.DepthCutoutFast;
            // The view shows what the setting hides: ForceHideSelections true gives
            // ShowSelectionOutline false, and false gives true.
            this.ShowSelectionOutline = !this.globalDrawingSettings.ForceHideSelections;
            // CompressMeshes and EnablePackedNormals both read the one EnablePackedNormals
            // setting, so the two view properties always start out equal after a load.
            this.CompressMeshes = this.globalDrawingSettings.EnablePackedNormals;
            this.EnablePackedNormals = this.globalDrawingSettings.EnablePackedNormals;
            this.DenoiserInitialized = this.userSettings.DenoiserInitialized;

            // These two calls run after the plain copies, still inside the initializing window,
            // and before the bloom, shadow and resolution values are read.
            GetResolutionPropertiesFromViewModel();
            GetAntiAliasingPropertiesFromViewModel();

            this.BloomIntensity = this.globalDrawingSettings.BloomIntensity;
            this.EnableBandingRemovalNoise = this.globalDrawingSettings.EnableBandingRemovalNoise;
            // Colored shadows are the step above the highest shadow map quality.
            this.ShadowQuality = this.globalDrawingSettings.EnableColoredShadows
                ? this.MaxShadowQuality + 1
                : this.globalDrawingSettings.ShadowMapQuality;

            // ShadowQuality above packs two settings into one number. If MaxShadowQuality were 3,
            // colored shadows would load as 4, while without them the stored map quality loads
            // unchanged. Each selected resolution below is the CurrentResolution of the matching
            // entry in Resolutions.
            this.SelectedShadowResolution = this.globalDrawingSettings.Resolutions.ShadowMapSetting.CurrentResolution;
            this.SelectedEnvironmentResolution = this.globalDrawingSettings.Resolutions.EnvironmentMapSetting.CurrentResolution;
            this.SelectedGlossResolution = this.globalDrawingSettings.Resolutions.GlossMapSetting.CurrentResolution;
            this.SelectedMaximumTextureResolution = this.globalDrawingSettings.Resolutions.MaximumTextureSizeSetting.CurrentResolution;

            // Without turntable support both turntable properties are left as they were, not
            // reset.
            if (this.FeatureSettings.SupportsTurntablePresentation)
            {
                this.UseDefaultTurntableSize = this.userSettings.UseDefaultTurntableSize;
                this.DefaultTurntableSize = this.userSettings.DefaultTurntableSize;
            }

            // With no animation settings, the six animation defaults keep their previous values.
            if (this.animationSettings != null)
            {
                this.DefaultAnimationTangentRuleIn = this.animationSettings.DefaultAnimationTangentRuleIn;
                this.DefaultAnimationTangentRuleOut = this.animationSettings.DefaultAnimationTangentRuleOut;
                this.DefaultTensionIn = this.animationSettings.DefaultTensionIn;
                this.DefaultTensionOut = this.animationSettings.DefaultTensionOut;
                this.DefaultMotionEaseIn = this.animationSettings.DefaultMotionEaseIn;
                this.DefaultMotionEaseOut = this.animationSettings.DefaultMotionEaseOut;
            }

            // With no local queue settings, the five queue fields keep their previous values.
            if (this.localQueueSettings != null)
            {
                this.queuePort = this.localQueueSettings.QueuePort;
                this.deleteAfterDays = this.localQueueSettings.DeleteAfterDays;
                this.deleteBelowPercent = this.localQueueSettings.DeleteBelowPercent;
                this.renderTimeout = this.localQueueSettings.RenderTimeout;
                this.queueOutputDirectory = this.localQueueSettings.QueueOutputDirectory;
            }

            // Assigned to the field directly, so no property setter runs for the culture during a
            // load.
            this.currentCulture = this.sharedSettings.UserUICulture;

            // The renderer API is fetched from the document context on each load and is needed
            // only to build the device configuration below.
            var rendererApi = this.documentContext.Get<IRendererApiManager>().RendererApi;
            // A fresh device configuration is built from the user settings each time and replaces
            // the one the device mode view model held.
            this._renderDeviceModeViewModel.DeviceConfiguration = RenderDeviceConfiguration.CopyFromUserSettings(this.userSettings, rendererApi);
            this._renderDeviceModeViewModel.UseforOffline = this.userSettings.UseForOffline;
            // The render engine and the pending engine are loaded last, while the flag is still
            // up. A pending engine that differs from the current one is kept as stored.
            this.RenderEngine = this.userSettings.RenderEngine;
            this.PendingRenderEngine = this.userSettings.PendingRenderEngine;

            // Cleared only here; after this, engine and device changes go back to their normal
            // handling.
            this.initializing = false;
        }
    }
}
