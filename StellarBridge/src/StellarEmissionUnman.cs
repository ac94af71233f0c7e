/*
 * Opaque 8-byte native C++ struct; Size doubles its four-byte int field.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
public struct StellarEmissionUnman
{
    private int _data;
}
