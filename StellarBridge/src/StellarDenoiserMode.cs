/// <summary>
/// Denoiser choices with explicit values; Count 9 equals the number of modes before it.
/// </summary>
public enum StellarDenoiserMode
{
    OptixLDR = 0,
    OptixHDR = 1,
    OptixAOV = 2,
    OptixUpscale2x = 3,
    IntelOID = 4,
    IntelOIDPrefiltered = 5,
    DsRecon = 6,
    DsNoRecon = 7,
    DsIntelOID = 8,
    Count = 9,
}
