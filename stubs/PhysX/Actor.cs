// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): a simulated actor, known by its name.
namespace PhysX
{
    public class Actor
    {
        public string Name { get; set; }
    }
}
