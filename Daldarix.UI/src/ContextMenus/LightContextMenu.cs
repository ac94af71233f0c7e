using Daldarix.UI.Commands;

namespace Daldarix.UI.ContextMenus
{
    /// <summary>
    /// The context menu of a light node.
    /// </summary>
    public class LightContextMenu : CommandContextMenu
    {
        public LightContextMenu()
        {
            AddCommand(LightCommands.PositionLightMatchCamera);
            AddCommand(LightCommands.PositionLightFromPick);
            AddCommand(LightCommands.LoadIesProfile);
            AddEditCommands();
        }
    }
}
