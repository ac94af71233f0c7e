/*
 * Lists the child contexts of a context, so the tree can be inspected.
 */
using System.Collections.Generic;

namespace Daldarix.ObjectPanarchy.Panarchy.Container
{
    public interface IHierarchicalContextDebugInterface
    {
        IEnumerable<IContext> Children();
    }
}
