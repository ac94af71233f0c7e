/*
 * Defines an exception for an atom or box name that is not recognised, storing that name in the
 * read-only BoxName property.
 */
using System;
using System.Runtime.Serialization;

namespace Daldarix.MetadataInjector.Exceptions
{
    [Serializable]
    public class UnknownMetadataBoxTypeException : Exception
    {

        /// <summary>
        /// Builds the message by concatenation; e.g. "xyz1" gives "Unknown Atom/Box encountered:
        /// 'xyz1'". A null name leaves empty quotes, because string concatenation treats null as
        /// empty.
        /// </summary>
        public UnknownMetadataBoxTypeException(string boxName) : 
            this("Unknown Atom/Box encountered: '" + boxName + "'", boxName)
        {
        }

        public UnknownMetadataBoxTypeException(string message, string boxName) : base(message)
        {
            BoxName = boxName;
        }

        public UnknownMetadataBoxTypeException(string message, Exception innerException, string boxName) : base(message, innerException)
        {
            BoxName = boxName;
        }

        public string BoxName { get; }

        protected UnknownMetadataBoxTypeException(SerializationInfo serializationInfo, StreamingContext streamingContext) :
            base(serializationInfo, streamingContext)
        {
            BoxName = (string) serializationInfo.GetValue(nameof(BoxName), typeof(string));
        }

    }
}
