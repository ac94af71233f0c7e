/*
 * Resolves two locations at construction: the folder to load plugins from, and the full path of
 * the platform visualize add-in DLL when it is installed. PluginPath is always set.
 * PlatformConnectorPluginPath stays null whenever the registry lookup finds nothing usable or
 * throws.
 */
using System;
using System.IO;
using System.Reflection;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Plugins;
using Microsoft.Win32;

namespace Daldarix.Common.AppFramework.Environment
{
    /// <summary>
    /// hyper plugins in a plugins subfolder (that can be accessed programmatically within a release or install package)
    /// </summary>
    [Serializable]
    public class HyperPluginPathProvider : IPluginPathProvider
    {
        #region Constructor

        public HyperPluginPathProvider()
        {
            var currentPath = System.Windows.Forms.Application.StartupPath;
            if (currentPath.ToLower().Contains("jetbrains")) // case when we are debugging in visual studio / re-sharper, startup path does not end up being bin folder 
            {
                currentPath = AppDomain.CurrentDomain.BaseDirectory;
            }
            PluginPath = Path.Combine(currentPath, "Plugins");

            // The fallback order is the startup folder's Plugins, then Plugins beside the
            // executing assembly, then the startup folder itself, so PluginPath is set even when
            // no Plugins folder exists.
            if (!Directory.Exists(PluginPath))
            {
                var executingAssemblyPath = Assembly.GetExecutingAssembly().Location;
                var fallback = Path.Combine(Path.GetDirectoryName(executingAssemblyPath) ?? string.Empty, "Plugins");
                PluginPath = Directory.Exists(fallback) ? fallback : currentPath;
            }

            try
            {
                // A non-numeric release year throws here and is caught below, which leaves the
                // connector path unset.
                var yearAsShort = short.Parse(ProductVersionUtil.SolidworksReleaseYear);
                // Walks down one year at a time from the release year until a key exists. For
                // example, with year 2023 and only a 2021 key, it tries 2023, then 2022, then
                // reads 2021. Once 2020 has been tried and is missing, the loop ends.
                while (true)
                {
                    var subKeyPath = $@"Software\Tellenix Systemes\SYLERIXConnectors\{yearAsShort}";
                    using (var subKey = Registry.LocalMachine.OpenSubKey(subKeyPath))
                    {
                        if (subKey == null)
                        {
                            yearAsShort--;
                            if (yearAsShort < 2020) // loop only while we have a possibility to find one we know
                            {
                                break;
                            }
                            continue;
                        }
                        // Only the first key found is used: a missing Visualize value or a missing
                        // DLL ends the search without trying older years.
                        var visualizeRegistryValue = subKey.GetValue("Visualize");
                        if (visualizeRegistryValue == null) break;
                        var fullPath = visualizeRegistryValue.ToString();
                        fullPath = Path.Combine(fullPath, PlatformAddinFilename);
                        if (!File.Exists(fullPath)) break;
                        PlatformConnectorPluginPath = fullPath;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, and construction still succeeds with PluginPath
                // already set.
                Log.Error(ex.Message);
            }    
        }

        #endregion Constructor
        public string PluginPath { get; }

        public string PlatformConnectorPluginPath { get; }

        private const string PlatformAddinFilename = "PlatformVisualizeAddin.dll";
    }
}
