/*
 * Extends IMouseActor with a drag sequence: test and then start at a point, receive motion as old
 * and new points, and stop. It also reports whether dragging starts immediately.
 */
#region

using System.Windows;
using Daldarix.Common.Interfaces.Drawing;
// ReSharper restore RedundantUsingDirective

#endregion

namespace Daldarix.LorbeTra.Manipulate.Interfaces
{
    public interface IMouseDragActor : IMouseActor
    {
        bool TestWouldStartDragging(IViewport viewport, Point currentLoc);
        bool StartDragging(IViewport viewport, Point currentLoc);
        bool MouseMotion(IViewport viewport, Point currentLoc, Point newLoc);
        void StopDragging();
        bool ShouldStartDraggingImmediately();
    }
}
