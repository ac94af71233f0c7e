/*
 * Serializable event data for the import request life cycle. An empty base type lets one handler
 * accept any stage. Three derived types cover a request that started, one that completed with a
 * result object and a flag for tessellatable content, and one that failed with an exception. Every
 * value is set once in the constructor.
 */
using System;

namespace Daldarix.Common.Interfaces.Import
{
    [Serializable]
    public class ImportRequestEventArgs : EventArgs
    {
        public ImportRequestEventArgs()
        {
        }
    }

    [Serializable]
    public class ImportRequestStartedEventArgs : ImportRequestEventArgs
    {
        public IImportRequest Request { get; }

        public ImportRequestStartedEventArgs(IImportRequest request)
        {
            Request = request;
        }
    }

    [Serializable]
    public class ImportRequestCompleteEventArgs : ImportRequestEventArgs
    {
        public IImportRequest Request { get; }

        /// <summary>
        /// Typed as object, so a handler must cast it to the type the importer produced.
        /// </summary>
        public object Result { get; }

        /// <summary>
        ///Flag to indicate whether or not to tesselate the product.
        /// </summary>
        public bool ContainsTessellatableData { get; }

        public ImportRequestCompleteEventArgs(IImportRequest request, object result, bool containsTessellatableData)
        {
            Request = request;
            Result = result;
            ContainsTessellatableData = containsTessellatableData;
        }
    }

    [Serializable]
    public class ImportRequestExceptionEventArgs : ImportRequestEventArgs
    {
        public IImportRequest Request { get; }

        /// <summary>
        /// The exception that ended the request, passed on as received.
        /// </summary>
        public Exception Exception { get; }

        public ImportRequestExceptionEventArgs(IImportRequest request, Exception ex)
        {
            Request = request;
            Exception = ex;
        }
    }
}
