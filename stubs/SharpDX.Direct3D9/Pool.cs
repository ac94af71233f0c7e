// Stand-in for SharpDX.Direct3D9 (not served): D3DPOOL.
namespace SharpDX.Direct3D9
{
    public enum Pool
    {
        Default = 0
    }
}
