// Stand-in for SlimDX (not served): map modes (D3D11_MAP); the values are Direct3D 11's, which SharpDX's enum of that name shares.
namespace SlimDX.Direct3D11
{
    public enum MapMode
    {
        WriteDiscard = 4
    }
}
