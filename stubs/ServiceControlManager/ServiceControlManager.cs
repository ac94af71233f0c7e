// Stand-in for the Windows service control manager, which this machine lacks: a service is the program registered under its name, run as a process of its own; its registration and process are kept in a small file in the temporary folder, where every program of the user sees them.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace WindowsServices
{
    /// <summary>
    /// Registers, starts, stops and reports services. A service runs while the process started for
    /// it lives.
    /// </summary>
    public static class ServiceControlManager
    {
        /// <summary>
        /// How long a started program is watched before it counts as running: the real manager
        /// waits until the service reports its start done, which a plain program does not report.
        /// </summary>
        private static readonly TimeSpan StartUpTime = TimeSpan.FromSeconds(5);

        private static readonly TimeSpan StopTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Registers the program at exePath as the service, as an installer does.
        /// </summary>
        public static void Register(string serviceName, string exePath)
        {
            string[] entry = Read(serviceName);
            if (entry.Length == 0)
            {
                entry = new string[1];
            }
            entry[0] = exePath;
            File.WriteAllLines(StateFile(serviceName), entry);
        }

        public static bool IsRunning(string serviceName)
        {
            return IsAlive(Read(serviceName));
        }

        /// <summary>
        /// Runs the registered program (under Mono through mono) and waits until it has come
        /// through its start-up; true when it runs. False for a service that is not registered.
        /// </summary>
        public static bool Start(string serviceName)
        {
            string[] entry = Read(serviceName);
            if (entry.Length == 0)
            {
                return false;
            }
            if (IsAlive(entry))
            {
                return true;
            }

            string exePath = entry[0];
            var startInfo = Type.GetType("Mono.Runtime") != null ? new ProcessStartInfo("mono", "\"" + exePath + "\"") : new ProcessStartInfo(exePath);
            startInfo.UseShellExecute = false;
            startInfo.WorkingDirectory = Path.GetDirectoryName(exePath);
            using (Process process = Process.Start(startInfo))
            {
                File.WriteAllLines(StateFile(serviceName), new[] { exePath, process.Id.ToString(), process.StartTime.ToUniversalTime().Ticks.ToString() });
                return !process.WaitForExit((int)StartUpTime.TotalMilliseconds);
            }
        }

        /// <summary>
        /// Ends the service's process and waits until it has ended; true when the service is stopped.
        /// </summary>
        public static bool Stop(string serviceName)
        {
            string[] entry = Read(serviceName);
            using (Process process = ServiceProcess(entry))
            {
                if (process == null)
                {
                    return true;
                }
                process.Kill();
            }

            DateTime end = DateTime.UtcNow + StopTimeout;
            while (IsAlive(entry) && DateTime.UtcNow < end)
            {
                Thread.Sleep(100);
            }
            if (IsAlive(entry))
            {
                return false;
            }
            File.WriteAllLines(StateFile(serviceName), new[] { entry[0] });
            return true;
        }

        private static bool IsAlive(string[] entry)
        {
            using (Process process = ServiceProcess(entry))
            {
                return process != null;
            }
        }

        /// <summary>
        /// The process started for the service while it lives: the one of the recorded id that
        /// started at the recorded time (an id is given again to later processes). Null otherwise.
        /// </summary>
        private static Process ServiceProcess(string[] entry)
        {
            if (entry.Length < 3)
            {
                return null;
            }
            try
            {
                Process process = Process.GetProcessById(int.Parse(entry[1]));
                if (!process.HasExited && Math.Abs((process.StartTime.ToUniversalTime() - new DateTime(long.Parse(entry[2]), DateTimeKind.Utc)).TotalSeconds) < 1)
                {
                    return process;
                }
                process.Dispose();
            }
            catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException)
            {
            }
            return null;
        }

        private static string[] Read(string serviceName)
        {
            string stateFile = StateFile(serviceName);
            return File.Exists(stateFile) ? File.ReadAllLines(stateFile) : new string[0];
        }

        private static string StateFile(string serviceName)
        {
            return Path.Combine(Path.GetTempPath(), serviceName + ".service");
        }
    }
}
