using Daldarix.Common.Interfaces.Import;

namespace Daldarix.Common.Interfaces.Asset
{
    /// <summary>
    /// EventArgs that encapsulate events generated while asset acquisition is 
    /// taking place.
    /// </summary>
    public class AssetAcquisitionCompleteEventArgs<TAssetKey> :
        AssetAcquisitionImportBaseEventArgs<TAssetKey>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssetAcquisitionCompleteEventArgs&lt;TAssetKey&gt;"/> class.
        /// </summary>
        /// <param name="assetKey">The asset key.</param>
        /// <param name="importSession">The import session.</param>
        /// <param name="processedObject">The processed object.</param>
        /// <param name="rebuiltFromSource">if set to <c>true</c> [rebuilt from source].</param>
        public AssetAcquisitionCompleteEventArgs(TAssetKey assetKey, IImportSession importSession, object processedObject, bool rebuiltFromSource)
            : base(assetKey, importSession)
        {
            // The result is typed as object, so handlers must cast it to the asset type they
            // expect.
            ProcessedObject = processedObject;
            // RebuiltFromSource lets a handler tell a rebuild from source apart from any other
            // path to completion.
            RebuiltFromSource = rebuiltFromSource;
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

        /// <summary>
        /// Gets or sets a value indicating whether [rebuilt from source].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [rebuilt from source]; otherwise, <c>false</c>.
        /// </value>
        public bool RebuiltFromSource
        {
            get;
            set;
        }
    }
}
