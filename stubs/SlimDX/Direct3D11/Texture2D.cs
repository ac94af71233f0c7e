// Stand-in for SlimDX (not served): a 2D texture, created through SharpDX on the given device.
namespace SlimDX.Direct3D11
{
    public class Texture2D : Resource
    {
        /// <summary>
        /// This stub takes a SharpDX device, unlike SlimDX, whose Texture2D constructor takes a
        /// SlimDX Device.
        /// </summary>
        public Texture2D(SharpDX.Direct3D11.Device device, Texture2DDescription description)
        {
            Native = new SharpDX.Direct3D11.Texture2D(device, new SharpDX.Direct3D11.Texture2DDescription
            {
                Width = description.Width,
                Height = description.Height,
                MipLevels = description.MipLevels,
                ArraySize = description.ArraySize,
                Format = (SharpDX.DXGI.Format)description.Format,
                SampleDescription = new SharpDX.DXGI.SampleDescription(description.SampleDescription.Count, description.SampleDescription.Quality),
                Usage = (SharpDX.Direct3D11.ResourceUsage)description.Usage,
                BindFlags = (SharpDX.Direct3D11.BindFlags)description.BindFlags,
                CpuAccessFlags = (SharpDX.Direct3D11.CpuAccessFlags)description.CpuAccessFlags,
                OptionFlags = (SharpDX.Direct3D11.ResourceOptionFlags)description.OptionFlags
            });
        }
    }
}
