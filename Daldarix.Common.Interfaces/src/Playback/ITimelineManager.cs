/*
 * A manager whose only member is a parameterless Update call.
 */
namespace Daldarix.Common.Interfaces.Playback
{
    public interface ITimelineManager
    {
        void Update();
    }
}
