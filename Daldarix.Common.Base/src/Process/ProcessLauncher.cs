using System.Diagnostics;
using System.IO;

namespace Daldarix.Common.Base.Process
{
    /// <summary>
    /// Launches a process and keeps it as the current process until it is killed and disposed.
    /// </summary>
    public class ProcessLauncher : IProcessLauncher
    {
        #region Properties

        public System.Diagnostics.Process CurrentProcess { get; private set; }

        /// <summary>
        /// 0 while no process has ended.
        /// </summary>
        public int CurrentProcessExitCode
        {
            get { return CurrentProcess != null && CurrentProcess.HasExited ? CurrentProcess.ExitCode : 0; }
        }

        #endregion


        #region Methods

        public int LaunchProcess(string applicationName, string arguments)
        {
            return LaunchProcess(applicationName, arguments, false);
        }

        /// <summary>
        /// Starts the application in its own folder and returns the id of the new process.
        /// </summary>
        public int LaunchProcess(string applicationName, string arguments, bool createNoWindow)
        {
            var startInfo = new ProcessStartInfo(applicationName, arguments ?? string.Empty)
            {
                UseShellExecute = false,
                CreateNoWindow = createNoWindow,
                WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(applicationName))
            };
            CurrentProcess = System.Diagnostics.Process.Start(startInfo);
            return CurrentProcess.Id;
        }

        public void KillAndDisposeProcess()
        {
            if (CurrentProcess == null)
            {
                return;
            }
            if (!CurrentProcess.HasExited)
            {
                CurrentProcess.Kill();
            }
            CurrentProcess.Dispose();
            CurrentProcess = null;
        }

        #endregion
    }
}
