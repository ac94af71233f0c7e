using System;
using System.Runtime.Serialization;


namespace Daldarix.Common.Interfaces.Asset
{
    /// <summary>
    /// Encapsulates exception thrown when an error is encountered processing uri data.
    /// </summary>
    [Serializable]
    public class UriException : Exception
    {
        /// <summary>
        /// Gets or sets the URI.
        /// </summary>
        /// <value>
        /// The URI.
        /// </value>
        public Uri Uri
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the referencing URI.
        /// </summary>
        /// <value>
        /// The referencing URI.
        /// </value>
        public Uri ReferencingUri
        {
            get; set;
        }

        /// <summary>
        /// Encapsulates a exception thrown when an error is encountered processing uri data.
        /// </summary>
        /// <param name="uri">The URI.</param>
        public UriException(Uri uri)
            : base()
        {
            Uri = uri;
        }

        /// <summary>
        /// Encapsulates a exception thrown when an error is encountered processing uri data.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="message">The message.</param>
        public UriException(Uri uri, string message)
            : base(message)
        {
            Uri = uri;
        }

        /// <summary>
        /// Encapsulates a exception thrown when an error is encountered processing uri data.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="innerException">The inner exception.</param>
        public UriException(Uri uri, Exception innerException)
            : base(string.Empty, innerException)
        {
            // An empty message is passed so the inner exception carries the detail.
            Uri = uri;
        }

        /// <summary>
        /// Encapsulates a exception thrown when an error is encountered processing uri data.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected UriException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
            // Base exception data is read back by the base serialization constructor. The Uri
            // is rebuilt from its stored string.
            Uri = new Uri(info.GetString("Uri"));
            string referencingUriString = info.GetString("ReferencingUri");

            // A null entry means there was no referencing URI.
            if (referencingUriString != null)
                ReferencingUri = new Uri(referencingUriString);
        }

        /// <summary>
        /// When overridden in a derived class, sets the <see cref="T:System.Runtime.Serialization.SerializationInfo" /> with information about the exception.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext" /> that contains contextual information about the source or destination.</param>
        /// <exception cref="System.ArgumentNullException">info</exception>
        /// <exception cref="System.Security.Permissions.SecurityPermission">
        /// Flags=SerializationFormatter
        /// </exception>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Uri must be non-null here, or ToString throws while serializing.
            info.AddValue("Uri", Uri.ToString());

            // A null is stored explicitly so that the deserializing constructor can always read
            // the entry.
            if (ReferencingUri == null)
                info.AddValue("ReferencingUri", null);
            else
                info.AddValue("ReferencingUri", ReferencingUri.ToString());

        }
    }
}
