/*
 * Lists the ways a processor run can end.
 */
namespace Daldarix.Cloud.Common
{
    public enum ProcessorExitStatus
    {
        Success,
        Failure,
        Aborted
    }
}
