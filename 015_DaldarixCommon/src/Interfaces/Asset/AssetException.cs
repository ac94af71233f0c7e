using System;
using System.Runtime.Serialization;

namespace Daldarix.Common.Interfaces.Asset
{
    /// <summary>
    /// Thrown when an exception encountered when attempting to load an asset.
    /// </summary>
    [Serializable]
    public class AssetException : ApplicationException
    {
        /// <summary>
        /// Gets or sets the asset handle.
        /// </summary>
        /// <value>
        /// The asset handle.
        /// </value>
        public IAssetHandle AssetHandle
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetException"/> class.
        /// </summary>
        /// <param name="handle">The handle.</param>
        public AssetException(IAssetHandle handle)
            : base()
        {
            // The handle can be null; nothing here checks it.
            AssetHandle = handle;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetException"/> class.
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <param name="message">The message.</param>
        public AssetException(IAssetHandle handle, string message)
            : base(message)
        {
            AssetHandle = handle;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetException"/> class.
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public AssetException(IAssetHandle handle, string message, Exception innerException)
            : base(message, innerException)
        {
            AssetHandle = handle;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetException"/> class.
        /// </summary>
        /// <param name="serializationInfo">The serialization info.</param>
        /// <param name="streamingContext">The streaming context.</param>
        protected AssetException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
            // Reads a value named "AssetHandle". The types shown never write that name in their
            // own GetObjectData, so a plain round trip can lack it, in which case GetValue throws
            // SerializationException.
            AssetHandle = (IAssetHandle)serializationInfo.GetValue("AssetHandle", typeof(IAssetHandle));
        }
    }
}
