// Stand-in for SharpDX.Direct3D9 (not served): D3DUSAGE flags.
using System;

namespace SharpDX.Direct3D9
{
    [Flags]
    public enum Usage
    {
        RenderTarget = 0x1
    }
}
