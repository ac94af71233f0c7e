using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Opaque 40-byte native C++ struct holding one private long field.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 40), NativeCppClass]
public struct StellarSpectrumSamplerUnman
{
    private long _data;
}
