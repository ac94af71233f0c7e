namespace Daldarix.Common.Interfaces.Playback
{
    /// <summary>
    /// Common things a Timeframe can do to determine applicable and valid time range
    /// </summary>
    public interface ITimeFrame
    {
        /// <summary>
        /// MinTime and MaxTime are the bounds of the valid time range.
        /// </summary>
        float MinTime { get; }
        float MaxTime { get; }
    }
}
