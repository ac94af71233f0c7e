/*
 * Hosts the boost service and its entry point. Main installs or uninstalls through the assembly's
 * installers, runs the service in a console loop, or hands it to the service control manager.
 * OnStart initializes the web UI on a background task with the Iray adapter and license
 * controller, then tries to acquire a license and starts Iray only if that succeeds. OnStop shuts
 * down the web UI, then Iray, then releases the license. Any unhandled exception in the process is
 * logged as fatal.
 */
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Licensing;
using Daldarix.Common.Licensing.LicensingSolidworks;
using Daldarix.VizBoost.VizBoostService;
using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace Daldarix.VizBoost.VizBoostService
{
    class VizBoostService : ServiceBase
    {
        private static readonly ILog Log = LogManager.GetLogger();
        private readonly Common.Interfaces.IBoostIrayAdapter irayAdapter;
        private readonly Common.Interfaces.IBoostWebUiAdapter webUiAdapter;
        private readonly ISylerixLicenseController licenseController;

        public VizBoostService(bool asService)
        {
            irayAdapter = new Daldarix.VizBoost.Iray.BoostIrayAdapter();
            webUiAdapter = new Daldarix.VizBoost.WebUi.BoostWebUiAdapter(asService);
            licenseController = new SylerixLicenseController(null);
        }

        internal static void Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;

            // Switches are lowercased, so they match in any case. If both are given, -install wins
            // because it is checked first.
            var arguments = args.Select(x => x.ToLowerInvariant()).ToList();

            // On Unix the console path is taken even when the process is not interactive, so
            // ServiceBase.Run is only reached on a non-interactive non-Unix host.
            if (Environment.UserInteractive || Environment.OSVersion.Platform == PlatformID.Unix)
            {
                if (arguments.Contains("-install"))
                {
                    Console.Out.WriteLine("Installing service ...");
                    ManagedInstallerClass.InstallHelper(new[] { Assembly.GetExecutingAssembly().Location });
                }
                else if (arguments.Contains("-uninstall"))
                {
                    Console.Out.WriteLine("Uninstalling service ...");
                    // The "/u" argument makes InstallHelper run the same installers in uninstall
                    // mode.
                    ManagedInstallerClass.InstallHelper(new[] { "/u", Assembly.GetExecutingAssembly().Location });
                }
                else
                {
                    Console.Out.WriteLine("This program should normally be run as a service.\nUse switch -install to add install this as a service.");

                    Console.Out.WriteLine("Starting in console mode, or CTRL-C to exit...");

                    Log.Info("Starting in Console mode.");

                    LogManager.EnableConsoleOutput("ALL");

                    var ipHost = Dns.GetHostEntry(Dns.GetHostName());
                    // Only IPv4 addresses are listed. For example, a host with one IPv4 and one
                    // IPv6 address logs just the IPv4 one.
                    Log.InfoFormat("Hostname: {0} ({1})", ipHost.HostName, string.Join(", ", ipHost.AddressList.Where(x => x.AddressFamily == AddressFamily.InterNetwork)));

                    ConsoleKeyInfo pressedKey;
                    do
                    {
                        // A new instance is built on each pass, so a rerun gets fresh adapters and
                        // a fresh license controller.
                        var service = new VizBoostService(false);
                        service.OnStart(args);

                        Console.Out.WriteLine("Press CTRL-C to send shutdown signal.");

                        var shutdownEvent = new ManualResetEvent(false);

                        // Setting Cancel stops CTRL-C from ending the process at once. The wait
                        // below then returns, so OnStop can shut down cleanly.
                        Console.CancelKeyPress += (sender, eventArgs) =>
                        {
                            eventArgs.Cancel = true;
                            shutdownEvent.Set();
                            Log.Info("CTRL-C was pressed.");
                        };

                        shutdownEvent.WaitOne();

                        service.OnStop();

                        // The loop repeats only when a debugger is attached and 'r' is pressed.
                        // Otherwise the break ends it after one pass.
                        if (Debugger.IsAttached)
                        {
                            Console.Out.WriteLine("Press [r] to run again, any other key to exit...");
                            pressedKey = Console.ReadKey();
                        }
                        else
                        {
                            break;
                        }


                    } while (pressedKey.KeyChar == 'r');
                }
            }
            else
            {
                // Run as a service
                var service = new VizBoostService(true);
                // Run blocks while the service control manager drives OnStart and OnStop.
                Run(service);
            }
        }

        protected override void OnStart(string[] args)
        {
            Log.Info("Starting service...");
            // Startup runs on a task that is not awaited, so OnStart returns to the caller right
            // away. Failures inside it are only logged and do not stop the service.
            Task.Run(() =>
            {
                try
                {
                    // The web UI is initialized before the license check, so it runs even when no
                    // license is acquired.
                    webUiAdapter.Initialize(irayAdapter, licenseController);
                    Log.Info("WebUI Startup Succeeded");

                    LicenseProduct LicensedProduct = LicenseProduct.Boost;
                    LicenseFlavor[] LicensedFlavors = new LicenseFlavor[] { LicenseFlavor.Boost };
                    if (licenseController.AcquireLicense(LicensedProduct, LicensedFlavors, false,
                        true, out bool checkLicense, ""))
                    {
                        // Iray is initialized only after a license has been acquired.
                        irayAdapter.Initialize();
                        Log.Info("Iray Startup complete.");
                    }
                    else
                    {
                        Log.Info("No License found, Boost service running in licensing setup mode only.");
                    }
                }
                catch (Exception e)
                {
                    Log.Fatal("An error occured during Iray startup: ", e);
                }
            });
        }

        protected override void OnStop()
        {
            Log.Info("Stopping service...");
            try
            {
                // The order is web UI, then Iray, then license release. An exception in any step
                // skips the steps after it and is only logged.
                webUiAdapter.Shutdown();

                irayAdapter.Shutdown();
                licenseController.ReleaseLicense();

                Log.Info("Shutdown complete.");
            }
            catch (Exception e)
            {
                Log.Fatal("An error occured during shutdown: ", e);
            }
        }

        private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Log.Fatal("An unexpected error occurred!", (Exception)e.ExceptionObject);
        }
    }
}
