/*
 * An ApplicationException that carries only a message, with a protected constructor used when it
 * is deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace Daldarix.Common.Base.Exceptions
{
    [Serializable]
    public class FutureVersionException : ApplicationException
    {
        public FutureVersionException(string message) : base(message)
        {
        }

        protected FutureVersionException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
    }
}
