/*
 * Builds DefaultWorkflowManager instances for a JobInfo, optionally passing the last completed
 * WorkFlowStep, and returns them as IWorkflowManager.
 */
using Daldarix.Cloud.Common.Interfaces;

namespace Daldarix.Cloud.Common
{
  public class WorkflowManagerFactory
  {
    public static IWorkflowManager CreateWorkflowManager(JobInfo jobInfo, WorkFlowStep lastStepCompleted)
    {
      return new DefaultWorkflowManager(jobInfo, lastStepCompleted);
    }

    public static IWorkflowManager CreateWorkflowManager(JobInfo jobInfo)
    {
      return new DefaultWorkflowManager(jobInfo);
    }
  }
}
