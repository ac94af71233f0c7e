/*
 * Opaque 40-byte native C++ struct, flagged UnsafeValueType for stack overrun checks.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 40), UnsafeValueType, NativeCppClass]
public struct StellarMeshUnman
{
    private long _data;
}
