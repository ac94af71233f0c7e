/*
 * Base class for import requests. Each instance draws two random GUIDs when it is built. Equality
 * and hashing use only requestId, so an instance equals itself or another request of the same
 * runtime type that holds the same requestId.
 */
using System;
using System.Diagnostics;

using Daldarix.Common.Interfaces.Import;

namespace Daldarix.Common.Import.Requests
{
    [Serializable]
    public abstract class ImportRequest : IImportRequest
    {

        /// <summary>
        /// This should return a description like "Importing Colladafile.dae"
        /// </summary>
        public abstract string OperationDescription { get; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // With the same runtime type, only requestId is compared; the value returned by Guid
            // plays no part.
            if (obj.GetType() == GetType())
            {
                return ((ImportRequest)obj).requestId == requestId;
            }
            // A different type falls through to object's reference equality.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same field that Equals compares.
            return requestId.GetHashCode();
        }

        // Randomly generated identifier for this request
        readonly Guid requestId = Guid.NewGuid();
        /// <summary>
        /// Returns guid, a second random value drawn apart from requestId.
        /// </summary>
        public Guid Guid { [DebuggerStepThrough] get { return guid; } }
        readonly Guid guid = Guid.NewGuid();
    }
}
