/*
 * Opaque 32-byte native C++ struct with a single private long field.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 32), NativeCppClass]
public struct StellarFloatSamplerUnman
{
    private long _data;
}
