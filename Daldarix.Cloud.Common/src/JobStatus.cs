namespace Daldarix.Cloud.Common
{
    /// <summary>
    /// Status of a job. Each status is one bit: <see cref="JobStatusState"/> tests a value against
    /// the mask of the running statuses (New, Submitted, WaitingForFiles, Pending, InProgress,
    /// Rendering, Paused, Starting, Processing). The statuses a queue processor leaves on a job
    /// when its step ends share the value the scheduler requeues the job under.
    /// </summary>
    public enum JobStatus
    {
        None = 0,
        NotStarted = None,
        New = 1,
        Submitted = 2,
        WaitingForFiles = 4,
        Pending = 8,
        InProgress = 16,
        Completed = 32,
        Complete = Completed,
        Finished = Completed,
        LocalComplete = Completed,
        Rendering = 64,
        Running = Rendering,
        Paused = 128,
        LocalPaused = Paused,
        Failed = 256,
        Canceled = 512,
        LocalCancelled = Canceled,
        Cancelled = Canceled,
        Aborted = 1024,
        NotFound = 2048,
        Deleted = 4096,
        Error = 8192,
        Starting = 16384,
        Started = Starting,
        Processing = 32768,
        FailedNoLicense = 65536,
        InvalidJob = 131072,
        AbortedByEnvironment = 262144,
        AbortedByMaster = 524288,
        StepCompleted = 1048576,
        Rendered = Completed,
        Yield = Completed,
        CopyToLocalStorage = Pending,
        Output = 16777216,
        Preparing = 33554432,
        Initializing = 67108864
    }
}
