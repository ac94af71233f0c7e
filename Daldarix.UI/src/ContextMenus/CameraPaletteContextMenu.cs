using System.Windows.Input;
using Daldarix.UI.Commands;

namespace Daldarix.UI.ContextMenus
{
    /// <summary>
    /// The context menu of the camera palette's background, where no camera was picked.
    /// </summary>
    public class CameraPaletteContextMenu : CommandContextMenu
    {
        public CameraPaletteContextMenu()
        {
            AddCommand(CameraCommands.NewCamera);
            AddCommand(CameraCommands.Load);
            AddCommand(ApplicationCommands.Paste);
        }
    }
}
