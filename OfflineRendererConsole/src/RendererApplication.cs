using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Licensing;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.PlugIns;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Rendering.OfflineRendererApplication.Manage;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Licensing.LicensingSolidworks;

namespace Daldarix.Applications.OfflineRendererConsole
{
	public class RendererApplication
	{
		//-------------------------------------------------------------------------------------------------------------------
		// Fields
		//-------------------------------------------------------------------------------------------------------------------
		private static readonly ILog Log = LogManager.GetLogger();
		private static readonly Guid AppMutexGuid = new Guid("D65EF28A-1E3A-4F1A-82C3-005045E71450");
		private readonly SylerixLicenseController licenseController = new SylerixLicenseController(null);
		private static Mutex appMutex;
		private EventWaitHandle dieHandle;
		private static readonly Guid TerminateGuid = new Guid("ECC5F05B-5879-4610-AE58-518C7346FCA7");
		private static IOfflineRenderingConsoleDocumentContext documentContext;
		private static IOfflineRendererShellContext shellContext;
		private IContextManager contextManager;
		private IBootstrapBaseContext bootContext;

		//-------------------------------------------------------------------------------------------------------------------
		// Methods
		//-------------------------------------------------------------------------------------------------------------------
		public int Start(string[] args)
		{
			try
			{
				bool singleton;
				appMutex = new Mutex(false, @"Local\" + AppMutexGuid, out singleton);

				if (!singleton)
				{
					Log.Error("A previous instance of OfflineRendererConsole is still running! Exiting.");
					return -1;
				}

				try
				{
					/////////////////////////////////////////////////////////////////////////////////
					// The Standalone ContextManager was created solely to promote our App context //
					/////////////////////////////////////////////////////////////////////////////////
					contextManager = ContextManager.CreateStandaloneManager();
				}
				catch (Exception e)
				{
					Log.Error("An error occurred during startup: ", e);
					return -1;
				}
				
				/////////////////////////
				// Perform Licensing //
				/////////////////////////
				LicenseProduct licenseProduct = LicenseProduct.Visualize;
				LicenseFlavor[] licenseFlavors = new LicenseFlavor[] { LicenseFlavor.VizProfessional };
				
				bool didDisplayLicenseErrors;
				ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem");
				ManagementObjectCollection user;
				try
				{
					user = searcher.Get();
				}
				catch (NotImplementedException)
				{
					// No WMI (Mono): the user name comes from the environment, as when WMI names none.
					user = null;
				}
				var username = user != null
					? (string)user.Cast<ManagementBaseObject>().First()["UserName"]
					: null;
				if (username != null)
				{
					var index = username.IndexOf(@"\", StringComparison.Ordinal);
					if (index >= 0)
					{
						username = username.Substring(index + 1);
					}
				}
				else
				{
					username = Environment.UserName;
				}
				if (!licenseController.AcquireLicense(licenseProduct, licenseFlavors, false, true, out didDisplayLicenseErrors, username))
				{
					Log.Error("Unable to obtain Visualize license!");
					return -2;
				}

				//Set Current Culture to Invariant, in order to make sure that decimals are dumped to neuray license component (and it's paring scene file) as dot.
				Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
				Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;

				bootContext = contextManager.PromoteDefault<IOfflineRendererConsoleBootstrapContext>();

				var appSettings = bootContext.Get<ISharedApplicationSettings>();
				appSettings.ReloadFromDisk();
				bootContext.Get<IRenderingProductSettings>().RenderingSettings.SharedApplicationSettings = appSettings;

				return Launch();
			}
			finally
			{
				licenseController.ReleaseLicense();
			}
		}

		private string GetEventID()
		{
			return @"Global\" + TerminateGuid;
		}

		private int Launch()
		{
			PlugInStore.DeletePluginHostLogfiles();
			// Don't let any plugins through unless they explicitly flag
			// them as being intended for Offline Renderer.
			PlugInStore.IgnoreNonOfflineRendererPlugins = true;

			shellContext = bootContext.CreateChildContext<IOfflineRendererShellContext>();
			documentContext = shellContext.CreateChildContext<IOfflineRenderingConsoleDocumentContext>();

			#region Create Die event to terminate viz/studio remotely

			try
			{
				if (!EventWaitHandle.TryOpenExisting(GetEventID(), EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, out this.dieHandle))
				{
					Log.Debug("EventWaitHandle.TryOpenExisting failed. Opening directly for current user.");
					this.dieHandle = CreateSharedEventWaitHandle(this.GetEventID());
					Log.Debug("EventWaitHandle createde successfully");
				}

				Thread t = new Thread (ThreadProc) { IsBackground = true, Name = "Shutdown wait Thread" };
				t.Start();
			}
			catch (Exception e)
			{
				Log.Error("Exception creating EventWaitHandle. Exception message: " + e.Message + "\nStackTrace:\n" + e.StackTrace);
			}
			#endregion Create Die event to terminate viz/studio remotely
			return documentContext.GetService<RenderingExecutor>().DoOfflineRendering();
		}

		private EventWaitHandle CreateSharedEventWaitHandle(string signalName)
		{
			// Create a security setting that grants full control   
			var mwrSecurity = new EventWaitHandleSecurity();

			// Win7/Server2008R2 and earlier: Often in this scenario, the service will be running under localsystem account, so we need to specify an access rule that is
			// higher than any user but does not include SYSTEM - this way, we can acquire Synchronize rights even without launching Visualize/Studio as admin.
			// Win8: LocalSystem does not have permissions to perform actions on network linked directories, so creating a user-accessible event handle is mandatory!
			EventWaitHandleAccessRule rule = null;
			rule = new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), EventWaitHandleRights.FullControl, AccessControlType.Allow);
			mwrSecurity.AddAccessRule(rule);

			// By default, the global named handle will be created with full control granted to
			// the current user, and read/sync granted to BUILTIN/Administrators and BUILTIN/Users
			bool mwhCreated;
			var result = new EventWaitHandle(false, EventResetMode.AutoReset, signalName, out mwhCreated, mwrSecurity);
			return result;
		}

		private void ThreadProc()
		{
			this.dieHandle.WaitOne();

			this.dieHandle.Reset();
			Process.GetCurrentProcess().Kill();
		}
	}
}
