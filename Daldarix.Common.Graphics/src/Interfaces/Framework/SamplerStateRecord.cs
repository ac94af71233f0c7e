/*
 * Bundles sampler settings, meaning addressing on three axes, filter, mip bias and border colour,
 * with a Direct3D 11 resource.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Draw;
using SharpDX.Direct3D11;

namespace Daldarix.Common.Interfaces.Framework
{
    public struct SamplerStateRecord
    {
        public TextureAddress AddressU;
        public TextureAddress AddressV;
        public TextureAddress AddressW;
        public TextureFilter Filter;
        public float MipBias;
        public Color4 BorderColor;
        public Resource Texture;
    }
}
