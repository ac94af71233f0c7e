// Stand-in for SharpDX.Direct3D9 (not served): D3DDEVTYPE.
namespace SharpDX.Direct3D9
{
    public enum DeviceType
    {
        Hardware = 1
    }
}
