using System;
using System.Runtime.Serialization;

namespace Daldarix.Common.Interfaces.Asset
{
    /// <summary>
    /// AssetReferenceNotResolvedException is thrown when an asset refernece cannot be resolved.
    /// </summary>
    [Serializable]
    public class AssetReferenceNotResolvedException : AssetException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssetReferenceNotResolvedException"/> class.
        /// </summary>
        /// <param name="assetHandle">The asset handle.</param>
        public AssetReferenceNotResolvedException(IAssetHandle assetHandle)
            : base(assetHandle)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetReferenceNotResolvedException"/> class.
        /// </summary>
        /// <param name="assetHandle">The asset handle.</param>
        /// <param name="message">The message.</param>
        public AssetReferenceNotResolvedException(IAssetHandle assetHandle, string message)
            : base(assetHandle, message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetReferenceNotResolvedException"/> class.
        /// </summary>
        /// <param name="assetHandle">The asset handle.</param>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public AssetReferenceNotResolvedException(IAssetHandle assetHandle, string message, Exception innerException)
            : base(assetHandle, message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetReferenceNotResolvedException"/> class.
        /// </summary>
        /// <param name="serializationInfo">The serialization info.</param>
        /// <param name="streamingContext">The streaming context.</param>
        protected AssetReferenceNotResolvedException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }

    }
}
