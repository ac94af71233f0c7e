using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Framework;
using SharpDX.Direct3D11;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Framework
{
    /// <summary>
    /// Members are read by name elsewhere, so renaming any of them changes what bindings and
    /// persisted settings see.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IGlobalDrawingSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Each map kind keeps its own list of allowed sizes and its current choice.
        /// </summary>
        IResolutions Resolutions { get; }
        bool EnableTextureCompression { get; }
        bool EnableBandingRemovalNoise { get; set; }
        /// <summary>
        /// ShadowMapQuality is expected to stay at or below this device-dependent ceiling.
        /// </summary>
        int MaxShadowMapQuality { get; }
        int ShadowMapQuality { get; set; }
        float BloomIntensity { get; set; }
        float BloomWidth { get; set; }
        bool ShowWorldAxes { get; set; }
        bool ShowCameras { get; set; }
        bool ShowLights { get; set; }
        bool ShowModelBoundingBoxes { get; set; }
        bool ShowPartBoundingBoxes { get; set; }
        /// <summary>
        /// Should be one of AvailableAntialiasingLevels and no higher than
        /// MaximumAntialiasingQuality.
        /// </summary>
        int AntialiasingLevel { get; set; }
        bool BlockGlossMapping { get; set; }
        bool UseGlossMappingBins { get; set; }
        int AgedMapFlushFrameCount { get; set; }
        bool ShowRenderSafeArea { get; set; }
        bool ShowRenderRegionArea { get; set; }
        bool EnableColoredShadows { get; set; }
        /// <summary>
        /// Perspective, distance and orthographic shadows each carry a separate pair of constant
        /// and slope-scaled biases, so tuning one projection leaves the others unchanged.
        /// </summary>
        float ShadowDepthBias { get; set; }
        float ShadowSlopeScaleDepthBias { get; set; }
        float DistanceShadowDepthBias { get; set; }
        float DistanceSlopeScaleDepthBias { get; set; }
        float OrthoShadowDepthBias { get; set; }
        float OrthoSlopeScaleDepthBias { get; set; }
        bool EnableImageMemoryConservationMode { get; set; }
        bool EnablePostMoveAccumulation { get; set; }
        /// <summary>
        /// Accumulation runs only after movement stops and the time delay has passed; FramesPerDraw
        /// splits the total frame count across draws.
        /// </summary>
        int PostMoveAccumulationFrameCount { get; set; }
        float PostMoveAccumulationTimeDelay { get; set; }
        bool EnablePostMoveAccumulationMultisampleCameraJitter { get; set; }
        bool EnablePostMoveAccumulationDepthOfField { get; set; }
        bool EnablePostMoveAccumulationMotionBlur { get; set; }
        bool EnablePostMoveAccumulationAreaLightSampling { get; set; }
        bool EnablePostMoveBRDFSampling { get; set; }
        bool EnablePostMoveBRDFShadowing { get; set; }
        int PostMoveAccumulationFramesPerDraw { get; set; }
        int PostMoveBRDFLightsSampleCount { get; set; }
        int PostMoveBRDFSampleCount { get; set; }
        float DepthOfFieldApertureExaggeration { get; set; }
        /// <summary>
        /// Selection colors are read-only so every viewport highlights the same kinds of object
        /// alike.
        /// </summary>
        Color4F ObjectModelSelectionColor { get; }
        Color4F ObjectPartSelectionColor { get; }
        Color4F ObjectJointSelectionColor { get; }
        Color4F ObjectMaterialSelectionColor { get; }
        Color4F ViewportSelectionColor { get; }
        bool BlockPostProcessing { get; set; }
        /// <summary>
        /// Filled from the device and used to cap texture sizes on load.
        /// </summary>
        int DeviceMaxTextureHeight { get; set; }
        int DeviceMaxTextureWidth { get; set; }
        float LineDrawingDepthThreshold { get; set; }
        float LineDrawingNormalThreshold { get; set; }
        int LineDrawingColoredLines { get; set; }
        bool DrawModelShadowsOnGround { get; set; }
        string VertexShaderVersion { get; }
        string PixelShaderVersion { get; }
        string ComputeShaderVersion { get; }
        string GetStringForTextureErrorExceptionMessage();
        string GetStringForMeshErrorExceptionMessage();
        bool ForceSimpleShading { get; }
        /// <summary>
        /// This switch forces the viewport shaders into backwards compatible code where the centroid sampling is disabled.
        /// It will force non-Exterior Informer custom resolve shaders.
        /// It is overloaded so it also forces the AA level to 1.
        /// </summary>
        bool ForceDisableCentroidSampling { get; set; }
        /// <summary>
        /// The maximum vertex threshold used for limiting RAM use
        /// </summary>
        int MaxVertexCount { get; set; }
        /// <summary>
        /// The maximum face threshold used for limiting RAM use
        /// </summary>
        int MaxFaceCount { get; set; }
        /// <summary>
        /// Force textures to load to pow2 sizes when not otherwise required.
        /// </summary>
        bool ForcePow2Textures { get; set; }
        bool EnablePRTSimulation { get; set; }
        bool EnableModelSetWidePRT { get; set; }
        /// <summary>
        /// Gets the maximum supported antialiasing level, based on the display surface device capabilities.
        /// </summary>
        int MaximumAntialiasingQuality { get; }
        /// <summary>
        /// Disable data flushing to save RAM if RAM is not a factor.
        /// </summary>
        bool DisableAgedMapFlushing { get; set; }
        /// <summary>
        /// Forces precompilation and caching of custom shaders to improve startup speed.
        /// </summary>
        bool EnableShaderCaching { get; set; }
        bool EnableCameraThumbnails { get; set; }
        bool ForceHideSelections { get; set; }
        bool EnableRealTimePerformanceMode { get; set; }
        bool EnablePackedNormals { get; set; }
        bool EnableComputeShaders { get; set; }
        /// <summary>
        /// This needs to be done after the device is initialized.
        /// </summary>
        void ConstrainToDevice(Device device);
        /// <summary>
        /// These checks depend on device data, so call them only after ConstrainToDevice.
        /// </summary>
        bool IsShaderModel3();
        bool IsShaderModel4();
        bool IsShaderModel5();
        bool EnableSmoothBlendingWhenChangingCurrents { get; set; }
        float SmoothBlendingWhenChangingCurrentsBlendTime { get; set; }
        bool ShowPartBreakup { get; set; }
        bool EnableDynamicEnvironmentMaps { get; set; }
        float DitherIntensity { get; set; }
        List<AntialiasingMode> AvailableAntialiasingLevels { get; }
    }
}
