/*
 * Opaque 24-byte native C++ struct, marked as not CLS-compliant for other .NET languages.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 24), NativeCppClass]
[CLSCompliant(false)]
public struct StellarArtisticSkyLightUnman
{
    private long _data;
}
