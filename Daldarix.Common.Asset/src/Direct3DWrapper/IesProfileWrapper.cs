using System;
using Daldarix.Common.Interfaces.Asset;

namespace Daldarix.Common.Asset.Direct3DWrapper
{
    /// <summary>
    /// Stands for an IES light profile held in the asset store; the profile data is looked up by the Guid.
    /// </summary>
    public class IesProfileWrapper : IAssetWrapper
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
