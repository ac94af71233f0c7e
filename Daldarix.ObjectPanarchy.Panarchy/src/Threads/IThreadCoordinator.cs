/*
 * Entry-point delegates for threads that receive a hierarchical context, with or without an
 * argument, and a coordinator that creates threads for a context type.
 */
namespace Daldarix.ObjectPanarchy.Panarchy.Threads
{
    public delegate void ContextThreadStart(IHierarchicalContext context);
    public delegate void ContextParamThreadStart(IHierarchicalContext context, object args);

    public interface IThreadCoordinator
    {
        System.Threading.Thread CreateThread<T>(BaseThreadStartParameters start) where T : IHierarchicalContext;
    }
}
