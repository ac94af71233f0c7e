/*
 * Defines an exception for an atom hierarchy that lacks a 'FileReference' root node; its public
 * constructor takes no arguments and always uses the same fixed message.
 */
using System;
using System.Runtime.Serialization;

namespace Daldarix.MetadataInjector.Exceptions
{
    [Serializable]
    public class MissingFileReferenceNodeException : Exception
    {
        public MissingFileReferenceNodeException()
            : base("The atom hierarchy is missing a 'FileReference' root node.")
        {
        }

        protected MissingFileReferenceNodeException(SerializationInfo serializationInfo, StreamingContext streamingContext) : 
            base(serializationInfo, streamingContext)
        {
        }

    }
}
