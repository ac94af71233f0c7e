namespace Daldarix.Raytrace.RendererApi.Mapper.Offline
{
    /// <summary>
    /// Holds completion information after a render is completed
    /// </summary>
    public class RenderCompletionEventArgs : System.EventArgs
    {
        /// <summary>
        /// Directory on the local machine where the output is available from the remote renderer
        /// </summary>
        public string YieldOutputDirectory { get; set; }

        /// <summary>
        /// Starts as an empty list so callers can Add without assigning one first, as the
        /// save-complete handler does.
        /// </summary>
        public System.Collections.Generic.List<string> YieldOutputFilenameList { get; set; } = new System.Collections.Generic.List<string>();
    }
}
