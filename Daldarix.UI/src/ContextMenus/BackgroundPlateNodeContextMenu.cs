/*
 * Fills the backplate node's menu with reload, visibility and save commands, in the same layout as
 * the environment node's menu.
 */
using Daldarix.UI.Commands;

namespace Daldarix.UI.ContextMenus
{
    /// <summary>
    /// The context menu of a backplate node.
    /// </summary>
    public class BackgroundPlateNodeContextMenu : CommandContextMenu
    {
        public BackgroundPlateNodeContextMenu()
        {
            AddCommand(BackplateCommands.ReloadBackplateFromDisk);
            AddCommand(BackplateCommands.ToggleVisible);
            AddCommand(BackplateCommands.SaveSelected);
            // Called last so its separator sets the backplate commands apart from cut, copy,
            // paste, duplicate and delete.
            AddEditCommands();
        }
    }
}
