using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;

namespace Daldarix.Common.Graphics.Framework
{
    public class Texture1DAdapter : BaseTexture
    {
        /// <summary>
        /// Separate from the base flag so this class releases its own resources once, and still
        /// calls the base every time.
        /// </summary>
        private bool _disposedValue;

        /// <summary>
        /// SharpDX 1D texture
        /// </summary>
        public SharpDX.Direct3D11.Texture1D TextureResource { get; set; }

        private SharpDX.Direct3D11.ShaderResourceView shaderView = null;


        /// <summary>
        /// Resolution of this texture
        /// </summary>
        public override Int2 Resolution
            => new Int2(TextureResource.Description.Width, 1);

        /// <summary>
        /// Format of this texture
        /// </summary>
        public override SharpDX.DXGI.Format Format
            => TextureResource.Description.Format;

        /// <summary>
        /// Generate a shader resource view for passing this texture to a shader stage
        /// </summary>
        public override SharpDX.Direct3D11.ShaderResourceView GenerateShaderResourceView(IDeviceContext deviceContext)
        {
            // Created once and cached; later calls return the same view even if a different
            // context is passed, and this object keeps ownership of it.
            if (shaderView == null)
                shaderView = new SharpDX.Direct3D11.ShaderResourceView(deviceContext.Device, TextureResource);
            return shaderView;
        }

        /// <summary>
        /// Generate mip maps for this texture
        /// </summary>
        public override void GenerateMipMaps(IDeviceContext deviceContext)
        {
            if (TextureResource == null)
                return;

            var shaderView = this.GenerateShaderResourceView(deviceContext);
            // Only takes effect if the resource was created with more than one mip level and with
            // settings that allow mip generation.
            deviceContext.ImmediateContext.GenerateMips(shaderView);
        }

        /// <summary>
        /// Dispose of objects if disposing can update this object
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    if (TextureResource != null)
                    {
                        TextureResource.Dispose();
                        // The references are cleared so a later call cannot reach disposed
                        // objects.
                        TextureResource = null;
                    }
                    if (shaderView != null)
                    {
                        shaderView.Dispose();
                        shaderView = null;
                    }
                }

                _disposedValue = true;
            }

            base.Dispose(disposing);
        }
    }
}
