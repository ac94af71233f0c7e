// Stand-in for MindTouch Dream (MindTouch.Tasking): runs work on a new thread and finishes a Result with its outcome.
using System;
using System.Threading;

namespace MindTouch.Tasking
{
    public static class AsyncUtil
    {
        public static Result ForkThread(Action action, Result result)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    result.Throw(ex);
                    return;
                }
                result.Return();
            });
            thread.IsBackground = true;
            thread.Start();
            return result;
        }
    }
}
