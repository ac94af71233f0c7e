// Stand-in for SharpDX.Direct3D9 (not served): D3DSWAPEFFECT.
namespace SharpDX.Direct3D9
{
    public enum SwapEffect
    {
        Discard = 1
    }
}
