namespace Daldarix.Common.Interfaces.Playback
{
    /// <summary>
    /// Interface for looping a timeframe
    /// </summary>
    public interface ITimeFrameLoop
    {
        /// <summary>
        /// IsLooping only has an effect when IsLoopable is true.
        /// </summary>
        bool IsLooping { get; set; }
        /// <summary>
        /// Whether this timeframe can loop.
        /// </summary>
        bool IsLoopable { get; }
    }
}
