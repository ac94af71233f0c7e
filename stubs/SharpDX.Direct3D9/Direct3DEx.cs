// Stand-in for SharpDX.Direct3D9 (not served): the Direct3D 9Ex object; there is no Direct3D 9 runtime here, so it cannot be created.
using System;

namespace SharpDX.Direct3D9
{
    public class Direct3DEx : IDisposable
    {
        public Direct3DEx()
        {
            throw new NotSupportedException("Direct3D 9Ex is not available on this machine.");
        }

        public void Dispose()
        {
        }
    }
}
