// Stand-in for SharpDX.Direct3D9 (not served): D3DCREATE flags.
using System;

namespace SharpDX.Direct3D9
{
    [Flags]
    public enum CreateFlags
    {
        FpuPreserve = 0x2,
        Multithreaded = 0x4,
        HardwareVertexProcessing = 0x40
    }
}
