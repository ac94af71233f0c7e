/*
 * Integration tests that start the queue server program as a separate Mono process on free
 * loopback ports and drive it over HTTP, through the queue service proxy and the application's
 * queue client. QueueServerProcess owns that process. Its constructor rewrites the settings in the
 * .config file beside the executable, Start launches the program and blocks until the public
 * monitor answers, and Dispose kills it. Tests send a saved project through private client methods
 * reached by reflection. They then poll job info, the job list and the scheduler's state file with
 * WaitUntil until the expected step or status appears. The last two tests run the local disk
 * output processor in-process on the shared queue storage, with no server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using System.Xml.Linq;
using Daldarix.Applications.Visualize;
using Daldarix.Cloud.Common;
using Daldarix.Cloud.Common.Server;
using Daldarix.Common.Base.Services;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Queue.Client.Manage;
using Daldarix.Queue.Server;
using Daldarix.Queue.UI.ViewModels;
using Daldarix.QueueServer.Common;
using Daldarix.Tests.Cloud;
using MindTouch.Dream;
using MindTouch.Tasking;
using Moq;
using Xunit;
using OutputSettings = Daldarix.RenderOutputSettings.Settings.RenderOutputSettings;

namespace Daldarix.Tests.Queue
{
	/// <summary>
	/// The queue server program, started with the README's command from the build folder after
	/// its configuration file is given these values (or left for the queue service to start).
	/// Its storage is the tests' queue storage, which StorageEngine finds beside its assembly,
	/// unless it is given one of its own.
	/// </summary>
	internal sealed class QueueServerProcess : IDisposable
	{
		/// <summary>
		/// The configuration file is this path with ".config" appended, and the constructor
		/// rewrites it in place for each instance.
		/// </summary>
		private static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VelroRo.Queue.Server.exe");
		/// <summary>
		/// Written into the configuration as the head node port and used in QueueEndpoint, then
		/// replaced in the constructor when queueOptions is given, so Url may point at a second
		/// port.
		/// </summary>
		internal readonly int Port = FreePort();
		/// <summary>
		/// Written as JobProcessorServicePort; one test posts to this port directly instead of
		/// going through the queue.
		/// </summary>
		internal readonly int processorPort = FreePort();
		/// <summary>
		/// Null means the shared queue storage path goes into the configuration and MONO_IOMAP
		/// stays in the child's environment.
		/// </summary>
		private readonly string storage;
		/// <summary>
		/// Stays null when the instance is built with start false, so Dispose then has nothing to
		/// kill.
		/// </summary>
		private Process process;

		/// <param name="queueOptions">Given another port once the configuration file is written, sets it in the Queue UI's options.</param>
		/// <param name="storage">A storage folder of its own, on which the server runs without MONO_IOMAP.</param>
		internal QueueServerProcess(bool testOnly, bool isLocalQueue, Action<int> queueOptions = null, string storage = null, bool start = true)
		{
			// Every configuration written here points at this path unless a storage folder is
			// passed, so the tests stop at once if it was not found.
			Assert.NotNull(QueueStorage.BasePath);
			this.storage = storage;
			XDocument config = XDocument.Load(Exe + ".config");
			var values = new Dictionary<string, object>
			{
				{ "PowerboostClusterHeadNodePort", Port }, { "IsLocalQueue", isLocalQueue }, { "QueueEndpoint", Url + "/Queue" },
				{ "JobProcessorServicePort", processorPort }, { "IsTestOnly", testOnly }, { "MaxRenderInactivityInSeconds", 1 },
				{ "StorageEngineBasePath", storage ?? QueueStorage.BasePath }
			};
			// Only setting elements whose name attribute is one of the keys are touched; other
			// settings keep their values, and a key with no matching element is simply not
			// written.
			foreach (XElement setting in config.Descendants("setting").Where(s => values.ContainsKey((string)s.Attribute("name"))))
			{
				// Values are written with ToString, so the booleans become "True" or "False" and
				// the ports plain decimal text.
				setting.Element("value").Value = values[(string)setting.Attribute("name")].ToString();
			}
			// Saved before the process starts, because the server reads the file when it launches.
			config.Save(Exe + ".config");
			if (queueOptions != null)
			{
				// The file already names the first port. For example, if the configuration says
				// 50001 and the callback writes 50002 into the Queue UI's options, Url then uses
				// 50002, so the server is reached only if it takes its port from those options.
				Port = FreePort();
				queueOptions(Port);
			}
			// With start false the server is left for the queue service to start, while the
			// configuration it will read is already written.
			if (start)
			{
				Start();
			}
		}

		/// <summary>
		/// Read from Port each time, so it follows the replacement made in the constructor.
		/// </summary>
		internal string Url => "http://localhost:" + Port;

		private static int FreePort()
		{
			// Binding port 0 lets the operating system pick an unused loopback port; the listener
			// is stopped at once so the server can bind that port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		private void Start()
		{
			// The executable is quoted so a base directory with spaces stays one argument to mono.
			var start = new ProcessStartInfo("mono", "\"" + Exe + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
			if (storage != null)
			{
				// Removed only from the child's copy of the environment, so Mono does not map
				// backslashes in paths and a storage folder whose name holds them keeps that name.
				start.EnvironmentVariables.Remove("MONO_IOMAP");
			}
			process = Process.Start(start);
			// Standard output is read asynchronously and discarded, so the child never blocks on a
			// full output pipe.
			process.OutputDataReceived += (sender, e) => { };
			process.BeginOutputReadLine();
			// Returns only once the server answers its public monitor, within WaitUntil's 60
			// seconds.
			QueueServerTests.WaitUntil(() => QueueServiceProxy.GetPublicMonitor(Url));
		}

		/// <summary>
		/// Killed as an ended process is, without a clean stop.
		/// </summary>
		internal void Restart()
		{
			// The new process reuses Port, processorPort, the same configuration and the same
			// storage, so only what the server wrote to disk carries over.
			Dispose();
			Start();
		}

		public void Dispose()
		{
			if (process == null)
			{
				return;
			}
			// WaitForExit makes sure the process has ended, and its ports and files are free,
			// before the next server starts.
			process.Kill();
			process.WaitForExit();
			process.Dispose();
		}
	}

	public class QueueServerTests
	{
		internal static void WaitUntil(Func<bool> condition)
		{
			// Polls every 500 ms for up to 60 seconds. The condition is checked before the
			// deadline, so a condition that turns true on the last pass still succeeds.
			DateTime end = DateTime.UtcNow + TimeSpan.FromSeconds(60);
			while (!condition())
			{
				Assert.True(DateTime.UtcNow < end, "timed out");
				Thread.Sleep(500);
			}
		}

		private static JobInfo Info(QueueServerProcess server, Guid jobId)
		{
			DreamStatus status;
			// Callers treat a null result as the job not being known yet.
			return QueueServiceProxy.TryGetJobInfo(server.Url, jobId, out status);
		}

		/// <summary>
		/// The application's queue client uploads a saved project to the server (past its check of
		/// the queue's Windows service) and returns the job's id.
		/// </summary>
		private static Guid SendProject(QueueServerProcess server, string lastSetUpFor = "local")
		{
			// The client's shared settings return this dictionary as QueuedJobs, so each job the
			// client queues appears here with the Url it was sent to.
			var queued = new Dictionary<Guid, string>();
			QueueClient client = Client(server, queued, Dispatcher.CurrentDispatcher, Mock.Of<IProductSettings>());
			RenderJobDm job = Project();

			// The private set-up runs first for lastSetUpFor ("powerboost" in one test), and the
			// enqueue below still targets "local".
			typeof(QueueClient).GetMethod("SetupServer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(client, new object[] { lastSetUpFor });
			// The handler takes a single object argument, so job and target are wrapped in an
			// inner array inside the argument array.
			typeof(QueueClient).GetMethod("HandleEnqueueFileInQueue", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(client, new object[] { new object[] { job, "local" } });

			// Single throws unless exactly one job was queued, so this also checks that the upload
			// produced one entry.
			Assert.Equal(server.Url, queued.Values.Single());
			return queued.Keys.Single();
		}

		/// <summary>
		/// One worker thread uploads the jobs of every client, after another job set the client up
		/// for its own host.
		/// </summary>
		[Fact]
		public void JobForTheLocalQueueGoesThereAfterASetUpForPowerboost()
		{
			using (var server = new QueueServerProcess(testOnly: true, isLocalQueue: true))
			{
				// Passes when SendProject's own asserts hold, that is, the job reached this local
				// server despite the earlier set-up for another host.
				SendProject(server, "powerboost");
			}
		}

		/// <summary>
		/// The application's queue client for the server's port; the jobs it queued are kept in queued.
		/// </summary>
		private static QueueClient Client(QueueServerProcess server, Dictionary<Guid, string> queued, Dispatcher mainDispatcher, IProductSettings product)
		{
			var shared = new Mock<ISharedApplicationSettings>();
			// SetupProperty makes LocalQueuePort a stored property starting at the server's port,
			// so the client can both read and change it.
			shared.SetupProperty(s => s.LocalQueuePort, server.Port);
			shared.Setup(s => s.QueuedJobs).Returns(queued);
			shared.Setup(s => s.PowerboostServer).Returns("localhost");
			return new QueueClient(Mock.Of<INotifications>(), shared.Object, mainDispatcher, new DummyProgressManager(), product, Mock.Of<IUserSettings>());
		}

		private static RenderJobDm Project()
		{
			var settings = new OutputSettings { Filename = ProjectFolder.Create(), ProjectName = "House" };
			settings.SizeSettings.ReferenceWidthPixels = 640;
			settings.SizeSettings.ReferenceHeightPixels = 480;
			settings.OutputSettings.OutputFolder = "renders";
			// A new job id on each call, so two SendProject calls give two distinct jobs.
			return new RenderJobDm { JobInfoDm = new VizJobInfoDm("alice", Guid.NewGuid(), settings, new RenderDeviceConfiguration()) };
		}

		/// <summary>
		/// Whether the scheduler's state file lists the job as given to a processor.
		/// </summary>
		private static bool Working(Guid jobId)
		{
			string working = StorageEngine.GetFullyQualifiedStateFileName("processorscheduler");
			// False until the scheduler has written its state file; after that it is a plain text
			// search for the job id.
			return File.Exists(working) && File.ReadAllText(working).Contains(jobId.ToString());
		}

		private static bool Finished(QueueServerProcess server, Guid jobId, JobStatus status)
		{
			JobInfo info = Info(server, jobId);
			// The status alone is not enough; the job must also have reached the workflow's last
			// step.
			return info != null && info.JobStatus == status && info.CurrentStep == WorkFlowStep.LastStep;
		}

		[Fact]
		public void QueuedProjectRunsThroughTheTestWorkflow()
		{
			using (var server = new QueueServerProcess(testOnly: true, isLocalQueue: true))
			{
				Assert.Equal(QueueStatus.Paused, QueueServiceProxy.GetQueueStatus("http://127.0.0.1:" + server.Port));
				Guid jobId = SendProject(server);
				Guid removedId = SendProject(server);
				JobInfo queued = Info(server, jobId);

				Assert.Null(new StorageEngine().GetMissingFilesList(jobId));
				// The queue is still paused, so the job waits at its copy step.
				Assert.Equal(WorkFlowStep.CopyToJobFolder, queued.CurrentStep);
				// Intersect keeps the order of the server's list, so this also checks that the
				// first job sent comes before the second.
				Assert.Equal(new[] { jobId, removedId }, QueueServiceProxy.GetJobList(server.Url, queued).Intersect(new[] { jobId, removedId }));
				QueueServiceProxy.RemoveJob(server.Url, removedId);
				// Removal is not immediate, so the list is polled.
				WaitUntil(() => !QueueServiceProxy.GetJobList(server.Url, queued).Contains(removedId));

				// The job is paused before the queue runs; 2.5 seconds later it must still be
				// paused for editing, not taken by the running queue.
				QueueServiceProxy.PauseJob(server.Url, jobId);
				QueueServiceProxy.SetQueueStatus(server.Url, QueueStatus.Running);
				Thread.Sleep(2500);
				Assert.True(QueueServiceProxy.GetJobPosition(server.Url, jobId).IsPausedForEditing);
				QueueServiceProxy.UnPauseJob(server.Url, queued);
				var steps = new List<WorkFlowStep>();
				WaitUntil(() =>
				{
					// Each poll records the current step (None while no info is returned), so
					// Rendering is found only if a poll happened to land during that step.
					steps.Add(Info(server, jobId)?.CurrentStep ?? WorkFlowStep.None);
					return Finished(server, jobId, JobStatus.Completed);
				});

				Assert.Contains(WorkFlowStep.Rendering, steps);
				// A completed job leaves the job list.
				Assert.DoesNotContain(jobId, QueueServiceProxy.GetJobList(server.Url, queued));
			}
		}

		/// <summary>
		/// With no queue server running, the application's queue client, given the application's own
		/// product settings, has the queue service started (the server program beside it) and sends
		/// the project to it; notifications go to a dispatcher of their own, as the application's main one.
		/// </summary>
		[Fact]
		public void ProjectQueuedWithNoServerRunningStartsTheQueueServer()
		{
			// The test needs the service stopped at first, so that queuing the project is what
			// starts it.
			Assert.False(ServicesUtility.IsServiceRunning(ServicesUtility.QUEUE_SERVICE_NAME));
			Dispatcher dispatcher = null;
			// A background thread runs its own dispatcher loop and stands in for the application's
			// main dispatcher; dispatcher is read only after the thread has set it.
			new Thread(() => { dispatcher = Dispatcher.CurrentDispatcher; Dispatcher.Run(); }) { IsBackground = true }.Start();
			WaitUntil(() => dispatcher != null);
			// start false leaves the server for the queue service to start, but the configuration
			// it reads already holds this instance's ports.
			using (var server = new QueueServerProcess(testOnly: true, isLocalQueue: true, start: false))
			{
				try
				{
					var queued = new Dictionary<Guid, string>();
					var product = new VisualizeProductSettings(Mock.Of<ICommandLine>());

					Client(server, queued, dispatcher, product).DoEnqueueFileInQueueInParallel(Project(), "local");

					// The enqueue runs in parallel, so the queued dictionary is polled rather than
					// read at once.
					WaitUntil(() => queued.Count == 1);
					JobInfo job = Info(server, queued.Keys.Single());
					Assert.Equal(server.Url, queued.Values.Single());
					Assert.Contains(job.JobId, QueueServiceProxy.GetJobList(server.Url, job));
				}
				finally
				{
					// Stopped even when an assert fails, so the next test again finds no service
					// running.
					ServicesUtility.StopService(ServicesUtility.QUEUE_SERVICE_NAME);
					dispatcher.InvokeShutdown();
				}
				Assert.False(ServicesUtility.IsServiceRunning(ServicesUtility.QUEUE_SERVICE_NAME));
				// The monitor no longer answering shows that the server was the one the service
				// started.
				Assert.False(QueueServiceProxy.GetPublicMonitor(server.Url));
			}
		}

		[Fact]
		public void RequestWithoutTheInternalHeadersOrForAnotherHostIsRefused()
		{
			using (var server = new QueueServerProcess(testOnly: true, isLocalQueue: false))
			{
				string otherHost = "http://127.0.0.1:" + server.Port;
				// A bare Plug without the internal headers; Wait blocks until the response
				// arrives.
				DreamMessage unauthenticated = Plug.New(server.Url).At("Queue").At("QueueStatus").Get(new Result<DreamMessage>()).Wait();
				var settings = new OutputSettings { Filename = ProjectFolder.Create(), ProjectName = "House" };

				Assert.Equal(DreamStatus.Forbidden, unauthenticated.Status);
				Assert.Equal(QueueStatus.Running, QueueServiceProxy.GetQueueStatus(server.Url));
				Assert.Equal(QueueStatus.Unspecified, QueueServiceProxy.GetQueueStatus(otherHost));
				Assert.Null(QueueServiceProxy.CreateJob(otherHost, "alice", settings, new RenderDeviceConfiguration(), Guid.NewGuid()));
				Assert.True(QueueServiceProxy.GetPublicMonitor(otherHost));
			}
		}

		/// <summary>
		/// A request for localhost that comes from this machine's network address, as a caller on
		/// another machine sends it, with the internal headers.
		/// </summary>
		[Fact]
		public void RequestForLocalhostFromAnotherAddressIsRefused()
		{
			// The first non-loopback IPv4 address of any interface; First throws on a machine that
			// has none.
			IPAddress own = NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address)
				.First(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
			using (var server = new QueueServerProcess(testOnly: true, isLocalQueue: false))
			{
				// The URL reaches loopback and the Host header says localhost, but the socket is
				// bound to the machine's own address, so the server sees a non-loopback source.
				var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + server.Port + "/Queue/QueueStatus");
				request.Host = "localhost:" + server.Port;
				request.ServicePoint.BindIPEndPointDelegate = (point, remote, retries) => new IPEndPoint(own, 0);
				request.Method = "POST";
				request.ContentType = MimeType.XML.ToString();
				// Copies the internal headers from an authenticated plug, so only the source
				// address marks the request as foreign.
				foreach (var header in AuthenticatedServiceProxy.GetAuthenticatedPlug(server.Url).Headers)
				{
					request.Headers[header.Key] = header.Value;
				}
				// The body asks the server to pause the queue.
				byte[] body = Encoding.UTF8.GetBytes(QueueEngineDreamParser.WrapQueueStatus(QueueStatus.Paused).ToPrettyString());
				using (Stream stream = request.GetRequestStream())
				{
					stream.Write(body, 0, body.Length);
				}

				// A refusal may come back as an error status, which GetResponse throws on, so the
				// outcome is checked through the queue status instead.
				Record.Exception(() => request.GetResponse().Close());

				// Still Running means the pause was not applied.
				Assert.Equal(QueueStatus.Running, QueueServiceProxy.GetQueueStatus(server.Url));
			}
		}

		[Fact]
		public void JobWorkingWhenTheServerEndsRunsAfterItsRestart()
		{
			using (var server = new QueueServerProcess(testOnly: true, isLocalQueue: false))
			{
				Guid jobId = SendProject(server);
				// The job is known to be with a processor only once the scheduler's state file
				// lists it; the kill happens after that.
				WaitUntil(() => Working(jobId));

				server.Restart();

				// Completion after the restart shows that the job was picked up again from the
				// saved state.
				WaitUntil(() => Finished(server, jobId, JobStatus.Completed));
			}
		}

		/// <summary>
		/// A job given to the server's job processor service at its copy step goes back into the
		/// queue once that step ends.
		/// </summary>
		[Fact]
		public void JobGivenToTheJobProcessorServiceIsReportedToTheQueue()
		{
			using (var server = new QueueServerProcess(testOnly: true, isLocalQueue: true))
			{
				// A job at its first step, sent straight to the processor port, so the queue sees
				// it only once the processor reports back.
				var job = new JobInfo("alice", "House", Guid.NewGuid(), new OutputSettings(), new RenderDeviceConfiguration(), WorkFlowStep.Initialize);

				Plug.New("http://localhost:" + server.processorPort).At("JobProcessor").At("Process").Post(QueueEngineDreamParser.WrapJobInfo(job));

				WaitUntil(() => QueueServiceProxy.GetJobList(server.Url, job).Contains(job.JobId));
			}
		}

		[Fact]
		public void RenderWithoutTheOfflineRendererFailsAfterItsAttempts()
		{
			// testOnly false runs the real workflow, and no offline renderer is started here.
			using (var server = new QueueServerProcess(testOnly: false, isLocalQueue: false))
			{
				Guid jobId = SendProject(server);

				JobInfo info = null;
				// The assignment keeps the last info read. The wait ends only when the job failed
				// on its third attempt, has left the scheduler and has left the job list.
				WaitUntil(() => (info = Info(server, jobId))?.JobStatus == JobStatus.Failed && info.CurrentJobAttemptNumber == 3
					&& !Working(jobId) && !QueueServiceProxy.GetJobList(server.Url, info).Contains(jobId));

				// The failure happens at rendering, after the copy: the project's texture is
				// already in the job's folder.
				Assert.Equal(WorkFlowStep.Rendering, info.CurrentStep);
				Assert.True(File.Exists(Path.Combine(StorageEngine.GetHashedJobBifPath(info.UserName, "House", jobId), ProjectFolder.TexturePath)));
			}
		}

		/// <summary>
		/// The Queue UI's options are written into the program data copy of the server's configuration
		/// (the message box that reports it afterwards is WPF, which does not run here).
		/// </summary>
		[Fact]
		public void ServerListensOnThePortSetInTheQueueOptions()
		{
			string written = ProductSettingsExtensions.GetTargetConfigurationPathForWriting(new QueueServerProductSettings().ExeName);
			// Created so the view model can write the configuration copy into it.
			Directory.CreateDirectory(Path.GetDirectoryName(written));
			var product = new Mock<IProductSettings>();
			// RelatedProducts names the queue server's product settings, whose configuration the
			// options are written to.
			product.Setup(p => p.RelatedProducts).Returns(new List<IProductSettings> { new QueueServerProductSettings() });
			try
			{
				using (var server = new QueueServerProcess(testOnly: true, isLocalQueue: false,
					port => Record.Exception(() => new QueueOptionsViewModel(Mock.Of<ISharedApplicationSettings>(), product.Object) { QueuePort = port.ToString() }.CopyViewModelToDataModel())))
				{
					// Url uses the port from the options, so a running status shows that the
					// server listens there.
					Assert.Equal(QueueStatus.Running, QueueServiceProxy.GetQueueStatus(server.Url));
				}
			}
			finally
			{
				// Removed so later server runs do not read this port from it.
				File.Delete(written);
			}
		}

		/// <summary>
		/// The storage folder's name holds backslashes, as the default C:\ProgramData\Daldarix\Queue does here;
		/// without MONO_IOMAP the folder keeps that name on disk.
		/// </summary>
		[Fact]
		public void JobInAStorageFolderWhoseNameHoldsBackslashesIsCopiedToItsJobFolder()
		{
			// On Unix the backslashed string is not a rooted path, so Path.Combine makes it a
			// single folder name inside a fresh temp folder.
			string storage = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), @"C:\ProgramData\Daldarix\Queue");
			using (var server = new QueueServerProcess(testOnly: false, isLocalQueue: false, storage: storage))
			{
				Guid jobId = SendProject(server);

				// Reaching Rendering shows that the copy into the job folder worked with this
				// storage path.
				WaitUntil(() => Info(server, jobId)?.CurrentStep == WorkFlowStep.Rendering);
			}
		}

		[Fact]
		public void OutputStepCopiesTheRendersToThePublicFolderAndZipsThem()
		{
			Assert.NotNull(QueueStorage.BasePath);
			var job = new JobInfo("alice", "House", Guid.NewGuid(), new OutputSettings(), new RenderDeviceConfiguration());
			string output = StorageEngine.GetHashedJobOutputPath("alice", "House", job.JobId);
			// One render at the top level and one in a subfolder, so both the copy and the zip
			// must keep folder structure.
			Directory.CreateDirectory(Path.Combine(output, "frames"));
			File.WriteAllBytes(Path.Combine(output, "front.png"), new byte[] { 1 });
			File.WriteAllBytes(Path.Combine(output, "frames", "0001.png"), new byte[] { 2 });
			JobInfo completed = null;

			// Start finishes its work before returning, since completed is read right after it.
			new LocalDiskOutputProcessor { ProcessComplete = j => completed = j }.Start(job);

			string share = StorageEngine.GetPublicJobOutputPath(job.JobId);
			Assert.Equal(JobStatus.Completed, completed.JobStatus);
			Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Path.Combine(share, "frames", "0001.png")));
			using (ZipArchive zip = ZipFile.OpenRead(StorageEngine.GetJobOutputZipAbsoluteFilename(job.JobId)))
			{
				// Zip entry names use forward slashes, and an ordinal sort makes the comparison
				// independent of entry order.
				Assert.Equal(new[] { "frames/0001.png", "front.png" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal));
			}
		}

		[Fact]
		public void OutputStepKilledBeforeItsCopy_IsAbortedAndNotCompleted()
		{
			Assert.NotNull(QueueStorage.BasePath);
			var job = new JobInfo("alice", "House", Guid.NewGuid(), new OutputSettings(), new RenderDeviceConfiguration());
			string output = StorageEngine.GetHashedJobOutputPath("alice", "House", job.JobId);
			Directory.CreateDirectory(output);
			File.WriteAllBytes(Path.Combine(output, "front.png"), new byte[] { 1 });
			JobInfo completed = null, aborted = null;
			var processor = new LocalDiskOutputProcessor { ProcessComplete = j => completed = j, ProcessAborted = j => aborted = j };

			// Kill before Start makes the processor abort at once: it reports the same job as
			// aborted, never as complete, and writes no zip.
			processor.Kill();
			processor.Start(job);

			Assert.Same(job, aborted);
			Assert.Null(completed);
			Assert.False(File.Exists(StorageEngine.GetJobOutputZipAbsoluteFilename(job.JobId)));
		}
	}
}
