using System.Windows.Input;
using Daldarix.UI.Commands;

namespace Daldarix.UI.ContextMenus
{
    /// <summary>
    /// The context menu of the scene palette's background, where no environment was picked.
    /// </summary>
    public class EnvironmentPaletteContextMenu : CommandContextMenu
    {
        public EnvironmentPaletteContextMenu()
        {
            AddCommand(EnvironmentCommands.New);
            AddCommand(EnvironmentCommands.NewSky);
            AddCommand(EnvironmentCommands.NewHdrLightStudio);
            AddCommand(EnvironmentCommands.Load);
            AddCommand(BackplateCommands.Load);
            AddCommand(ApplicationCommands.Paste);
        }
    }
}
