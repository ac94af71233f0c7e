using System;
using System.Runtime.Serialization;

namespace Daldarix.Common.Interfaces.Asset
{
    /// <summary>
    /// AssetNotFoundException is thrown when an asset cannot be found.
    /// </summary>
    [Serializable]
    public class AssetNotFoundException : AssetUriException
    {
        #region C-tors
        /// <summary>
        /// Constructs a new AssetNotFoundException.
        /// </summary>
        /// <param name="assetHandle">The asset handle.</param>
        /// <param name="uri">The URI.</param>
        public AssetNotFoundException(IAssetHandle assetHandle, Uri uri)
            : base(assetHandle, uri)
        {

        }

        /// <summary>
        /// Constructs a new AssetNotFoundException.
        /// </summary>
        /// <param name="assetHandle">The asset handle.</param>
        /// <param name="uri">The URI.</param>
        /// <param name="message">The message.</param>
        public AssetNotFoundException(IAssetHandle assetHandle, Uri uri, string message)
            : base(assetHandle, uri, message)
        {

        }

        /// <summary>
        /// Constructs a new AssetNotFoundException.
        /// </summary>
        /// <param name="assetHandle">The asset handle.</param>
        /// <param name="uri">The URI.</param>
        /// <param name="innerException">The inner exception.</param>
        public AssetNotFoundException(IAssetHandle assetHandle, Uri uri, Exception innerException)
            : base(assetHandle, uri, innerException)
        {

        }

        /// <summary>
        /// Constructs a new AssetNotFoundException.
        /// </summary>
        /// <param name="serializationInfo">The serialization info.</param>
        /// <param name="streamingContext">The streaming context.</param>
        protected AssetNotFoundException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
        #endregion
    }
}
