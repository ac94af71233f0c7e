// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): a collision shape and the actor it belongs to.
namespace PhysX
{
    public class Shape
    {
        public Actor Actor { get; set; }
    }
}
