/*
 * Opaque 56-byte native C++ struct; Size pads past the single long field.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 56), NativeCppClass]
public struct StellarMaterialGraphUnman
{
    private long _data;
}
