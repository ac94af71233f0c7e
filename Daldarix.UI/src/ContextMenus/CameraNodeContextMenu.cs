using Daldarix.UI.Commands;

namespace Daldarix.UI.ContextMenus
{
    /// <summary>
    /// The context menu of a camera node.
    /// </summary>
    public class CameraNodeContextMenu : CommandContextMenu
    {
        public CameraNodeContextMenu()
        {
            AddCommand(CameraCommands.Reset);
            AddCommand(CameraCommands.LockUnlock);
            AddCommand(CameraCommands.SaveSelected);
            AddEditCommands();
        }
    }
}
