// Stand-in for SlimDX (not served): resource bindings (D3D11_BIND_FLAG); the values are Direct3D 11's, which SharpDX's enum of that name shares.
using System;

namespace SlimDX.Direct3D11
{
    [Flags]
    public enum BindFlags
    {
        ShaderResource = 0x8
    }
}
