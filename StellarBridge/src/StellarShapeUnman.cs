using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Opaque 24-byte native C++ struct that exposes only its fixed size.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24), NativeCppClass]
public struct StellarShapeUnman
{
    private long _data;
}
