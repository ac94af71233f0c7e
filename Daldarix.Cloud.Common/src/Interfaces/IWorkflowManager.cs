namespace Daldarix.Cloud.Common.Interfaces
{
    /// <summary>
    /// The step sequence of one job.
    /// </summary>
    public interface IWorkflowManager
    {
        WorkFlowStep LastStepCompleted { get; set; }

        WorkFlowStep CurrentStep { get; }

        WorkFlowStep NextStep { get; }

        WorkFlowStep CurrentStepCompleted();
    }
}
