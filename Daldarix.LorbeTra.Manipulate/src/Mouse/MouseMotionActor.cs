/*
 * Base for drag actors that work on motion deltas. It always agrees to start a drag and turns each
 * pair of cursor positions into a vector for the abstract MouseMotion. Each drag is bracketed by
 * the subclass's start and stop hooks and by the viewport's drag notifications.
 */
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.LorbeTra.Manipulate.Mouse
{
    public abstract class MouseMotionActor : IMouseDragActor
    {
        private IViewport dragViewport;

        public bool TestWouldStartDragging(IViewport viewport, Point loc)
        {
            return true;
        }

        public virtual bool ShouldStartDraggingImmediately() { return false; }
        /// <summary>
        /// If the subclass hook refuses, the viewport is neither recorded nor notified, and the
        /// refusal reaches the caller.
        /// </summary>
        public bool StartDragging(IViewport viewport, Point loc)
        {
            var started = InternalStartDragging();
            if (!started) return false;
            dragViewport = viewport;
            dragViewport.StartDragging();
            return true;
        }

        public bool MouseMotion(IViewport viewport, Point currentLoc, Point newLoc)
        {
            // Example: a move from (100, 100) to (103, 98) gives the vector (3, -2).
            var mouseMotion = newLoc - currentLoc;
            return MouseMotion(viewport, mouseMotion);
        }

        public void StopDragging()
        {
            InternalStopDragging();
            if (dragViewport != null) dragViewport.StopDragging();
        }

        public abstract bool MouseMotion(IViewport viewPort, Vector mouseMotion);
        protected abstract bool InternalStartDragging();
        protected abstract void InternalStopDragging();

        public virtual Cursor GetCursorForDraggingActor()
        {
            return Cursors.Arrow;
        }
    }
}
