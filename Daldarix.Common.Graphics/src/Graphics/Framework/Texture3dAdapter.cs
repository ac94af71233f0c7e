/*
 * Presents a Direct3D 11 Texture3D as a BaseTexture. Width, height and format are read from the
 * texture's description. A single shader resource view is created on first request and reused, and
 * GenerateMipMaps works through that view. Dispose releases the texture and the view once, and
 * passes every call on to the base class.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using Format = SharpDX.DXGI.Format;

namespace Daldarix.Common.Graphics.Framework
{
    public class Texture3DAdapter : BaseTexture
    {
        public Texture3D TextureResource { get; set; }

        /// <summary>
        /// Reads the description on each call and reports only width and height. It throws if
        /// TextureResource is null.
        /// </summary>
        public override Int2 Resolution => new Int2(TextureResource.Description.Width, TextureResource.Description.Height);

        public override Format Format => TextureResource.Description.Format;

        private ShaderResourceView shaderView;

        /// <summary>
        /// The view is built from the resource's default description on the first call and cached;
        /// later calls ignore the deviceContext argument and return that same view.
        /// </summary>
        public override ShaderResourceView GenerateShaderResourceView(IDeviceContext deviceContext)
        {
            if (shaderView == null)
            {
                shaderView = new ShaderResourceView(deviceContext.Device, TextureResource);
            }
            return shaderView;
        }

        /// <summary>
        /// A null texture is skipped silently. Otherwise it goes through the cached view, so the
        /// view is created first if needed.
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
        /// The guard makes the resource cleanup run at most once, but base.Dispose is still called
        /// on every call, repeats included. Both resources are set to null after disposal, so later
        /// null checks skip them.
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
