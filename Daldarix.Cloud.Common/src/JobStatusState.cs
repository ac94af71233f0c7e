namespace Daldarix.Cloud.Common
{
    /// <summary>
    /// Used for easily determining whether a JobStatus should be considered running.
    /// </summary>
    public static class JobStatusState
    {
        /// <summary>
        /// Flag mask tested against the integer value of a JobStatus; which statuses it selects
        /// depends on the enum's values.
        /// </summary>
        private const int RunningStatusMask = 49375;

        /// <summary>
        /// Gets whether the supplied JobStatus should be considered running
        /// </summary>
        public static bool IsRunningJob(JobStatus status)
        {
            // Any shared bit makes the status count as running, so a combined value with one
            // running flag also qualifies; a status of zero never does.
            if (((int)status & RunningStatusMask) > 0)
                return true;

            return false;
        }
    }
}
