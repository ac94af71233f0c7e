/*
 * Opaque 8-byte layout for a native C++ class, held in one long field.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
public struct NordaTorRendererContainerUnman
{
    private long _data;
}
