/*
 * Runs one offline rendering session and turns its outcome into a process exit code. Start blocks
 * a second instance with a named mutex, checks permissions, builds the standalone context manager
 * and bootstrap context, acquires a license and sets cultures. Launch then wires up the tray,
 * plugins, child contexts and error reporting before handing off to RenderingExecutor. Start runs
 * off the UI thread, so the window is created and closed through Application.Current.Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Interfaces.Licensing;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Licensing.LicensingSolidworks;
using Daldarix.Common.PlugIns;
using Daldarix.LocalizationResources.ApplicationsResources;
using Daldarix.LocalizationResources.MainResources;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Rendering.OfflineRenderer.UI.SystemTray;
using Daldarix.Rendering.OfflineRenderer.UI.UI;
using Daldarix.Rendering.OfflineRendererApplication.Manage;
using Daldarix.Rendering.RenderExecutors.Manage;
using CommandLine = Daldarix.Common.AppFramework.Environment.CommandLine;

namespace Daldarix.Applications.OfflineRenderer
{
	public class RendererApplication
	{
		private static readonly ILog Log = LogManager.GetLogger();
		private static readonly Guid AppMutexGuid = new Guid("CB9A32DB-7F48-4EEB-A01E-A1440DD7FA1E");
		/// <summary>
		/// Its license is released in Start's finally block on every exit path.
		/// </summary>
		private readonly SylerixLicenseController licenseController = new SylerixLicenseController(null);

		/// <summary>
		/// Held in a static field so the mutex stays referenced after Start returns, keeping the
		/// single-instance check in force.
		/// </summary>
		private static Mutex appMutex;
		/// <summary>
		/// Contexts form a chain: bootContext creates shellContext in Launch, which creates
		/// documentContext; both are static, so every RendererApplication instance shares them.
		/// </summary>
		private static IOfflineRenderingDocumentContext documentContext;
		private static IOfflineRendererShellContext shellContext;
		private IContextManager contextManager;
		private Daldarix.Common.Interfaces.Contexts.IBootstrapBaseContext bootContext;

		public int Start(string[] args)
		{
			try
			{
				bool createdNew;
				// The Local\ prefix scopes the name to the current login session, so only an
				// instance in the same session makes createdNew false.
				appMutex = new Mutex(false, @"Local\" + AppMutexGuid.ToString(), out createdNew);
				if (!createdNew)
				{
					MessageBox.Show(ApplicationsResource.RA_SOLIDWORKS_Visualize_Offline_Renderer_still_running_Message,
						ApplicationsResource.RA_SOLIDWORKS_Visualize_Offline_Renderer_Message, MessageBoxButton.OK, MessageBoxImage.Hand);
					Log.Error("A previous instance of OfflineRenderer is still running! Exiting.");
					return -1;
				}

				// Register a rough-and-ready unhandled excepton handler
				Application.Current.Dispatcher.UnhandledException += Dispatcher_UnhandledException;
				// Both handlers go to HandleCrash, which only logs.
				AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

				// Our validity check
				if (!CheckPermissions())
				{
					return -1;
				}

				ErrorReporting.NonInteractiveMode = true;

				// 'Standalone' context manager
				try
				{
                    // Any exception here becomes a generic start failure with exit code -1.
                    contextManager = ContextManager.CreateStandaloneManager();
                }
                catch
                {
					MessageBox.Show(ApplicationsResource.RA_SOLIDWORKS_Vizualize_Offline_Renderer_cannot_Message,
						ApplicationsResource.RA_SOLIDWORKS_Visualize_Offline_Renderer_Message, MessageBoxButton.OK, MessageBoxImage.Hand);
					return -1;
				}

				bootContext = contextManager.PromoteDefault<IOfflineRendererBootstrapContext>();
				var shared = bootContext.Get<ISharedApplicationSettings>();

				// Some settings that cannot be populated by ninject
				var rs = bootContext.Get<IRenderingProductSettings>().RenderingSettings;

				rs.SharedApplicationSettings = shared;

				var licenseProduct = LicenseProduct.Visualize;

				bool isStandAlone;
				// Either listed Visualize flavor satisfies the request; failure returns -2, the
				// one code that marks a license problem rather than another start failure.
				if (!licenseController.AcquireLicense(
					licenseProduct,
					new List<LicenseFlavor> {LicenseFlavor.VizProfessional, LicenseFlavor.VizStandard}
					, true, false, out isStandAlone))
				{
					MessageBox.Show("Unable to obtain license for Offline renderer!", 
						ApplicationsResource.RA_SOLIDWORKS_Visualize_Offline_Renderer_Message, MessageBoxButton.OK, MessageBoxImage.Hand);
					return -2;
				}

                // Parsing and formatting on this thread use the invariant culture, while UI text
                // follows the user's culture; DefaultThreadCurrentUICulture extends that UI
                // culture to threads created later.
                Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
				Thread.CurrentThread.CurrentUICulture = shared.UserUICulture;
				System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = shared.UserUICulture;

				OfflineRendererWindow window = null;
				// The window must be created on the dispatcher's UI thread; Invoke blocks until
				// the lambda has assigned it to the captured local.
				Application.Current.Dispatcher.Invoke(new Func<OfflineRendererWindow>(() => window = new OfflineRendererWindow()));
				try
				{
					return Launch(window);
				}
				catch (Exception ex)
				{
					MessageBox.Show("SOLIDWORKS Visualize Offline Renderer cannot start. " + ex, "Offline Renderer", MessageBoxButton.OK, MessageBoxImage.Hand);
					return -1;
				}
			}
			finally
			{
                // Runs on every return, including the mutex, permission and context-manager exits
                // that come before AcquireLicense.
                licenseController.ReleaseLicense();
			}
		}

		private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			HandleCrash(e.Exception);
		}

		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			HandleCrash((Exception)e.ExceptionObject);
		}

		/// <summary>
		/// Logs the exception as fatal and does nothing else; Handled is not set.
		/// </summary>
		private void HandleCrash(Exception e)
		{
			Log.Fatal("An unhandled exception has occurred", e);
		}

		/// <summary>
		/// Shows an error and returns false if any demand throws: UI access to all windows and the
		/// clipboard first, then read and write access to the Documents folder.
		/// </summary>
		private static bool CheckPermissions()
		{
			try
			{
				// Demand UI permissions
				var uip = new System.Security.Permissions.UIPermission(System.Security.Permissions.UIPermissionWindow.AllWindows,
					System.Security.Permissions.UIPermissionClipboard.AllClipboard);
				uip.Demand();

				// Demand permissions to the Documents folder
				string documentsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
				var readPerm = new FileIOPermission(FileIOPermissionAccess.Read, documentsFolder);
    			readPerm.Demand();
				var writePerm = new FileIOPermission(FileIOPermissionAccess.Write, documentsFolder);
				writePerm.Demand();
			}
			catch
			{
				MessageBox.Show(ApplicationsResource.RA_SOLIDWORKS_Visualize_Shot_was_unable_Message, MainResource.MA_Fatal_Error_Permissions_Problem_Message, MessageBoxButton.OK, MessageBoxImage.Hand);
				return false;
			}
			return true;
		}

		private int Launch(OfflineRendererWindow window)
		{
			Daldarix.Common.Base.Diagnostics.ConsoleOutput.DebugLevel = Common.Base.Diagnostics.ConsoleOutput.Levels.Debug;
			Daldarix.Common.Base.Diagnostics.ConsoleOutput.PrintToConsole = true;
			Daldarix.Common.Base.Diagnostics.ConsoleOutput.PrintToDebugger = true;

			var cmd = bootContext.Get<CommandLine>();

			// The "notray" option skips tray setup and shutdown; the tray is also skipped if the
			// resolved ISystemTrayIcon is not a SystemTrayIcon.
			bool useTray = true;
			if (cmd.GetOption("notray") != null)
			{
				useTray = false;
			}

			var tray = bootContext.Get<ISystemTrayIcon>() as SystemTrayIcon;
			if (tray != null && useTray)
			{
				tray.Initialize(window);
			}

			// Delete plugin host logs
			PlugInStore.DeletePluginHostLogfiles();

			// Only load OfflineRenderer plugins
			PlugInStore.IgnoreNonOfflineRendererPlugins = true;

			// Create a document context
			shellContext = bootContext.CreateChildContext<IOfflineRendererShellContext>();
			documentContext = shellContext.CreateChildContext<IOfflineRenderingDocumentContext>();

			// Captured by the handler below, so each generated error report gets this system info
			// added.
			var systemInfo = shellContext.Get<ISystemInfo>();

			// Hook up error reporting before we start rendering
			ErrorReporting.ErrorGenerated += (sender, e) => e.ErrorReport.AddInfo(systemInfo.BuildSystemInfoForReport());

			// Delegate rest of processing to RenderingExecutor
			int result;
			try
			{
				// The executor's result becomes the exit code; a RendererException becomes -1, and
				// any other exception skips the tray shutdown and window close below and is
				// reported by Start.
				result = documentContext.GetService<RenderingExecutor>().DoOfflineRendering();
			}
			catch (RendererException)
			{
				result = -1;
			}

			if (tray != null && useTray)
			{
				tray.Shutdown();
			}

			// The window belongs to the UI thread, so it is closed through the dispatcher rather
			// than from this rendering thread.
			Application.Current.Dispatcher.Invoke(new Action(window.Close));

			return result;
		}
	}
}
