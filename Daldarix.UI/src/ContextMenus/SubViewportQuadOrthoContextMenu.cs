using Daldarix.UI.Commands;

namespace Daldarix.UI.ContextMenus
{
    /// <summary>
    /// The context menu of one view of a quad viewport.
    /// </summary>
    public class SubViewportQuadOrthoContextMenu : CommandContextMenu
    {
        public SubViewportQuadOrthoContextMenu()
        {
            AddCommand(ViewportCommands.CopySubViewportCurrents);
            AddCommand(ViewportCommands.PasteSubViewportCurrents);
            AddCommand(ViewportCommands.PasteSubViewportCurrentsToAll);
        }
    }
}
