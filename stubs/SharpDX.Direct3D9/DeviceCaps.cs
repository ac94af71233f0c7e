// Stand-in for SharpDX.Direct3D9 (not served): D3DDEVCAPS flags.
using System;

namespace SharpDX.Direct3D9
{
    [Flags]
    public enum DeviceCaps
    {
        HWRasterization = 0x80000
    }
}
