namespace SolidWorks.Visualize.Interfaces
{
    /// <summary>
    /// Which value of the render a notification is about.
    /// </summary>
    public enum RenderProperty_e
    {
        /// <summary>
        /// The build before the render has started.
        /// </summary>
        progress,
        eRenderProperty_Progress,
        eRenderProperty_FramesRendered,
        eRenderProperty_ElapsedTime,
        eRenderProperty_JobStatus,
        eRenderProperty_PreviewImage
    }
}
