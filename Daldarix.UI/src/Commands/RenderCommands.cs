using System.Reflection;
using System.Windows.Input;
using Daldarix.LocalizationResources.UICommandResources;

namespace Daldarix.UI.Commands
{
    /// <summary>
    /// Renderer related commands
    /// </summary>
    [Obfuscation(Exclude = true)]
    public static class RenderCommands
    {
        #region Public Fields

        /// <summary>
        /// Shows the renderer options
        /// </summary>
        public static readonly RoutedCommand ShowRenderOptions =
            new RoutedUICommand(UICommandResource.RenderCommands_Show_Render_Options_Command, "ShowRenderOptions", typeof (RenderCommands));

        /// <summary>
        /// Starts the render
        /// </summary>
        public static readonly RoutedCommand Start =
            new RoutedUICommand(UICommandResource.RenderCommands_Start_Render_Command, "Start", typeof (RenderCommands));

        /// <summary>
        /// Renderer pause/play
        /// </summary>
        public static readonly RoutedCommand TogglePause = new RoutedUICommand(UICommandResource.RenderCommands_Pause_Render_Command, "TogglePause",
            typeof (RenderCommands), new InputGestureCollection {new KeyGesture(Key.P, ModifierKeys.Control | ModifierKeys.Shift)});

        /// <summary>
        /// Saves the render
        /// </summary>
        public static readonly RoutedCommand Save =
            new RoutedUICommand(UICommandResource.RenderCommands_Save_Render_Command, "Save", typeof (RenderCommands));

        /// <summary>
        /// Cancels the render
        /// </summary>
        public static readonly RoutedCommand Cancel =
            new RoutedUICommand(UICommandResource.RenderCommands_Cancel_Render_Command, "Cancel", typeof (RenderCommands));

        #endregion
    }
}
