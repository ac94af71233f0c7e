/*
 * Tests the render node side of the NordaTor cluster, plus its settings and licensing. A HubClient
 * registers with a local long-polling hub and passes the hub's render calls on to a mocked hub
 * manager. BoostSettings are saved on every change and read back by new instances, and the licence
 * controller refuses every request. WaitFor bridges the asynchronous hub handling.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Boost.Common;
using Boost.NordaTor;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Licensing;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Licensing.LicensingSolidworks;
using Moq;
using Xunit;

namespace Daldarix.Tests.NordaTor
{
	public class HubClientTests
	{
		private static void WaitFor(Func<bool> condition)
		{
			// Polls every 20 ms for up to 20000 ms. The final assertion checks the condition
			// again, so a timeout fails the test instead of returning quietly.
			for (var waited = 0; !condition() && waited < 20000; waited += 20)
			{
				Thread.Sleep(20);
			}

			Assert.True(condition());
		}

		[Fact]
		public void NodeRegistersWithTheHubAndFollowsItsRenderCalls()
		{
			// 8589934592 bytes is 8 × 1024³, which the registration must report as 8.0 formatted
			// with N and followed by GB.
			var gpu = Mock.Of<IGpuInfo>(g => g.Description == "Test GPU" && g.DedicatedVideoMemory == 8589934592L);
			var systemInfo = Mock.Of<ISystemInfo>(i => i.GpuInfoList == new[] { gpu } && i.ProcessorName == "Test CPU" && i.HasCudaGpus == true);
			var settings = new Mock<IBoostSettings>();
			settings.SetupProperty(s => s.RenderEnabled, true);
			var hubManager = new Mock<IHubManager>();

			using (var hub = new LongPollingHub())
			using (var client = new HubClient(hubManager.Object, systemInfo, settings.Object, "127.0.0.1", hub.Port, 7002))
			{
				hub.Call("RequestDetails");
				// Each recorded invocation holds the method name under "M" and the JSON arguments
				// under "A". TryTake waits up to 20000 ms for one.
				Assert.True(hub.Invocations.TryTake(out var register, 20000));
				Assert.Equal("RegisterNode", (string)register["M"]);
				Assert.Equal(new object[] { CommonOperations.GetMachineName(), CommonOperations.GetIPAddress(), "Test GPU", $"{8.0:N} GB", "Test CPU", true, true },
					register["A"].Select(a => ((Newtonsoft.Json.Linq.JValue)a).Value).ToArray());
				Assert.Equal(ClusterConnectionStatus.Connected, client.ClusterConnectionStatus);

				// Rendering enabled: the node program is launched as 064 does, which stops at its
				// missing key generator, so no render is reported started.
				hub.Call("PrepareForRender", "127.0.0.1", 7001, "Render 1", true);
				hub.Call("SetStatus", "Render 1", ClusterRenderingStatus.Rendering);
				WaitFor(() => hubManager.Invocations.Any(i => i.Method.Name == nameof(IHubManager.SetStatus)));
				hubManager.Verify(m => m.NotifyRenderStarted(It.IsAny<string>()), Times.Never);
				hubManager.Verify(m => m.SetStatus("Render 1", ClusterRenderingStatus.Rendering));

				// Rendering disabled: the coordinator is told, and the render is reported without a launch.
				settings.Object.RenderEnabled = false;
				// Setting a property on the mock raises no event, so PropertyChanged is raised by
				// hand to let the client see the change.
				settings.Raise(s => s.PropertyChanged += null, new PropertyChangedEventArgs(nameof(IBoostSettings.RenderEnabled)));
				Assert.True(hub.Invocations.TryTake(out var enableChanged, 20000));
				Assert.Equal("NotifyNodeEnableChanged", (string)enableChanged["M"]);
				Assert.False((bool)enableChanged["A"][0]);
				hub.Call("PrepareForRender", "127.0.0.1", 7001, "Render 2", true);
				hub.Call("FinalizeRender", "Render 2", ClusterRenderingStatus.Completed);
				WaitFor(() => hubManager.Invocations.Any(i => i.Method.Name == nameof(IHubManager.FinalizeRender)));
				hubManager.Verify(m => m.NotifyRenderStarted("Render 2"));
				hubManager.Verify(m => m.FinalizeRender("Render 2", ClusterRenderingStatus.Completed));
			}
		}
	}

	public class NordaTorSettingsTests
	{
		[Fact]
		public void SettingsAreSavedOnEveryChangeAndReloaded()
		{
			var settings = new BoostSettings();
			try
			{
				// Each setter saves at once, which is why a fresh BoostSettings reads these values
				// back without any save call.
				settings.IsCoordinator = true;
				settings.CoordinatorIPAddress = "127.0.0.1";
				settings.BoostPort = 8101;
				settings.RenderEnabled = false;

				var reloaded = new BoostSettings();
				Assert.True(reloaded.IsCoordinator);
				Assert.Equal("127.0.0.1", reloaded.CoordinatorIPAddress);
				Assert.Equal(8101, reloaded.BoostPort);
				Assert.False(reloaded.RenderEnabled);
				Assert.Equal(8002, reloaded.NordaTorPort);

				// A value saved by the second instance reaches the first one only through Reload.
				reloaded.BoostPort = 8102;
				settings.Reload();
				Assert.Equal(8102, settings.BoostPort);
			}
			finally
			{
				// Running ResetAndSave in finally restores the stored defaults even when an
				// assertion fails, so the persisted settings do not carry into later runs. The
				// default BoostPort is 8001.
				settings.ResetAndSave();
			}

			Assert.Equal(8001, new BoostSettings().BoostPort);
		}
	}

	public class NordaTorLicensingTests
	{
		[Fact]
		public void StartStopsAtTheBoostLicenceAndTheLicenceCommandsAreRefused()
		{
			var controller = new SylerixLicenseController(Mock.Of<INotifications>());

			Assert.False(controller.AcquireLicense(LicenseProduct.Boost, new[] { LicenseFlavor.Boost }, true, false, out _, ""));
			Assert.False(controller.RunActivationWizard());
			Assert.False(controller.RunDeactivationWizard());
			Assert.False(controller.ShowSnlManager());
			Assert.False(controller.CheckForUpdates());
		}
	}
}
