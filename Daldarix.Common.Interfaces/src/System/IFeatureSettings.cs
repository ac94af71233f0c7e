namespace Daldarix.Common.Interfaces.System;

[global::System.Reflection.Obfuscation(Exclude = true)]
public interface IFeatureSettings
{
	/// <summary>
	/// Every flag is read-only apart from SupportsPlatform, so an edition's feature set is fixed
	/// once the implementation is built.
	/// </summary>
	bool SupportsTurntables { get; }

	bool SupportsSkyFeatures { get; }

	bool SupportsAdvancedCameraParameters { get; }

	bool SupportsCameraPostProcesses { get; }

	bool SupportsRenderOutputPasses { get; }

	bool SupportsHdrOutput { get; }

	/// <summary>
	///     If Decals are supported this will be true otherwise false
	/// </summary>
	bool SupportsDecals { get; }

	/// <summary>
	///     If Lights are supported this will be true otherwise false
	/// </summary>
	bool SupportsLights { get; }

	/// <summary>
	///     If Panoramic  are supported this will be true otherwise false
	/// </summary>
	bool SupportsPanoramic { get; }

	/// <summary>
	///     If Parts HotReload is supported this will be true otherwise false
	/// </summary>
	bool SupportsPartsReload { get; }

	/// <summary>
	/// the product supports HDR light studio if true
	/// </summary>
	bool SupportsHdrLightStudioIntegration { get; }

	bool SupportsSteroscopy { get; }

	bool SupportAutomaticallyOpenOutputVideoFiles { get; }

	bool SupportsShadowCatchers { get; }

	/// <summary>
	/// Unlike the Supports flags, this one picks which default values are used rather than turning
	/// a feature on or off.
	/// </summary>
	bool UseDeltaPixDataDefaults { get; }

	bool SupportsLook2Materials { get; }

	bool SupportsIgnoreInvisibleGeometry { get; }

	/// <summary>
	///     Does the product support render queues
	/// </summary>
	bool SupportsQueue { get; }

	/// <summary>
	///     Does the product support project save and load
	/// </summary>
	bool SupportsProjectSave { get; }

	/// <summary>
	///     Does the product support project export into mdl and pro files
	/// </summary>
	bool SupportsProjectExport { get; }

	/// <summary>
	///     does the product support multiple model sets
	/// </summary>
	bool SupportsMultipleModelSets { get; }

	/// <summary>
	///     does the product support multiple scenes
	/// </summary>
	bool SupportsMultipleScenes { get; }

	/// <summary>
	///     Does the product support animation
	/// </summary>
	bool SupportsAnimation { get; }

	/// <summary>
	///     Does the product support loadable configuration files.
	/// </summary>
	bool SupportsConfigurations { get; }

	/// <summary>
	///     Support Camera Motion Blur
	/// </summary>
	bool SupportsCameraMotionBlur { get; }

	/// <summary>
	///     Support DaldaRix Raytracing Engine
	/// </summary>
	bool SupportsDaldarixRays { get; }

	/// <summary>
	///     Support Automatic Painting settings.
	/// </summary>
	bool SupportsAutomaticPainting { get; }

	/// <summary>
	///     Support Physics
	/// </summary>
	bool SupportsPhysics { get; }

	/// <summary>
	///     Support Automobile Modes
	/// </summary>
	bool SupportsAutomobileModes { get; }

	/// <summary>
	///     Support Presentation Modes
	/// </summary>
	bool SupportsPresentationModes { get; }

	/// <summary>
	///     Support Metallic Flakes
	/// </summary>
	bool SupportsMetallicFlakes { get; }

	/// <summary>
	/// Read this as the umbrella switch, with the dual, quad-ortho and quad layouts below as
	/// narrower cases that it should gate.
	/// </summary>
	bool SupportsMultiViewports { get; }

	bool SupportsDualHorizontalViewports { get; }

	bool SupportsQuadOrthoViewports { get; }

	bool SupportsQuadViewports { get; }

	bool SupportsRegions { get; }

	/// <summary>
	/// The accurate and approximate baked lighting flags further down refine this one, so check
	/// them together.
	/// </summary>
	bool SupportsBakedLighting { get; }

	bool SupportsGroundShadowIntensity { get; }

	bool SupportsLocalLightingAndReflection { get; }

	bool SupportsUseGlossMapBins { get; }

	bool SupportsCameraGammaPostProcessing { get; }

	/// <summary>
	///     Supports Turntable Presentations
	/// </summary>
	bool SupportsTurntablePresentation { get; }

	/// <summary>
	///     Support Cluster Rendering
	/// </summary>
	bool SupportsClusterRendering { get; }

	/// <summary>
	///     Support Powerboost Rendering
	/// </summary>
	bool SupportsPowerboostRendering { get; }

	/// <summary>
	///     Support Camera Matching
	/// </summary>
	bool SupportsCameraMatching { get; }

	/// <summary>
	///     Support multi-layer materials in Automobile
	/// </summary>
	bool SupportsMultiLayerMaterials { get; }

	bool SupportsAccumulationInRaster { get; }

	bool SupportsDirectionalCullingInRaster { get; }

	/// <summary>
	///     product supports accurate baked lighting
	/// </summary>
	bool SupportsAccurateBakedLighting { get; }

	/// <summary>
	///     product supports approximate baked lighting
	/// </summary>
	bool SupportsApproximateBakedLighting { get; }

	bool SupportsOfflineRasterRendering { get; }

	bool SupportsFormations { get; }

	bool SupportsUvEditing { get; }

	bool SupportsCameraAimAndFollow { get; }

	bool SupportsStellar { get; }

	bool SupportsMaterialAssignmentPreview { get; }
	/// <summary>
	/// This is the only settable flag, so its value can change after startup, and anything that
	/// caches it can go stale.
	/// </summary>
	bool SupportsPlatform { get; set; }
}
