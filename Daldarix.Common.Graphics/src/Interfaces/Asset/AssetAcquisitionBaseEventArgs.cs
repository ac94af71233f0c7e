using System;

namespace Daldarix.Common.Interfaces.Asset
{
    /// <summary>
    /// EventArgs that encapsulate events generated while asset acquisition is 
    /// taking place.
    /// </summary>
    public class AssetAcquisitionBaseEventArgs<TAssetKey> : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssetAcquisitionBaseEventArgs&lt;TAssetKey&gt;"/> class.
        /// </summary>
        /// <param name="assetKey">The asset key.</param>
        public AssetAcquisitionBaseEventArgs(TAssetKey assetKey)
        {
            // The key is stored as passed; nothing here validates it or rejects null.
            AssetKey = assetKey;
        }

        /// <summary>
        /// Gets or sets the key to the asset being processed.
        /// </summary>
        public TAssetKey AssetKey
        {
            get;
            set;
        }
    }
}
