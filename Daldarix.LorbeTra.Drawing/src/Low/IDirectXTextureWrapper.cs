/*
 * Binds a DirectX texture to a texture unit and a sampler unit with a given sampler description,
 * in separate forms for drawing and for compute. It also reports its resolution and whether it is
 * usable.
 */
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Base.Types;
using SharpDX.Direct3D11;

namespace Daldarix.LorbeTra.Drawing.Low
{
    public interface IDirectXTextureWrapper
    {
        void ActivateTexture(int textureunit, int samplerunit, IDeviceContext deviceContext, SamplerStateDescription ssd);
        void ActivateTextureForCompute(int textureunit, int samplerunit, IDeviceContext deviceContext, SamplerStateDescription ssd);
        bool IsUsableTexture();

        Int2 Resolution { get; }
        Float4 ResolutionSpread { get; }
    }
}
