/*
 * Opaque 88-byte native C++ struct, flagged UnsafeValueType so the runtime adds stack overrun
 * checks.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 88), UnsafeValueType, NativeCppClass]
public struct StellarBufferBindingsUnman
{
    private long _data;
}
