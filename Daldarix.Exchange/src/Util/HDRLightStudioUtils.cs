/*
 * Detects once per process, at type initialization, whether version 4 or 5 is installed: each
 * check needs its HDRLS_HOME environment variable set and a specific DLL present there. Later
 * changes to the environment are not seen. IsInstalled is true if either check succeeds.
 */
using System;
using System.IO;
using static System.Environment;

namespace Daldarix.Exchange.Util
{
    public static class HDRLightStudioUtils
    {
        static HDRLightStudioUtils()
        {
            var hdrlsv4HomePath = GetEnvironmentVariable("HDRLS_HOME_V4");

            Hdrlsv4Installed = (hdrlsv4HomePath != null) &&
                                    File.Exists(Path.Combine(hdrlsv4HomePath, "HDRLightStudioLive.dll"));

            var hdrlsv5HomePath = GetEnvironmentVariable("HDRLS_HOME_V5");

            Hdrlsv5Installed = (hdrlsv5HomePath != null) &&
                               File.Exists(Path.Combine(hdrlsv5HomePath, "HDRLightStudio5Connection.dll"));
        }

        public static bool Hdrlsv4Installed { get; }

        public static bool Hdrlsv5Installed { get; }

        public static bool IsInstalled => Hdrlsv4Installed || Hdrlsv5Installed;
    }
}
