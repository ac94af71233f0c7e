// Stand-in for SlimDX (not served): CPU access to a resource (D3D11_CPU_ACCESS_FLAG); the values are Direct3D 11's, which SharpDX's enum of that name shares.
using System;

namespace SlimDX.Direct3D11
{
    [Flags]
    public enum CpuAccessFlags
    {
        None = 0,
        Write = 0x10000
    }
}
