/// <summary>
/// Buffer element formats: 8- or 32-bit integer, 16- or 32-bit float.
/// </summary>
public enum StellarBufferFormat
{
    Int8 = 0,
    Int32,
    Float16,
    Float32
}
