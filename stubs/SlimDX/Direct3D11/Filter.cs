// Stand-in for SlimDX (not served): sampler filters (D3D11_FILTER), numbers as 015's TextureFilter carries them; the values are Direct3D 11's, which SharpDX's enum of that name shares.
namespace SlimDX.Direct3D11
{
    public enum Filter
    {
        MinMagMipPoint = 0,
        MinMagMipLinear = 0x15
    }
}
