/*
 * Fills the environment node's menu with its reload, visibility and save commands, shown in the
 * order added.
 */
using Daldarix.UI.Commands;

namespace Daldarix.UI.ContextMenus
{
    /// <summary>
    /// The context menu of an environment node.
    /// </summary>
    public class BackgroundNodeContextMenu : CommandContextMenu
    {
        public BackgroundNodeContextMenu()
        {
            AddCommand(EnvironmentCommands.ReloadEnvironmentFromDisk);
            AddCommand(EnvironmentCommands.ToggleVisible);
            AddCommand(EnvironmentCommands.SaveSelected);
            // Called last so its separator sets the commands above apart from the shared edit
            // commands.
            AddEditCommands();
        }
    }
}
