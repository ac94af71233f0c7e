using System;
using System.Windows;

namespace Daldarix.Presentation.BasicControls
{
    /// <summary>
    /// Drag-and-drop rules shared by the controls.
    /// </summary>
    public class DragDropController
    {
        /// <summary>
        /// True once the mouse has moved from the press point at least the system's minimum drag
        /// distance on either axis.
        /// </summary>
        public static bool IsMovementBigEnoughToDrag(Point start, Point current)
        {
            return Math.Abs(current.X - start.X) >= SystemParameters.MinimumHorizontalDragDistance
                || Math.Abs(current.Y - start.Y) >= SystemParameters.MinimumVerticalDragDistance;
        }
    }
}
