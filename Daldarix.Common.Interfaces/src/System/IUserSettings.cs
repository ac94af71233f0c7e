/*
 * Declares the contract for the application's stored user preferences: folder locations, window
 * geometry, library and timeline sorting, render wizard and renderer options, cluster connection
 * values, panel expansion and tab selection state, and renderer tuning values. It also declares
 * the enumerations that several of those properties use. Because IUserSettings extends
 * INotifyPropertyChanged, an implementation can raise change notifications so that bound views
 * refresh when a value is assigned. Alongside the properties it offers operations that act on the
 * whole set at once: deriving all folders from a documents folder, reloading, saving, and
 * resetting and saving.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO.Compression;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Daldarix.Common.Base.Animation;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.TypeConverters;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.ViewModels;

namespace Daldarix.Common.Interfaces.System
{
	/// <summary>
	/// Almost every member is a plain get/set pair with no logic at the interface level, so ranges,
	/// defaults and validation belong to the implementation. A caller must not assume that a setter
	/// rejects values such as a negative AutosaveFrequency or a zero window size.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public interface IUserSettings : INotifyPropertyChanged
	{
		bool FirstRun { get; set; }
		/// <summary>
		/// CacheMaxSize is a long, while MaximumCacheStorage further down is a float; the contract
		/// does not link the two, so changing one says nothing about the other.
		/// </summary>
		long CacheMaxSize { get; set; }
		/// <summary>
		/// Folder assignment is split from the parameterless call named for missing paths. Nothing
		/// in the contract guarantees that a folder property points to a directory that already
		/// exists on disk.
		/// </summary>
		void SetAllFolders(string documentsFolder, IComposerProductSettings productSettings);
		void ConfigureAndCreateAnyMissingPaths();
		string DocumentsFolder { get; set; }
		string CamerasFolder { get; set; }
		string EnvironmentsFolder { get; set; }
		string ImagesFolder { get; set; }
		string ImagesFolderForRenderWizard { get; set; }
		string MaterialsFolder { get; set; }
		string ModelsFolder { get; set; }
		string PlatesFolder { get; set; }
		string ProjectsFolder { get; set; }
		string TexturesFolder { get; set; }
		string LightsFolder { get; set; }
		bool EnableAutosave { get; set; }
		bool AutoRecover { get; set; }
		/// <summary>
		/// The contract gives no unit or range for AutosaveFrequency; only the implementation
		/// decides how it is read.
		/// </summary>
		int AutosaveFrequency { get; set; }
		string AutosaveFolder { get; set; }
		float Gravity { get; set; }
		string OutputFormat { get; set; }
		string PalettesFolder { get; set; }
		string DefaultProjectPath { get; set; }
		string DefaultCachePath { get; set; }
		string DefaultLibraryPath { get; set; }
		string LastOpenedProjectPath { get; set; }
		int LastOpenedProjectFilterIndex { get; set; }
		string LastImportedDocumentPath { get; set; }
		int LastImportedDocumentFilterIndex { get; set; }
		/// <summary>
		/// Main window geometry uses the WPF Point and Size types plus a maximized flag. The
		/// library and timeline windows store separate doubles instead, so code that copies layout
		/// between windows must convert between the two forms.
		/// </summary>
		Point MainWindowPosition { get; set; }
		Size MainWindowSize { get; set; }
		bool MainWindowMaximized { get; set; }
		double LibraryWindowWidth { get; set; }
		double LibraryWindowHeight { get; set; }
		double LibraryWindowPositionX { get; set; }
		double LibraryWindowPositionY { get; set; }
		SelectingModes SelectionMode { get; set; }
		SortProperties LibrarySortProperty { get; set; }
		ListSortDirection LibrarySortOrder { get; set; }
		ViewModes LibraryViewMode { get; set; }
		RenderOutputCaptureMode RenderWizardCaptureMode { get; set; }
		SizeUnits RenderWizardReferenceSizeUnit { get; set; }
		ResolutionUnits RenderWizardPrintResolutionUnit { get; set; }
		SizeUnits RenderWizardActualSizeUnit { get; set; }
		bool RenderWizardLinkToAspectRatio { get; set; }
		/// <summary>
		/// StringCollection properties return a mutable reference. Adding or removing items through
		/// the getter never calls the setter, so no PropertyChanged is raised for that change.
		/// StringCollection itself does not implement INotifyCollectionChanged.
		/// </summary>
		StringCollection RenderWizardSelectedProfiles { get; set; }
		ViewModes TimelineViewMode { get; set; }
		ListSortDirection TimelineSortOrder { get; set; }
		SortProperties TimelineSortProperty { get; set; }
		double TimelineWindowWidth { get; set; }
		double TimelineWindowHeight { get; set; }
		double TimelineWindowLeft { get; set; }
		double TimelineWindowTop { get; set; }
		double AnimationFramesPerSecond { get; set; }
		bool AutoOpenTimelineInAnimationMode { get; set; }
		bool IsTimelineMinimized { get; set; }
		bool EnableAutoKeyframingByDefault { get; set; }
		AnimationWizardType AnimationWizardType { get; set; }
		bool ShowLightNodesPerformanceWarning { get; set; }
		bool EnableDynamicallyBuiltThumbnails { get; set; }
		bool EnableTooltips { get; set; }
		float TurntableTransitionDuration { get; set; }
		float TurntableSpeedStepSize { get; set; }
		bool ShowHeadsUpDisplayIcons { get; set; }
		bool EnableCameraMoveUndo { get; set; }
		RenderEngine RenderEngine { get; set; }
		/// <summary>
		/// RenderEngine and PendingRenderEngine share a type but are separate values; the contract
		/// does not tie them together.
		/// </summary>
		RenderEngine PendingRenderEngine { get; set; }
		bool ShowCameraManipulationHint { get; set; }
		int SmallModeResolution { get; set; }
		StringCollection MissingAssetAutoSearchPaths { get; set; }
		StringCollection CommentsList { get; set; }
		bool AutoSizeImportedModelsByDefault { get; set; }
		float AutoSizeMinLongestEdge { get; set; }
		float AutoSizeMaxLongestEdge { get; set; }
		bool AutoSizeUsingPowerOfTenFactors { get; set; }
		bool StoreAutoPaintInformation { get; set; }
		float MaximumAutoPaintStorage { get; set; }
		float MaximumCacheStorage { get; set; }
		DisplayMethodEnum DisplayMethod { get; set; }
		/// <summary>
		/// RendererSelection uses RenderingMethodEnum, declared at the end of this file, whose
		/// preview member has two names for one value.
		/// </summary>
		RenderingMethodEnum RendererSelection { get; set; }
		float DisplayBlendStartTime { get; set; }
		float DisplayBlendEndTime { get; set; }
		bool IsLiveRender { get; set; }
		bool AutoPauseRendering { get; set; }
		bool ImageFiltering { get; set; }
		int DefaultResolutionWidth { get; set; }
		int DefaultResolutionHeight { get; set; }
		float MaximumCudaKernelTime { get; set; }
		float TimeoutSafetyFactor { get; set; }
		int InteractiveFramerate { get; set; }
		bool MaximusRenderingMode { get; set; }
		/// <summary>
		/// MaximumResolution is an Int2, and separate width and height integers follow. The
		/// contract does not require them to stay in sync, so code that writes one form should not
		/// assume that the other form changes with it.
		/// </summary>
		Int2 MaximumResolution { get; set; }
		int MaximumResolutionWidth { get; set; }
		int MaximumResolutionHeight { get; set; }
		bool RebuildRasterGroundShadowsInteractively { get; set; }
		bool ScreenshotSaveCamera { get; set; }
		int VrNumOrbits { get; set; }
		int VrNumOrbitImages { get; set; }
		float VrStartAngle { get; set; }
		float VrEndAngle { get; set; }
		bool AutomaticallyOpenOutputVideoFiles { get; set; }
		/// <summary>
		/// Maps each LibraryType to the PropertyInfo of its folder property. A caller reads or
		/// writes a folder with GetValue or SetValue, passing the settings object as the target.
		/// SetValue runs the real setter, so any notification the implementation raises still
		/// happens. The dictionary itself has no setter.
		/// </summary>
		IDictionary<LibraryType, PropertyInfo> FolderDictionary { get; }
		Version SkipVersion { get; set; }
		bool IsCameraPanelMinimized { get; set; }
		bool ShowCameraPanel { get; set; }
		Point FloatingCameraPanelPosition { get; set; }
		bool NeverShowModelImportHint { get; set; }
		bool NeverShowWelcomeWindow { get; set; }
		bool DoNotShowPhysicsWizardWelcomeScreenAgain { get; set; }
		bool NeverShowAdjust360Warning { get; set; }
		bool ClosePartSplitterAfterSplit { get; set; }
		bool EnableMultiViewportHighlighting { get; set; }
		bool EnableRestrictedRealismMode { get; set; }
		bool EnableProgressiveRenderingFiltering { get; set; }
		int ProgressiveRenderingFrames { get; set; }
		int DegrainFilteringMode { get; set; }
		int DegrainRadius { get; set; }
		float DegrainBlurDifference { get; set; }
		/// <summary>
		/// Library folder visibility is a method pair keyed by LibraryType rather than one property
		/// per type. As a result there is no per-type property name that PropertyChanged could
		/// report or that data binding could target.
		/// </summary>
		bool GetLibraryFolderVisibility(LibraryType type);
		void SetLibraryFolderVisibility(LibraryType type, bool value);
		bool AutoOpenQueueClient { get; set; }
		bool IsEasyModeActive { get; set; }
		bool StartEasyMode { get; set; }
		string EasyModeMaterialsWindow { get; set; }
		string EasyModeEnvironmentsWindow { get; set; }
		string EasyModeCameraWindow { get; set; }
		string EasyModeRenderWindow { get; set; }
		bool UseDefaultTurntableSize { get; set; }
		float DefaultTurntableSize { get; set; }
		String ConnectedClusterName { get; set; }
		String ClusterName { get; set; }
		String ClusterAddress { get; set; }
		String ClusterUsername { get; set; }
		String ClusterPassword { get; set; }
		ClusterTransmissionFormat ClusterTransmissionFormat { get; set; }
		ClusterTransmissionMode ClusterTransmissionMode { get; set; }
		float ClusterBitrate { get; set; }
		float ClusterLatency { get; set; }
		int ClusterFrameRate { get; set; }
		Point PositionClusterPanel { get; set; }
		int MaxClusterNodesToReserve { get; set; }

		/// <summary>
		/// FastRenderingSampleCount and AccurateRenderingSampleCount are independent integers; the
		/// contract sets no relation between them and no lower bound.
		/// </summary>
		int FastRenderingSampleCount { get; set; }

		bool FastModeAutoCameraMotionBlur { get; set; }

		int UpscalingMode { get; set; }

		int AccurateRenderingSampleCount { get; set; }

		int DenoiserPassCount { get; set; }

		bool DenoiserEnabled { get; set; }

		/// <summary>
		/// MinimumGraphicsMemoryForDenoiser is an int with no stated unit. A byte count above
		/// 2147483647 would not fit, so the implementation's unit decides how large a threshold can
		/// be stored.
		/// </summary>
		int MinimumGraphicsMemoryForDenoiser { get; set; }

		bool DenoiserInitialized { get; set; }
		bool DenoiserShowButton { get; set; }
		bool IRTInteractiveMode { get; set; }
		bool UseForOffline { get; set; }
		bool IsVcaCluster { get; set; }
		Iray.ClusterRenderMode ClusterRenderMode { get; set; }

		bool ExportAllCameras { get; set; }

		double PaletteSize { get; set; }
		/// <summary>
		/// Each of the nine Presentation flags has a matching ...Order integer below it. The
		/// contract does not require the order values to be unique or contiguous, so code that
		/// sorts by them must handle ties.
		/// </summary>
		bool PresentationCameraMode { get; set; }
		bool PresentationTransformMode { get; set; }
		bool PresentationSelectionMode { get; set; }
		bool PresentationRenderingMode { get; set; }
		bool PresentationCameraNavigator { get; set; }
		bool PresentationConfigurationNavigator { get; set; }
		bool PresentationModelSetNavigator { get; set; }
		bool PresentationAnimationNavigator { get; set; }
		bool PresentationTurntableNavigator { get; set; }
		int PresentationCameraModeOrder { get; set; }
		int PresentationTransformModeOrder { get; set; }
		int PresentationSelectionModeOrder { get; set; }
		int PresentationRenderingModeOrder { get; set; }
		int PresentationCameraNavigatorOrder { get; set; }
		int PresentationConfigurationNavigatorOrder { get; set; }
		int PresentationModelSetNavigatorOrder { get; set; }
		int PresentationAnimationNavigatorOrder { get; set; }
		int PresentationTurntableNavigatorOrder { get; set; }
		//Part Tab
		bool ModelTabTransformExpanded { get; set; }
		/// <summary>
		/// The ...Expanded flags are one bool each. Adding a new section means adding a property
		/// here and implementing it in every class that implements IUserSettings, because this
		/// interface declares no default members.
		/// </summary>
		bool ModelTabFollowExpanded { get; set; }
		bool ModelTabPreviewOptionsExpanded { get; set; }
		bool ModelTabMaterialPropertiesExpanded { get; set; }
		bool ModelTabVehicleSetupExpanded { get; set; }
		bool ModelTabAdvancedVehiclePropertiesExpanded { get; set; }
		bool ModelTabFormationToolExpanded { get; set; }
		bool ModelTabOriginalSourceExpanded { get; set; }
		bool ModelTabTessellationSettingsExpanded { get; set; }
		bool ModelTabVehicleExpanded { get; set; }
		bool ModelTabBakedLightingExpanded { get; set; }
		bool ModelTabPartControlExpanded { get; set; }
		bool ModelTabTextureMappingExpanded { get; set; }
		bool ModelTabTextureMappingTransformExpanded { get; set; }
		//Material Tab
		bool MaterialTabTextureExpanded { get; set; }
		bool MaterialTabTextureMappingExpanded { get; set; }
		bool MaterialTabSaveAppeareanceExpanded { get; set; }
		bool TextureMappingTabTextureMappingExpanded { get; set; }
		bool TextureMappingTabDisplacementExpanded { get; set; }
		bool TextureTabBrightnessExpanded { get; set; }
		bool TextureTabHSVExpanded { get; set; }
		bool AutoLoadAskUser { get; set; }
		bool AutoLoadAlways { get; set; }
		// Library Material Tab
		SortProperties MaterialTabSortProperty { get; set; }
		ListSortDirection MaterialTabSortOrder { get; set; }
		ViewModes MaterialViewMode { get; set; }
		//Scene Tab
		bool SceneTabLightStudioExpanded { get; set; }
		bool SceneTabPreviewOptionsExpanded { get; set; }
		bool SceneTabTransformExpanded { get; set; }
		bool SceneTabFloorEffectsExpanded { get; set; }
		bool SceneTabSceneSettingsExpanded { get; set; }
		bool SceneTabLocationSettingsExpanded { get; set; }
		bool SceneTabToneMappingExpanded { get; set; }
		bool SceneTabLightFollowExpanded { get; set; }
		bool SceneTabLightTransformExpanded { get; set; }
		bool SceneTabLightPreviewOptionsExpanded { get; set; }
		// Library Scene Tab
		SortProperties SceneTabSortProperty { get; set; }
		ListSortDirection SceneTabSortOrder { get; set; }
		ViewModes SceneViewMode { get; set; }
		//Camera Tab
		bool CameraTabPostProcessingExpanded { get; set; }
		bool CameraTabBloomExpanded { get; set; }
		bool CameraTabToonExpanded { get; set; }
		bool CameraTabDepthOfFieldExpanded { get; set; }
		bool CameraTabFollowExpanded { get; set; }
		bool CameraTabRenderRegionExpanded { get; set; }
		bool CameraTabMotionBlurExpanded { get; set; }
		bool CameraTabMotionCameraPositioningExpanded { get; set; }
		bool CameraTabRuleOfThirdsExpanded { get; set; }
		bool CameraTabStereoExpanded { get; set; }
		bool CameraTabLensExpanded { get; set; }
		// Library Camera Tab
		SortProperties CameraTabSortProperty { get; set; }
		ListSortDirection CameraTabSortOrder { get; set; }
		ViewModes CameraViewMode { get; set; }
		//Decal Tab
		bool DecalViewMaskingExpanded { get; set; }
		bool DecalViewBasicMappingExpanded { get; set; }
		bool DecalViewAdvancedMappingExpanded { get; set; }
		//Open Tabs
		ModelTabTabItem SelectedModelTabTabItem { get; set; }
		PatternTabTabItem SelectedPatternTabTabItem { get; set; }
		CutPlaneTabTabItem SelectedCutPlaneTabTabItem { get; set; }
		MaterialTabTabItem SelectedMaterialTabTabItem { get; set; }
		CameraTabTabItem SelectedCameraTabTabItem { get; set; }
		LightTabTabItem SelectedLightTabTabItem { get; set; }
		BackgroundTabTabItem SelectedBackgroundTabTabItem { get; set; }
		//Collapsed Grouping
		StringCollection CollapsedGenericMaterialGroups { get; set; }
		/// <summary>
		/// The texture suffix lists are separate StringCollections, one per channel. The contract
		/// states no matching rule, and duplicates across lists are not prevented here.
		/// </summary>
		StringCollection BumpSuffixList { get; set; }
		StringCollection DiffuseSuffixList { get; set; }
		StringCollection MetallicSuffixList { get; set; }
		StringCollection RoughnessSuffixList { get; set; }
		StringCollection SpecularSuffixList { get; set; }
		StringCollection AlphaSuffixList { get; set; }
		StringCollection GlossinessSuffixList { get; set; }
		DecalTabTabItem SelectedDecalTabTabItem { get; set; }
		int DistillerTextureWidth { get; set; }
		int DistillerTextureHeight { get; set; }
		/// <summary>
		/// The global:: prefix is needed because this file's namespace ends in System. Inside it, a
		/// bare System would resolve to Daldarix.Common.Interfaces.System first. The enum
		/// attributes below use the same prefix for the same reason.
		/// </summary>
		global::System.Globalization.CultureInfo CurrentCulture { get; set; }
		string CurrentUITheme { get; set; }
		SpacemouseNavigationModes SpacemouseNavigationMode { get; set; }
		ViewportNavigationModes ViewportNavigationMode { get; set; }
		bool PreviewMaterialAssignment { get; set; }
		Point PresentationToolbarPosition { get; set; }
		bool EnableLiveThumbnailUpdate { get; set; }
		InteractivityAccelerationModes InteractivityAccelerationMode { get; set; }
		RenderLayers RenderLayer { get; set; }
		bool AutomaticRenderDevice { get; set; }
		string SLDWKSSerialNumber { get; set; }
		int TimesAppLaunched { get; set; }
		int TimesRenderLaunched { get; set; }
		bool SurveyCompleted { get; set; }
		String SurveyEventId { get; set; }
		int OpsCounter { get; set; }
		bool CaughtInTheAct { get; set; }
		// STELLAR SETTINGS
		bool StellarRenderIsCpuEnabled { get; set; }
		bool ShowStellarDriverWarning { get; set; }
		bool ShowStellarAxfWarning { get; set; }
		float StellarRenderCpuLoad { get; set; }
		StringCollection StellarGpuDevices { get; set; }
		/// <summary>
		/// Get-only applies to the reference alone: the StringCollection returned here can still
		/// have items added or removed through it.
		/// </summary>
		StringCollection StellarRenderOptions { get; }
		float StellarBrightness { get; }
		float StellarClampColorValue { get; }
		string StellarClampColorMethod { get; }
		float StellarClampColorHeuristicValue { get; }
		float StellarClampColorHeuristicMultiplier { get; }
		int StellarRayTerminationStartDepth { get; }
		int StellarRayTerminationMaxBounces { get; }
		float StellarGlossyThreshold { get; }
		float StellarReconstructionFilterRadius { get; }
		float StellarReconstructionFilterAlpha { get; }
		float StellarReconstructionGauss { get; }
		int StellarFinalGatheringPhotonPaths { get; }
		int StellarFinalGatheringMaxBounces { get; }
		float StellarFinalGatheringRadius { get; }
		int StellarCausticMapPhotonPaths { get; }
		int StellarCausticMapMaxBounces { get; }
		float StellarCausticMapRadius { get; }
		string StellarLightSamplingMode { get; }
		float StellarLightSamplingMeshlightRatio { get; }
		float StellarAmbientOcclusionMaxDistance { get; }
		int StellarAmbientOcclusionSamples { get; }
		int StellarBaseSeed { get; }
		float StellarBakingOffset { get; }
		float StellarVoxelAmbientOcclusionDarkness { get; }
		float StellarVoxelAmbientOcclusionEdgeIntensity { get; }
		float StellarVoxelAmbientOcclusionEdgeDepthThreshold { get; }
		bool StellarRoundEdgesEnabled { get; }
		int StellarAntialiasingMultisampling { get; }
		string StellarHighlightBackfacesColor { get; }
		float StellarWhittedRayTerminationContributionThreshold { get; }
		int StellarWhittedRayTerminationMaxBounces { get; }
		float StellarWhittedSpecularThreshold { get; }
		int StellarPixelSubsampling { get; }

		string StellarPixelSubsamplingRenderTechnique { get; }

		bool StellarProgressiveIBLEnabled { get; }
		int StellarProgressiveIBLSamples { get; }
		string StellarProgressiveIBLRenderTechnique { get; }
		// PRO RENDER SETTINGS
		bool ProRenderIsCpuEnabled { get; set; }
		bool ShowProRenderDriverWarning { get; set; }
		float ProRenderCpuLoad { get; set; }
		StringCollection ProRenderGpuDevices { get; set; }
		// SHARED SETTINGS
		float MaximumCpuLoad { get; set; }
		/// <summary>
		/// Reload, Save and ResetAndSave act on the whole settings set. ResetAndSave bundles a
		/// reset with a save, so there is no separate reset-without-save member.
		/// </summary>
		void Reload();
		string SelectedHotKeyProfile { get; set; }
		void Save();
		void ResetAndSave();
		bool ShowDecalFacingUI { get; set; }
		//ProSceneSetting Values
		bool InstancingEnabled { get; set; }
		bool ShadowTerminatorForceOn { get; set; }
		/// <summary>
		/// Ten depth integers form five pairs (Depth, Reflect, Refract, Shadow, Cutout), each with
		/// a Fast variant. The contract does not enforce any ordering between a value and its Fast
		/// counterpart.
		/// </summary>
		int Depth { get; set; }
		int DepthFast { get; set; }
		int DepthReflect { get; set; }
		int DepthReflectFast { get; set; }
		int DepthRefract { get; set; }
		int DepthRefractFast { get; set; }
		int DepthShadow { get; set; }
		int DepthShadowFast { get; set; }
		int DepthCutout { get; set; }
		int DepthCutoutFast { get; set; }

		//Camera HUD
		bool LockRotation { get; set; }
		bool ShowHorizon { get; set; }
		bool ShowDashedLineExtensions { get; set; }
		bool ShowVanishingPoints { get; set; }
		/// <summary>
		/// The vanishing point count and two axis values are independent settings; nothing here
		/// ties the second axis to the chosen count.
		/// </summary>
		NumberOfVanishingPoints NumVanishingPoints { get; set; }
		VehicleBuilderOrientation FirstVanishingPointAxis { get; set; }
		VehicleBuilderOrientation SecondVanishingPointAxis { get; set; }

		//OuputView
		SortProperties OutputViewSortProperty { get; set; }
		ListSortDirection OutputViewSortOrder { get; set; }

		//Color Picker
		ColorPickerMode ColorPickerColorMode { get; set; }
		StringCollection ColorPickerRecentColors { get; set; }
		ColorPickerTabItem ColorPickerCurrentTabItem { get; set; }
		TilingStrategy TilingStrategy { get; set; }
		/// <summary>
		/// The GPU memory size is passed in bytes as a long, because a card with 8 GiB is
		/// 8589934592 bytes, which overflows an int. The method returns a strategy and does not
		/// take the current TilingStrategy as input.
		/// </summary>
		TilingStrategy FindAppropriateTilingStrategy(long bytesGpuMemory);

		bool ShowAllPartGroupingChoicesForSW { get; set; }

		bool UseOldPartNamingOnImport { get; set; }
		bool UseComputeShadersForImageConversion { get; set; }
		bool ConvertLegacyAssetsAskUser { get; set; }
		bool EnableUvEditing { get; set; }

		StringCollection CustomLocationPresets { get; set; }

		bool UseAbsoluteManipulation { get; set; }

		// Boost settings
		String BoostAddress { get; set;}
		int BoostPort { get; set; }

		/// <summary>
		/// Uses the framework CompressionLevel enumeration from System.IO.Compression directly, not
		/// a type of this application.
		/// </summary>
		CompressionLevel ZipCompressionLevel { get; set; }
	}

	/// <summary>
	/// With no explicit values, SYLERIXCad is 0 and is also what default(ViewportNavigationModes)
	/// yields.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public enum ViewportNavigationModes
	{
		SYLERIXCad,
		SYLERIXViz,
		WalkingCamera
	}

	/// <summary>
	/// Values run Object 0, Camera 1, Fly 2; an uninitialized field of this type reads as Object.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public enum SpacemouseNavigationModes
	{
		Object,
		Camera,
		Fly
	}

	/// <summary>
	/// Values run Disable 0, Optimistic 1, Default 2, Conservative 3. Note that
	/// default(TilingStrategy) is Disable, not the member named Default. Each Description holds a
	/// dotted key string rather than display text.
	/// </summary>
	[Obfuscation(Exclude = true)]
	[TypeConverter(typeof(EnumLocalizedConverter))]
	public enum TilingStrategy
	{
		[global::System.ComponentModel.Description("EnumResources.EnumResource.TilingStrategy_Disable")]
		Disable,
		[global::System.ComponentModel.Description("EnumResources.EnumResource.TilingStrategy_Optimistic")]
		Optimistic,
		[global::System.ComponentModel.Description("EnumResources.EnumResource.TilingStrategy_Default")]
		Default,
		[global::System.ComponentModel.Description("EnumResources.EnumResource.TilingStrategy_Conservative")]
		Conservative,
	}

	/// <summary>
	/// Raster and GpuProgressive share the value 2. A switch therefore cannot list both as case
	/// labels, and ToString on that value may return either name. Unknown has no Description
	/// attribute.
	/// </summary>
	[TypeConverter(typeof(EnumLocalizedConverter))]
	[Obfuscation(Exclude = true)]
	public enum RenderingMethodEnum
	{
		[global::System.ComponentModel.Description("CommonResources.CommonResource.C_Accurate")]
		Accurate,
		[global::System.ComponentModel.Description("CommonResources.CommonResource.C_Fast")]
		Fast,
		[global::System.ComponentModel.Description("CommonResources.CommonResource.C_Preview")]
		Raster,
		/// <summary>
		/// The preview (previz) renderer under the name the render output helpers use.
		/// </summary>
		GpuProgressive = Raster,
		/// <summary>
		/// Numbering continues from the alias, so Cluster is 3 and Unknown is 4; inserting a member
		/// before Cluster shifts both values.
		/// </summary>
		[global::System.ComponentModel.Description("CommonResources.CommonResource.C_Boost")]
		Cluster,
		Unknown
	}
}
