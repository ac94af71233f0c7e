// Stand-in for SharpDX.Direct3D9 (not served): D3DPRESENT_PARAMETERS.
using System;

namespace SharpDX.Direct3D9
{
    public class PresentParameters
    {
        public bool Windowed { get; set; }

        public SwapEffect SwapEffect { get; set; }

        public IntPtr DeviceWindowHandle { get; set; }
    }
}
