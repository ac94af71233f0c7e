/*
 * Gives a T value for a time t, alongside an inherited MinTime and MaxTime.
 */
namespace Daldarix.Common.Interfaces.Playback
{
    public interface ITimeDrivenValueProvider<T> : ITimeFrame
    {
        T GetValueAtTime(float t);
    }
}
