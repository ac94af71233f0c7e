/*
 * Opaque 48-byte native C++ struct, flagged UnsafeValueType for stack overrun checks.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 48), NativeCppClass, UnsafeValueType]
public struct StellarTextureUnman
{
    private long _data;
}
