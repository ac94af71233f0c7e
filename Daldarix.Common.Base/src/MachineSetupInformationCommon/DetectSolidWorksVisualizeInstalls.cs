using Microsoft.Win32;

namespace MachineSetupInformationCommon
{
    /// <summary>
    /// Finds where a release of the desktop application is installed: the folder its installer records under
    /// HKLM\SOFTWARE\Daldarix\&lt;release&gt; (value InstallationFolder), as the queue's installer does under
    /// HKLM\SOFTWARE\Daldarix\Queue.
    /// </summary>
    public class DetectSolidWorksVisualizeInstalls
    {
        /// <summary>
        /// The install folder of the given release (e.g. "2020"), or an empty string when that release is not installed.
        /// </summary>
        public string GetVersionSpecificInstallDir(string version)
        {
            using (var installKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Daldarix\" + version))
            {
                return installKey?.GetValue("InstallationFolder") as string ?? string.Empty;
            }
        }
    }
}
