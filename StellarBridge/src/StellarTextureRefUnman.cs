using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Opaque 4-byte native C++ struct, exactly one int wide.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
public struct StellarTextureRefUnman
{
    private int _data;
}
