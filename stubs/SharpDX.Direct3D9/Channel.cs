// Stand-in for SharpDX.Direct3D9 (not served): D3DX_CHANNEL flags.
using System;

namespace SharpDX.Direct3D9
{
    [Flags]
    public enum Channel
    {
        Red = 1
    }
}
