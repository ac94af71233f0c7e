// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): the half space below the shape's x = 0 plane.
namespace PhysX
{
    public class PlaneGeometry : Geometry
    {
    }
}
