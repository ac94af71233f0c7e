/*
 * Starts and stops a desktop rendering application. Start runs fatal preflight checks (security
 * permissions, Direct3D, a readable user config) and creates the context manager. Unless "-multi"
 * is passed, it uses named mutexes to detect an already running instance. A later instance
 * forwards its file or PHID argument to the first one over InstanceRemotingServer and exits, and a
 * conflicting sibling product blocks startup. The first instance starts the remoting server, asks
 * the subclass for the bootstrap context and calls Launch. Launch licenses, configures and shows
 * the main window, and closing that window runs Shutdown, which releases everything in reverse.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading;
using System.Windows;
using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.AppFramework.Environment;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Services;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.Licensing;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Licensing.LicensingSolidworks;
using Daldarix.Common.PlugIns;
using Daldarix.LocalizationResources.EULAResources;
using Daldarix.LocalizationResources.LicensingResources;
using Daldarix.LocalizationResources.MainResources;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls.Notifications;
using Daldarix.Raytrace.RendererApi.Mapper.Mappers;
using Daldarix.Rendering.ApplicationLayer.Contexts;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.UI.Helpers;
using Daldarix.UI.Properties;
using Microsoft.Win32;
using LANLETRA.ProRender.Visualize.Api;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// This is the main root application entry. It takes care of initializing and shutting down the environment.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public abstract class MainApplication
    {
        /// <summary>
        /// Created once in Start; a non-null value makes a second Start call throw, so one
        /// MainApplication object can start only once.
        /// </summary>
        private IContextManager contextManager;
        /// <summary>
        /// Supplied by the subclass after the single-instance checks pass; Launch reads product
        /// settings and the splash controller from it.
        /// </summary>
        private IBootstrapBaseContext bootContext;
        /// <summary>
        /// Assigned in Launch before HandleLicensing, which reads it, and disposed and set to null
        /// in Shutdown.
        /// </summary>
        private IMainShellContext shellContext;

        /// <summary>
        /// Names the session mutex shared by every product variant, so only one of them can run at
        /// a time.
        /// </summary>
        private static Guid ApplicationGuidAllProducts = new Guid("342AAA43-5967-468B-AA25-597CF96A6196");
        /// <summary>
        /// The handles are held in static fields for the whole process so the named mutexes stay
        /// open; while they exist, later launches see createdNew as false. Shutdown closes them.
        /// </summary>
        private static Mutex mutexThisProduct;
        private static Mutex mutexAllProducts;
        /// <summary>
        /// Acts as the server in the first instance and as a client in a later instance that
        /// forwards its arguments.
        /// </summary>
        private static InstanceRemotingServer remotingServer;

        /// <summary>
        /// Sets Foreground Window.
        /// </summary>
        /// <param name="hWnd"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
        [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass")]
        [DllImport("USER32.DLL", EntryPoint = "SetForegroundWindow")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Called exactly once, from Start, after the remoting server is running and before Launch,
        /// which depends on the context it returns.
        /// </summary>
        protected abstract IBootstrapBaseContext CreateBootstrapContext(IContextManager contextManager);

        /// <summary>
        /// Names both the per-product mutex and the remoting channel, so server and client
        /// instances find each other only when they share this value.
        /// </summary>
        protected abstract Guid ApplicationGuid { get; }

        private bool AcquireMutexForThisProduct()
        {
            bool result;
            // The "Local\" prefix scopes the name to the current Windows session. initiallyOwned
            // is false, so the existence of the name, not ownership, is the signal: the out value
            // is true only when no other process in the session had opened it.
            mutexThisProduct = new Mutex(false, @"Local\" + ApplicationGuid.ToString(), out result);
            return result; // locked if result is true
        }

        private bool AcquireMutexForAllProducts()
        {
            bool result;

            try
            {
                // Refuses to start when another process in this session holds the mutex named
                // after this fixed GUID and the current product uses a different GUID. If this
                // product uses that GUID, the test is skipped.
                var productGuid = new Guid("b6d3c8e1-f327-4de6-93cf-f491268a6c2e");
                if (productGuid != ApplicationGuid)
                {
                    // Any exception from this probe is swallowed, so a failed check falls through
                    // to the shared mutex test below instead of blocking startup.
                    if (Mutex.TryOpenExisting(@"Local\" + productGuid, out _))
                    {
                        return false;
                    }
                }
            }
            catch
            {
            }

            // For example, if product A is running and product B starts, B gets false here because
            // A created this shared name first.
            mutexAllProducts = new Mutex(false, @"Local\" + ApplicationGuidAllProducts, out result);
            return result; // locked if result is true
        }

        private static void VerifyDirect3DAvailable()
        {
            // Constructing and touching the SlimDX Direct3D 9 types forces their assembly and its
            // native dependencies to load. Any failure throws and is caught by CheckDirectX; the
            // ToString calls only make the expressions statements.
            new SlimDX.Direct3D9.PresentParameters().ToString();
            SlimDX.Direct3D9.Font.NativeInterface.ToString();
        }

        private static bool CheckDirectX()
        {
            try
            {
                VerifyDirect3DAvailable();
            }
            catch (Exception ex)
            {
                // The message goes to the console as well as to the major-severity error report
                // shown below.
                Console.WriteLine(ex.Message);
                ShowDirectXError();
                return false;
            }

            return true;
        }

        private static void ShowDirectXError()
        {
            ErrorReporting.ShowReport(new ErrorReport(MainResource.MA_There_was_a_problem_initializing_DirectXErrorMessage, ErrorSeverities.Major, null));
        }

        private static bool CheckPermissions()
        {
            try
            {
                // Demand throws when the permission is not granted. The checks cover all windows
                // and the clipboard, plus read and write access to the user's Personal (My
                // Documents) folder.
                var uiPerm = new UIPermission(UIPermissionWindow.AllWindows, UIPermissionClipboard.AllClipboard);
                uiPerm.Demand();

                var myDocsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                var fileRead = new FileIOPermission(FileIOPermissionAccess.Read, myDocsPath);
                fileRead.Demand();
                var fileWrite = new FileIOPermission(FileIOPermissionAccess.Write, myDocsPath);
                fileWrite.Demand();
            }
            catch
            {
                // Any failed demand leads here; the caller shuts the application down.
                MessageBox.Show(MainResource.MA_Unable_to_get_the_necessary_PermissionsError, MainResource.MA_Fatal_Error_Permissions_Problem_Message, MessageBoxButton.OK, MessageBoxImage.Hand);

                return false;
            }

            return true;
        }

        /// <summary>
        /// --- Do NOT change the signature of this method without also updating the telemetry! ---
        /// </summary>
        public void Start()
        {
            // Check Permissions
            if (!CheckPermissions())
            {
                // Each preflight failure ends the application before any context, mutex or server
                // exists, so nothing needs releasing.
                Application.Current.Shutdown();
                return;
            }

            // Check if we have Direct3D support
            if (!CheckDirectX())
            {
                Application.Current.Shutdown();
                return;
            }

            // A corrupt user configuration file is handled here, before any settings object is
            // used elsewhere.
            if (!CheckUserConfig())
            {
                Application.Current.Shutdown();
                return;
            }

            // Don't let shutting down one window shut down everything
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            // Bootstrap context
            if (contextManager != null)
            {
                // Guards against a second Start on the same object, which would otherwise replace
                // the manager.
                throw new Exception("ContextManager already initialized");
            }
            try
            {
                contextManager = ContextManager.CreateStandaloneManager();
            }
            catch
            {
                // A failed manager creation is fatal; the application exits without creating a
                // bootstrap context.
                MessageBox.Show(MainResource.MA_The_application_cannot_start_StartError, string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
                Application.Current.Shutdown();
                return;
            }

            // With "-multi" the process skips both mutex checks and always continues as a first
            // instance.
            if (!System.Environment.GetCommandLineArgs().Contains("-multi"))
            {
                // If the MUTEX can be acquired for this current product then this is the first instance of the product
                if (!AcquireMutexForThisProduct())
                {
                    // this is subsequent instance of the product
                    // Get the command line information
                    var commandLine = contextManager.PromoteDefault<IAppFrameworkBootstrapContextCommon>().Get<CommandLine>();
                    // colors holds the default (unnamed) command-line values. For example,
                    // launching a second time with only a file path gives colors = [path] with
                    // imports and phid empty.
                    var colors = commandLine.GetDefaultOption();
                    var imports = commandLine.GetOption("import");
                    var phid = commandLine.GetOption("phid");
                    // A second launch with no default, import or phid argument only brings the
                    // running instance's window to the front.
                    if ((colors == null || colors.Count == 0) && (imports == null || imports.Count == 0) && (phid == null || phid.Count == 0))
                    {
                        // Request for focusing an existing process is received
                        FocusExistingProcessWindow();
                        Application.Current.Shutdown();
                        return;
                    }

                    // Only the first PHID value is forwarded. If the remoting call fails, the
                    // running window is focused instead; in both cases the file checks below still
                    // run.
                    if (phid != null && phid.Any())
                    {
                        // Request for opening a document based on PHID is received
                        // Open a new document in the initial instance
                        try
                        {
                            remotingServer = new InstanceRemotingServer();
                            remotingServer.StartClient(this.ApplicationGuid.ToString());
                            remotingServer.OpenFileFromPlatformWithFirstInstance(phid.First());
                        }
                        catch (Exception)
                        {
                            FocusExistingProcessWindow();
                        }
                    }

                    // A default argument wins over "-import", and only the first entry of either
                    // list is forwarded. For example, ["a.x","b.x"] sends only a.x.
                    var fileToFocus = (string)null;
                    if (colors != null && colors.Any())
                    {
                        fileToFocus = colors[0];
                    }
                    else if (imports != null && imports.Any())
                    {
                        fileToFocus = imports[0];
                    }

                    if (fileToFocus != null && File.Exists(fileToFocus))
                    {
                        // The path is made absolute against this process's working directory
                        // before another process receives it, so a relative path still points at
                        // the same file.
                        fileToFocus = Path.GetFullPath(fileToFocus);
                        // These two options are read the same way Launch reads them, so the first
                        // instance receives the same import choices it would get at its own
                        // startup.
                        var suppressConfigDlg = commandLine.GetOption("suppress_import_dialog") == null;
                        var settingsFile = commandLine.GetOption("override_import_settings_xml");
                        Uri settingsFileArg = null;
                        if (settingsFile != null && settingsFile.Count > 0 && File.Exists(settingsFile.First()))
                        {
                            // A settings XML is forwarded only when the file exists here;
                            // otherwise null is sent.
                            settingsFileArg = new Uri(Path.GetFullPath(settingsFile.First()));
                        }

                        // Open a new document in the initial instance
                        try
                        {
                            remotingServer = new InstanceRemotingServer();
                            remotingServer.StartClient(ApplicationGuid.ToString());
                            remotingServer.OpenFileWithFirstInstance(fileToFocus, suppressConfigDlg, settingsFileArg);
                        }
                        catch (Exception)
                        {
                            FocusExistingProcessWindow();
                        }
                    }

                    // Closing the current instance
                    Application.Current.Shutdown();
                    // Every later-instance path ends here, so a later instance never creates a
                    // bootstrap context or its own server.
                    return;
                }

                // If the MUTEX can't be acquired for any of the product, there is a process running of product type A. 
                // Then this absolutely would be the first instance of the product of type B. Don't start anything in this case.
                if (!AcquireMutexForAllProducts())
                {
                    // This product is the first of its kind, but a sibling product holds the
                    // shared mutex. The per-product handle acquired just above is closed before
                    // exiting.
                    MessageBox.Show(MainResource.MA_Another_SOLIDWORKS_Visualize_product_RunningError, string.Empty, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    if (mutexThisProduct != null)
                    {
                        mutexThisProduct.Close();
                    }
                    Application.Current.Shutdown();
                    return;
                }
            }

            // Only the instance that passed the mutex checks serves requests; later instances
            // connect with StartClient using the same ApplicationGuid.
            remotingServer = new InstanceRemotingServer();
            remotingServer.StartServer(this.ApplicationGuid.ToString());

            // Initialize the context to its initial state
            bootContext = CreateBootstrapContext(contextManager);

            Launch();
        }

        /// <summary>
        /// FocusExistingProcessWindow
        /// </summary>
        private void FocusExistingProcessWindow()
        {
            try
            {
                var mainWindowHandle = IntPtr.Zero;

                // Picks the first process with the same executable name that is not this one. If
                // its MainWindowHandle is zero, for example because it has no window yet, nothing
                // is focused.
                var instances = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
                foreach (var process in instances)
                {
                    // GetCurrentProcess is called for every candidate; the comparison is by
                    // process id.
                    if (process.Id != Process.GetCurrentProcess().Id)
                    {
                        mainWindowHandle = process.MainWindowHandle;
                        break;
                    }
                }

                if (mainWindowHandle != IntPtr.Zero)
                {
                    SetForegroundWindow(mainWindowHandle);
                }
            }
            catch (Exception)
            {
            }
        }

        private static void ResetPaths()
        {
            // Triggered by the "-resetpaths" argument in Launch; it resets and saves a fresh
            // UserSettings instance.
            var settings = new UserSettings();
            settings.ResetAndSave();
        }

        private static void SetupMaximumResolutionBasedOnFeatureSettingsAndSystemInfo(IRenderingSettings renderingSettings, ISystemInfo systemInfo, ICudaInfo cudaInfo, IUserSettings userSettings)
        {
            // Runs only when either stored dimension is 0; for example, a width of 1920 with a
            // height of 0 still recomputes both. It then also switches DisplayMethod to Render and
            // saves.
            if (0 == userSettings.MaximumResolutionWidth || 0 == userSettings.MaximumResolutionHeight)
            {
                var recommendedResolution = ViewportResolutionSelector.DetermineRecommendedResolution(systemInfo, cudaInfo);
                userSettings.MaximumResolutionWidth = recommendedResolution.X;
                userSettings.MaximumResolutionHeight = recommendedResolution.Y;
                userSettings.DisplayMethod = DisplayMethodEnum.Render;
                userSettings.Save();
            }
        }

        private static void SetupDefaultRenderingMode(IComposerProductSettings productSettings, ISystemInfo systemInfo, ICudaInfo cudaInfo, IUserSettings userSettings)
        {
            // For the RenderEngine.ProRender engine, no compatible render device means the CPU is
            // enabled and the GPU selection is cleared. With a compatible device, nothing changes.
            if (userSettings.PendingRenderEngine == RenderEngine.ProRender)
            {
                if (!RprVizApi.HasAnyCompatibleRenderDevice)
                {
                    userSettings.ProRenderIsCpuEnabled = true;
                    userSettings.ProRenderGpuDevices?.Clear();
                    userSettings.Save();
                    return;
                }
            }
            else
            {
                // noGpus starts as true, so if the CUDA query throws, the engine still falls back
                // to the CPU. For example, an invalid cudaInfo or DeviceCount 0 leads to CPU only.
                var noGpus = true;
                try
                {
                    noGpus = !cudaInfo.IsValid || cudaInfo.DeviceCount < 1;
                }
                catch
                {
                }

                if (noGpus)
                {
                    userSettings.StellarRenderIsCpuEnabled = true;
                    userSettings.StellarGpuDevices?.Clear();
                    userSettings.Save();
                    return;
                }
            }
        }

        private static void CheckCudaVersion(ISystemInfo systemInfo, INotifications notifications)
        {
            // No warning is shown when the CUDA driver is valid, when the user has chosen to hide
            // it, or when systemInfo.HasNvidiaGpus is false.
            var hardwareCapbilities = new HardwareCapabilities(systemInfo);
            if (hardwareCapbilities.CudaDriverIsValid)
            {
                return;
            }

            if (!Settings.Default.HideCudaWarning)
            {
                if (systemInfo.HasNvidiaGpus)
                {
                    // The options object enables the "don't show again" choice whose result is
                    // persisted below.
                    var ret = notifications.Show(MainResource.MA_For_GPU_or_Hybrid_rendering_DriverError_Cuda_New_2020_dot1, MainResource.MA_GPU_Certification_link, eula.GPU_Certification_URL, MainResource.MA_GPU_Benchmarks_link, eula.GPU_Benchmarks_URL, NotificationButtons.Ok, NotificationTypes.GenericError, new NotificationOptions(true));

                    // Stop showing a message about installing updated Nvidia drivers
                    if (ret.DontShowAgain)
                    {
                        Settings.Default.HideCudaWarning = true;
                        Settings.Default.Save();
                    }
                }
            }
        }

        private static void CheckDeprecatedDevice(ISystemInfo systemInfo, INotifications notifications)
        {
            var hardwareCapbilities = new HardwareCapabilities(systemInfo);
            // Builds one line per deprecated device from its number, name and compute capability,
            // and appends them to a single warning.
            var deprecatedDevices = hardwareCapbilities.DeprecatedDevices;
            if (deprecatedDevices.Count == 0)
            {
                return;
            }

            if (!Settings.Default.HideDeprecatedDeviceWarning)
            {
                // Create a message about the deprecated compute capabilities of the system
                var detectedDeprecatedDevices = string.Empty;
                foreach (var deviceNumber in deprecatedDevices)
                {
                    detectedDeprecatedDevices += "\n" + string.Format(MainResource.MA_CUDA_Deprecated_Device_Line_Item, deviceNumber, hardwareCapbilities.DeviceName(deviceNumber), hardwareCapbilities.DeviceComputeCapability(deviceNumber));
                }

                // As with the CUDA warning, ticking "don't show again" persists
                // HideDeprecatedDeviceWarning so later launches skip this dialog.
                var ret = notifications.Show(string.Format(MainResource.MA_CUDA_Deprecation_Warning, HardwareCapabilities.DeprecatedComputeCapability, HardwareCapabilities.DeprecatingRelease, detectedDeprecatedDevices), NotificationButtons.Ok, NotificationTypes.GenericWarning, new NotificationOptions(true));
                if (ret.DontShowAgain)
                {
                    Settings.Default.HideDeprecatedDeviceWarning = true;
                    Settings.Default.Save();
                }
            }
        }

        private static bool InitializeDirect3D(IDeviceManager deviceManager, INotifications notifications)
        {
            try
            {
                // Any exception from device initialization is reported as a major Direct3D error,
                // and Launch then shuts down.
                deviceManager.Initialize();
            }
            catch
            {
                // Something went wrong with initializing our DX object
                ErrorReporting.ShowReport(new ErrorReport(MainResource.MA_There_was_a_problem_initializing_DirectXErrorMessage, ErrorSeverities.Major, null));
                return false;
            }

            return true;
        }

        private static bool FirstRunStuff(SplashWindowController splashWindowController, IContext context)
        {
            // All three services come from the main document context passed by Launch.
            var firstRunController = context.Get<FirstRunController>();
            var userSettings = context.Get<IUserSettings>();
            var productSettings = context.Get<IComposerProductSettings>();

            try
            {
                var commandLine = context.Get<ICommandLine>();
                // The related-services setup runs only when a "services" option is present. Only
                // ApplicationException whose message starts with "User did not grant" produces a
                // permission notification.
                if (commandLine.GetOption(@"services") != null)
                {
                    RelatedServicesSetup.DoInitializeRelatedServices(productSettings);
                }
            }
            catch (ApplicationException e)
            {
                if (e.Message.StartsWith("User did not grant"))
                {
                    context.Get<INotifications>().Show(MainResource.MA_SOLIDWORKS_Visualize_failed_to_acquire_permissions_PermissionsError, NotificationButtons.Ok, NotificationTypes.ConfigurationError);
                }
            }

            // If the first-run window will not show, startup continues without touching any
            // defaults.
            if (!firstRunController.WillShow)
            {
                return true;
            }

            // The navigation, autosave and theme defaults are applied only on a first run, before
            // the first-run window opens.
            SetDefaultNavigationMode(userSettings);
            SetupAutosaveDefault(userSettings);

            // Factory reset requires the same theme changes
            SetupThemeForWorks(userSettings, productSettings.RenderingSettings.SharedApplicationSettings, productSettings.License.Is3DxWorks);

            // The splash is hidden so the first-run window is not covered. Its Start result
            // decides whether Launch continues or shuts down.
            splashWindowController.Hide();

            return firstRunController.Start();
        }

        private static void SetDefaultNavigationMode(IUserSettings userSettings)
        {
            try
            {
                // Only the existence of this registry key is tested; if found, the navigation mode
                // is switched and saved. Errors are logged, not raised.
                var key = Registry.LocalMachine.OpenSubKey(@"Software\\Classes\\SldWorks.Application\\CLSID");
                if (key != null)
                {
                    Log.Info("SYLERIX CAD installation Found");
                    userSettings.ViewportNavigationMode = ViewportNavigationModes.SYLERIXCad;
                    userSettings.Save();
                }
            }
            catch (Exception e)
            {
                Log.Error($"Exception thrown while searching for SYLERIX CAD installation: {e.Message}");
            }
        }

        private static void SetupAutosaveDefault(IUserSettings userSettings)
        {
            try
            {
                // Failure to save is logged and does not stop the first run.
                userSettings.EnableAutosave = true;
                userSettings.Save();
            }
            catch (Exception e)
            {
                Log.Error($"Could not override Autosave user-setting:{e.Message}");
            }
        }

        private static void SetupThemeForWorks(IUserSettings userSettings, ISharedApplicationSettings sharedSettings, bool is3DxWorks)
        {
            if (is3DxWorks)
            {
                string theme = "Bright";
                var source = $"pack://application:,,,/{"Daldarix.Presentation.BasicControls"};component/Themes/{theme}Theme.xaml";
                // Launch has already merged the theme from sharedSettings. This dictionary is
                // added later, and later merged dictionaries take precedence in WPF lookup, so
                // "Bright" applies now and is saved to both settings stores for later launches.
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri(source) });

                userSettings.CurrentUITheme = theme;
                userSettings.Save();

                sharedSettings.CurrentUITheme = theme;
                sharedSettings.Save();
            }
        }

        private static bool CheckUserConfig()
        {
            try
            {
                // Reading any setting forces the user config file to load, so a malformed file
                // throws here and not at some later point.
                _ = Properties.Settings.Default.RecentDocuments;
                _ = Settings.Default.HideCudaWarning;
            }
            catch (ConfigurationErrorsException e)
            {
                var configurationError = (ConfigurationErrorsException)e.InnerException;
                var configFile = configurationError.Filename;

                // Deleting the file is optional, but the method returns false either way and Start
                // exits. With the file gone, the next launch starts from default settings.
                if (MessageBox.Show(MainResource.MA_There_was_a_problem_accessing_AccessingError, MainResource.MA_Corrupt_user_settings_Message, MessageBoxButton.OKCancel, MessageBoxImage.Hand) == MessageBoxResult.OK)
                {
                    File.Delete(configFile);
                }

                return false;
            }

            return true;
        }

        private void Launch()
        {
            // Console output is routed to the debugger only, at verbose level.
            ConsoleOutput.DebugLevel = ConsoleOutput.Levels.Verbose;
            ConsoleOutput.PrintToConsole = false;
            ConsoleOutput.PrintToDebugger = true;

            var productSettings = bootContext.Get<IComposerProductSettings>();
            var bootSplashController = bootContext.Get<SplashWindowController>();
            // Hide, rename, then Show, so the splash shows the full product name from the
            // bootstrap product settings.
            bootSplashController.Hide();
            bootSplashController.SplashWindowProductName = productSettings.SkuSettings.ProductSkuFullName;
            bootSplashController.Show();
            // Registered before any later step can need an assembly found only in the commonCEF
            // folder.
            AppDomain.CurrentDomain.AssemblyResolve += CefSharp_AssemblyResolve;
            // A running service with this name is stopped before startup continues.
            if (ServicesUtility.IsServiceRunning("QueueServer"))
            {
                ServicesUtility.StopService("QueueServer");
            }

            // clear all pluginhost logs
            PlugInStore.DeletePluginHostLogfiles();

            // Shell Context
            shellContext = contextManager.PromoteDefault<IMainShellContext>();

            // These services come from the shell context promoted just above; commandLine is used
            // at the end of Launch to load startup files.
            var commandLine = shellContext.Get<CommandLine>();
            var notifications = shellContext.Get<INotifications>();
            var systemInfo = shellContext.Get<ISystemInfo>();
            var cudaInfo = shellContext.Get<ICudaInfo>();
            var sharedSettings = shellContext.Get<ISharedApplicationSettings>();

            // HandleLicensing reads shellContext, so it must run after the promotion above. A
            // refused license ends startup before Direct3D or any window is set up.
            if (!HandleLicensing(productSettings))
            {
                if (Application.Current != null)
                {
                    Application.Current.Shutdown();
                }

                return;
            }

            // License determined flavor overrides lower level info (in case we are ran in OEM mode)
            bootSplashController.ProductFlavour = productSettings.License.Is3DxWorks ? "Connected" : productSettings.ProductFlavour;

            // Setup Direct3D
            if (!InitializeDirect3D(shellContext.Get<IDeviceManager>(), notifications))
            {
                // A Direct3D failure is reported by InitializeDirect3D; here the application only
                // exits.
                Application.Current.Shutdown();
                return;
            }

            // Make sure we have a way to show our UI. This is stupid, but the default value
            // for SharedApplicationSettings.UserUiCulture is the InvariantCulture
            // so it doesn't work for first time users.
            if (!LanguageSupportInfo.SupportedLanguages(productSettings.License.Is3DxWorks).Contains(sharedSettings.UserUICulture))
            {
                // Any culture outside the supported list, including the invariant culture, is
                // replaced with en-US and saved.
                sharedSettings.UserUICulture = CultureInfo.CreateSpecificCulture(@"en-US");
                sharedSettings.Save();
            }

            // Force the formatting culture to the invariant
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            // Set the UI culture to what the user wants (OR what Windows has)
            Thread.CurrentThread.CurrentUICulture = sharedSettings.UserUICulture;
            // Setting DefaultThreadCurrentUICulture gives threads created later the same UI
            // language as this one.
            CultureInfo.DefaultThreadCurrentUICulture = sharedSettings.UserUICulture;

            // create main document context
            var mainDocumentContext = shellContext.CreateChildContext<IMainDocumentContext>();

            // Initialize our configuration settings
            var userSettings = shellContext.Get<IUserSettings>();
            // Reads the same ISharedApplicationSettings service as sharedSettings above; both
            // names are used below.
            var shareSettings = shellContext.Get<ISharedApplicationSettings>();

            // The rendering settings keep references to these settings objects for later use.
            productSettings.RenderingSettings.UserSettings = userSettings;
            productSettings.RenderingSettings.SharedApplicationSettings = shareSettings;

            if (!userSettings.AutoRecover)
            {
                // Temporary directories are cleaned only when AutoRecover is off, so recoverable
                // data survives otherwise.
                TempDirectoryManagerSelfCleaning.CleanupDaldarixTempDirectories();
            }

            // Add our machine info to any error report dialogs
            ErrorReporting.ErrorGenerated += delegate(object s, ErrorReportEventArgs e)
            {
                // Every error report raised after this point gets the machine's system information
                // appended.
                e.ErrorReport.AddInfo(systemInfo.BuildSystemInfoForReport());
            };

            // Reset the user settings if the -resetpaths parameter is sent to us at startup
            if (System.Environment.GetCommandLineArgs().Contains("-resetpaths"))
            {
                ResetPaths();
            }

            // Resolution defaults and render engine fallbacks run before the denoiser check, which
            // reads PendingRenderEngine.
            SetupMaximumResolutionBasedOnFeatureSettingsAndSystemInfo(productSettings.RenderingSettings, systemInfo, cudaInfo, userSettings);
            SetupDefaultRenderingMode(productSettings, systemInfo, cudaInfo, userSettings);

            if (!HardwareSupportsDenoiser(systemInfo, cudaInfo, userSettings))
            {
                // Only turns the flag off; supported hardware leaves it as stored.
                userSettings.DenoiserInitialized = false;
            }

            try
            {
                // A null theme setting falls back to "Dark". A failure to load the dictionary is
                // shown and then rethrown, which ends startup.
                var themeToUse = sharedSettings.CurrentUITheme ?? "Dark";
                var themeSource = $"pack://application:,,,/{"Daldarix.Presentation.BasicControls"};component/Themes/{themeToUse}Theme.xaml";
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri(themeSource) });
            }
            catch (Exception)
            {
                notifications.ShowException(ExceptionNotificationTypes.GeneralError);
                throw;
            }

            // Display the First Run window if the conditions merit it.
            if (!FirstRunStuff(bootSplashController, mainDocumentContext))
            {
                // The first-run window is given the main document context; a false result ends the
                // application.
                Application.Current.Shutdown();
                return;
            }

            ProRenderUtil.PopulateUserSettingsRenderEngine(userSettings);
            // The CUDA driver warning applies only when the Stellar engine is pending, after
            // PopulateUserSettingsRenderEngine has set it.
            if (userSettings.PendingRenderEngine == RenderEngine.Stellar)
            {
                CheckCudaVersion(systemInfo, notifications);
            }

            // Display the main document window
            IMainWindowController mainWindowController;
            try
            {
                mainWindowController = mainDocumentContext.Get<IMainWindowController>();
            }
            catch (Exception)
            {
                throw;
            }

            // The holder keeps the main window controller so it can be reached from elsewhere.
            SingleInstanceContextHolder.MainWindow = mainWindowController;

            // The splash closes before the main window starts. Because of OnExplicitShutdown,
            // neither event ends the process on its own.
            bootSplashController.Close();
            mainWindowController.Start();

            // Handle Closing the Main Document Window
            mainWindowController.Window.Closed += MainDocumentWindowClosed;

            // PUT IT LAST!!!!! (after other settings are initialized)
            var files = new List<String>();
            // Unlike the later-instance path, every default and "-import" entry is loaded,
            // defaults first. For example, "a.x -import b.y" loads [a.x, b.y].
            var colors = commandLine.GetDefaultOption();
            if (colors != null && colors.Count > 0)
            {
                files.AddRange(colors);
            }

            var imports = commandLine.GetOption("import");
            if (imports != null && imports.Count > 0)
            {
                files.AddRange(imports);
            }

            var suppressConfigDlg = commandLine.GetOption("suppress_import_dialog") == null;
            var settingsFile = commandLine.GetOption("override_import_settings_xml");
            Uri settingsFileArg = null;
            // A missing override file is logged, and loading continues with no override instead of
            // failing.
            if (settingsFile != null && settingsFile.Count > 0)
            {
                if (File.Exists(settingsFile.First()))
                {
                    settingsFileArg = new Uri(Path.GetFullPath(settingsFile.First()));
                }
                else
                {
                    Log.Error("Provided override_import_settings_xml could not be found: " + settingsFile.First());
                }
            }

            if (files.Any())
            {
                // Files load only after the main window and all settings are ready.
                mainDocumentContext.Get<StartupFileLoader>().LoadFiles(files, suppressConfigDlg, settingsFileArg);
            }

            // On the 25th application launch, if the user hasn't completed the survey, display the survey notification.
            var surveyNotification = new SurveyNotificationController(userSettings);

            surveyNotification.Savesurvey(false);

            if (!userSettings.SurveyCompleted)
            {
                // With an empty link the survey is marked completed, so no prompt appears.
                if (surveyNotification.Link.Equals(""))
                {
                    userSettings.SurveyCompleted = true;
                }
                else
                {
                    // The prompt appears only when the launch count equals 25 exactly; other
                    // counts, including higher ones, never show it.
                    if (userSettings.TimesAppLaunched == 25)
                    {
                        var window = new SurveyNotification(surveyNotification);
                        window.ShowDialog();
                    }
                }
            }

            // The shared setting is cast directly to MaterialConverter's enum and applies
            // globally.
            MaterialConverter.LegacyMaterialMode = (MaterialConverter.LegacyMaterialDefinition)shareSettings.LegacyMaterialMode;
        }

        private Assembly CefSharp_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // BaseDirectory ends with a separator, so GetDirectoryName returns that directory
            // itself without the trailing separator.
            string asmDir = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
            if (string.IsNullOrEmpty(asmDir))
            {
                return null;
            }

            var name = new AssemblyName(args.Name);

            // The simple assembly name maps to commonCEF\<name>.dll; version and culture from the
            // request are ignored.
            var asmPath = Path.Combine(asmDir, @"commonCEF", $"{name.Name}.dll");
            if (File.Exists(asmPath))
            {
                return Assembly.LoadFrom(asmPath);
            }

            // Returning null lets the runtime keep its normal failure behaviour for assemblies not
            // found in this folder.
            return null;
        }

        private bool HardwareSupportsDenoiser(ISystemInfo systemInfo, ICudaInfo cudaInfo, IUserSettings userSettings)
        {
            if (userSettings.PendingRenderEngine == RenderEngine.ProRender)
            {
                // The RenderEngine.ProRender path decides from RprVizApi video memory alone. Below
                // the user minimum it returns false.
                if (RprVizApi.MaxVideoMemory < userSettings.MinimumGraphicsMemoryForDenoiser)
                {
                    return false;
                }

                // Enable half-precision if the device has less than 4 gigs of memory.
                if (RprVizApi.MaxVideoMemory < 4L * 1024L)
                {
                    // 4L * 1024L = 4096 in the units of MaxVideoMemory; below that, the
                    // environment variable enabling half precision is set for this process before
                    // returning true.
                    System.Environment.SetEnvironmentVariable("RIF_AI_FP16_ENABLED", "1");
                }

                return true;
            }

            try
            {
                // An exception from the CUDA query is swallowed here, so the driver and memory
                // checks below still decide the result.
                if (!cudaInfo.IsValid || cudaInfo.DeviceCount < 1)
                {
                    return false;
                }
            }
            catch
            {
            }

            // Returns true only if the driver is valid and the largest GPU memory meets the user's
            // minimum.
            var deviceModeViewModel = new RenderDeviceModeViewModel(systemInfo);
            return deviceModeViewModel.CudaDriverIsValid && systemInfo.MaxGpuMemory >= userSettings.MinimumGraphicsMemoryForDenoiser;
        }

        private void MainDocumentWindowClosed(object sender, EventArgs e)
        {
            // Runs once when the main window closes, because the handler is added once in Launch.
            Shutdown();
        }

        private void Shutdown()
        {
            // release the license
            shellContext.Get<SylerixLicenseController>().ReleaseLicense();

            // shutdown the direct3d device
            shellContext.Get<IDeviceManager>().Shutdown();

            // dispose of the shell context... kinda weird BUT we have to keep the shell context open
            // as long as our main window is open because we have data binded objects tied to our
            // model object that need to continue to be able to handle events, etc
            shellContext.Dispose();
            // The license is released and the device shut down while shellContext is still usable,
            // then it is disposed and cleared.
            shellContext = null;

            // Stopping the server and closing both mutex handles frees the names, so the next
            // launch becomes a first instance again.
            remotingServer.Stop();

            if (mutexThisProduct != null)
            {
                mutexThisProduct.Close();
            }

            if (mutexAllProducts != null)
            {
                mutexAllProducts.Close();
            }

            // Required because ShutdownMode was set to OnExplicitShutdown in Start.
            Application.Current.Shutdown();
        }

        private bool HandleLicensing(IComposerProductSettings productSettings)
        {
            // These two flavours are passed to AcquireLicense together with the product.
            var restrictedFlavours = new[] { LicenseFlavor.VizProfessional, LicenseFlavor.VizStandard };

            var licenseController = shellContext.Get<SylerixLicenseController>();
            bool is3DxWorks;
            if (!licenseController.AcquireLicense(LicenseProduct.Visualize, restrictedFlavours, true, false, out is3DxWorks, ""))
            {
                // The splash title reuses the product name from the SKU settings.
                MessageBox.Show(LicensingResource.MA_Failed_to_obtain_license_Message, productSettings.SkuSettings.ProductSkuFullName, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            // Later steps read the license through productSettings.License, such as Is3DxWorks for
            // the flavour, languages and first-run theme, so it must be stored before returning.
            productSettings.SetAcquiredLicense(licenseController.AcquiredLicense);
            return true;
        }
    }
}
