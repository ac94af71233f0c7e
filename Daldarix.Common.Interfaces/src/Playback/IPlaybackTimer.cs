/*
 * A playback that also takes Initialize and Reset calls and per-frame Update calls with the frame
 * time.
 */
namespace Daldarix.Common.Interfaces.Playback
{
    using global::System.Reflection;

    [Obfuscation(Exclude = true)]
    public interface IPlaybackTimer : IPlayback
    {
        void Initialize();
        void Update(float frameTime);
        void Reset();
    }
}
