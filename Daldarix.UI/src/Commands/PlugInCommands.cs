using System.Reflection;
using Daldarix.LocalizationResources.UICommandResources;
using System.Windows.Input;

namespace Daldarix.UI.Commands
{
    /// <summary>
    /// Plug-in related commands
    /// </summary>
    [Obfuscation(Exclude = true)]
    public static class PlugInCommands
    {

        /// <summary>
        /// Command for loading a plug-in.
        /// </summary>
        public static readonly RoutedCommand LoadPlugin =
            new RoutedUICommand(UICommandResource.PlugInCommands_Load_Plugin_Command, "LoadPlugin", typeof (PlugInCommands));
    }
}
