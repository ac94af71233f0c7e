/*
 * Opaque 16-byte native C++ struct with one float field, padded by Size.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 16), NativeCppClass]
public struct StellarFloat4Unman
{
    private float _data;
}
