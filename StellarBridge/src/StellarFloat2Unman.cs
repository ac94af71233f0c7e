/*
 * Opaque 8-byte native C++ struct, padded out from one float field.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
public struct StellarFloat2Unman
{
    private float _data;
}
