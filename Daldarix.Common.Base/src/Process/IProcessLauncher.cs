using System.Diagnostics;


namespace Daldarix.Common.Base.Process
{
    /// <summary>
    /// Contract for launching a process and keeping track of its run status and exit code.
    /// </summary>
    public interface IProcessLauncher
    {
        #region Properties

        /// <summary>
        /// The process most recently started by this launcher.
        /// </summary>
        System.Diagnostics.Process CurrentProcess { get; }

        /// <summary>
        /// Exit code of the current process once it has ended.
        /// </summary>
        int CurrentProcessExitCode { get; }

        #endregion


        #region Methods

        /// <summary>
        /// Starts the application with the given arguments and returns an integer result.
        /// </summary>
        int LaunchProcess(string applicationName, string arguments);

        /// <summary>
        /// Same as above, with control over whether a console window is created.
        /// </summary>
        int LaunchProcess(string applicationName, string arguments, bool createNoWindow);

        /// <summary>
        /// Ends the current process and releases its resources.
        /// </summary>
        void KillAndDisposeProcess();

        #endregion
    }
}
