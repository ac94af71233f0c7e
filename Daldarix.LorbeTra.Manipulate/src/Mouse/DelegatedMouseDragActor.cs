/*
 * Drag actor whose motion handling is a supplied delegate; without a delegate it declines to start
 * and ignores motion. The delegate receives the previous and new cursor positions, and its return
 * value reports whether the motion was consumed.
 */
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.LorbeTra.Manipulate.Mouse
{
    public class DelegatedMouseDragActor : IMouseDragActor
    {
        private IViewport dragViewport;
        private readonly MouseDragClickDelegate dragDelegate;

        public DelegatedMouseDragActor(MouseDragClickDelegate drag)
        {
            dragDelegate = drag;
        }

        /// <summary>
        /// False makes the manager wait for the first real mouse move before calling StartDragging.
        /// </summary>
        public bool ShouldStartDraggingImmediately()
        {
            return false;
        }

        public bool TestWouldStartDragging(IViewport vp, Point loc)
        {
            if (dragDelegate == null)
                return false;

            return true;
        }

        public bool StartDragging(IViewport viewport, Point loc)
        {
            if (dragDelegate == null) return false;
            // Remembered so that StopDragging notifies the same viewport.
            dragViewport = viewport;
            dragViewport.StartDragging();
            return true;
        }

        /// <summary>
        /// This overload only reports whether a delegate is present and touches no viewport.
        /// </summary>
        public bool StartDragging()
        {
            return dragDelegate != null;
        }

        public bool MouseMotion(IViewport viewport, Point currentLoc, Point newLoc)
        {
            return dragDelegate != null && dragDelegate(viewport, currentLoc, newLoc);
        }

        public void StopDragging()
        {
            if (dragViewport != null)
                dragViewport.StopDragging();
        }

        public Cursor GetCursorForDraggingActor()
        {
            return Cursors.Arrow;
        }

        public delegate bool MouseDragClickDelegate (IViewport viewport, Point currentLoc, Point newLoc);
    }
}
