/*
 * Describes where a job stands in the queue for a workflow step, with value equality over all five
 * properties.
 */
using System;
using System.Reflection;


namespace Daldarix.Cloud.Common
{
    [Obfuscation(Exclude = true)]
    public class JobPosition
    {
        public int TotalJobsWaitingForThisStep { get; set; }
        public int ThisJobsPosition { get; set; }
        public Guid JobId { get; set; }
        public WorkFlowStep WorkflowStep { get; set; }
        public bool IsPausedForEditing { get; set; }

        /// <summary>
        /// True when the position equals the queue length; for example, position 3 of 3 is last,
        /// while 2 of 3 is not.
        /// </summary>
        public bool IsLastJob
        {
            get
            {
                return this.ThisJobsPosition == this.TotalJobsWaitingForThisStep;
            }
        }

        public override bool Equals(object obj)
        {
            // Also rejects null, since the is test fails for it.
            if (!(obj is JobPosition))
            {
                return false;
            }

            JobPosition thatJobPosition = (JobPosition)obj;
            if (TotalJobsWaitingForThisStep != thatJobPosition.TotalJobsWaitingForThisStep)
            {
                return false;
            }
            if (ThisJobsPosition != thatJobPosition.ThisJobsPosition)
            {
                return false;
            }
            if (!JobId.Equals(thatJobPosition.JobId))
            {
                return false;
            }
            if (WorkflowStep != thatJobPosition.WorkflowStep)
            {
                return false;
            }
            if (IsPausedForEditing != thatJobPosition.IsPausedForEditing)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // XORs the hashes of the same five properties that Equals compares, so equal positions
            // always hash equally.
            return TotalJobsWaitingForThisStep.GetHashCode() ^ ThisJobsPosition.GetHashCode() ^ JobId.GetHashCode() ^ 
                WorkflowStep.GetHashCode() ^ IsPausedForEditing.GetHashCode();
        }
    }

}
