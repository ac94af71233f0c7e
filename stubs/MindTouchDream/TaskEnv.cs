// Stand-in for MindTouch Dream (MindTouch.Tasking): the environment a timer callback runs in; callbacks run on the thread pool.
namespace MindTouch.Tasking
{
    public class TaskEnv
    {
        public static readonly TaskEnv None = new TaskEnv();

        private TaskEnv()
        {
        }
    }
}
