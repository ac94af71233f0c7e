// Stand-in for SlimDX (not served): a shader resource view of a resource, created through SharpDX.
using System;

namespace SlimDX.Direct3D11
{
    public class ShaderResourceView : IDisposable
    {
        public ShaderResourceView(SharpDX.Direct3D11.Device device, Resource resource)
        {
            Native = new SharpDX.Direct3D11.ShaderResourceView(device, resource.Native);
        }

        internal SharpDX.Direct3D11.ShaderResourceView Native { get; private set; }

        public void Dispose()
        {
            Native?.Dispose();
            Native = null;
        }
    }
}
