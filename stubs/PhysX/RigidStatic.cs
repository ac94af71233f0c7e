// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): a body that never moves.
namespace PhysX
{
    public class RigidStatic : RigidActor
    {
    }
}
