/// <summary>
/// Value conversion modes, numbered from ToFloat 0 to IntToInt 4.
/// </summary>
public enum StellarConversionMode
{
    ToFloat = 0,
    UnpackUnorm4x8,
    ForwardPQXTransferFunction,
    InversePQXTransferFunction,
    IntToInt
}
