/*
 * Defines three static routed UI commands for saving the current image, saving and viewing it, and
 * saving and stopping the renderer. Each one pairs localized display text with a fixed command
 * name, with OfflineCommands as its owner type.
 */
using System.Reflection;
using System.Windows.Input;
using Daldarix.LocalizationResources.UICommandResources;

namespace Daldarix.Rendering.OfflineRenderer.UI.UI
{
    [Obfuscation(Exclude = true)]
    public class OfflineCommands
    {
        /// <summary>
        /// Instances hold no state; the commands are static and shared process-wide.
        /// </summary>
        public OfflineCommands() { }


        public static readonly RoutedCommand SaveImage = new RoutedUICommand(UICommandResource.OfflineCommands_Save_Current_Image_Command, "SaveCurrentImage", typeof(OfflineCommands));

        public static readonly RoutedCommand SaveAndViewImage = new RoutedUICommand(UICommandResource.OfflineCommands_Save_and_View_Image_Command, "SaveAndViewImage", typeof(OfflineCommands));

        public static readonly RoutedCommand SaveAndStopImage = new RoutedUICommand(UICommandResource.OfflineCommands_Save_and_Stop_Renderer_Command, "SaveAndStopRenderer", typeof(OfflineCommands));
    }
}
