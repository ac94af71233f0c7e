// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): a movable body.
namespace PhysX
{
    public class RigidDynamic : RigidBody
    {
    }
}
