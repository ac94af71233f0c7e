/// <summary>
/// Backplate edge handling choices, with None as the zero default.
/// </summary>
public enum StellarBackplateBorder
{
    None = 0,
    Black,
    Repeat,
    Clamp
}
