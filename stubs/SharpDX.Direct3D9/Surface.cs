// Stand-in for SharpDX.Direct3D9 (not served): a surface of a Direct3D 9Ex texture.
using System;

namespace SharpDX.Direct3D9
{
    public class Surface : IDisposable
    {
        public IntPtr NativePointer { get; private set; }

        public void Dispose()
        {
        }
    }
}
