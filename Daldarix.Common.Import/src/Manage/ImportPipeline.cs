/*
 * Hands out import sessions one at a time, each sharing the processor given at construction. The
 * pipeline tracks the open session and forgets it when that session raises Disposed, which lets a
 * new session start.
 */
using System;
using Daldarix.Common.Import.Interfaces;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Progress;
namespace Daldarix.Common.Import.Manage {
    public class ImportPipeline : IImportPipeline, IDisposable {
        private readonly IImportRequestProcessor importRequestProcessor;
        private IImportSession currentImportSession;
        /// <summary>
        /// True when no session is open, the opposite of the condition InitiateSession throws on.
        /// </summary>
        public bool SessionAvailable { get { return currentImportSession == null; } }
        public IImportSession InitiateSession() {
            if (currentImportSession != null) { throw new ApplicationException("Only one import session can be active at a time."); }
            currentImportSession = new ImportSession(importRequestProcessor);
            // Without this handler the field would keep the disposed session, and every later
            // InitiateSession would throw.
            currentImportSession.Disposed += CurrentImportSessionDisposed;
            return currentImportSession;
        }
        private void CurrentImportSessionDisposed(object sender, EventArgs e) {
            currentImportSession = null;
        }
        public ImportPipeline(IImportRequestProcessor importRequestProcessor) {
            this.importRequestProcessor = importRequestProcessor;
        }
        private bool _disposedValue;
        protected virtual void Dispose(bool disposing) {
            if (!_disposedValue) {
                // Disposing the session raises its Disposed event, whose handler sets the field
                // back to null.
                if (disposing) { currentImportSession?.Dispose(); }
                _disposedValue = true;
            }
        }
        public void Dispose() {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
