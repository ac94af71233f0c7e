/// <summary>
/// Backplate fitting modes by size, width or height; FitSize is zero.
/// </summary>
public enum StellarBackplateScaling
{
    FitSize = 0,
    FitWidth,
    FitHeight
}
