// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): the link to the PhysX Visual Debugger, a separate program not present here.
namespace PhysX.VisualDebugger
{
    public class Pvd
    {
    }
}
