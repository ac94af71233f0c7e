/*
 * Read-only state of a driving controller. It has three float axes for throttle, steering and
 * brake, and boolean buttons for hand brake, select, start and record. Further paired next and
 * previous buttons cover model set, camera, scene and environment.
 */
namespace Daldarix.Common.Interfaces.Input
{
    public interface IDrivingDeviceState : IVirtualDeviceState
    {
        float Throttle { get; }
        float Steering { get; }
        float Brake { get; }
        bool HandBrake { get; }
        bool Select { get; }
        bool Start { get; }
        bool Record { get; }
        bool NextModelSet { get; }
        bool PrevModelSet { get; }
        bool NextCamera { get; }
        bool PrevCamera { get; }
        bool NextScene { get; }
        bool PrevScene { get; }
        bool NextEnv { get; }
        bool PrevEnv { get; }
    }
}
