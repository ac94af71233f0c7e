// Stand-in for SlimDX (not served): a sampler state, created through SharpDX.
using System;

namespace SlimDX.Direct3D11
{
    public class SamplerState : IDisposable
    {
        private SamplerState(SharpDX.Direct3D11.SamplerState native)
        {
            Native = native;
        }

        internal SharpDX.Direct3D11.SamplerState Native { get; private set; }

        /// <summary>
        /// This stub takes a SharpDX device, unlike SlimDX, whose FromDescription takes a SlimDX
        /// Device.
        /// </summary>
        public static SamplerState FromDescription(SharpDX.Direct3D11.Device device, SamplerDescription description)
        {
            return new SamplerState(new SharpDX.Direct3D11.SamplerState(device, new SharpDX.Direct3D11.SamplerStateDescription
            {
                AddressU = (SharpDX.Direct3D11.TextureAddressMode)description.AddressU,
                AddressV = (SharpDX.Direct3D11.TextureAddressMode)description.AddressV,
                AddressW = (SharpDX.Direct3D11.TextureAddressMode)description.AddressW,
                BorderColor = new SharpDX.Mathematics.Interop.RawColor4(description.BorderColor.Red, description.BorderColor.Green, description.BorderColor.Blue, description.BorderColor.Alpha),
                ComparisonFunction = (SharpDX.Direct3D11.Comparison)description.ComparisonFunction,
                Filter = (SharpDX.Direct3D11.Filter)description.Filter,
                MaximumAnisotropy = description.MaximumAnisotropy,
                MaximumLod = description.MaximumLod,
                MinimumLod = description.MinimumLod,
                MipLodBias = description.MipLodBias
            }));
        }

        public void Dispose()
        {
            Native?.Dispose();
            Native = null;
        }
    }
}
