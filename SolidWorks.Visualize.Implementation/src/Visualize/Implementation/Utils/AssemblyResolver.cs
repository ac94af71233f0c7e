/*
 * Installs a handler that resolves assemblies the runtime can't find by searching a given
 * directory. A request is first matched by full name against assemblies already loaded in the
 * domain. Otherwise the directory's .dll and .exe files are checked by simple name, and the first
 * match is loaded from its path. Each call to Hook adds another handler.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SolidWorks.Visualize.Implementation.Utils
{
    internal static class AssemblyResolver
    {
        internal static void Hook(string vizDir)
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == args.Name);
                if (assembly != null)
                {
                    return assembly;
                }
                var assName = new AssemblyName(args.Name);
                var searchDir = vizDir;
                // XML serializer assemblies are not searched; returning null lets resolution fail
                // for them.
                if (assName.Name.EndsWith(".xmlserializers", StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                if (assName.Name.EndsWith(".resources", StringComparison.OrdinalIgnoreCase))
                {
                    // Satellite resource assemblies are looked for in a culture subfolder, such as
                    // vizDir\de-DE for a de-DE resource request.
                    searchDir = Path.Combine(searchDir, assName.CultureInfo.TextInfo.CultureName);
                }
                if (!Directory.Exists(searchDir))
                {
                    return null;
                }
                // Names compare case-insensitively. Files whose assembly name can't be read are
                // skipped, and .dll files are tried before .exe files.
                var candidate = new[] { "*.dll", "*.exe" }
                    .SelectMany(g => Directory.EnumerateFiles(searchDir, g))
                    .FirstOrDefault(f =>
                    {
                        try
                        {
                            return assName.Name.Equals(
                                AssemblyName.GetAssemblyName(f).Name,
                                StringComparison.OrdinalIgnoreCase);
                        }
                        catch (BadImageFormatException)
                        {
                            // Not a .NET assembly, proceed to next candidate.
                            return false;
                        }
                        catch (Exception)
                        {
                            // Can't get assembly name, proceed to next candidate.
                            return false;
                        }
                    });
                return candidate != null ? Assembly.LoadFrom(candidate) : null;
            };
        }
    }
}
