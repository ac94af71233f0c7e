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
            // Reads the value named "AssetHandle" written by GetObjectData.
            AssetHandle = (IAssetHandle)serializationInfo.GetValue("AssetHandle", typeof(IAssetHandle));
        }

        /// <summary>
        /// Sets the serialization info with the asset handle.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("AssetHandle", AssetHandle, typeof(IAssetHandle));
        }
    }
}
