// Stand-in for SharpDX.Direct3D9 (not served): a Direct3D 9Ex device; it needs a Direct3DEx, which cannot be created here.
using System;

namespace SharpDX.Direct3D9
{
    public class DeviceEx : IDisposable
    {
        public DeviceEx(Direct3DEx direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, PresentParameters presentParameters)
        {
            throw new NotSupportedException("Direct3D 9Ex is not available on this machine.");
        }

        public void Dispose()
        {
        }
    }
}
