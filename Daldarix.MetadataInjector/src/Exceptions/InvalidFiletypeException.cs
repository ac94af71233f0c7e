/*
 * Defines an exception for a file of an unsupported type. Its four constructors only pass a
 * message, an inner exception or serialization data through to Exception, and they add no state of
 * their own.
 */
using System;
using System.Runtime.Serialization;

namespace Daldarix.MetadataInjector.Exceptions
{
    [Serializable]
    public class InvalidFiletypeException : Exception
    {
        public InvalidFiletypeException()
        {
        }

        public InvalidFiletypeException(string message) : base(message)
        {
        }

        public InvalidFiletypeException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected InvalidFiletypeException(SerializationInfo serializationInfo, StreamingContext streamingContext) : 
            base(serializationInfo, streamingContext)
        {
        }

    }
}
