/// <summary>
/// Rendering technique choices, running from GlobalIllumination 0 to Irradiance 7.
/// </summary>
public enum StellarRenderTechnique
{
    GlobalIllumination = 0,
    RealtimeGI,
    Rasterizer,
    WhittedRaytracing,
    Hybrid,
    AmbientOcclusion,
    MatteObjects,
    Irradiance
}
