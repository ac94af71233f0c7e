/*
 * Pairs one import request processor with a fresh in-memory data store for the life of a session
 * and forwards each request along with that store. On disposal it empties the store if it holds
 * any nodes, disposes it, and then raises Disposed so owners such as ImportPipeline can release
 * the session.
 */
using System;
using Daldarix.Common.Import.Interfaces;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Progress;
namespace Daldarix.Common.Import.Manage {
    public class ImportSession : MarshalByRefObject, IImportSession {

        public event EventHandler<EventArgs> Disposed;

        private readonly IImportRequestProcessor requestProcessor;
        private readonly IImportDataStore importDataStore;
        public DateTime StartTime { get { return startTime; } }
        public IImportDataStore ImportDataStore { get { return importDataStore; } }
        private readonly DateTime startTime;
        public object ProcessRequest(IImportRequest request, IProgressState progressState) {
            // The third argument is always null here, and the processor's return value is passed
            // back unchanged.
            return requestProcessor.ProcessRequest(request, importDataStore, null, progressState);
        }
        public ImportSession(IImportRequestProcessor requestProcessor) {
            this.requestProcessor = requestProcessor;
            importDataStore = new Data.ImportDataStoreMemory();
            startTime = DateTime.Now;
        }

        private bool _disposed;
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing) {
            if (_disposed) return;
            if (disposing) {
                if (((IImportDataSource)importDataStore).Info.NodeCount > 0)
                    Data.ImportDataStoreOperations.ClearImportDataStore(importDataStore);
                ((IDisposable)importDataStore)?.Dispose();
                // Raised only when disposing is true, after the store has been cleared and
                // disposed.
                Disposed?.Invoke(this, EventArgs.Empty);
            }
            _disposed = true;
        }
    }
}
