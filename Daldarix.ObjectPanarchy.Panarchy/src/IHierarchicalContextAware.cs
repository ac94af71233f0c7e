/*
 * Objects implementing this receive their hierarchical context from ContextualBuildTransaction
 * after injection.
 */
namespace Daldarix.ObjectPanarchy.Panarchy
{
    public interface IHierarchicalContextAware
    {
        void SetHierarchicalContext(IHierarchicalContext context);
    }
}
