/*
 * Opaque 28-byte native C++ struct; its lone int field fills only four bytes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 28), NativeCppClass]
public struct StellarCutPlaneUnman
{
    private int _data;
}
