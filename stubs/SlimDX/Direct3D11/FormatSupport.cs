// Stand-in for SlimDX (not served): format support (D3D11_FORMAT_SUPPORT); the values are Direct3D 11's, which SharpDX's enum of that name shares.
using System;

namespace SlimDX.Direct3D11
{
    [Flags]
    public enum FormatSupport
    {
        Texture2D = 0x20,
        ShaderSampleIntrinsic = 0x200
    }
}
