namespace Daldarix.Common.Interfaces.Playback
{
    using global::System.ComponentModel;
    using global::System.Reflection;

    /// <summary>
    /// Noun for a range of time with an applicable current time
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface ITimeline : ITimeFrame, INotifyPropertyChanged
    {
        /// <summary>
        /// The current time, which is meant to lie within MinTime and MaxTime.
        /// </summary>
        float CurrentTime { get; set; }
    }
}
