using System;
using System.Runtime.Serialization;

namespace Daldarix.Common.Interfaces.Asset
{
    /// <summary>
    /// Encapsulates exception thrown when an error is encountered processing asset data.
    /// </summary>
    [Serializable]
    public class AssetUriException : AssetException
    {
        /// <summary>
        /// Gets or sets the URI.
        /// </summary>
        /// <value>
        /// The URI.
        /// </value>
        public Uri Uri
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the referencing URI.
        /// </summary>
        /// <value>
        /// The referencing URI.
        /// </value>
        public Uri ReferencingUri
        {
            get;
            set;
        }

        /// <summary>
        /// Encapsulates a exception thrown when an error is encountered processing asset data.
        /// </summary>
        /// <param name="assetHandle">The asset handle.</param>
        /// <param name="uri">The URI.</param>
        public AssetUriException(IAssetHandle assetHandle, Uri uri)
            : base(assetHandle)
        {
            Uri = uri;
        }

        /// <summary>
        /// Encapsulates a exception thrown when an error is encountered processing asset data.
        /// </summary>
        /// <param name="assetHandle">The asset handle.</param>
        /// <param name="uri">The URI.</param>
        /// <param name="message">The message.</param>
        public AssetUriException(IAssetHandle assetHandle, Uri uri, string message)
            : base(assetHandle, message)
        {
            Uri = uri;
        }

        /// <summary>
        /// Encapsulates a exception thrown when an error is encountered processing asset data.
        /// </summary>
        /// <param name="assetHandle">The asset handle.</param>
        /// <param name="uri">The URI.</param>
        /// <param name="innerException">The inner exception.</param>
        public AssetUriException(IAssetHandle assetHandle, Uri uri, Exception innerException)
            : base(assetHandle, string.Empty, innerException)
        {
            // An empty message is passed so the inner exception carries the detail.
            Uri = uri;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetUriException"/> class.
        /// </summary>
        /// <param name="serializationInfo">The serialization info.</param>
        /// <param name="streamingContext">The streaming context.</param>
        protected AssetUriException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
            // Reads "Uri" with the Uri type, while UriException writes it as a string.
            Uri = (Uri)serializationInfo.GetValue("Uri", typeof(Uri));
            ReferencingUri = (Uri)serializationInfo.GetValue("ReferencingUri", typeof(Uri));
        }

        /// <summary>
        /// Sets the <see cref="SerializationInfo"/> with information about the exception.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Uri", Uri, typeof(Uri));
            info.AddValue("ReferencingUri", ReferencingUri, typeof(Uri));
        }

    }
}
