/*
 * Defines an exception for a UUID extension whose identifier is not recognised, keeping that
 * identifier as a string in the Guid property.
 */
using System;
using System.Runtime.Serialization;

namespace Daldarix.MetadataInjector.Exceptions
{
    [Serializable]
    public class UnknownUuidExtensionException : Exception
    {
        /// <summary>
        /// Wraps the identifier in braces inside quotes; e.g. "abc" gives "Unknown UUID Guid
        /// '{abc}' encountered."
        /// </summary>
        public UnknownUuidExtensionException(string guid) : 
            this("Unknown UUID Guid '{" + guid + "}' encountered.", guid)
        {
        }

        public UnknownUuidExtensionException(string message, string guid) : base(message)
        {
            Guid = guid;
        }

        public UnknownUuidExtensionException(string message, Exception innerException, string guid) : base(message, innerException)
        {
            Guid = guid;
        }

        /// <summary>
        /// Inside this class the simple name Guid resolves to this string property, which is why
        /// the type System.Guid has to be written fully qualified.
        /// </summary>
        public string Guid { get; }

        protected UnknownUuidExtensionException(SerializationInfo serializationInfo, StreamingContext streamingContext) 
            : base(serializationInfo, streamingContext)
        {
            Guid = (string) serializationInfo.GetValue(nameof(Guid), typeof(System.Guid));
        }

    }
}
