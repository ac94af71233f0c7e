/*
 * Exercises the service's web UI over HTTP, UDP discovery, the status proxy, the licence
 * controller and machine-naming helpers. The WebUi helper picks a free loopback port, writes it
 * into the shared Settings.Default, starts the adapter and exposes an HttpClient on that port.
 * Disposing it shuts the adapter down and resets the settings, so tests do not leak port or
 * cluster values into one another. Adapters and licence controllers are passed in, either real or
 * mocked, to choose running and licensed states.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Serialization;
using Boost.Common;
using Boost.Common.Process;
using Daldarix.Common.Base.Net;
using Daldarix.Common.Interfaces.Licensing;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Licensing.LicensingSolidworks;
using Daldarix.VizBoost.Common.Communication;
using Daldarix.VizBoost.Common.Config;
using Daldarix.VizBoost.Common.Interfaces;
using Daldarix.VizBoost.Iray;
using Daldarix.VizBoost.WebUi;
using Moq;
using Xunit;

namespace Daldarix.Tests.Boost
{
	/// <summary>
	/// The web UI as the VizBoost service starts it, on a free port of this machine.
	/// </summary>
	internal sealed class WebUi : IDisposable
	{
		private readonly BoostWebUiAdapter adapter = new BoostWebUiAdapter(false);

		public WebUi(IBoostIrayAdapter irayAdapter, ISylerixLicenseController licenseController)
		{
			// Binding to port 0 lets the operating system choose an unused port, which is read and
			// then released.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			// The port is stored before Initialize, and the client below addresses the same port.
			Settings.Default.BoostWebUiPort = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			adapter.Initialize(irayAdapter, licenseController);
			Client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + Settings.Default.BoostWebUiPort + "/") };
		}

		public HttpClient Client { get; }

		public static ISylerixLicenseController Licensed()
		{
			// "Licensed" here means a controller whose AcquiredLicense is a non-null mock licence.
			return Mock.Of<ISylerixLicenseController>(c => c.AcquiredLicense == Mock.Of<ILicense>());
		}

		public void Dispose()
		{
			Client.Dispose();
			adapter.Shutdown();
			// Restores default settings so the port and any posted cluster settings do not reach
			// the next test.
			Settings.Default.Reset();
		}
	}

	public class BoostWebUiTests
	{
		/// <summary>
		/// Requires a 200 response, then blocks on .Result to deserialize the settings body.
		/// </summary>
		private static VizBoostSettingsSerializable Read(HttpResponseMessage response)
		{
			Assert.Equal(HttpStatusCode.OK, response.StatusCode);
			return response.Content.ReadAsAsync<VizBoostSettingsSerializable>().Result;
		}

		[Fact]
		public void ClusterSettingsRoundTripThroughTheWebApi()
		{
			using (var webUi = new WebUi(new BoostIrayAdapter(), WebUi.Licensed()))
			{
				var posted = new VizBoostSettingsSerializable { BridgePort = 8200, ClusterDiscoveryMode = "udp", ClusterName = "Farm A", ClusterRemoteAddress = "224.1.3.2:10000", ClusterTcpExplicitHosts = "a,b;c" };

				var saved = Read(webUi.Client.PostAsJsonAsync("config", posted).Result);
				Assert.Equal(8200, saved.BridgePort);
				// Hosts separated by commas or semicolons come back separated by newlines: "a,b;c"
				// becomes "a\nb\nc".
				Assert.Equal("a\nb\nc", saved.ClusterTcpExplicitHosts);

				var read = Read(webUi.Client.GetAsync("config").Result);
				Assert.Equal("Farm A", read.ClusterName);
				Assert.Equal("udp", read.ClusterDiscoveryMode);
				Assert.Equal("224.1.3.2:10000", read.ClusterRemoteAddress);

				// Reset restores the defaults, an empty cluster name and the "tcpwithdiscovery"
				// mode.
				var reset = Read(webUi.Client.PostAsync("reset", null).Result);
				Assert.Equal("", reset.ClusterName);
				Assert.Equal("tcpwithdiscovery", reset.ClusterDiscoveryMode);
			}
		}

		[Fact]
		public void UnknownDiscoveryModeWritesNoSetting()
		{
			using (var webUi = new WebUi(new BoostIrayAdapter(), WebUi.Licensed()))
			{
				var posted = new VizBoostSettingsSerializable { ClusterDiscoveryMode = "carrier pigeon", ClusterName = "Farm B" };

				// An unknown mode yields a body that deserializes to null, and the cluster name
				// posted with it is not stored either.
				Assert.Null(webUi.Client.PostAsJsonAsync("config", posted).Result.Content.ReadAsAsync<VizBoostSettingsSerializable>().Result);
				Assert.Equal("", Read(webUi.Client.GetAsync("config").Result).ClusterName);
			}
		}

		[Fact]
		public void WithoutLicenceTheWebUiRefusesActivationAndServesTheLicensingPage()
		{
			// A controller built on null notifications holds no licence, which puts the web UI in
			// its unlicensed state.
			using (var webUi = new WebUi(new BoostIrayAdapter(), new SylerixLicenseController(null)))
			{
				Assert.Equal(HttpStatusCode.Forbidden, webUi.Client.PostAsync("license", new StringContent("user@example.com")).Result.StatusCode);
				Assert.Equal(HttpStatusCode.Forbidden, webUi.Client.PostAsync("license", null).Result.StatusCode);
				Assert.Equal(HttpStatusCode.Forbidden, webUi.Client.GetAsync("config").Result.StatusCode);
				// Activation is forbidden with or without an address, and so is reading config.
				// Deleting the licence is a bad request, but config.html is still served.
				Assert.Equal(HttpStatusCode.BadRequest, webUi.Client.DeleteAsync("license").Result.StatusCode);
				Assert.Contains("\"license\"", webUi.Client.GetStringAsync("config.html").Result);
			}
		}

		[Fact]
		public void DiscoveryQueryOnLoopbackGetsTheStatusPayload()
		{
			var status = new BoostIrayStatus { ListeningPort = 8300, LocalHostId = 1, ClusterHostId = 2 };
			status.MachineInformation.Add(new BoostMachineInformation { HostId = 1, HostName = "node-a" });
			status.MachineInformation.Add(new BoostMachineInformation { HostId = 2, HostName = "head-b" });
			// The mocked adapter reports that it is running and returns the fixed status.
			var iray = Mock.Of<IBoostIrayAdapter>(a => a.IsRunning == true && a.GetCurrentStatus() == status);

			using (new WebUi(iray, WebUi.Licensed()))
			using (var client = new NetGlobSocketUDP(DiscoveryProtocol.DiscoveryNetGlobSet))
			{
				string payload = null;
				client.ReceiveOn(VizBoostCommonParameters.UdpBroadcastDiscoveryReceiverPort, 10);
				client.GetReceiveEvent<SDiscoveryResponse>().Event += (response, address, port) => payload = response.Payload;
				client.SendGlob(new CDiscoveryQuery(), IPAddress.Loopback, VizBoostCommonParameters.UdpBroadcastDiscoveryServicePort);
				// Polls every 10 ms until the response handler has set a payload, giving up after
				// 10 seconds.
				for (var waited = 0; payload == null && waited < 10000; waited += 10)
				{
					Thread.Sleep(10);
				}

				// The payload is XML. The host names are looked up by id: LocalHostId 1 gives
				// "node-a" and ClusterHostId 2 gives "head-b".
				var answer = (BoostDiscoveryProtocolPayload)new XmlSerializer(typeof(BoostDiscoveryProtocolPayload)).Deserialize(new StringReader(payload));
				Assert.Equal(8300, answer.BoostPort);
				Assert.Equal("node-a", answer.LocalHostname);
				Assert.Equal("head-b", answer.ClusterHeadHostname);
			}
		}

		/// <summary>
		/// Turns TryGetStatus's callbacks into a blocking call. Either callback sets the event, and
		/// the wait fails the test after 20 seconds. It returns the error text, which is null on
		/// success, and passes the status out.
		/// </summary>
		private static string AskStatus(WebUi webUi, out BoostIrayStatus status)
		{
			BoostIrayStatus received = null;
			string error = null;
			using (var answered = new ManualResetEventSlim())
			{
				BoostStatusProxy.TryGetStatus(webUi.Client.BaseAddress.ToString(), s => { received = s; answered.Set(); }, e => { error = e; answered.Set(); });
				Assert.True(answered.Wait(TimeSpan.FromSeconds(20)));
			}
			status = received;
			return error;
		}

		[Fact]
		public void ClusterStatusIsAskedOfTheWebUi_AndRefusedWithoutLicence()
		{
			var running = new BoostIrayStatus { ListeningPort = 8300, RenderingState = "Rendering", ConnectedMachines = 3 };
			using (var webUi = new WebUi(Mock.Of<IBoostIrayAdapter>(a => a.GetCurrentStatus() == running), WebUi.Licensed()))
			{
				Assert.Null(AskStatus(webUi, out var status));
				Assert.Equal(3, status.ConnectedMachines);
				Assert.Equal("Rendering", status.RenderingState);
			}

			using (var webUi = new WebUi(Mock.Of<IBoostIrayAdapter>(a => a.GetCurrentStatus() == running), new SylerixLicenseController(null)))
			{
				// Without a licence the error text carries a 403 and no status is delivered.
				Assert.Contains("403", AskStatus(webUi, out var status));
				Assert.Null(status);
			}
		}
	}

	public class LicensingTests
	{
		[Fact]
		public void LicenceControllerRefusesCheckoutActivationAndLogin()
		{
			var notifications = new Mock<INotifications>();
			var controller = new SylerixLicenseController(notifications.Object);

			// Checkout fails and leaves AcquiredLicense null. Silent activation fails with an
			// empty feature set.
			Assert.False(controller.AcquireLicense(LicenseProduct.Visualize, new[] { LicenseFlavor.VizProfessional, LicenseFlavor.Elite }, true, false, out _));
			Assert.Null(controller.AcquiredLicense);
			Assert.False(controller.RunActivationSilent("user@example.com", out var features));
			Assert.Empty(features);

			controller.Login();
			// Login reports a licensing exception through the notifications service.
			notifications.Verify(n => n.ShowException(ExceptionNotificationTypes.Licensing, It.IsAny<string>()));
		}

		[Fact]
		public void RenderNodeDoesNotStartWithoutItsLicenceKeyGenerator()
		{
			// Launching a node throws a plain Exception with this exact message.
			var e = Assert.Throws<Exception>(() => Nodes.LaunchRemoteNode("127.0.0.1", 7000, 7001));
			Assert.Equal("Failure to register ExternalKeyGenerator", e.Message);
		}
	}

	public class BoostCommonOperationsTests
	{
		[Fact]
		public void CommonOperationsNameThisMachine()
		{
			var address = CommonOperations.GetIPAddress();
			// The address is either empty or an IPv4 text.
			Assert.True(address == "" || IPAddress.Parse(address).AddressFamily == AddressFamily.InterNetwork);
			Assert.Equal(Dns.GetHostName(), CommonOperations.GetMachineName());
			Assert.EndsWith(Environment.UserName, CommonOperations.GetUserName());
		}
	}
}
