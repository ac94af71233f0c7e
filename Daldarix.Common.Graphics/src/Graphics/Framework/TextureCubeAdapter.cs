/*
 * Presents a Direct3D 11 Texture2D that holds cube faces as a BaseTexture. Format and resolution
 * are read from the texture's description, so Resolution is the size of one face. The shader
 * resource view is created on first request with a cube dimension, cached and reused, and
 * GenerateMipMaps works through that cached view. Dispose releases the texture and the view once,
 * and passes every call on to the base class.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using Format = SharpDX.DXGI.Format;

namespace Daldarix.Common.Graphics.Framework
{
    public class TextureCubeAdapter : BaseTexture
    {
        public Texture2D TextureResource { get; set; }

        /// <summary>
        /// Reads the description on each call and throws if TextureResource is null.
        /// </summary>
        public override Int2 Resolution => new Int2(TextureResource.Description.Width, TextureResource.Description.Height);

        public override Format Format => TextureResource.Description.Format;

        private ShaderResourceView shaderView;

        /// <summary>
        /// After the first call the deviceContext argument is ignored and the cached view is
        /// returned.
        /// </summary>
        public override ShaderResourceView GenerateShaderResourceView(IDeviceContext deviceContext)
        {
            if (shaderView == null)
            {
                // Without the TextureCube dimension the view would expose the faces as a plain 2D
                // array, and shaders could not sample it as a cube. Format and mip range follow
                // the texture.
                ShaderResourceViewDescription desc = new ShaderResourceViewDescription()
                {
                    Format = TextureResource.Description.Format,
                    Dimension = ShaderResourceViewDimension.TextureCube
                };
                // Starting at mip 0 means the view includes the most detailed level of every face.
                desc.TextureCube.MostDetailedMip = 0;
                desc.TextureCube.MipLevels = TextureResource.Description.MipLevels;
                shaderView = new ShaderResourceView(deviceContext.Device, TextureResource, desc);
            }
            return shaderView;
        }

        /// <summary>
        /// A null texture is skipped silently. Otherwise it goes through the cube view, creating
        /// the view first if needed.
        /// </summary>
        public override void GenerateMipMaps(IDeviceContext deviceContext)
        {
            if (TextureResource == null)
            {
                return;
            }

            ShaderResourceView srv = GenerateShaderResourceView(deviceContext);
            deviceContext.ImmediateContext.GenerateMips(srv);
        }

        #region IDisposable Support

        private bool _disposedValue = false; // To detect redundant calls

        /// <summary>
        /// The resources are released at most once, but base.Dispose runs on every call, repeats
        /// included.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Dispose managed state (managed objects).
                    if (TextureResource != null)
                    {
                        TextureResource.Dispose();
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
        #endregion
    }
}
