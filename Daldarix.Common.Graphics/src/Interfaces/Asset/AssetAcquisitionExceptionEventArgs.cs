using System;
using Daldarix.Common.Interfaces.Import;

namespace Daldarix.Common.Interfaces.Asset
{
    /// <summary>
    ///   EventArgs that encapsulate events generated while asset acquisition is 
    ///   taking place.
    /// </summary>
    public class AssetAcquisitionExceptionEventArgs<TAssetKey> :
        AssetAcquisitionImportBaseEventArgs<TAssetKey>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssetAcquisitionExceptionEventArgs&lt;TAssetKey&gt;"/> class.
        /// </summary>
        /// <param name="assetKey">The asset key.</param>
        /// <param name="importSession">The import session.</param>
        /// <param name="ex">The exception encountered.</param>
        public AssetAcquisitionExceptionEventArgs(TAssetKey assetKey, IImportSession importSession, Exception ex)
            : base(assetKey, importSession)
        {
            // The exception is passed as an argument rather than thrown, so handlers can react to
            // a failed acquisition without any unwinding.
            Exception = ex;
        }

        /// <summary>
        /// Gets or sets the exception.
        /// </summary>
        public Exception Exception { get; set; }
    }
}
