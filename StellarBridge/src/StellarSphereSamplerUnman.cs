using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Opaque 4-byte native C++ struct that exactly matches its int field.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
public struct StellarSphereSamplerUnman
{
    private int _data;
}
