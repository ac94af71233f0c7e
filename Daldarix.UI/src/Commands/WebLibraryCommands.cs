/*
 * Holds routed commands for downloading web library files, with localized display text and no
 * gestures.
 */
using System.Windows.Input;
using System.Reflection;
using Daldarix.LocalizationResources.UICommandResources;

namespace Daldarix.UI.Commands
{
    [Obfuscation(Exclude = true)]
    public class WebLibraryCommands
    {
        /// <summary>
        /// The public empty constructor lets the type be instantiated, though every command is
        /// static and instances hold no state.
        /// </summary>
        public WebLibraryCommands()
        {
        }
        public static readonly RoutedCommand DownloadWebFiles =
                new RoutedUICommand(UICommandResource.WebLibraryCommands_Download_Web_Files_Command, "DownloadWebFiles", typeof(WebLibraryCommands));

        /// <summary>
        /// The Name "DownloadMaterialWebFiles" differs from the field name.
        /// </summary>
        public static readonly RoutedCommand DownloadEasyModeMaterialWebFiles =
                new RoutedUICommand(UICommandResource.WebLibraryCommands_Download_Appearance_Web_File_Command, "DownloadMaterialWebFiles", typeof(WebLibraryCommands));

        public static readonly RoutedCommand DownloadEasyModeEnvironmentWebFiles =
                new RoutedUICommand(UICommandResource.WebLibraryCommands_Download_Environment_Web_File_Command, "DownloadEnvironmentWebFiles", typeof(WebLibraryCommands));
    }
}
