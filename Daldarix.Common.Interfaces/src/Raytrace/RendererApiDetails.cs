using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Common.Interfaces.Raytrace
{
    /// <summary>
    /// Represents the different render target options.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class RenderTargetOptions
    {
        /// <summary>
        /// Gets the type of the render target. See:<see cref="RenderTargetType"/>.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public RenderTargetType Type { get; private set; }

        /// <summary>
        /// Gets the default render target option.
        /// </summary>
        /// <value>
        /// The default.
        /// </value>
        public static RenderTargetOptions Default => new RenderTargetOptions();

        /// <summary>
        /// Gets a low dynamic range render target option.
        /// </summary>
        /// <value>
        /// A low dynamic range render target option.
        /// </value>
        public static RenderTargetOptions Ldr => new RenderTargetOptions { Type = RenderTargetType.Ldr };

        /// <summary>
        /// Gets a high dynamic range render target option.
        /// </summary>
        /// <value>
        /// A high dynamic range render target option.
        /// </value>
        public static RenderTargetOptions Hdr => new RenderTargetOptions { Type = RenderTargetType.Hdr };

        /// <summary>
        /// Gets a label (object id) render target option.
        /// </summary>
        public static RenderTargetOptions Label => new RenderTargetOptions { Type = RenderTargetType.Label };

        /// <summary>
        /// Gets an alpha render target option.
        /// </summary>
        public static RenderTargetOptions Alpha => new RenderTargetOptions { Type = RenderTargetType.Alpha };

        /// <summary>
        /// Gets a depth render target option.
        /// </summary>
        public static RenderTargetOptions Depth => new RenderTargetOptions { Type = RenderTargetType.Depth };
    }

    /// <summary>
    /// This is used to handle post processing like whitepoint, gamma and vignette.
    /// </summary>
    public class PostProcessing
    {
        /// <summary>
        /// Vignette and Crush are not set here and stay at 0. Gamma defaults to 2.2, and the
        /// multiplicative factors default to 1.
        /// </summary>
        public PostProcessing()
        {
            Whitepoint = Color3F.White;
            Gamma = 2.2f;
            Burn = 1.0f;
            Saturation = 1.0f;
            Brightness = 1.0f;
            Aperture = 0.1f;
            FocalLength = 1.0f;
        }

        /// <summary>
        /// Gets or sets the whitepoint. This value will be used to scale up and down the colors values.
        /// </summary>
        /// <value>
        /// The whitepoint. 
        /// </value>
        public Color3F Whitepoint { get; set; }

        /// <summary>
        /// Gets or sets the gamma. This value will be used to check the color space in wich the colors values should be in saved.
        /// </summary>
        /// <value>
        /// The gamma.
        /// </value>
        public float Gamma { get; set; }

        /// <summary>
        /// Gets or sets the vignette. This value will be used to calculate the vignette.
        /// </summary>
        /// <value>
        /// The vignette.
        /// </value>
        public float Vignette { get; set; }

        /// <summary>
        /// Gets or sets the crush value. Darkens bright parts.
        /// </summary>
        /// <value>
        /// The crush.
        /// </value>
        public float Crush { get; set; }

        /// <summary>
        /// Gets or sets the burn value. Brightens dark parts.
        /// </summary>
        /// <value>
        /// The burn.
        /// </value>
        public float Burn { get; set; }

        /// <summary>
        /// Gets or sets the saturation value value. Makes it more colorful or grayscale.
        /// </summary>
        /// <value>
        /// The saturation value.
        /// </value>
        public float Saturation { get; set; }

        /// <summary>
        /// Defaults to 1 in the constructor.
        /// </summary>
        public float Brightness { get; set; }

        /// <summary>
        /// Defaults to 0.1 in the constructor.
        /// </summary>
        public float Aperture { get; set; }

        /// <summary>
        /// Defaults to 1 in the constructor.
        /// </summary>
        public float FocalLength { get; set; }
    }

    /// <summary>
    /// Represents some renderer api details.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class RendererApiDetails
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RendererApiDetails"/> class.
        /// </summary>
        /// <param name="allRequirements"></param>
        public RendererApiDetails(AllRequirements allRequirements)
        {
            // Defaults describe the baseline capabilities, and backends override individual
            // properties after construction. Members not assigned here keep the language default:
            // RendererSupportsFiniteSunAndSkyEnvironment, DistilledColorTexturesAreInsRGBSpace,
            // DistilledNormalMapsInDirectXConvention and SupportsUpscalingInFastMode are false,
            // and the UserSettings property names are null.
            CameraFovForPerspectiveFocalLength = CameraFov.Horizontal;
            CameraAddMotionTransforms = false;
            CanAssignExtraAttributes = false;
            ComputeShadersConvertRGBETo16BitImages = false;
            ComputeShadersConvert16bitTo32bitImages = true;
            Convert16bitToFloatBufferImages = true;
            AdaptiveKeyframesForMotion = false;
            GenerateSunSkyProcedural = false;
            // Used together with AdaptiveKeyframesForMotion, which is off by default, so this
            // limit has no effect unless a backend enables that option.
            MaxAdaptiveKeyframes = 2;
            // Expressed in degrees per second, as documented on VelocityThreshold.
            VelocityThreshold = 7.0f;
            EmissiveDecalsRequirePartSplitting = true;
            // Small factor applied per decal layer. Keep it small relative to scene scale, or
            // decals will visibly detach from the surface.
            DecalsLayerOffsetFactor = 2e-4f;
            UnmaskedDecalsDeclareFullWhiteTexture = false;
            EnvironmentAssignEnvOptions = false;
            EnvironmentUpdateMaterialWithBackplateTexture = false;
            MaterialsAssignOpacity = false;
            MaterialsDeclareModify = false;
            MaterialsSupportMDL = true;
            MaterialsSupportAxF = true;
            SupportsDistillation = true;
            MaterialsUpdateDistTextures = false;
            MeshSupportsProceduralMapping = true;
            PartsAssignMaterialToInstance = false;
            PartsSupportShadowCatcher = true;
            PartsUseEnvironmentShadowCatcherProperties = false;
            RoundedCornersHandledByShape = false;
            SupportsClusterRendering = false;
            SupportsPowerboostRendering = true;
            SupportsCPUToonShading = true;
            SupportsDenoiser = true;
            SupportsDynamicDeviceUpdate = true;
            // Number of passes for thumbnails. Together with ThumbnailsUseDenoiser, which defaults
            // to true, a low pass count is still usable.
            ThumbnailRenderPasses = 20;
            ThumbnailsUseDenoiser = true;
            // Neither axis is flipped by default; backends set U or V individually.
            TexturesNormalFlipUV = (false, false);
            // Stored as a float even though it is initialized with an integer literal.
            CornerRadiusFactor = 2;
            // Starts empty rather than null, so callers can look up or add rendering methods
            // without a null check. A method missing from the dictionary has no declared layers.
            SupportedRenderLayers = new Dictionary<RenderingMethodEnum, List<RenderLayers>>();
            SupportsHeterogeneousGpus = true;
            SupportsMultiGpus = true;
            SupportsCpu = true;
            SupportsIntermediateResultsBetweenIterations = false;
            SyncRenderDriverWithUIThread = true;
            // The instance is stored by reference and no null check is made.
            AllRequirements = allRequirements;
        }

        /// <summary>
        /// Gets a value indicating whether [camera add motion transforms].
        /// </summary>
        /// <value>
        /// <c>true</c> if [camera add motion transforms]; otherwise, <c>false</c>.
        /// </value>
        public bool CameraAddMotionTransforms { get; set; }

        /// <summary>
        /// Gets a value indicating whether [adaptive keyframes for motion].
        /// </summary>
        /// <value>
        /// <c>true</c> if [adaptive keyframes for motion]; otherwise, <c>false</c>.
        /// </value>
        public bool AdaptiveKeyframesForMotion { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [renderer supports finite sun and sky environment].
        /// </summary>
        /// <value>
        /// <c>true</c> if [renderer supports finite sun and sky environment]; otherwise, <c>false</c>.
        /// </value>
        public bool RendererSupportsFiniteSunAndSkyEnvironment { get; set; }

        /// <summary>
        /// Gets an maximum number of adaptive keyframes.
        /// </summary>
        /// <value>
        /// Maximum number of adaptive keyframes.
        /// </value>
        public int MaxAdaptiveKeyframes { get; set; }

        /// <summary>
        /// Gets a velocity threshold in [deg/s]
        /// </summary>
        /// <value>
        /// Velocity threshold in [deg/s].
        /// </value>
        public float VelocityThreshold { get; set; }

        /// <summary>
        /// Gets or sets the camera fov for perspective focal lenght.
        /// </summary>
        /// <value>
        /// The camera fov for perspective focal lenght.
        /// </value>
        public CameraFov CameraFovForPerspectiveFocalLength { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance [can assign extra attributes].
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance [can assign extra attributes]; otherwise, <c>false</c>.
        /// </value>
        public bool CanAssignExtraAttributes { get; set; }

        /// <summary>
        /// Gets a value indicating whether [compute shaders convert rgbe to 16 bit images]. Set to false, when the samples are already uploaded to the gpu.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute shaders convert rgbe to 16 bit images]; otherwise, <c>false</c>.
        /// </value>
        public bool ComputeShadersConvertRGBETo16BitImages { get; set; }

        /// <summary>
        /// Gets a value indicating whether [compute shaders convert16bit to32bit images]. Set to false, when the samples are already uploaded to the gpu.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute shaders convert16bit to32bit images]; otherwise, <c>false</c>.
        /// </value>
        public bool ComputeShadersConvert16bitTo32bitImages { get; set; }

        /// <summary>
        /// Gets a value indicating whether [convert16bit to float buffer images]. Set to false, when the samples are already uploaded to the gpu.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [convert16bit to float buffer images]; otherwise, <c>false</c>.
        /// </value>
        public bool Convert16bitToFloatBufferImages { get; set; }

        /// <summary>
        /// Gets a value indicating whether [distilled color textures gamma].
        /// </summary>
        /// <value>
        /// The distilled color textures gamma.
        /// </value>
        public float DistilledColorTexturesGamma { get; set; } = 2.2f;

        /// <summary>
        /// Defaults to true in the constructor.
        /// </summary>
        public bool EmissiveDecalsRequirePartSplitting { get; set; }

        /// <summary>
        /// Gets a value indicating whether [environment assign env options].
        /// </summary>
        /// <value>
        /// <c>true</c> if [environment assign env options]; otherwise, <c>false</c>.
        /// </value>
        public bool EnvironmentAssignEnvOptions { get; set; }

        /// <summary>
        /// Gets a value indicating whether [environment update material with backplate texture].
        /// </summary>
        /// <value>
        /// <c>true</c> if [environment update material with backplate texture]; otherwise, <c>false</c>.
        /// </value>
        public bool EnvironmentUpdateMaterialWithBackplateTexture { get; set; }

        /// <summary>
        /// Gets a value indicating whether [generate sun sky procedural].
        /// </summary>
        /// <value>
        /// <c>true</c> if [generate sun sky procedural]; otherwise, <c>false</c>.
        /// </value>
        public bool GenerateSunSkyProcedural { get; set; }

        /// <summary>
        /// Gets a value indicating the layer offset factor for decals
        /// </summary>
        public float DecalsLayerOffsetFactor { get; set; }

        /// <summary>
        /// Gets a value indicating wether the overriden decal color is passed along a full white texture. This is the case most often.
        /// Make sure to reassess this property when this behavior changes as not all renderers can be treated the same
        /// </summary>
        public bool UnmaskedDecalsDeclareFullWhiteTexture { get; set; }

        /// <summary>
        /// Defaults to false in the constructor.
        /// </summary>
        public bool MaterialsAssignOpacity { get; set; }

        /// <summary>
        /// Gets a value indicating whether [materials declare modify].
        /// </summary>
        /// <value>
        /// <c>true</c> if [materials declare modify]; otherwise, <c>false</c>.
        /// </value>
        public bool MaterialsDeclareModify { get; set; }

        /// <summary>
        /// Gets a value indicating whether [materials support MDL].
        /// </summary>
        /// <value>
        /// <c>true</c> if [materials support MDL]; otherwise, <c>false</c>.
        /// </value>
        public bool MaterialsSupportMDL { get; set; }

        /// <summary>
        /// Gets a value indicating whether [materials support ax f].
        /// </summary>
        /// <value>
        /// <c>true</c> if [materials support ax f]; otherwise, <c>false</c>.
        /// </value>
        public bool MaterialsSupportAxF { get; set; }

        /// <summary>
        /// Gets a value indicating whether [supports distillation].
        /// </summary>
        /// <value>
        /// <c>true</c> if [supports distillation]; otherwise, <c>false</c>.
        /// </value>
        public bool SupportsDistillation { get; set; }

        /// <summary>
        /// Gets a value indicating whether the distilled textures should be in 
        /// </summary>
        /// <value>
        /// <c>true</c> if [distilled color textures are in ins RGB space]; otherwise, <c>false</c>.
        /// </value>
        public bool DistilledColorTexturesAreInsRGBSpace { get; set; }

        /// <summary>
        /// Gets a value indicating whether the distilled normal maps are in DirectX convention.
        /// </summary>
        /// <value>
        /// <c>true</c> if [distilled normal maps in direct x convention]; otherwise, <c>false</c>.
        /// </value>
        public bool DistilledNormalMapsInDirectXConvention { get; set; }

        /// <summary>
        /// Gets a value indicating whether [materials update dist textures].
        /// </summary>
        /// <value>
        /// <c>true</c> if [materials update dist textures]; otherwise, <c>false</c>.
        /// </value>
        public bool MaterialsUpdateDistTextures { get; set; }

        /// <summary>
        /// Gets a value indicating whether [mesh supports procedural mapping].
        /// </summary>
        /// <value>
        /// <c>true</c> if [mesh supports procedural mapping]; otherwise, <c>false</c>.
        /// </value>
        public bool MeshSupportsProceduralMapping { get; set; }

        /// <summary>
        /// Gets a value indicating whether [parts assign material to instance].
        /// </summary>
        /// <value>
        /// <c>true</c> if [parts assign material to instance]; otherwise, <c>false</c>.
        /// </value>
        public bool PartsAssignMaterialToInstance { get; set; }

        /// <summary>
        /// Gets a value indicating whether [parts support shadow catcher].
        /// </summary>
        /// <value>
        /// <c>true</c> if [parts support shadow catcher]; otherwise, <c>false</c>.
        /// </value>
        public bool PartsSupportShadowCatcher { get; set; }

        /// <summary>
        /// Gets a value indicating whether [parts use environment shadow catcher properties].
        /// </summary>
        /// <value>
        /// <c>true</c> if [parts use environment shadow catcher properties]; otherwise, <c>false</c>.
        /// </value>
        public bool PartsUseEnvironmentShadowCatcherProperties { get; set; }

        /// <summary>
        /// Is responsible for whether to translate rounded corners obj to rounded corners geo or even to mesh
        /// </summary>
        /// <value>
        /// <c>true</c> if [rounded corners handled by shape]; otherwise, <c>false</c>.
        /// </value>
        public bool RoundedCornersHandledByShape { get; set; }

        /// <summary>
        /// Gets a value indicating whether [rounded corners radius factor]. Changes the Radius of the rounded corner shape
        /// </summary>
        /// <value>
        /// <c>true</c> if [rounded corners handled by shape]; otherwise, <c>false</c>.
        /// </value>
        public float CornerRadiusFactor { get; set; }

        /// <summary>
        /// Gets a value indicating whether [supports cluster rendering].
        /// </summary>
        /// <value>
        /// <c>true</c> if [supports cluster rendering]; otherwise, <c>false</c>.
        /// </value>
        public bool SupportsClusterRendering { get; set; }

        /// <summary>
        /// Gets a value indicating whether [supports powerboost].
        /// </summary>
        /// <value>
        /// <c>true</c> if [supports powerboost]; otherwise, <c>false</c>.
        /// </value>
        public bool SupportsPowerboostRendering { get; set; }

        /// <summary>
        /// Gets a value indicating whether [supports toon shading]. Some renderers (cpu) render synchronious required for that.
        /// </summary>
        /// <value>
        /// <c>true</c> if [supports cpu toon shading]; otherwise, <c>false</c>.
        /// </value>
        public bool SupportsCPUToonShading { get; set; }

        /// <summary>
        /// Gets a value indicating whether [supports denosier]. Some renderers (cpu) render synchronious required for that.
        /// </summary>
        /// <value>
        /// <c>true</c> if [supports denosier]; otherwise, <c>false</c>.
        /// </value>
        public bool SupportsDenoiser { get; set; }

        /// <summary>
        /// Gets a value indicating whether [supports dynamic device update].
        /// </summary>
        /// <value>
        /// <c>true</c> if [supports dynamic device update]; otherwise, <c>false</c>.
        /// </value>
        public bool SupportsDynamicDeviceUpdate { get; set; }

        /// <summary>
        /// Defines direction or whether to alter u and o for normal maps in the script
        /// </summary>
        /// <value>
        /// <c>true</c> if...; otherwise, <c>false</c>.
        /// </value>
        public (bool U, bool V) TexturesNormalFlipUV { get; set; }

        /// <summary>
        /// Gets a value specifing the path to the UserSettings property which is supposed to hold
        /// user settings which device to use for rendering. 
        /// </summary>
        /// <value>
        /// The devices property.
        /// </value>
        public string UserSettingsGpuDevicesPropertyName { get; set; }

        /// <summary>
        /// Gets a value specifing the path to the UserSettings property which is supposed to hold
        /// user settings for the cpu load. 
        /// </summary>
        /// <value>
        /// The devices property.
        /// </value>
        public string UserSettingsCpuLoadPropertyName { get; set; }

        /// <summary>
        /// Gets a value specifing the path to the UserSettings property which is supposed to hold
        /// user settings for whether to use the cpu or not. 
        /// </summary>
        /// <value>
        /// The devices property.
        /// </value>
        public string UserSettingsIsCpuEnabledPropertyName { get; set; }

        /// <summary>
        /// Gets a value specifing the path to the UserSettings property which is supposed to hold
        /// user settings for whether to show the driver warning dialog. 
        /// </summary>
        /// <value>
        /// The devices property.
        /// </value>
        public string UserSettingsShowDriverWarningPropertyName { get; set; }

        /// <summary>
        /// Gets number of raytrace passes to use for thumbnail render process
        /// </summary>
        /// <value>
        /// The number of raytrace passes to use for thumbnail render process
        /// </value>
        public int ThumbnailRenderPasses { get; set; }
        /// <summary>
        /// Indicates whether the renderer should make sure to use the Denoiser during makeing of the thumbnial
        /// </summary>
        /// <value>
        /// <c>true</c> if should use denoiser; otherwise, <c>false</c>.
        /// </value>
        public bool ThumbnailsUseDenoiser { get; set; }
        /// <summary>
        /// Never assigned in the constructor, so this stays at the type's default until a backend
        /// sets it.
        /// </summary>
        public RendererUVTextureTransforms UVTextureTransforms { get; set; }
        public RendererProjectorTransforms ProjectorTransforms { get; set; }

        /// <summary>
        /// Keyed by rendering method. Each list declares the layers that method can produce.
        /// </summary>
        public Dictionary<RenderingMethodEnum, List<RenderLayers>> SupportedRenderLayers { get; set; }

        public bool SupportsHeterogeneousGpus { get; set; }
        public bool SupportsMultiGpus { get; set; }
        public bool SupportsCpu { get; set; }

        public bool SupportsIntermediateResultsBetweenIterations { get; set; }

        public bool SyncRenderDriverWithUIThread { get; set; }

        /// <summary>
        /// Not assigned in the constructor, so it is false unless a backend sets it.
        /// </summary>
        public bool SupportsUpscalingInFastMode { get; set; }

        /// <summary>
        /// Set once from the constructor argument. The setter is public, so it can be replaced
        /// later.
        /// </summary>
        public AllRequirements AllRequirements { get; set; }
    }
}
