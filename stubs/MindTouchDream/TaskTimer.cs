// Stand-in for MindTouch Dream (MindTouch.Tasking): a one-shot timer that calls its handler once when due; Change schedules it again.
using System;
using System.Threading;

namespace MindTouch.Tasking
{
    public class TaskTimer
    {
        private readonly Timer timer;
        private readonly Action<TaskTimer> handler;

        internal TaskTimer(TimeSpan when, Action<TaskTimer> handler)
        {
            this.handler = handler;
            timer = new Timer(_ => this.handler(this), null, when, Timeout.InfiniteTimeSpan);
        }

        public void Change(TimeSpan when, TaskEnv env)
        {
            timer.Change(when, Timeout.InfiniteTimeSpan);
        }

        public void Cancel()
        {
            timer.Change(Timeout.Infinite, Timeout.Infinite);
        }
    }
}
