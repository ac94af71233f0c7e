using System;
using System.Runtime.Serialization;

namespace Daldarix.Common.Interfaces.Asset
{
    /// <summary>
    /// AssetLoadException is thrown when an exception is encountered during asset load.
    /// </summary>
    [Serializable]
    public class AssetLoadException : AssetUriException
    {
        #region C-tors
        /// <summary>
        /// Constructs a new AssetLoadException.
        /// </summary>
        /// <param name="assetHandle">The asset handle.</param>
        /// <param name="uri">The URI.</param>
        public AssetLoadException(IAssetHandle assetHandle, Uri uri)
            : base(assetHandle, uri)
        {

        }

        /// <summary>
        /// Constructs a new AssetLoadException.
        /// </summary>
        /// <param name="assetHandle">The asset handle.</param>
        /// <param name="uri">The URI.</param>
        /// <param name="message">The message.</param>
        public AssetLoadException(IAssetHandle assetHandle, Uri uri, string message)
            : base(assetHandle, uri, message)
        {

        }

        /// <summary>
        /// Constructs a new AssetLoadException.
        /// </summary>
        /// <param name="assetHandle">The asset handle.</param>
        /// <param name="uri">The URI.</param>
        /// <param name="innerException">The inner exception.</param>
        public AssetLoadException(IAssetHandle assetHandle, Uri uri, Exception innerException)
            : base(assetHandle, uri, innerException)
        {

        }

        /// <summary>
        /// Constructs a new AssetLoadException.
        /// </summary>
        /// <param name="serializationInfo">The serialization info.</param>
        /// <param name="streamingContext">The streaming context.</param>
        protected AssetLoadException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
        #endregion
    }
}
