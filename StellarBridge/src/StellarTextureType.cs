/// <summary>
/// Texture kinds with sphere variants, numbered Spectrum 0 through FloatSphere 4.
/// </summary>
public enum StellarTextureType
{
    Spectrum = 0,
    SpectrumSphere,
    Normal,
    Float,
    FloatSphere
}
