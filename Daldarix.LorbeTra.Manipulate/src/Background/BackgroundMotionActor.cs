/*
 * Base for drag actors that edit the background. While a drag runs, the editing-state flag of the
 * current view context is set to true, and it is set back to false when the drag stops. Subclasses
 * supply only the motion handling.
 */
using Daldarix.Common.Interfaces.UI;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LorbeTra.Manipulate.Mouse;

namespace Daldarix.LorbeTra.Manipulate.Background
{
    public abstract class BackgroundMotionActor : MouseMotionActor
    {
        protected BackgroundMotionActor(IDrawControlManager drawControlManager)
        {
            DrawControlManager = drawControlManager;
        }

        protected IDrawControlManager DrawControlManager { get; }

        protected override bool InternalStartDragging()
        {
            // Returning false makes MouseMotionActor.StartDragging refuse the drag, and the
            // viewport is never notified.
            if (DrawControlManager == null) return false;

            var editingStateWrite = ((IContext) DrawControlManager.CurrentViewContext).Get<IInterfaceEditingStateWrite>();
            if (editingStateWrite != null) editingStateWrite.IsEditing = true;
            return true;
        }

        protected override void InternalStopDragging()
        {
            var editingStateWrite = ((IContext) DrawControlManager.CurrentViewContext).Get<IInterfaceEditingStateWrite>();
            if (editingStateWrite != null) editingStateWrite.IsEditing = false;
        }
    }
}
