/*
 * Tracks a job's position in a fixed step sequence. Every change goes through TransitionWorkflow,
 * which stores the last completed step and derives the current and next steps from the overridable
 * CalculateNextStep.
 */
using Daldarix.Cloud.Common.Interfaces;

namespace Daldarix.Cloud.Common
{
    public class DefaultWorkflowManager : IWorkflowManager
    {
        private WorkFlowStep _lastStepCompleted;
        private JobInfo _parentJob;

        public DefaultWorkflowManager(JobInfo parentJob)
            : this(parentJob, WorkFlowStep.Instantiate)
        {
        }

        public DefaultWorkflowManager(JobInfo parentJob, WorkFlowStep lastStepCompleted)
        {
            _parentJob = parentJob;
            // This virtual call runs the derived override even during construction, so a
            // CloudWorkflowManager computes its own sequence from the start.
            TransitionWorkflow(lastStepCompleted);
        }

        public WorkFlowStep NextStep { get; private set; }

        public WorkFlowStep CurrentStep { get; private set; }

        public WorkFlowStep LastStepCompleted
        {
            get { return _lastStepCompleted; }
            set { TransitionWorkflow(value); }
        }

        /// <summary>
        /// Marks the current step done and advances. For example, right after construction (last
        /// Instantiate, current Initialize) it returns Initialize, and the current step becomes
        /// CopyToJobFolder.
        /// </summary>
        public WorkFlowStep CurrentStepCompleted()
        {
            TransitionWorkflow(CurrentStep);
            return _lastStepCompleted;
        }

        /// <summary>
        /// Sets all three steps together so they never disagree; for example, completing Initialize
        /// gives a current step of CopyToJobFolder and a next step of Rendering.
        /// </summary>
        protected void TransitionWorkflow(WorkFlowStep completedStep)
        {
            _lastStepCompleted = completedStep;
            CurrentStep = CalculateNextStep(_lastStepCompleted);
            NextStep = CalculateNextStep(CurrentStep);
        }

        protected virtual WorkFlowStep CalculateNextStep(WorkFlowStep completedStep)
        {
            switch (completedStep)
            {
                case WorkFlowStep.Instantiate:
                    return WorkFlowStep.Initialize;
                case WorkFlowStep.Initialize:
                    return WorkFlowStep.CopyToJobFolder;
                case WorkFlowStep.CopyToJobFolder:
                    return WorkFlowStep.Rendering;
                case WorkFlowStep.Rendering:
                    return WorkFlowStep.Outputting;
                case WorkFlowStep.Outputting:
                    return WorkFlowStep.NoMoreSteps;
                // Billing never advances on its own.
                case WorkFlowStep.Billing:
                    return WorkFlowStep.Billing;
                default:
                    return WorkFlowStep.NoMoreSteps;
            }
        }
    }
}
