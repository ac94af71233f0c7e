namespace Daldarix.Common.Interfaces.Playback
{
    using global::System;
    using global::System.Reflection;

    /// <summary>
    /// Base interface that all playback-related classes should implement
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IPlayback : ITimeline, ITimeFrameModifiable, ITimeFrameLoop
    {
        /// <summary>
        /// Identifies this playback.
        /// </summary>
        Guid Guid { get; }
        /// <summary>
        /// Playback speed.
        /// </summary>
        float Speed { get; set; }

        /// <summary>
        /// True while playback is running.
        /// </summary>
        bool IsPlaying { get; }
        /// <summary>
        /// Play, Stop and Pause control the playback state.
        /// </summary>
        void Play();
        void Stop();
        void Pause();
        /// <summary>
        /// Refresh re-evaluates the output at the current time.
        /// </summary>
        void Refresh();
    }
}
