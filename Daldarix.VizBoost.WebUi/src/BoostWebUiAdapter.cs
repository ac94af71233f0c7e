/*
 * Hosts the Boost web UI on a local self-hosted Web API server, and runs a UDP broadcast discovery
 * service that advertises this node while the Iray adapter is running. Initialize must be called
 * first. It stores the Iray adapter and license controller, binds the first free port in a
 * ten-port range, and hands both objects to the static ConfigurationController along with handlers
 * for its refresh events. Both handlers run on background tasks and lock on the Iray adapter, so a
 * license reinitialization and a config refresh never overlap. Starting and stopping discovery can
 * be repeated safely, and Shutdown stops discovery and disposes the server.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.SelfHost;
using System.Xml.Serialization;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Net;
using Daldarix.Common.Interfaces.Licensing;
using Daldarix.VizBoost.Common.Communication;
using Daldarix.VizBoost.Common.Config;
using Daldarix.VizBoost.Common.Interfaces;

namespace Daldarix.VizBoost.WebUi
{
	public class BoostWebUiAdapter : IBoostWebUiAdapter
	{
		private static readonly ILog Log = LogManager.GetLogger();

		/// <summary>
		/// Static, so a single server is shared by every instance; Initialize replaces it and
		/// Shutdown disposes it and sets it back to null.
		/// </summary>
		private static HttpSelfHostServer host = null;

		private IBoostIrayAdapter irayAdapter;

		private ISylerixLicenseController licenseController;

		private BroadcastDiscoveryService discoveryService;

		private bool runningAsService;

		public BoostWebUiAdapter( bool runningAsService )
		{
			this.runningAsService = runningAsService;
		}

		/// <summary>
		/// The order matters: the UI culture is set first, and ConfigurationController receives the
		/// adapters only after the port search, whether or not a port was bound.
		/// </summary>
		public void Initialize( IBoostIrayAdapter irayAdapter, ISylerixLicenseController licenseController )
		{
			this.irayAdapter = irayAdapter;
			this.licenseController = licenseController;

			Log.Debug( "Initializing Web UI..." );

			// set ui culture
			var ci = new CultureInfo( Settings.Default.UICulture );
			if ( null != ci )
			{
				Thread.CurrentThread.CurrentUICulture = ci;
				// Also setting the default makes threads that have not set their own UI culture
				// use it, including the pool threads that run the refresh handlers.
				CultureInfo.DefaultThreadCurrentUICulture = ci;
			}

			var basePort = Settings.Default.BoostWebUiPort;
			// A zero or negative configured port falls back to the shared default port.
			if ( 0 >= basePort )
			{
				// default port
				basePort = VizBoostCommonParameters.VizBoostWebUiHttpPort;
			}

			// try to hook up the WebUI port - if we fail, we will try the next 10 ports
			// 10 retries should be more than enough for a farm with all nodes running a hardware renderer
			for ( int port = basePort; port < basePort + 10; port++ )
			{
				try
				{
					var config = new HttpSelfHostConfiguration( "http://localhost:" + port );
					config.MapHttpAttributeRoutes();

					host = new HttpSelfHostServer( config );
					// Wait blocks until the server is listening. A failure to open surfaces here
					// as an exception, usually an AggregateException, and is handled by the catch
					// below.
					host.OpenAsync().Wait();

					Log.Info( "Web UI running on port " + port + "." );
				}
				catch ( Exception )
				{
					// Disposes a server that was created but could not open, so each retry starts
					// with a fresh one.
					host?.Dispose();
					host = null;

					// True for every port but the last. With base port 8080 the loop tries 8080
					// through 8089, warns on 8080 to 8088, and logs the error only when 8089
					// fails, which leaves host null.
					if ( port < ( basePort + 10 - 1 ) )
					{
						Log.Warn( "Could not attach Boost web service to port " + port + ". Will attempt next port." );
					}
					else
					{
						Log.Error( "Could not find any port in the range " + basePort + " to " + ( basePort + 9 ) + " to run the Boost web service on. Web service will not be accessible." );
					}

					// retry next port...
					continue;
				}

				// host opened - no need to try further ports
				break;
			}

			ConfigurationController.RefreshConfigTriggered += ConfigurationControllerOnRefreshConfigTriggered;
			ConfigurationController.RefreshLicenseTriggered += ConfigurationControllerOnRefreshLicenseTriggered;

			ConfigurationController.IrayAdapter = irayAdapter;
			ConfigurationController.LicenseController = licenseController;

			ConfigurationController.RunningAsService = runningAsService;

			// Discovery starts only when an Iray adapter was supplied, because the payload is
			// built from its status.
			if ( null != irayAdapter )
			{
				StartDiscoveryService();
			}
		}

		/// <summary>
		/// If a license is now held, the Iray adapter is reinitialized on a pool thread and
		/// discovery is started, which does nothing if discovery is already serving. Failures are
		/// only logged.
		/// </summary>
		private void ConfigurationControllerOnRefreshLicenseTriggered( object sender, EventArgs e )
		{
			// new license acquired
			if ( null != licenseController.AcquiredLicense )
			{
				Task.Run( () =>
				{
					lock ( irayAdapter )
					{
						try
						{
							irayAdapter.Initialize();
							Log.Info( "Reinitialized Iray Boost Service." );

							// restart UDP broadcast discovery service
							StartDiscoveryService();
						}
						catch ( Exception ex )
						{
							Log.Fatal( "Iray Re-Initialization Failure: " + ex );
						}
					}
				} );
			}
		}

		/// <summary>
		/// Discovery is switched on or off from IsRunning as read before RefreshConfig is called.
		/// All of this runs under the same lock as the license handler.
		/// </summary>
		private void ConfigurationControllerOnRefreshConfigTriggered( object sender, EventArgs eventArgs )
		{
			Task.Factory.StartNew( () =>
			{
				lock ( irayAdapter )
				{
					if ( irayAdapter.IsRunning )
					{
						StartDiscoveryService();
					}
					else
					{
						StopDiscoveryService();
					}

					try
					{
						irayAdapter?.RefreshConfig();
					}
					catch ( Exception ex )
					{
						Log.Fatal( "Iray Configuration Refresh failed: " + ex );
					}
				}
			} );
		}

		/// <summary>
		/// Clears the adapter references held by ConfigurationController before stopping discovery
		/// and disposing the server. Called when nothing was started, it only clears those
		/// references.
		/// </summary>
		public void Shutdown()
		{
			ConfigurationController.IrayAdapter = null;
			ConfigurationController.LicenseController = null;

			ConfigurationController.RefreshConfigTriggered -= ConfigurationControllerOnRefreshConfigTriggered;

			Log.Debug( "Shutting down Web UI..." );

			StopDiscoveryService();

			if ( null != host )
			{
				host.Dispose();
				host = null;
			}
		}

		private void StartDiscoveryService()
		{
			// A non-null field means discovery is already serving, so repeated calls from
			// Initialize and from both refresh handlers have no effect.
			if ( null != discoveryService )
			{
				return;
			}

			discoveryService = new BroadcastDiscoveryService();
			// The service receives a delegate rather than a fixed payload, so the payload is built
			// from the adapter's status at the time of each call.
			discoveryService.PayloadGenerator = GenerateDiscoveryPayload;
			discoveryService.StartServing( VizBoostCommonParameters.UdpBroadcastDiscoveryReceiverPort, VizBoostCommonParameters.UdpBroadcastDiscoveryServicePort );

			// and the network listener thread
			NetworkListener.StartListenerThread();
		}

		/// <summary>
		/// Created on first use through PayloadSerializer, then reused by all instances.
		/// </summary>
		private static XmlSerializer payloadSerializer =  null;

		private XmlSerializer PayloadSerializer =>
			payloadSerializer ??
				( payloadSerializer = new XmlSerializer( typeof ( BoostDiscoveryProtocolPayload ) ) );

		/// <summary>
		/// Returns null whenever no payload can be built: there is no adapter, it is not running,
		/// it reports no status, or the local or cluster host id is not found in
		/// MachineInformation. Otherwise it returns XML text carrying the listening port, the
		/// configured cluster name and both host names.
		/// </summary>
		private string GenerateDiscoveryPayload()
		{
			if ( null == irayAdapter )
			{
				return null;
			}

			if ( !irayAdapter.IsRunning )
			{
				return null;
			}

			// get current status
			var status = irayAdapter.GetCurrentStatus();
			if ( null == status )
			{
				return null;
			}

			// fill in payload
			var payload = new BoostDiscoveryProtocolPayload();
			payload.BoostPort = status.ListeningPort;

			// find local host and head node host
			var localHost = status.MachineInformation.FirstOrDefault( mi => mi.HostId == status.LocalHostId );
			var headNode = status.MachineInformation.FirstOrDefault( mi => mi.HostId == status.ClusterHostId );

			if ( null == localHost || null == headNode )
			{
				// that is rather bad...
				return null;
			}

			payload.ClusterNameLocal = Settings.Default.ClusterName;
			payload.ClusterHeadHostname = headNode.HostName;
			payload.LocalHostname = localHost.HostName;

			var writer = new StringWriter();
			PayloadSerializer.Serialize( writer, payload );
			return writer.ToString();
		}

		/// <summary>
		/// Mirrors StartDiscoveryService. A null field means nothing is running, and clearing the
		/// field lets a later start create a new service.
		/// </summary>
		private void StopDiscoveryService()
		{
			if ( null == discoveryService )
			{
				return;
			}

			discoveryService.Shutdown();
			discoveryService = null;

			// shutdown network listener thread
			NetworkListener.StopListenerThread();
		}
	}
}
