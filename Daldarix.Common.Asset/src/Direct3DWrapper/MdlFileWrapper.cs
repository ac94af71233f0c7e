using System;
using Daldarix.Common.Interfaces.Asset;

namespace Daldarix.Common.Asset.Direct3DWrapper
{
    /// <summary>
    /// Stands for an MDL material held in the asset store; the material data is looked up by the Guid.
    /// </summary>
    public class MdlFileWrapper : IAssetWrapper
    {
        public event EventHandler AssetUpdated;

        public event EventHandler AssetDisposed;

        public Guid Guid { get; set; }

        public void Dispose()
        {
            AssetDisposed?.Invoke(this, EventArgs.Empty);
        }
    }
}
