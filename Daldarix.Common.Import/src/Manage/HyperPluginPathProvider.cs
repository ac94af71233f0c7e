using System;
using System.IO;
using System.Windows.Forms;
using Daldarix.Common.Interfaces.Plugins;

namespace Daldarix.Common.Import.Manage;

[Serializable]
public class HyperPluginPathProvider : IPluginPathProvider
{
    private readonly string pluginPath;

    public string PluginPath => pluginPath;

    public HyperPluginPathProvider()
    {
        // get the path
        var path = Application.StartupPath;

        // is this running in a jetbrains container?
        if (path.ToLower().Contains("jetbrains"))
        {
            // Under a test host the startup path is the host's own folder, so the base directory
            // of the current app domain is used to find the plugins beside the tested assemblies.
            path = AppDomain.CurrentDomain.BaseDirectory;
        }

        // see if the plugins folder exists
        if (Directory.Exists(Path.Combine(path, "Plugins")))
        {
            pluginPath = Path.Combine(path, "Plugins");

            // Returning here keeps the program-folder fallback below from overwriting the Plugins
            // path.
            return;
        }

        // fall back to a sensible default
        pluginPath = path;
    }
}
