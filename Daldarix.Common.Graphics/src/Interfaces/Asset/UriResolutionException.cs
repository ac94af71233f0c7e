using System;
using System.Runtime.Serialization;

namespace Daldarix.Common.Interfaces.Asset
{
    /// <summary>
    /// Encapsulates exception thrown when a URI encountered during asset load cannot be resolved.
    /// </summary>
    [Serializable]
    public class UriResolutionException : UriException
    {
        /// <summary>
        /// Encapsulates exception thrown when a URI encountered during asset load cannot be resolved.
        /// </summary>
        /// <param name="uri">The URI.</param>
        public UriResolutionException(Uri uri)
            : base(uri)
        {
        }

        /// <summary>
        /// Encapsulates exception thrown when a URI encountered during asset load cannot be resolved.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="message">The message.</param>
        public UriResolutionException(Uri uri, string message)
            : base(uri, message)
        {
        }

        /// <summary>
        /// Encapsulates exception thrown when a URI encountered during asset load cannot be resolved.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="innerException">The inner exception.</param>
        public UriResolutionException(Uri uri, Exception innerException)
            : base(uri, innerException)
        {
        }

        /// <summary>
        /// Encapsulates exception thrown when a URI encountered during asset load cannot be resolved.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected UriResolutionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
