// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): the form of a collision shape.
namespace PhysX
{
    public abstract class Geometry
    {
    }
}
