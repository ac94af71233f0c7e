// Stand-in for SlimDX (not served): a Direct3D 11 resource, held as the SharpDX resource it was created as (015's device context hands out SharpDX devices).
using System;

namespace SlimDX.Direct3D11
{
    public abstract class Resource : IDisposable
    {
        internal SharpDX.Direct3D11.Resource Native { get; set; }

        public void Dispose()
        {
            Native?.Dispose();
            Native = null;
        }
    }
}
