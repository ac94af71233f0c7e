// Stand-in for SlimDX (not served): the Direct3D 9 font, whose native interface lives in the D3DX library, which is not here.
using System;

namespace SlimDX.Direct3D9
{
    public class Font
    {
        /// <summary>
        /// The native interface of the D3DX font; without Direct3D 9 it cannot be had.
        /// </summary>
        public static Guid NativeInterface
        {
            get { throw new DllNotFoundException("This build has no Direct3D 9 (d3dx9): SlimDX's native interop is not here."); }
        }
    }
}
