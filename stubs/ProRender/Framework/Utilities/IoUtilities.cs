// Stand-in for the ProRender framework's path helpers (LANLETRA.ProRender.Framework.Utilities.IoUtilities): paths beside the running assemblies.
using System.IO;
using System.Reflection;

namespace LANLETRA.ProRender.Framework.Utilities
{
    public static class IoUtilities
    {
        public static string GetExecutingDirectory() => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        public static string GetLocalPath(string relativePath) => Path.Combine(GetExecutingDirectory(), relativePath);
    }
}
