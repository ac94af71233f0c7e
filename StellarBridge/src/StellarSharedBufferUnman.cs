using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Opaque 80-byte native C++ struct, flagged UnsafeValueType for stack overrun checks.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 80), NativeCppClass, UnsafeValueType]
public struct StellarSharedBufferUnman
{
    private long _data;
}
