/*
 * Opaque 80-byte native C++ struct that exposes no managed fields to callers.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 80), NativeCppClass]
public struct StellarFloatParamUnman
{
    private long _data;
}
