/*
 * Opaque 8-byte native C++ struct, exactly one long field wide.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
public struct StellarInt2Unman
{
    private long _data;
}
