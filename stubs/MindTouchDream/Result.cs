// Stand-in for MindTouch Dream (MindTouch.Tasking): completion of an operation, returned or thrown once, with waiting and callbacks.
using System;
using System.Threading;

namespace MindTouch.Tasking
{
    public class Result : IYield
    {
        private readonly ManualResetEvent finished = new ManualResetEvent(false);
        private Action onSuccess;
        private Action<Exception> onError;

        public Result()
            : this(TimeSpan.MaxValue)
        {
        }

        /// <summary>
        /// The timeout is ignored here, so this result never times out; in Dream, a result that is
        /// still unfinished when its timeout passes fails with a TimeoutException.
        /// </summary>
        public Result(TimeSpan timeout)
        {
        }

        public bool HasFinished { get; private set; }

        internal Exception Exception { get; private set; }

        public Result WhenDone(Action success, Action<Exception> error)
        {
            lock (finished)
            {
                if (!HasFinished)
                {
                    onSuccess += success;
                    onError += error;
                    return this;
                }
            }
            Notify(success, error);
            return this;
        }

        public void Return()
        {
            Finish(null);
        }

        public void Throw(Exception exception)
        {
            Finish(exception ?? new InvalidOperationException());
        }

        internal void Block()
        {
            finished.WaitOne();
        }

        protected void Finish(Exception exception)
        {
            Action success;
            Action<Exception> error;
            lock (finished)
            {
                if (HasFinished)
                {
                    return;
                }
                Exception = exception;
                HasFinished = true;
                success = onSuccess;
                error = onError;
                onSuccess = null;
                onError = null;
                finished.Set();
            }
            Notify(success, error);
        }

        private void Notify(Action success, Action<Exception> error)
        {
            if (Exception == null)
            {
                success?.Invoke();
            }
            else
            {
                error?.Invoke(Exception);
            }
        }
    }
}
