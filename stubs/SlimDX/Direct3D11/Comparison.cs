// Stand-in for SlimDX (not served): comparison functions (D3D11_COMPARISON_FUNC); the values are Direct3D 11's, which SharpDX's enum of that name shares.
namespace SlimDX.Direct3D11
{
    public enum Comparison
    {
        Always = 8
    }
}
