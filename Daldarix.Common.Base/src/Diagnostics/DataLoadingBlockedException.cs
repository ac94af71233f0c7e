/*
 * A serializable exception type derived from MinorApplicationException that adds no state of its
 * own; every constructor hands its arguments straight to the base class.
 */
using Daldarix.Common.Base.Types;
using System;
namespace Daldarix.Common.Base.Diagnostics
{
    [Serializable()]
    public class DataLoadingBlockedException : MinorApplicationException
    {
        public DataLoadingBlockedException()
            : base()
        {
        }
        /// <param name="message">The message that describes the error.</param>
        /// <exclude/> 
        public DataLoadingBlockedException(string message) : base(message)
        {
        }
        /// <exclude/> 
        public DataLoadingBlockedException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
        /// <summary>
        /// The runtime uses this constructor to rebuild the exception from its serialized form.
        /// </summary>
        protected DataLoadingBlockedException(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext)
          : base(serializationInfo, streamingContext)
        {
        }
    }
}
