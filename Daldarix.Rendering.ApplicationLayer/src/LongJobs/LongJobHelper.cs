/*
 * Runs a job body on a worker thread and reports the outcome back through the Dispatcher captured
 * by DispatcherObject, that is, the thread that constructed the helper. ThreadStart calls doIt,
 * then queues done followed by at most one of succeeded, failed or canceled. Because queued
 * callbacks keep their order, done runs before the outcome callback.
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

	internal class LongJobHelper : DispatcherObject, ILongJob
    {
        private readonly LongJobDelegate doIt;
        private readonly VoidDelegate done;
			private readonly VoidDelegate succeeded;
        private readonly LongJobFailedDelegate failed;
			private readonly VoidDelegate canceled;

        public LongJobHelper(LongJobDelegate doIt, VoidDelegate done, VoidDelegate succeeded, LongJobFailedDelegate failed, VoidDelegate canceled)
        {
            this.doIt = doIt;
            this.done = done;
			this.succeeded = succeeded;
            this.failed = failed;
			this.canceled = canceled;
		}

        /// <summary>
        /// Worker thread entry point; each path returns right after queuing, so done is posted once
        /// per run.
        /// </summary>
        internal void ThreadStart()
        {
            try
            {
                doIt();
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
			if (succeeded != null) Dispatcher.BeginInvoke(succeeded);
        }

        /// <summary>
        /// Posted when no matching handler was given, so the job's exception is thrown on the
        /// dispatcher thread, wrapped, naming doIt's target and method.
        /// </summary>
        private void RethrowException(Exception exception)
        {
            throw new TargetInvocationException("Exception in " + doIt.Target + " during " + doIt.Method, exception);
        }
    }
}
