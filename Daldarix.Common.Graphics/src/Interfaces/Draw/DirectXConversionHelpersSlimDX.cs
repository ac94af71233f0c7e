using SlimDX11 = SlimDX.Direct3D11;

namespace Daldarix.Common.Interfaces.Draw
{
    public static partial class DirectXConversionHelpers
    {
        /// <summary>
        /// Converts the specified value into a SlimDX enum, whose numbers are Direct3D 11's as well.
        /// </summary>
        public static SlimDX11.TextureAddressMode ToSlimDX(TextureAddress textureAddress)
        {
            return (SlimDX11.TextureAddressMode)textureAddress;
        }

        /// <summary>
        /// Converts the specified value into a SlimDX enum, whose numbers are Direct3D 11's as well.
        /// </summary>
        public static SlimDX11.Filter ToSlimDX(TextureFilter textureFilter)
        {
            return (SlimDX11.Filter)textureFilter;
        }
    }
}
