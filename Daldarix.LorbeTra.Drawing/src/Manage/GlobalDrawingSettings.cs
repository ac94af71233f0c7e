/*
 * Holds the drawing settings that every device shares, and adjusts them to a device's
 * capabilities. Most properties are plain values behind Set, which raises PropertyChanged only
 * when a value really changes. The field defaults stand until a caller or ConstrainToDevice
 * changes them. ConstrainToDevice records the feature level and derives texture limits,
 * antialiasing modes and shader quality from it, and the shader profile strings and IsShaderModel
 * checks read that stored level. Before any device is constrained the level is 11.0, so the
 * strings read as shader model 5.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Framework;
using Daldarix.Common.Interfaces.Framework;
using SharpDX.Direct3D;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;

namespace Daldarix.LorbeTra.Drawing.Manage
{
    /// <summary>
    /// The drawing settings shared by every device of the application. Each change raises
    /// PropertyChanged with the name of the property; the device dependent values are filled in by
    /// ConstrainToDevice when a device is created.
    /// </summary>
    public class GlobalDrawingSettings : IGlobalDrawingSettings
    {
        #region Fields

        private readonly IResolutions resolutions = new Resolutions();
        /// <summary>
        /// Until ConstrainToDevice runs, this holds one mode of one sample with quality level 1, so
        /// MaximumAntialiasingQuality is 0.
        /// </summary>
        private readonly List<AntialiasingMode> availableAntialiasingLevels = new List<AntialiasingMode> { new AntialiasingMode { SampleCount = 1, QualityLevel = 1 } };
        /// <summary>
        /// Written only by ConstrainToDevice, and straight to the field, so no PropertyChanged
        /// announces a change of level or of the shader profiles that follow from it.
        /// </summary>
        private FeatureLevel featureLevel = FeatureLevel.Level_11_0;
        /// <summary>
        /// ConstrainToDevice can lower this to 1 but never raises it, so after a device below 10.0
        /// it stays 1 for later devices too.
        /// </summary>
        private int maxShadowMapQuality = 3;
        private bool enableBandingRemovalNoise = true;
        /// <summary>
        /// Kept no higher than maxShadowMapQuality by ConstrainToDevice; the setter itself takes
        /// any value.
        /// </summary>
        private int shadowMapQuality = 2;
        private float bloomIntensity = 1.0f;
        private float bloomWidth = 1.0f;
        private bool showWorldAxes = true;
        private bool showCameras;
        private bool showLights;
        private bool showModelBoundingBoxes;
        private bool showPartBoundingBoxes;
        /// <summary>
        /// An index into availableAntialiasingLevels, clamped by ConstrainToDevice but not by its
        /// setter.
        /// </summary>
        private int antialiasingLevel;
        private bool blockGlossMapping;
        private bool useGlossMappingBins = true;
        private int agedMapFlushFrameCount = 100;
        private bool showRenderSafeArea;
        private bool showRenderRegionArea;
        private bool enableColoredShadows;
        private float shadowDepthBias = 0.0005f;
        private float shadowSlopeScaleDepthBias = 1.0f;
        private float distanceShadowDepthBias = 0.0005f;
        private float distanceSlopeScaleDepthBias = 1.0f;
        private float orthoShadowDepthBias = 0.0005f;
        private float orthoSlopeScaleDepthBias = 1.0f;
        private bool enableImageMemoryConservationMode;
        private bool enablePostMoveAccumulation = true;
        private int postMoveAccumulationFrameCount = 64;
        private float postMoveAccumulationTimeDelay = 0.5f;
        private bool enablePostMoveAccumulationMultisampleCameraJitter = true;
        private bool enablePostMoveAccumulationDepthOfField = true;
        private bool enablePostMoveAccumulationMotionBlur = true;
        private bool enablePostMoveAccumulationAreaLightSampling = true;
        private bool enablePostMoveBRDFSampling;
        private bool enablePostMoveBRDFShadowing;
        private int postMoveAccumulationFramesPerDraw = 1;
        private int postMoveBRDFLightsSampleCount = 1;
        private int postMoveBRDFSampleCount = 16;
        private float depthOfFieldApertureExaggeration = 1.0f;
        private bool blockPostProcessing;
        /// <summary>
        /// The default limit of 16384 texels per side is also what ConstrainToDevice sets for level
        /// 11.0.
        /// </summary>
        private int deviceMaxTextureHeight = 16384;
        private int deviceMaxTextureWidth = 16384;
        private float lineDrawingDepthThreshold = 0.1f;
        private float lineDrawingNormalThreshold = 0.5f;
        private int lineDrawingColoredLines;
        private bool drawModelShadowsOnGround = true;
        private bool forceDisableCentroidSampling;
        /// <summary>
        /// 1 &lt;&lt; 20 is 1048576; GetStringForMeshErrorExceptionMessage reports these limits.
        /// </summary>
        private int maxVertexCount = 1 << 20;
        private int maxFaceCount = 1 << 20;
        private bool forcePow2Textures;
        private bool enablePRTSimulation;
        private bool enableModelSetWidePRT;
        private bool disableAgedMapFlushing;
        private bool enableShaderCaching = true;
        private bool enableCameraThumbnails = true;
        private bool forceHideSelections;
        private bool enableRealTimePerformanceMode;
        private bool enablePackedNormals;
        /// <summary>
        /// ConstrainToDevice turns this off below 10.0 and never turns it back on.
        /// </summary>
        private bool enableComputeShaders = true;
        private bool enableSmoothBlendingWhenChangingCurrents = true;
        private float smoothBlendingWhenChangingCurrentsBlendTime = 0.5f;
        private bool showPartBreakup;
        private bool enableDynamicEnvironmentMaps = true;
        private float ditherIntensity = 1.0f;

        #endregion

        /// <summary>
        /// Raised by Set, including when ConstrainToDevice writes through the properties; its
        /// direct field writes raise nothing.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties

        public IResolutions Resolutions => resolutions;

        /// <summary>
        /// A constant false, not backed by a field and not settable.
        /// </summary>
        public bool EnableTextureCompression => false;

        public bool EnableBandingRemovalNoise { get => enableBandingRemovalNoise; set => Set(ref enableBandingRemovalNoise, value); }

        public int MaxShadowMapQuality => maxShadowMapQuality;

        public int ShadowMapQuality { get => shadowMapQuality; set => Set(ref shadowMapQuality, value); }

        public float BloomIntensity { get => bloomIntensity; set => Set(ref bloomIntensity, value); }

        public float BloomWidth { get => bloomWidth; set => Set(ref bloomWidth, value); }

        public bool ShowWorldAxes { get => showWorldAxes; set => Set(ref showWorldAxes, value); }

        public bool ShowCameras { get => showCameras; set => Set(ref showCameras, value); }

        public bool ShowLights { get => showLights; set => Set(ref showLights, value); }

        public bool ShowModelBoundingBoxes { get => showModelBoundingBoxes; set => Set(ref showModelBoundingBoxes, value); }

        public bool ShowPartBoundingBoxes { get => showPartBoundingBoxes; set => Set(ref showPartBoundingBoxes, value); }

        public int AntialiasingLevel { get => antialiasingLevel; set => Set(ref antialiasingLevel, value); }

        public bool BlockGlossMapping { get => blockGlossMapping; set => Set(ref blockGlossMapping, value); }

        public bool UseGlossMappingBins { get => useGlossMappingBins; set => Set(ref useGlossMappingBins, value); }

        public int AgedMapFlushFrameCount { get => agedMapFlushFrameCount; set => Set(ref agedMapFlushFrameCount, value); }

        public bool ShowRenderSafeArea { get => showRenderSafeArea; set => Set(ref showRenderSafeArea, value); }

        public bool ShowRenderRegionArea { get => showRenderRegionArea; set => Set(ref showRenderRegionArea, value); }

        public bool EnableColoredShadows { get => enableColoredShadows; set => Set(ref enableColoredShadows, value); }

        /// <summary>
        /// The three pairs of depth biases are stored and reported as given; nothing here relates
        /// or limits them.
        /// </summary>
        public float ShadowDepthBias { get => shadowDepthBias; set => Set(ref shadowDepthBias, value); }

        public float ShadowSlopeScaleDepthBias { get => shadowSlopeScaleDepthBias; set => Set(ref shadowSlopeScaleDepthBias, value); }

        public float DistanceShadowDepthBias { get => distanceShadowDepthBias; set => Set(ref distanceShadowDepthBias, value); }

        public float DistanceSlopeScaleDepthBias { get => distanceSlopeScaleDepthBias; set => Set(ref distanceSlopeScaleDepthBias, value); }

        public float OrthoShadowDepthBias { get => orthoShadowDepthBias; set => Set(ref orthoShadowDepthBias, value); }

        public float OrthoSlopeScaleDepthBias { get => orthoSlopeScaleDepthBias; set => Set(ref orthoSlopeScaleDepthBias, value); }

        public bool EnableImageMemoryConservationMode { get => enableImageMemoryConservationMode; set => Set(ref enableImageMemoryConservationMode, value); }

        public bool EnablePostMoveAccumulation { get => enablePostMoveAccumulation; set => Set(ref enablePostMoveAccumulation, value); }

        /// <summary>
        /// Stored as given: no setter in this class checks a range, so zero or negative counts pass
        /// through.
        /// </summary>
        public int PostMoveAccumulationFrameCount { get => postMoveAccumulationFrameCount; set => Set(ref postMoveAccumulationFrameCount, value); }

        public float PostMoveAccumulationTimeDelay { get => postMoveAccumulationTimeDelay; set => Set(ref postMoveAccumulationTimeDelay, value); }

        public bool EnablePostMoveAccumulationMultisampleCameraJitter { get => enablePostMoveAccumulationMultisampleCameraJitter; set => Set(ref enablePostMoveAccumulationMultisampleCameraJitter, value); }

        public bool EnablePostMoveAccumulationDepthOfField { get => enablePostMoveAccumulationDepthOfField; set => Set(ref enablePostMoveAccumulationDepthOfField, value); }

        public bool EnablePostMoveAccumulationMotionBlur { get => enablePostMoveAccumulationMotionBlur; set => Set(ref enablePostMoveAccumulationMotionBlur, value); }

        public bool EnablePostMoveAccumulationAreaLightSampling { get => enablePostMoveAccumulationAreaLightSampling; set => Set(ref enablePostMoveAccumulationAreaLightSampling, value); }

        public bool EnablePostMoveBRDFSampling { get => enablePostMoveBRDFSampling; set => Set(ref enablePostMoveBRDFSampling, value); }

        public bool EnablePostMoveBRDFShadowing { get => enablePostMoveBRDFShadowing; set => Set(ref enablePostMoveBRDFShadowing, value); }

        public int PostMoveAccumulationFramesPerDraw { get => postMoveAccumulationFramesPerDraw; set => Set(ref postMoveAccumulationFramesPerDraw, value); }

        public int PostMoveBRDFLightsSampleCount { get => postMoveBRDFLightsSampleCount; set => Set(ref postMoveBRDFLightsSampleCount, value); }

        public int PostMoveBRDFSampleCount { get => postMoveBRDFSampleCount; set => Set(ref postMoveBRDFSampleCount, value); }

        public float DepthOfFieldApertureExaggeration { get => depthOfFieldApertureExaggeration; set => Set(ref depthOfFieldApertureExaggeration, value); }

        /// <summary>
        /// Each get builds a new Color4F from fixed components; these colors cannot be set.
        /// </summary>
        public Color4F ObjectModelSelectionColor => new Color4F(1.0f, 0.6f, 0.0f, 1.0f);

        public Color4F ObjectPartSelectionColor => new Color4F(0.0f, 0.6f, 1.0f, 1.0f);

        public Color4F ObjectJointSelectionColor => new Color4F(0.0f, 1.0f, 0.3f, 1.0f);

        public Color4F ObjectMaterialSelectionColor => new Color4F(1.0f, 0.2f, 0.6f, 1.0f);

        public Color4F ViewportSelectionColor => new Color4F(1.0f, 1.0f, 0.0f, 1.0f);

        public bool BlockPostProcessing { get => blockPostProcessing; set => Set(ref blockPostProcessing, value); }

        /// <summary>
        /// Set by ConstrainToDevice through the property, so listeners hear the new limit when a
        /// device is constrained.
        /// </summary>
        public int DeviceMaxTextureHeight { get => deviceMaxTextureHeight; set => Set(ref deviceMaxTextureHeight, value); }

        public int DeviceMaxTextureWidth { get => deviceMaxTextureWidth; set => Set(ref deviceMaxTextureWidth, value); }

        public float LineDrawingDepthThreshold { get => lineDrawingDepthThreshold; set => Set(ref lineDrawingDepthThreshold, value); }

        public float LineDrawingNormalThreshold { get => lineDrawingNormalThreshold; set => Set(ref lineDrawingNormalThreshold, value); }

        public int LineDrawingColoredLines { get => lineDrawingColoredLines; set => Set(ref lineDrawingColoredLines, value); }

        public bool DrawModelShadowsOnGround { get => drawModelShadowsOnGround; set => Set(ref drawModelShadowsOnGround, value); }

        /// <summary>
        /// The profile names of the feature level ConstrainToDevice found, e.g. vs_5_0 on a level
        /// 11.0 device and vs_4_0_level_9_3 on a level 9.3 device.
        /// </summary>
        public string VertexShaderVersion => "vs_" + ShaderProfileSuffix;

        /// <summary>
        /// Pairs with VertexShaderVersion: ps_5_0 on level 11.0 and ps_4_1 on 10.1.
        /// </summary>
        public string PixelShaderVersion => "ps_" + ShaderProfileSuffix;

        /// <summary>
        /// Below 11.0 this is always cs_4_0, even on a 10.1 device where the other profiles are
        /// 4_1.
        /// </summary>
        public string ComputeShaderVersion => IsShaderModel5() ? "cs_5_0" : "cs_4_0";

        /// <summary>
        /// True only for levels below 10.0, such as 9.3.
        /// </summary>
        public bool ForceSimpleShading => featureLevel < FeatureLevel.Level_10_0;

        public bool ForceDisableCentroidSampling { get => forceDisableCentroidSampling; set => Set(ref forceDisableCentroidSampling, value); }

        public int MaxVertexCount { get => maxVertexCount; set => Set(ref maxVertexCount, value); }

        public int MaxFaceCount { get => maxFaceCount; set => Set(ref maxFaceCount, value); }

        public bool ForcePow2Textures { get => forcePow2Textures; set => Set(ref forcePow2Textures, value); }

        public bool EnablePRTSimulation { get => enablePRTSimulation; set => Set(ref enablePRTSimulation, value); }

        public bool EnableModelSetWidePRT { get => enableModelSetWidePRT; set => Set(ref enableModelSetWidePRT, value); }

        /// <summary>
        /// The highest index into AvailableAntialiasingLevels; 0 means no antialiasing.
        /// </summary>
        public int MaximumAntialiasingQuality => availableAntialiasingLevels.Count - 1;

        /// <summary>
        /// Stored independently of AgedMapFlushFrameCount; this class reads neither value.
        /// </summary>
        public bool DisableAgedMapFlushing { get => disableAgedMapFlushing; set => Set(ref disableAgedMapFlushing, value); }

        public bool EnableShaderCaching { get => enableShaderCaching; set => Set(ref enableShaderCaching, value); }

        public bool EnableCameraThumbnails { get => enableCameraThumbnails; set => Set(ref enableCameraThumbnails, value); }

        public bool ForceHideSelections { get => forceHideSelections; set => Set(ref forceHideSelections, value); }

        public bool EnableRealTimePerformanceMode { get => enableRealTimePerformanceMode; set => Set(ref enableRealTimePerformanceMode, value); }

        public bool EnablePackedNormals { get => enablePackedNormals; set => Set(ref enablePackedNormals, value); }

        public bool EnableComputeShaders { get => enableComputeShaders; set => Set(ref enableComputeShaders, value); }

        public bool EnableSmoothBlendingWhenChangingCurrents { get => enableSmoothBlendingWhenChangingCurrents; set => Set(ref enableSmoothBlendingWhenChangingCurrents, value); }

        public float SmoothBlendingWhenChangingCurrentsBlendTime { get => smoothBlendingWhenChangingCurrentsBlendTime; set => Set(ref smoothBlendingWhenChangingCurrentsBlendTime, value); }

        public bool ShowPartBreakup { get => showPartBreakup; set => Set(ref showPartBreakup, value); }

        public bool EnableDynamicEnvironmentMaps { get => enableDynamicEnvironmentMaps; set => Set(ref enableDynamicEnvironmentMaps, value); }

        public float DitherIntensity { get => ditherIntensity; set => Set(ref ditherIntensity, value); }

        /// <summary>
        /// Entry 0 is no antialiasing; each further entry is a sample count the device supports,
        /// with its number of quality levels.
        /// </summary>
        public List<AntialiasingMode> AvailableAntialiasingLevels => availableAntialiasingLevels;

        #endregion

        #region Methods

        public string GetStringForTextureErrorExceptionMessage()
        {
            // The leading space lets this sentence be appended to another message; with the
            // defaults it reports 16384x16384.
            return " Maximum texture size on this device: " + deviceMaxTextureWidth + "x" + deviceMaxTextureHeight + ".";
        }

        public string GetStringForMeshErrorExceptionMessage()
        {
            // Reads the current fields, so it reflects limits changed through MaxVertexCount and
            // MaxFaceCount.
            return " Meshes are split at " + maxVertexCount + " vertices and " + maxFaceCount + " faces.";
        }

        /// <summary>
        /// Takes the feature level, texture limits and multisample counts of the device. Below
        /// feature level 10.0 neither compute shaders nor the highest shadow quality are offered,
        /// and a lower AntialiasingLevel or ShadowMapQuality is kept within what is offered.
        /// </summary>
        public void ConstrainToDevice(Device device)
        {
            // Taken first because the texture limit and the IsShaderModel4 check below read it.
            featureLevel = device.FeatureLevel;

            // Level 11.0 and above gives 16384, 10.0 and 10.1 give 8192, and anything lower, such
            // as 9.3, gives 4096.
            int maxTextureSize = featureLevel >= FeatureLevel.Level_11_0 ? 16384 : featureLevel >= FeatureLevel.Level_10_0 ? 8192 : 4096;
            DeviceMaxTextureWidth = maxTextureSize;
            DeviceMaxTextureHeight = maxTextureSize;

            // Clearing drops the default one-sample entry, so the list holds only what this device
            // reports.
            availableAntialiasingLevels.Clear();
            foreach (int sampleCount in new[] { 1, 2, 4, 8, 16 })
            {
                // Zero quality levels means the device cannot multisample this format at that
                // count, so the count is skipped; zero for 16 leaves four entries, 1 to 8, and a
                // maximum index of 3.
                int qualityLevels = device.CheckMultisampleQualityLevels(Format.R8G8B8A8_UNorm, sampleCount);
                if (qualityLevels > 0)
                {
                    availableAntialiasingLevels.Add(new AntialiasingMode { SampleCount = sampleCount, QualityLevel = qualityLevels });
                }
            }

            // Below 10.0 the shadow quality ceiling drops to 1, and compute shaders are switched
            // off through the property, which raises PropertyChanged if they were on.
            if (!IsShaderModel4())
            {
                maxShadowMapQuality = 1;
                EnableComputeShaders = false;
            }

            // Clamping after the list is rebuilt keeps the index valid: level 4 becomes 3 when the
            // device offers four modes. If the device reports no count at all, the list is empty,
            // the maximum is -1 and the level becomes -1.
            AntialiasingLevel = System.Math.Min(antialiasingLevel, MaximumAntialiasingQuality);
            // A quality of 2 on a 9.3 device becomes 1; on higher devices the ceiling of 3 applies
            // unless an earlier device lowered it.
            ShadowMapQuality = System.Math.Min(shadowMapQuality, maxShadowMapQuality);
        }

        /// <summary>
        /// These checks compare against the stored level, so they answer for the last device
        /// constrained.
        /// </summary>
        public bool IsShaderModel3()
        {
            return featureLevel >= FeatureLevel.Level_9_3;
        }

        public bool IsShaderModel4()
        {
            return featureLevel >= FeatureLevel.Level_10_0;
        }

        public bool IsShaderModel5()
        {
            return featureLevel >= FeatureLevel.Level_11_0;
        }

        private string ShaderProfileSuffix
        {
            get
            {
                // The first threshold met wins, so 10.1 gives 4_1 and 10.0 gives 4_0.
                if (featureLevel >= FeatureLevel.Level_11_0)
                    return "5_0";
                if (featureLevel >= FeatureLevel.Level_10_1)
                    return "4_1";
                if (featureLevel >= FeatureLevel.Level_10_0)
                    return "4_0";
                // Every level below 10.0 gets the 9.3 suffix, the only 9.x level in the feature
                // level list that DeviceManager passes to device creation.
                return "4_0_level_9_3";
            }
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Equal values return early, so assigning the current value raises no PropertyChanged.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;

            field = value;
            // The property name comes from CallerMemberName, so each setter passes its own name
            // without spelling it out.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
