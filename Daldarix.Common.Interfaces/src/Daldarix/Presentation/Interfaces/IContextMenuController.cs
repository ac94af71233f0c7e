using System.Windows;

namespace Daldarix.Presentation.Interfaces
{

    /// <summary>
    /// Interface controller for context menus.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IContextMenuController
    {
        /// <summary>
        /// Shows the context menu.
        /// </summary>
        /// <param name="location">The mouse location, from the event args when the mouse was right-clicked to cause the request.</param>
        void ShowContextMenu(Point location);
    }
}
