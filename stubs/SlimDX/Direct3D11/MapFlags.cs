// Stand-in for SlimDX (not served): map flags (D3D11_MAP_FLAG); the values are Direct3D 11's, which SharpDX's enum of that name shares.
using System;

namespace SlimDX.Direct3D11
{
    [Flags]
    public enum MapFlags
    {
        None = 0
    }
}
