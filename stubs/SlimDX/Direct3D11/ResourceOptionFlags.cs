// Stand-in for SlimDX (not served): resource options (D3D11_RESOURCE_MISC_FLAG); the values are Direct3D 11's, which SharpDX's enum of that name shares.
using System;

namespace SlimDX.Direct3D11
{
    [Flags]
    public enum ResourceOptionFlags
    {
        None = 0
    }
}
