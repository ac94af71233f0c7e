using System;

namespace Daldarix.Common.Interfaces.Asset
{
    /// <summary>
    /// EventArgs that encapsulate AssetProcessedEvent.
    /// </summary>
    public class AssetUpdatedEventArgs<TAssetKey> : AssetAcquisitionBaseEventArgs<TAssetKey>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssetUpdatedEventArgs&lt;TAssetKey&gt;"/> class.
        /// </summary>
        /// <param name="assetKey">The asset key.</param>
        public AssetUpdatedEventArgs(TAssetKey assetKey, object processedObject) :
            base(assetKey)
        {
            // Unlike the completion args, this carries no import session.
            ProcessedObject = processedObject;
        }

        /// <summary>
        /// Gets or sets the processed object.
        /// </summary>
        /// <value>
        /// The processed object.
        /// </value>
        public object ProcessedObject
        {
            get;
            set;
        }
    }
}
