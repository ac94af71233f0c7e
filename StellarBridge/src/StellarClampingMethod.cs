/// <summary>
/// Clamping method choices; numeric values run from Luminance 0 to Default 2.
/// </summary>
public enum StellarClampingMethod
{
    Luminance = 0,
    Equal,
    Default
}
