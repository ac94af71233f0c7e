/*
 * Carries the point at which a context menu was requested; the point can be changed after
 * construction.
 */
using System;
using System.Windows;

namespace Daldarix.LorbeTra.ProjectDrawing.Controls
{
    public class ContextMenuEventArgs : EventArgs
    {
        public Point Location { get; set; }
        public ContextMenuEventArgs(Point location)
        {
            Location = location;
        }
    }
}
