/*
 * An IProcessor that also takes a job through ProcessOutput.
 */
using Daldarix.Cloud.Common;

namespace Daldarix.QueueServer.Common.Interfaces
{
    public interface IOutputProcessor : IProcessor
    {
        void ProcessOutput(JobInfo job);
    }
}
