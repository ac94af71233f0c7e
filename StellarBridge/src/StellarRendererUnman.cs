using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Opaque 8-byte native C++ struct that wraps one long and has no visible members.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
public struct StellarRendererUnman
{
    private long _data;
}
