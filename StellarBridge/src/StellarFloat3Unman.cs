/*
 * Opaque 16-byte native C++ struct; Size pads beyond its one long field.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 16), NativeCppClass]
public struct StellarFloat3Unman
{
    private long _data;
}
