/// <summary>
/// Renderer option bits combined with bitwise OR. AllBackends is (1&lt;&lt;19)-1 minus
/// (1&lt;&lt;13)-1, so 524287 - 8191 = 516096; this covers bits 13 to 18, CPURaytracer through
/// WhittedRaytracer, and leaves out any flag at bit 19 or above.
/// </summary>
public enum StellarRendererFlags
{
    RealLight = 1 << 0,
    Backplate = 1 << 1,
    MatteObjects = 1 << 2,
    ColoredShadowCatchers = 1 << 3,
    Visibility = 1 << 4,
    ProceduralUVs = 1 << 5,
    CutPlanes = 1 << 6,
    FavorPerformance = 1 << 7,
    FavorQuality = 1 << 8,
    RaySplitting = 1 << 9,
    HighQualityTextures = 1 << 10,
    HDRTextureCompression = 1 << 11,
    DisableEnvironmentFiltering = 1 << 12,
    CPURaytracer = 1 << 13,
    GPURaytracer = 1 << 14,
    CPUWavefront = 1 << 15,
    RealtimeGI = 1 << 16,
    Rasterizer = 1 << 17,
    WhittedRaytracer = 1 << 18,
    AllBackends = (1 << 19) - 1 - ((1 << 13) - 1),
    RandomSampler = 1 << 19,
    Statistics = 1 << 20,
    DebugStellarcode = 1 << 21,
    Optix = 1 << 22,
    Prime = 1 << 23,
    RealtimeGIonCPU = 1 << 24,
    RealtimeGIMatchingFiltering = 1 << 25
}
