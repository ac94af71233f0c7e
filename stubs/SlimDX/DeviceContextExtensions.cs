// Stand-in for SlimDX (not served): SlimDX's device, device context and shader stage calls on the SharpDX objects that 015's IDeviceContext hands out, forwarded to SharpDX (in namespace SlimDX, which the callers import).
using SlimDX.Direct3D11;

namespace SlimDX
{
    public static class DeviceContextExtensions
    {
        public static FormatSupport CheckFormatSupport(this SharpDX.Direct3D11.Device device, DXGI.Format format)
        {
            return (FormatSupport)device.CheckFormatSupport((SharpDX.DXGI.Format)format);
        }

        /// <summary>
        /// Maps a subresource of a 2D texture; the box's stream spans the mapped rows.
        /// </summary>
        public static DataBox MapSubresource(this SharpDX.Direct3D11.DeviceContext context, Texture2D texture, int mipSlice, int arraySlice, MapMode mode, MapFlags flags)
        {
            var box = context.MapSubresource((SharpDX.Direct3D11.Texture2D)texture.Native, mipSlice, arraySlice, (SharpDX.Direct3D11.MapMode)mode, (SharpDX.Direct3D11.MapFlags)flags, out SharpDX.DataStream stream);
            return new DataBox(box.RowPitch, box.SlicePitch, stream);
        }

        public static void UnmapSubresource(this SharpDX.Direct3D11.DeviceContext context, Resource resource, int subresource)
        {
            context.UnmapSubresource(resource.Native, subresource);
        }

        public static void SetSampler(this SharpDX.Direct3D11.CommonShaderStage stage, SamplerState sampler, int slot)
        {
            stage.SetSampler(slot, sampler.Native);
        }

        public static void SetShaderResource(this SharpDX.Direct3D11.CommonShaderStage stage, ShaderResourceView view, int slot)
        {
            stage.SetShaderResource(slot, view.Native);
        }
    }
}
