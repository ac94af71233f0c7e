/*
 * Declares job queue operations on JobVM items: removal with optional user notice and batching,
 * pause with can-pause and can-unpause checks, and bool-returning promote, demote, save and edit
 * calls.
 */
using Daldarix.Cloud.Common;
using Daldarix.Queue.ApplicationLayer.ViewModels;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public interface IRenderJobCollectionVm
    {
        void RemoveJob(JobVM job, bool notifyUser, bool batch = false);
        void PauseJobCommand(JobVM job);
        bool CanPauseJobCommand(JobVM job);
        bool CanUnPauseJobCommand(JobVM job);
        bool PromoteJob(JobInfo jobInfo, JobVM job);
        bool DemoteJob(JobInfo jobInfo, JobVM job);
        bool SaveUnfinishedRender(JobInfo jobInfo, JobVM job);
        bool EditRenderJob(JobInfo jobInfo, JobVM job);
    }
}
