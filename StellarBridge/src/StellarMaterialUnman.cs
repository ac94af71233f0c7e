/*
 * Opaque 48-byte native C++ struct whose layout is fixed by the attribute.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 48), NativeCppClass]
public struct StellarMaterialUnman
{
    private long _data;
}
