// Stand-in for SharpDX.Direct3D9 (not served): D3DFORMAT.
namespace SharpDX.Direct3D9
{
    public enum Format
    {
        A8R8G8B8 = 21
    }
}
