namespace SolidWorks.Visualize.Interfaces
{
    /// <summary>
    /// When a render ends: after a number of frames or after a time.
    /// </summary>
    public enum TerminationMode_e
    {
        eTerminationMode_Frames,
        eTerminationMode_Time
    }
}
