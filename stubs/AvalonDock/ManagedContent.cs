// Stand-in for AvalonDock 1.x (not served): the base of a document or dockable content; here a tab item that can be closed out of its pane.
using System.ComponentModel;
using System.Windows.Controls;

namespace AvalonDock
{
    public abstract class ManagedContent : TabItem
    {
        /// <summary>
        /// Raised before the content closes; a handler may cancel it.
        /// </summary>
        public event CancelEventHandler Closing;

        public bool IsCloseable { get; set; } = true;

        /// <summary>
        /// Asks the Closing handlers and, unless one cancels, takes the content out of its pane.
        /// Returns whether it closed.
        /// </summary>
        public bool Close()
        {
            var args = new CancelEventArgs();
            Closing?.Invoke(this, args);
            if (args.Cancel)
            {
                return false;
            }

            if (Parent is ItemsControl pane)
            {
                pane.Items.Remove(this);
            }

            return true;
        }
    }
}
