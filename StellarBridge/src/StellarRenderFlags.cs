/// <summary>
/// Bit flags over uint, with one bit per option from bit 0 to bit 27, so options combine with
/// bitwise OR; Default is 0, meaning no option is set. For example, CutPlanesOnlyPrimary |
/// NoCausticPaths gives 1 + 8 = 9.
/// </summary>
public enum StellarRenderFlags : uint
{
    CutPlanesOnlyPrimary = 1u << 0,
    RenderCutPlaneCaps = 1u << 1,
    NoGlassCastsShadows = 1u << 2,
    NoCausticPaths = 1u << 3,
    LocationBasedSampling = 1u << 4,
    FinalGathering = 1u << 5,
    RecomputePhotonMap = 1u << 6,
    PrecomputePhotonIrradiance = 1u << 7,
    VisualizePhotonMap = 1u << 8,
    CausticPhotons = 1u << 9,
    RecomputeCausticMap = 1u << 10,
    PrecomputeCausticIrradiance = 1u << 11,
    VisualizeCausticMap = 1u << 12,
    LightTracing = 1u << 13,
    LightTracingPhotons = 1u << 14,
    LightTracingCloseToCamera = 1u << 15,
    NoSSSNextEventEstimation = 1u << 16,
    RefractionInAlpha = 1u << 17,
    SpectralRendering = 1u << 18,
    PreferQuality = 1u << 19,
    IgnoreNormalMaps = 1u << 20,
    MultisamplingOpaque = 1u << 21,
    MultisamplingTransparent = 1u << 22,
    NoRasterizerShadows = 1u << 23,
    VisualizeVoxelGrid = 1u << 24,
    NoAccumulation = 1u << 25,
    ReconstructionFilter = 1u << 26,
    TransparentBackground = 1u << 27,
    Default = 0
}
