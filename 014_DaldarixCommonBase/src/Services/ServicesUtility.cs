using System;
using System.ServiceProcess;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Common.Base.Services
{
    /// <summary>
    /// State and start of Windows services through the service control manager. A service that is
    /// not installed, or a system without the service control manager, reports Stopped.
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
            catch (Exception ex) when (ex is InvalidOperationException || ex is NotImplementedException)
            {
                return WindowsServiceState.Stopped;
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
            catch (Exception ex) when (ex is InvalidOperationException || ex is NotImplementedException || ex is System.ServiceProcess.TimeoutException)
            {
                Logger.ErrorFormat("Cannot start the queue service {0} ({1}): {2}", QUEUE_SERVICE_NAME, exePath, ex.Message);
            }
        }
    }
}
