// Stand-in for SlimDX (not served): the description of a sampler state.
namespace SlimDX.Direct3D11
{
    /// <summary>
    /// Plain settings of a sampler state, held as settable properties.
    /// </summary>
    public struct SamplerDescription
    {
        public TextureAddressMode AddressU { get; set; }

        public TextureAddressMode AddressV { get; set; }

        public TextureAddressMode AddressW { get; set; }

        public Color4 BorderColor { get; set; }

        public Comparison ComparisonFunction { get; set; }

        public Filter Filter { get; set; }

        public int MaximumAnisotropy { get; set; }

        public float MaximumLod { get; set; }

        public float MinimumLod { get; set; }

        public float MipLodBias { get; set; }
    }
}
