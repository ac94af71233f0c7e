namespace Daldarix.Common.Animation.AnimationUi.Timeline
{
    /// <summary>
    /// Members take implicit values 0 to 3 in declaration order; reordering or inserting one
    /// changes those numbers.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum TimelineMarkerType
    {
        /// <summary>
        /// Current time in Animation.
        /// </summary>
        Current,
        /// <summary>
        /// End Time of the Animation.
        /// </summary>
        End,
        /// <summary>
        /// Start Time of the animationWorkspace.
        /// </summary>
        WorkspaceStart,
        /// <summary>
        /// End Time of the animationWorkspace.
        /// </summary>
        WorkspaceEnd,
    }
}
