/*
 * A serializable ApplicationException subtype whose only constructor is the protected one used for
 * deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Daldarix.Common.Graphics.Framework
{
    [Serializable]
    public class FrameDrawAbortException : ApplicationException
    {
        protected FrameDrawAbortException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
    }
}
