using Daldarix.Common.Base.Diagnostics;
using Boost.Common.Security;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Boost.Common.Process
{
    /// <summary>
    ///     Class to handle all the operations related to Rendering Nodes
    /// </summary>
    public static class Nodes
    {
        /// <summary>
        /// Throws when no key generator has been assigned.
        /// </summary>
        private static string GetLicensingString()
        {
            return ExternalLicensing.FormLicenseArgument();
        }

        /// <summary>
        ///     Launches a RemoteNodeServer at the designated port
        /// </summary>
        /// <param name="address">Redirect Destination Address</param>
        /// <param name="localPort">Port to host the Remote Node on</param>
        /// <param name="remotePort">Redirect Destination Port</param>
        public static void LaunchRemoteNode(string address, int localPort, int remotePort)
        {
            // The address is the only quoted value because it is the only free-form string; the
            // ports are integers and the logging path is wrapped in plain quotes.
            var nodeProcess = CreateProcess($"-l {localPort} -h {QuoteArgument(address)} -p {remotePort} --license {GetLicensingString()} --logging_config_path \"{GetLoggingConfigPath()}\"");
            // The process is started on a background task so the caller returns at once; start
            // failures surface there, not here.
            Task.Run(() => HandleOutput(nodeProcess));
        }

        /// <summary>
        ///     Launches a RemoteNodeServer at the designated port
        /// </summary>
        /// <param name="port">Port to host the Remote Node on</param>
        /// <param name="enabled">Whether or not to redirect with the remote node server</param>
        public static void LaunchBridgeNode(int port, bool enabled)
        {
            var nodeProcess = CreateProcess($"-l {port} -w {(enabled ? "1" : "0")} --license {GetLicensingString()} --logging_config_path \"{GetLoggingConfigPath()}\"");
            Task.Run(() => HandleOutput(nodeProcess));
        }

        private static string QuoteArgument(string value)
        {
            // Backslashes that come right before a double quote are doubled and the quote is
            // escaped, so the Windows argument parser reads the address as one literal value.
            var escaped = Regex.Replace(value ?? "", "(\\\\*)\"", "$1$1\\\"");
            // Trailing backslashes are doubled so the closing quote added below is not read as
            // escaped.
            escaped = Regex.Replace(escaped, "(\\\\+)$", "$1$1");
            return $"\"{escaped}\"";
        }

        private static System.Diagnostics.Process CreateProcess(string arguments)
        {
            var renderNode = new System.Diagnostics.Process
            {
                StartInfo =
                {
                    FileName = "remote_node.exe",
                    Arguments = arguments,
                    UseShellExecute = false,
                    WorkingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    CreateNoWindow = true,
                    RedirectStandardOutput = true
                }
            };
            renderNode.OutputDataReceived += (sender, e) =>
            {
                // Empty lines and the null sent at end of stream are dropped.
                if (!String.IsNullOrEmpty(e.Data))
                {
                    Log.Debug(e.Data);
                }
            };
            // Standard error is redirected separately so its lines go to the error log while
            // standard output goes to the debug log.
            renderNode.StartInfo.RedirectStandardError = true;
            renderNode.ErrorDataReceived += (sender, e) =>
            {
                if (!String.IsNullOrEmpty(e.Data))
                {
                    Log.Error(e.Data);
                }
            };
            return renderNode;
        }
        
        private static void HandleOutput(System.Diagnostics.Process process)
        {
            // Both output handlers are attached before Start, and the read loops must begin after
            // Start, otherwise BeginOutputReadLine throws.
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // The task stays blocked until the node exits, then releases the process handle.
            process.WaitForExit();
            process.Close();
        }
        
        /// <summary>
        ///     Searches for running Remote Render Nodes, and closes them
        /// </summary>
        public static void CloseNodes()
        {
            var runningProcesses = System.Diagnostics.Process.GetProcessesByName("remote_node");
            foreach (var process in runningProcesses)
            {
                // Only processes whose file description matches are killed, so an unrelated
                // executable with the same name is left running; a process this account cannot
                // inspect, or one that has already exited, is skipped.
                try
                {
                    if (process.MainModule.FileVersionInfo.FileDescription == "remote_node Application")
                    {
                        process.Kill();
                    }
                }
                catch (System.ComponentModel.Win32Exception)
                {
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        private static string GetLoggingConfigPath()
        {
            return LogUtils.GetLogConfigPathForStellar(@"BoostLog.conf", "Boost.log");
        }
    }
}
