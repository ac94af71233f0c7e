// Stand-in for SharpDX.Direct3D9 (not served): the Direct3D 9 object; there is no Direct3D 9 runtime here, so it cannot be created.
using System;

namespace SharpDX.Direct3D9
{
    public class Direct3D : IDisposable
    {
        public Direct3D()
        {
            throw new NotSupportedException("Direct3D 9 is not available on this machine.");
        }

        public Capabilities GetDeviceCaps(int adapter, DeviceType deviceType)
        {
            throw new NotSupportedException("Direct3D 9 is not available on this machine.");
        }

        public void Dispose()
        {
        }
    }
}
