namespace Daldarix.Common.Base.Process
{
    /// <summary>
    /// Stands in for ProcessLauncher where no process may be started: launching and killing do nothing,
    /// and there is no current process.
    /// </summary>
    public class MockProcessLauncher : IProcessLauncher
    {
        #region Properties

        public System.Diagnostics.Process CurrentProcess
        {
            get { return null; }
        }

        public int CurrentProcessExitCode
        {
            get { return 0; }
        }

        #endregion


        #region Methods

        public int LaunchProcess(string applicationName, string arguments)
        {
            return LaunchProcess(applicationName, arguments, false);
        }

        /// <summary>
        /// Starts nothing and returns 0 as the process id.
        /// </summary>
        public int LaunchProcess(string applicationName, string arguments, bool createNoWindow)
        {
            return 0;
        }

        public void KillAndDisposeProcess()
        {
        }

        #endregion
    }
}
