namespace Daldarix.Common.Interfaces.Playback
{
    /// <summary>
    /// Interface to allow for changing the time extents
    /// </summary>
    public interface ITimeFrameModifiable
    {
        /// <summary>
        /// Sets new time bounds.
        /// </summary>
        void SetTimeExtents(float newMinTime, float newMaxTime);
    }
}
