namespace SolidWorks.Visualize.Interfaces
{
    /// <summary>
    /// The state of a render job as reported to the add-in's caller.
    /// </summary>
    public enum RenderJobStatus_e
    {
        Idle,
        /// <summary>
        /// The document is being built for the render.
        /// </summary>
        preview,
        eRenderJobStatusNone,
        eRenderStoppedJobFinished,
        eRenderStoppedForRestart,
        eRenderStoppedSaveFailed,
        eRenderStopFailed
    }
}
