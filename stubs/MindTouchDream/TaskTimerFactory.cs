// Stand-in for MindTouch Dream (MindTouch.Tasking): makes TaskTimers.
using System;

namespace MindTouch.Tasking
{
    public class TaskTimerFactory
    {
        public static readonly TaskTimerFactory Current = new TaskTimerFactory();

        /// <summary>
        /// The state and env arguments are ignored in this stub, whereas Dream's timer keeps the
        /// state and runs its handler within env.
        /// </summary>
        public TaskTimer New(TimeSpan when, Action<TaskTimer> handler, object state, TaskEnv env)
        {
            return new TaskTimer(when, handler);
        }
    }
}
