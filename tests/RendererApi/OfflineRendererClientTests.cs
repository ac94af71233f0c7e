/*
 * Checks the offline renderer client from three sides: the command line built from render
 * settings, a connected run in which the test acts as the renderer over a local TCP link, and
 * process exits that become failure or disconnect events. Each test instance owns a fresh
 * temporary folder that holds the project path, the outputs and a shell script. The script sleeps,
 * so the client's process stays alive while the test answers in the renderer's place. Stop must
 * run after every connected run, before the client is disposed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Daldarix.Cloud.Common;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.Net;
using Daldarix.Common.Base.Process;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.System;
using Daldarix.Raytrace.RendererApi.Mapper.Offline;
using Moq;
using Xunit;
using OutputSettings = Daldarix.RenderOutputSettings.Settings.RenderOutputSettings;

namespace Daldarix.Tests.RendererApi
{
	public class OfflineRendererClientTests : IDisposable
	{
		/// <summary>
		/// One bound shared by WaitUntil, the listener thread's join and the monitor thread's join
		/// in Stop.
		/// </summary>
		private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);
		/// <summary>
		/// xUnit builds a new instance for each test, so no two tests share this folder or the
		/// files written into it.
		/// </summary>
		private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "offline-" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose()
		{
			// The delete is recursive, so it also removes the script and any render outputs.
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// These values reappear in the expected command line: the project in the folder, job
		/// "front", 100 frames and 320 by 200 pixels.
		/// </summary>
		private OutputSettings Settings()
		{
			var settings = new OutputSettings { Filename = Path.Combine(folder, "Showroom.svpj"), RenderEngine = RenderEngine.Stellar };
			settings.OutputSettings.OutputFolder = folder;
			settings.OutputSettings.JobName = "front";
			settings.QualitySettings.RenderingMethod = RenderingMethodEnum.Accurate;
			settings.QualitySettings.TerminationCriterion = RefineUntils.FrameCount;
			settings.QualitySettings.FrameCount = 100;
			settings.SizeSettings.ReferenceWidthPixels = 320;
			settings.SizeSettings.ReferenceHeightPixels = 200;
			return settings;
		}

		/// <summary>
		/// The condition is checked before the clock, so a condition that is already true returns
		/// at once. Otherwise it is polled every 10 ms until the shared timeout fails the test.
		/// </summary>
		private static void WaitUntil(Func<bool> condition)
		{
			DateTime end = DateTime.UtcNow + Timeout;
			while (!condition())
			{
				Assert.True(DateTime.UtcNow < end, "timed out");
				Thread.Sleep(10);
			}
		}

		[Fact]
		public void CommandLine_IsBuiltFromTheRenderSettings()
		{
			var settings = Settings();
			// The LINQ setup makes the nested RenderingSettings report ApplyTrialWatermark as
			// true, which is what puts "-trial" into the parameters.
			var product = Mock.Of<IRenderingProductSettings>(p => p.RenderingSettings.ApplyTrialWatermark == true);
			var devices = new RenderDeviceConfiguration { IsCpuEnabled = true, CpuLoad = 0.5f, MaximumCpuLoad = 1f };

			var parameters = OfflineRendererStarter.GetParametersFromRenderDefAndProductSettings(settings, product, devices, Mock.Of<ICommandLine>());

			// The output prefix is the folder combined with the job name. The closing quote is
			// left out, so anything the starter appends after "front" still matches.
			Assert.StartsWith($"-file \"{settings.Filename}\" -trial -out \"{Path.Combine(folder, "front")}", parameters);
			Assert.Contains(" -frames 100 -res 320 200 -stellar -renderer Accurate -tilingStrategy Default", parameters);
			Assert.Contains(" -cpuload 0.5 -maxCpuload 1", parameters);
			// The settings enable no animation, so no animation flag may appear.
			Assert.DoesNotContain("-animation", parameters);
		}

		[Fact]
		public void ConnectedRenderer_SendsTheRenderDefinition_AndFollowsTheRenderersMessages()
		{
			int port = TCPListener.FindOpenListeningPort(23456);
			var listener = new TCPListener(OfflineRendererProtocol.OfflineRendererNetGlobSet);
			NetGlobSocketTCP rendererSide = null;
			SSetRenderDefinitionAndStart definition = null;
			var stopped = false;
			// The handler runs when the client connects. It keeps the renderer-side socket and
			// records the two messages the client sends: the definition on start and the stop
			// request after Kill.
			listener.NewTCPConnection += socket =>
			{
				rendererSide = socket;
				socket.GetReceiveEvent<SSetRenderDefinitionAndStart>().Event += (message, address, sourcePort) => definition = message;
				socket.GetReceiveEvent<SRequestStop>().Event += (message, address, sourcePort) => stopped = true;
			};
			var listening = new Thread(() => listener.AwaitConnectionsOn(port, true));
			listening.Start();
			var client = new ConnectedOfflineRenderer { DispatchEvents = false };
			RenderCompletionEventArgs completion = null;
			client.RenderComplete += (sender, e) => completion = e;
			try
			{
				// The script from RendererProcess is launched as the renderer process. The CPU
				// flag set here is read back from the received definition below.
				client.ProcessStartAndInitiateMonitoreThread(port, Settings(), null, null, RendererProcess(folder), new RenderDeviceConfiguration { IsCpuEnabled = true });

				Assert.True(listening.Join(Timeout));
				// The definition arrives on the socket's receive path, so it is polled for rather
				// than read at once.
				WaitUntil(() => definition != null);
				Assert.Equal(Path.Combine(folder, "Showroom.svpj"), definition.RenderOutputSettings.Filename);
				Assert.Equal(320u, definition.RenderOutputSettings.SizeSettings.ReferenceWidthPixels);
				Assert.True(definition.DeviceConfiguration.IsCpuEnabled);

				rendererSide.SendGlob(new CRenderStateChanged { CurrentState = JobStatus.Rendering });
				rendererSide.SendGlob(new CRenderProgressChanged { CurrentProgress = 50f, ElapsedTime = TimeSpan.FromSeconds(3) });
				// Progress is sent after the state change, and the test waits on it before reading
				// JobStatus and ElapsedTime.
				WaitUntil(() => client.CurrentProgress == 50f);
				Assert.Equal(JobStatus.Rendering, client.JobStatus);
				Assert.Equal(TimeSpan.FromSeconds(3), client.ElapsedTime);

				rendererSide.SendGlob(new CRenderComplete { OutputDirectory = folder, OutputFilenames = { Path.Combine(folder, "front.png") } });
				WaitUntil(() => completion != null);
				Assert.Equal(new[] { Path.Combine(folder, "front.png") }, completion.YieldOutputFilenameList);

				// Kill must make the client send SRequestStop, which the handler above records as
				// stopped.
				client.Kill();
				WaitUntil(() => stopped);
			}
			finally
			{
				// Stop runs in finally, so a failed assertion still ends the sleeping process and
				// joins the monitor thread.
				Stop(client);
				rendererSide?.Dispose();
			}
		}

		/// <summary>
		/// The offline renderer's process: it stays up while the test answers in its place.
		/// </summary>
		internal static string RendererProcess(string folder)
		{
			// The script is written into the test folder, so Dispose removes it.
			var process = Path.Combine(folder, "OfflineRenderer.sh");
			// exec replaces the shell with sleep, so killing the started process also ends the
			// sleep.
			File.WriteAllText(process, "#!/bin/sh\nexec sleep 60\n");
			// chmod is waited for because the file must be executable before the client starts it.
			Process.Start("chmod", "+x " + process).WaitForExit();
			return process;
		}

		/// <summary>
		/// The monitor thread holds the network listener until it sees the process end, and a
		/// disposed process never does: it is waited for before the client is disposed.
		/// </summary>
		internal static void Stop(ConnectedOfflineRenderer client)
		{
			// The thread is read before the kill, and a null thread is accepted below when no
			// monitor was started.
			var monitor = client.MonitorThread;
			if (!client.OfflineRendererProcess.HasExited)
				client.OfflineRendererProcess.Kill();
			Assert.True(monitor == null || monitor.Join(Timeout));
			client.Dispose();
		}

		/// <summary>
		/// The offline renderer exits with -2 when it cannot acquire a licence.
		/// </summary>
		private class UnlicensedRendererLauncher : IProcessLauncher
		{
			public Process CurrentProcess { get; private set; }

			/// <summary>
			/// The exit code the client reads comes from this property, not from the real process.
			/// The default -2 models a missing licence, and another test sets 1.
			/// </summary>
			public int CurrentProcessExitCode { get; set; } = -2;

			public int LaunchProcess(string applicationName, string arguments) => LaunchProcess(applicationName, arguments, true);

			public int LaunchProcess(string applicationName, string arguments, bool createNoWindow)
			{
				// "true" exits at once, and waiting here means the client always receives a
				// process that has already ended.
				CurrentProcess = Process.Start("true");
				CurrentProcess.WaitForExit();
				return CurrentProcess.Id;
			}

			public void KillAndDisposeProcess()
			{
			}
		}

		[Fact]
		public void RendererExitingWithoutALicence_IsReportedAsALicensingError()
		{
			var client = new BaseConnectedOfflineRenderer(new UnlicensedRendererLauncher()) { MaxRenderInactivityInSeconds = 60 };
			RenderFailureEventArgs failure = null;
			var disconnected = false;
			client.RenderFailed += (sender, e) => failure = e;
			client.RendererDisconnectedOrKilled += (sender, e) => disconnected = true;

			// The assertions run right after StartProcess returns, so the failure event must have
			// been raised before it returns.
			client.StartProcess(Settings(), null, new RenderDeviceConfiguration(), null);

			Assert.Equal(RendererErrorCodeEnum.LicensingError, failure.ErrorCode);
			Assert.Equal("OfflineRenderer was not able to acquire a license", failure.ErrorMessage);
			// A licensing failure must not also be reported as a disconnect.
			Assert.False(disconnected);
		}

		[Fact]
		public void RendererExitingWithAnError_IsReportedAsOneDisconnect()
		{
			var client = new BaseConnectedOfflineRenderer(new UnlicensedRendererLauncher { CurrentProcessExitCode = 1 }) { MaxRenderInactivityInSeconds = 5 };
			var disconnects = 0;
			// The count is raised with Interlocked so it stays exact if the event is raised from
			// another thread.
			client.RendererDisconnectedOrKilled += (sender, e) => Interlocked.Increment(ref disconnects);

			client.StartProcess(Settings(), null, new RenderDeviceConfiguration(), null);

			// An exit code of 1 must give exactly one disconnect, not one per place that notices
			// the exit.
			Assert.Equal(1, disconnects);
		}
	}
}
