/// <summary>
/// Render device choice: CPU is zero and GPU is one.
/// </summary>
public enum StellarDeviceType
{
    CPU = 0,
    GPU
}
