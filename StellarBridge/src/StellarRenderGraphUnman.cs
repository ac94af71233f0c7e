/*
 * Opaque 8-byte native C++ struct with one long field and no managed members.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
public struct StellarRenderGraphUnman
{
    private long _data;
}
