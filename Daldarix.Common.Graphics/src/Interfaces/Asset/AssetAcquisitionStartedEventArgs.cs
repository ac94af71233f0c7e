using Daldarix.Common.Interfaces.Import;

namespace Daldarix.Common.Interfaces.Asset
{
    /// <summary>
    /// EventArgs that encapsulate events generated while asset acquisition is 
    /// taking place.
    /// </summary>
    public class AssetAcquisitionStartedEventArgs<TAssetKey> :
        AssetAcquisitionImportBaseEventArgs<TAssetKey>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssetAcquisitionStartedEventArgs&lt;TAssetKey&gt;"/> class.
        /// </summary>
        /// <param name="assetKey">The asset key.</param>
        /// <param name="importSession">The import session.</param>
        public AssetAcquisitionStartedEventArgs(TAssetKey assetKey, IImportSession importSession)
            : base(assetKey, importSession)
        {
        }
    }
}
