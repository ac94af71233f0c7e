// Stand-in for SlimDX (not served): texture addressing (D3D11_TEXTURE_ADDRESS_MODE), numbers as 015's TextureAddress carries them; the values are Direct3D 11's, which SharpDX's enum of that name shares.
namespace SlimDX.Direct3D11
{
    public enum TextureAddressMode
    {
        Wrap = 1,
        Clamp = 3
    }
}
