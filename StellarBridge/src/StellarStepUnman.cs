using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Opaque 16-byte native C++ struct whose size is set explicitly by StructLayout.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
public struct StellarStepUnman
{
    private long _data;
}
