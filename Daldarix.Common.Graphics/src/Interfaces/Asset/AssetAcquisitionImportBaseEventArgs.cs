using Daldarix.Common.Interfaces.Import;

namespace Daldarix.Common.Interfaces.Asset
{
    /// <summary>
    /// EventArgs that encapsulate events generated while asset acquisition is 
    /// taking place.
    /// </summary>
    public class AssetAcquisitionImportBaseEventArgs<TAssetKey> :
        AssetAcquisitionBaseEventArgs<TAssetKey>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssetAcquisitionImportBaseEventArgs&lt;TAssetKey&gt;"/> class.
        /// </summary>
        /// <param name="assetKey">The asset key.</param>
        /// <param name="importSession">The import session.</param>
        public AssetAcquisitionImportBaseEventArgs(TAssetKey assetKey, IImportSession importSession)
            : base(assetKey)
        {
            // The import session is kept by reference only; these args neither own nor close it.
            ImportSession = importSession;
        }

        /// <summary>
        /// Gets or sets the ImportSession associated with this event
        /// </summary>
        public IImportSession ImportSession
        {
            get;
            set;
        }
    }
}
