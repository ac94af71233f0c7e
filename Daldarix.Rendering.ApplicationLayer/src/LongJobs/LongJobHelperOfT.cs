/*
 * Generic form of LongJobHelper, where the job body returns a TResult that is handed to the
 * succeeded callback. ThreadStart runs on the worker thread. Every callback is queued through the
 * Dispatcher of the thread that built the helper, with done posted before the outcome callback.
 */
namespace Daldarix.Rendering.ApplicationLayer.LongJobs
{
    #region Using Directives

    using System;
    using System.Reflection;
    using System.Windows.Threading;

    using Common.Base.Diagnostics;
    using Common.Base.General;
    using Common.Interfaces.Threading;

    #endregion

    internal class LongJobHelper<TResult> : DispatcherObject, ILongJob
    {
        private readonly LongJobDelegate<TResult> doIt;
        private readonly VoidDelegate done;
        private readonly LongJobSucceededDelegate<TResult> succeeded;
        private readonly LongJobFailedDelegate failed;
        private readonly VoidDelegate canceled;

        public LongJobHelper(LongJobDelegate<TResult> doIt, VoidDelegate done, LongJobSucceededDelegate<TResult> succeeded, LongJobFailedDelegate failed, VoidDelegate canceled)
        {
            this.doIt = doIt;
            this.done = done;
            this.succeeded = succeeded;
            this.failed = failed;
            this.canceled = canceled;
        }

        internal void ThreadStart()
        {
            // Stays default(TResult) unless doIt returns, and is read only on the success path.
            TResult result = default(TResult);
            try
            {
                result = doIt();
            }
            catch (System.Threading.ThreadAbortException e)
            {
                if (done != null)
                    Dispatcher.BeginInvoke(done);

                if (canceled != null)
                    Dispatcher.BeginInvoke(canceled);
                else
                    Dispatcher.BeginInvoke((LongJobFailedDelegate)RethrowException, e);
                return;
            }
            catch (Exception e)
            {
                if (done != null) Dispatcher.BeginInvoke(done);
                if (failed != null) Dispatcher.BeginInvoke(failed, e);
                else Dispatcher.BeginInvoke((LongJobFailedDelegate)RethrowException, e);
                return;
            }

            if (done != null) Dispatcher.BeginInvoke(done);
            // The worker's value travels as the BeginInvoke argument; a job returning 42 yields
            // succeeded(42) on the dispatcher thread.
            if (succeeded != null) Dispatcher.BeginInvoke(succeeded, result);
        }

        /// <summary>
        /// Posted when no failed or canceled handler exists, so the exception surfaces on the
        /// dispatcher thread wrapped in TargetInvocationException.
        /// </summary>
        private void RethrowException(Exception exception)
        {
            throw new TargetInvocationException("Exception in " + doIt.Target + " during " + doIt.Method, exception);
        }
    }
}
