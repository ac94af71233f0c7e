using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Daldarix.SYLERIXPlugin.VizUtils
{
    /*
    This file dynamically resolves libraries that are not included in the environment's PATH,
    and are not in your add-in's directory. Assemblies that cannot be found otherwise are
    looked up in the given directory, and satellite resource assemblies in its culture subdirectory.
    */
    internal static class VizAssemblyResolver
    {
        /// <summary>
        /// Each call adds another handler and none is ever removed, so this should run once for
        /// each AppDomain.
        /// </summary>
        internal static void Hook(string vizDir)
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                // Get an already loaded assembly
                Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == args.Name);
                // The raised event asks for a full display name, and any assembly already loaded
                // under that exact name is reused.
                if (assembly != null) return assembly;
                AssemblyName assName = new AssemblyName(args.Name);

                string searchDir = vizDir;

                // Don't look for XML Serializers these don't exist.
                if (assName.Name.EndsWith(".xmlserializers", StringComparison.OrdinalIgnoreCase))
                    return null;

                // Some DLLs follow the microsoft .NET convention of including a separate directory per satellite resource.
                if (assName.Name.EndsWith(".resources", StringComparison.OrdinalIgnoreCase))
                    searchDir = Path.Combine(searchDir, assName.CultureInfo.TextInfo.CultureName);

                // Don't perform a search if there is nowhere to search.
                if (!Directory.Exists(searchDir))
                    return null;

                // Search in the directory for a DLL or EXE whose assembly name matches.
                string dllPath = new[] { "*.dll", "*.exe" }
                .SelectMany(g => Directory.EnumerateFiles(searchDir, g))
                .FirstOrDefault(f =>
                {
                    // Names are compared by simple name only, so version, culture and key are
                    // ignored.
                    try { return assName.Name.Equals(AssemblyName.GetAssemblyName(f).Name, StringComparison.OrdinalIgnoreCase); }
                    catch (BadImageFormatException) { return false; } // Raised on native DLLs, we ignore these.
                    catch (Exception) { return false; }
                });

                // Returning null lets any other handler, or the usual load failure, take over.
                return dllPath != null ? Assembly.LoadFrom(dllPath) : null;
            };
        }
    }
}
