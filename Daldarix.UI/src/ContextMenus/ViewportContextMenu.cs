/*
 * Builds the viewport's background menu: raytracer, pause and HUD toggles, the camera fit and
 * reset, loading environment and backplate, and paste.
 */
using System.Windows.Input;
using Daldarix.UI.Commands;

namespace Daldarix.UI.ContextMenus
{
    /// <summary>
    /// The context menu of the viewport, where no node was picked.
    /// </summary>
    public class ViewportContextMenu : CommandContextMenu
    {
        public ViewportContextMenu()
        {
            AddCommand(ViewportCommands.ToggleRaytracer);
            AddCommand(ViewportCommands.ToggleRenderingPaused);
            AddCommand(ViewportCommands.ToggleShowHUD);
            AddCommand(CameraCommands.ZoomToFit);
            AddCommand(CameraCommands.Reset);
            AddCommand(EnvironmentCommands.Load);
            AddCommand(BackplateCommands.Load);
            AddCommand(ApplicationCommands.Paste);
        }
    }
}
