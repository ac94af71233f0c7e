using System;
using System.Collections.Generic;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.Common.Interfaces.Asset
{
    /// <summary>
    /// EventArgs that encapsulate events generated while asset acquisition is 
    /// taking place.
    /// </summary>
    public class AssetAcquisitionBatchEventArgs<TAssetKey> : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssetAcquisitionBatchEventArgs&lt;TAssetKey&gt;"/> class.
        /// </summary>
        /// <param name="assetKeysInBatch">The asset keys in batch.</param>
        /// <param name="importSession">The import session.</param>
        /// <param name="blockingUntilComplete">if set to <c>true</c> [blocking until complete].</param>
        /// <param name="progressState">State of the Progress.</param>
        public AssetAcquisitionBatchEventArgs(IEnumerable<TAssetKey> assetKeysInBatch, IImportSession importSession, bool blockingUntilComplete, IProgressState progressState)
            : base()
        {
            // The keys are copied into a list the args own, so changing the source sequence later
            // does not change the batch. A null sequence throws here.
            AssetKeysInBatch.AddRange(assetKeysInBatch);
            BlockingUntilComplete = blockingUntilComplete;
            ImportSession = importSession;
            // Progress state and session are references shared with the caller.
            ProgressState = progressState;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="AssetAcquisitionBatchEventArgs&lt;TAssetKey&gt;"/> is blocking.
        /// </summary>
        /// <value>
        ///   <c>true</c> if blocking; otherwise, <c>false</c>.
        /// </value>
        public bool BlockingUntilComplete
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the State of the progress.
        /// </summary>
        /// <value>
        /// The state of the progress.
        /// </value>
        public IProgressState ProgressState
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ImportSession associated with this event;
        /// </summary>
        public IImportSession ImportSession
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the asset keys in batch.
        /// </summary>
        /// <value>
        /// The asset keys in batch.
        /// </value>
        public List<TAssetKey> AssetKeysInBatch { get; } = new List<TAssetKey>();
    }
}
