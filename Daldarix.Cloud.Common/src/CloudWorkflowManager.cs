/*
 * Workflow manager for cloud jobs that replaces the default step order with one that moves job
 * data to a render node before rendering and back again afterwards.
 */
using Daldarix.Cloud.Common.Interfaces;


namespace Daldarix.Cloud.Common
{
    public class CloudWorkflowManager : DefaultWorkflowManager
    {
        public CloudWorkflowManager(JobInfo parentJob)
            : this(parentJob, WorkFlowStep.Instantiate)
        {

        }

        public CloudWorkflowManager(JobInfo parentJob, WorkFlowStep lastStepCompleted)
            : base(parentJob, lastStepCompleted)
        {

        }

        protected override WorkFlowStep CalculateNextStep(WorkFlowStep completedStep)
        {
             // The sequence is Instantiate, Initialize, SchlepToRenderNode, Rendering,
             // SchlepFromRenderNode, Outputting, then NoMoreSteps. Billing maps to itself, so a
             // job there stays there, and any unlisted step ends the workflow.
             switch (completedStep)
            {
                case WorkFlowStep.Instantiate:
                    return WorkFlowStep.Initialize;
                case WorkFlowStep.Initialize:
                    return WorkFlowStep.SchlepToRenderNode;
                case WorkFlowStep.SchlepToRenderNode:
                    return WorkFlowStep.Rendering;
                case WorkFlowStep.Rendering:
                    return WorkFlowStep.SchlepFromRenderNode;
                case WorkFlowStep.SchlepFromRenderNode:
                    return WorkFlowStep.Outputting;
                case WorkFlowStep.Outputting:
                    return WorkFlowStep.NoMoreSteps;
                case WorkFlowStep.Billing:
                    return WorkFlowStep.Billing;
                default:
                    return WorkFlowStep.NoMoreSteps;
            }
        }
    }
}
