using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Opaque 112-byte native C++ struct, the largest layout among these types.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 112), NativeCppClass]
public struct StellarSpectrumParamUnman
{
    private long _data;
}
