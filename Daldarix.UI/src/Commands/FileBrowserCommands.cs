/*
 * Declares the file browser's shared routed refresh command, with localized text, the name Refresh
 * and FileBrowserCommands as owner.
 */
using System.Windows.Input;
using System.Reflection;
using Daldarix.LocalizationResources.UICommandResources;

namespace Daldarix.UI.Commands
{
    [Obfuscation(Exclude = true)]
    public class FileBrowserCommands
    {
        public static readonly RoutedCommand Refresh =
                new RoutedUICommand(UICommandResource.FileBrowserCommands_Refresh_Command, "Refresh", typeof(FileBrowserCommands));
    }
}
