/*
 * Satisfies ILongJobManager without running any work: every RunLongJob overload returns null and
 * calls none of its delegates, cancelling does nothing, and threading always reads as disabled.
 */
using Daldarix.Common.Base.General;
using Daldarix.Common.Interfaces.Threading;
using System.ComponentModel;

namespace Daldarix.Rendering.OfflineRendererApplication.Mocks {
    public class MockLongJobManager : ILongJobManager {
        /// <summary>
        /// Neither event is ever raised in this class, so subscribers get no notifications.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no setter, this stays at its default of false.
        /// </summary>
        public bool IsActive { get; }

        public event System.EventHandler<System.EventArgs> JobComplete;

        /// <summary>
        /// Callers must cope with a null job, because no overload creates one.
        /// </summary>
        public ILongJob RunLongJob(LongJobDelegate doIt) {
            return null;
        }

        public ILongJob RunLongJob(LongJobDelegate doIt, VoidDelegate succeeded) {
            return null;
        }

        public ILongJob RunLongJob(LongJobDelegate doIt, VoidDelegate succeeded, LongJobFailedDelegate failed) {
            return null;
        }

        public ILongJob RunLongJob(LongJobDelegate doIt, VoidDelegate succeeded, LongJobFailedDelegate failed, VoidDelegate canceled) {
            return null;
        }


        public ILongJob RunLongJob<RESULT>(LongJobDelegate<RESULT> doIt, LongJobSucceededDelegate<RESULT> succeeded) {
            return null;
        }

        public ILongJob RunLongJob<RESULT>(LongJobDelegate<RESULT> doIt, LongJobSucceededDelegate<RESULT> succeeded, LongJobFailedDelegate failed) {
            return null;
        }

        public ILongJob RunLongJob<TResult>(LongJobDelegate<TResult> doIt, LongJobSucceededDelegate<TResult> succeeded, LongJobFailedDelegate failed, VoidDelegate canceled) {
            return null;
        }

        public void CancelLongJob() {
        }

        /// <summary>
        /// Always reads false, and any value that is set is discarded.
        /// </summary>
        public bool EnableThreading { get => false; set { } }
    }
}
