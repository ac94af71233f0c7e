// Stand-in for SlimDX (not served): the DXGI formats 042 names, with DXGI's values, which SharpDX's Format shares.
namespace SlimDX.DXGI
{
    public enum Format
    {
        R8G8B8A8_UNorm = 28,
        B8G8R8A8_UNorm = 87
    }
}
