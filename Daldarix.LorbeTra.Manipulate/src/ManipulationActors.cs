/*
 * Creates one AxisMoveActor from the given hierarchical context and exposes it through a public
 * field.
 */
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.LorbeTra.Manipulate;

public class ManipulationActors
{
    public AxisMoveActor           AxisMoveActor;

    public ManipulationActors(IHierarchicalContext context)
    {
        AxisMoveActor = new AxisMoveActor(context);
    }
}
