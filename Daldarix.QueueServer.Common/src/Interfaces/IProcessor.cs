/*
 * Contract for running a JobInfo: Start it, poll GetStatus, wait on WaitHandle or Kill it, and
 * learn the result through settable callbacks for completion, failure, missing license or abort.
 */
using Daldarix.Cloud.Common;
using System;

namespace Daldarix.QueueServer.Common.Interfaces
{
    public interface IProcessor
    {
        void Start(JobInfo jobInfo);

        ProcessorStatus GetStatus();

        void AddExternalMetrics(string description, Exception ex);

        void Kill();

        System.Threading.WaitHandle WaitHandle { get; }

        Action<JobInfo> ProcessComplete { get; set; }
        Action<JobInfo> ProcessFailed { get; set; }
        Action<JobInfo> ProcessFailedNoLicense { get; set; }
        Action<JobInfo> ProcessAborted { get; set; }
    }
}
