// Stand-in for SharpDX.Direct3D9 (not served): a texture of a Direct3D 9Ex device, which cannot be created here.
using System;

namespace SharpDX.Direct3D9
{
    public class Texture : IDisposable
    {
        public Texture(DeviceEx device, int width, int height, int levelCount, Usage usage, Format format, Pool pool, ref IntPtr sharedHandle)
        {
            throw new NotSupportedException("Direct3D 9Ex is not available on this machine.");
        }

        public Surface GetSurfaceLevel(int level)
        {
            throw new NotSupportedException("Direct3D 9Ex is not available on this machine.");
        }

        public void Dispose()
        {
        }
    }
}
