/*
 * Declares the abstract contract a render job collection view model fulfils: removing a JobVM,
 * pausing it, checking whether it may be paused or unpaused, and bool-returning operations that
 * take a JobInfo alongside the job. Subclasses supply every implementation, and this class holds
 * no state of its own.
 */
using Daldarix.Cloud.Common;
using Daldarix.Queue.ApplicationLayer.ViewModels;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public abstract class RenderJobCollectionVm : BaseViewModel, IRenderJobCollectionVm
    {
        public abstract void RemoveJob(JobVM job, bool notifyUser, bool batch = false);
        public abstract void PauseJobCommand(JobVM job);
        public abstract bool CanPauseJobCommand(JobVM job);
        public abstract bool CanUnPauseJobCommand(JobVM job);
        public abstract bool PromoteJob(JobInfo jobInfo, JobVM job);
        public abstract bool DemoteJob(JobInfo jobInfo, JobVM job);
        public abstract bool SaveUnfinishedRender(JobInfo jobInfo, JobVM job);
        public abstract bool EditRenderJob(JobInfo jobInfo, JobVM job);
    }
}
