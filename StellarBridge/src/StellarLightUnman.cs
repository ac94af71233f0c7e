/*
 * Opaque 24-byte native C++ struct kept behind one long field.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 24), NativeCppClass]
public struct StellarLightUnman
{
    private long _data;
}
