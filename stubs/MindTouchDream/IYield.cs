// Stand-in for MindTouch Dream (MindTouch.Tasking): what a coroutine yields; the host waits for a yielded Result.
namespace MindTouch.Tasking
{
    public interface IYield
    {
    }
}
