/*
 * Lists the run states a queue reports; Unspecified is the fallback before parsing.
 */
namespace Daldarix.Cloud.Common
{
    public enum QueueStatus
    {
        Unspecified,
        NotRunning,
        Running,
        Paused
    }
}
