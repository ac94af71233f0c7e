// Stand-in for SlimDX (not served): resource usage (D3D11_USAGE); the values are Direct3D 11's, which SharpDX's enum of that name shares.
namespace SlimDX.Direct3D11
{
    public enum ResourceUsage
    {
        Default = 0,
        Dynamic = 2
    }
}
