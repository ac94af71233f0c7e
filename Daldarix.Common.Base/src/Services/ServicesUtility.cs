using System;
using System.ServiceProcess;
using Daldarix.Common.Base.Diagnostics;
using WindowsServices;

namespace Daldarix.Common.Base.Services
{
    /// <summary>
    /// State and start of Windows services through the service control manager. A service that is
    /// not installed reports Stopped. Where System.ServiceProcess has no service control manager
    /// (Mono throws NotImplementedException), the services are run by its stand-in.
    /// </summary>
    public static class ServicesUtility
    {
        private static readonly ILog Logger = LogManager.GetLogger();

        /// <summary>
        /// The service name of the queue server.
        /// </summary>
        public const string QUEUE_SERVICE_NAME = "QueueServer";

        private static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(30);

        public static bool IsServiceRunning(string serviceName)
        {
            return GetCurrentServiceState(serviceName) == WindowsServiceState.Running;
        }

        public static WindowsServiceState GetCurrentServiceState(string serviceName)
        {
            try
            {
                using (var controller = new ServiceController(serviceName))
                {
                    return controller.Status == ServiceControllerStatus.Running ? WindowsServiceState.Running : WindowsServiceState.Stopped;
                }
            }
            catch (InvalidOperationException)
            {
                return WindowsServiceState.Stopped;
            }
            catch (Exception ex) when (LacksServiceControlManager(ex))
            {
                return ServiceControlManager.IsRunning(serviceName) ? WindowsServiceState.Running : WindowsServiceState.Stopped;
            }
        }

        /// <summary>
        /// Starts the installed queue service (the program at exePath) with the given arguments and
        /// waits until it runs. A failure is logged; callers read the state afterwards.
        /// </summary>
        public static void StartQueueService(string exePath, string[] args)
        {
            try
            {
                using (var controller = new ServiceController(QUEUE_SERVICE_NAME))
                {
                    controller.Start(args ?? new string[0]);
                    controller.WaitForStatus(ServiceControllerStatus.Running, StartTimeout);
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is System.ServiceProcess.TimeoutException)
            {
                Logger.ErrorFormat("Cannot start the queue service {0} ({1}): {2}", QUEUE_SERVICE_NAME, exePath, ex.Message);
            }
            catch (Exception ex) when (LacksServiceControlManager(ex))
            {
                ServiceControlManager.Register(QUEUE_SERVICE_NAME, exePath);
                if (!ServiceControlManager.Start(QUEUE_SERVICE_NAME))
                {
                    Logger.ErrorFormat("Cannot start the queue service {0} ({1})", QUEUE_SERVICE_NAME, exePath);
                }
            }
        }

        /// <summary>
        /// Stops the service and waits until it has stopped. A failure is logged.
        /// </summary>
        public static void StopService(string serviceName)
        {
            try
            {
                using (var controller = new ServiceController(serviceName))
                {
                    controller.Stop();
                    controller.WaitForStatus(ServiceControllerStatus.Stopped, StartTimeout);
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is System.ServiceProcess.TimeoutException)
            {
                Logger.ErrorFormat("Cannot stop the service {0}: {1}", serviceName, ex.Message);
            }
            catch (Exception ex) when (LacksServiceControlManager(ex))
            {
                if (!ServiceControlManager.Stop(serviceName))
                {
                    Logger.ErrorFormat("Cannot stop the service {0}", serviceName);
                }
            }
        }

        /// <summary>
        /// Starts the queue service at exePath unless it runs already; true when it runs afterwards.
        /// </summary>
        public static bool HandleQueueService(string exePath)
        {
            if (!IsServiceRunning(QUEUE_SERVICE_NAME))
            {
                StartQueueService(exePath, null);
            }
            return IsServiceRunning(QUEUE_SERVICE_NAME);
        }

        /// <summary>
        /// Starts the queue service through the service control program run as administrator (the user is asked).
        /// 0 when it succeeded, -1 when it failed or the user refused.
        /// </summary>
        public static int PromptForAdminToStartQueueService()
        {
            return RunServiceControlAsAdmin("start");
        }

        /// <summary>
        /// Stops the queue service the same way; 0 when it succeeded, -1 otherwise.
        /// </summary>
        public static int PromptForAdminToStopQueueService()
        {
            return RunServiceControlAsAdmin("stop");
        }

        private static int RunServiceControlAsAdmin(string command)
        {
            // Without a service control manager there is no service control program either; the
            // stand-in starts and stops the service then.
            try
            {
                using (var controller = new ServiceController(QUEUE_SERVICE_NAME))
                {
                    controller.Refresh();
                }
            }
            catch (Exception ex) when (LacksServiceControlManager(ex))
            {
                bool done = command == "start" ? ServiceControlManager.Start(QUEUE_SERVICE_NAME) : ServiceControlManager.Stop(QUEUE_SERVICE_NAME);
                return done ? 0 : -1;
            }

            try
            {
                var startInfo = new System.Diagnostics.ProcessStartInfo("sc.exe", command + " " + QUEUE_SERVICE_NAME)
                {
                    UseShellExecute = true,
                    Verb = "runas",
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
                };
                using (var process = System.Diagnostics.Process.Start(startInfo))
                {
                    process.WaitForExit();
                    return process.ExitCode == 0 ? 0 : -1;
                }
            }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception || ex is InvalidOperationException)
            {
                Logger.ErrorFormat("Cannot {0} the queue service: {1}", command, ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Whether the exception says System.ServiceProcess has no service control manager here.
        /// </summary>
        private static bool LacksServiceControlManager(Exception ex)
        {
            return ex is NotImplementedException || ex is PlatformNotSupportedException;
        }
    }
}
