using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Exchange.Imaging.Types;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;
using System;
using Format = SharpDX.DXGI.Format;

namespace Daldarix.Common.Graphics.Framework
{
    /// <summary>
    /// Base serializable texture class
    /// </summary>
    [Serializable]
    public abstract class BaseTexture : IDisposable
    {
        private bool _disposed;

        /// <summary>
        /// Resolution of this texture
        /// </summary>
        public abstract Int2 Resolution { get; }

        /// <summary>
        /// Format of this texture
        /// </summary>
        public abstract Format Format { get; }

        /// <summary>
        /// Generate a shader resource view for passing as a resource to shaders
        /// </summary>
        public abstract ShaderResourceView GenerateShaderResourceView(IDeviceContext deviceContext);

        /// <summary>
        /// Generate mip maps for a texture
        /// </summary>
        public abstract void GenerateMipMaps(IDeviceContext deviceContext);

        /// <summary>
        /// Dispose this object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of objects
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            // Further calls return at once; this base type owns no resources of its own.
            _disposed = true;
        }
    }
}
