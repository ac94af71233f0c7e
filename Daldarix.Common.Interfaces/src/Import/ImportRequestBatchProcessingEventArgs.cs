/*
 * Serializable event data listing the import requests of a processed batch. At construction the
 * request references are copied into its own list, and a null sequence makes AddRange throw.
 */
using System;
using System.Collections.Generic;

namespace Daldarix.Common.Interfaces.Import
{
    [Serializable]
    public class ImportRequestBatchProcessingEventArgs : EventArgs
    {
        public List<IImportRequest> RequestsInBatch { get; } = new List<IImportRequest>();

        public ImportRequestBatchProcessingEventArgs(IEnumerable<IImportRequest> requestsProcessed)
        {
            RequestsInBatch.AddRange(requestsProcessed);
        }
    }
}
