/*
 * Serializable exception for a cancelled import. The only constructor shown is the protected one
 * used for deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Daldarix.Common.Interfaces.Import
{
    [Serializable]
    public class ImportCancelException : ApplicationException
    {
        protected ImportCancelException(SerializationInfo serializationInfo, StreamingContext streamingContext) 
            : base(serializationInfo, streamingContext)
        {
        }
    }
}
