/*
 * Accepts every mouse motion and every drag start by returning true without changing anything, and
 * when dragging stops it unregisters a left-button mouse actor through the context's
 * IMouseActorManager.
 */
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LorbeTra.Manipulate.Mouse;

namespace Daldarix.LorbeTra.Manipulate;

public class AxisMoveActor : MouseMotionActor
{
    protected         IContext context;

    public AxisMoveActor(IHierarchicalContext context)
    {
        this.context = context;
    }

    public override bool MouseMotion(IViewport viewPort, Vector mouseMotion)
    {
        return true;
    }

    protected override bool InternalStartDragging()
    {
        return true;
    }

    protected override void InternalStopDragging()
    {
        // The manager is looked up from the context on each stop rather than kept in a field.
        IMouseActorManager manager = context.GetService<IMouseActorManager>();
        manager.RemoveMouseActor(MouseButton.Left, 1);
    }
}
