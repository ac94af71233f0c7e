/*
 * Saves a small project into a temporary folder for each test, then runs the offline renderer
 * through a fresh context chain built from command-line arguments and checks its exit code and the
 * files it writes. The constructor uses the renderer test contexts to open a project, add a second
 * camera and save it. Render and Launch build a bootstrap, shell and document context and call
 * DoOfflineRendering, and Render keeps the document so a test can read the output settings the run
 * ended with. The TCP test runs Launch in a second application domain on its own thread, while a
 * client in this domain sends the render definition and waits for the completion event. Dispose
 * deletes the folder with everything written into it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Daldarix.Cloud.Common;
using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.AppFramework.Environment;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Net;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Forms;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.RendererApi.Mapper.Offline;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Rendering.OfflineRendererApplication.Manage;
using Daldarix.Rendering.RenderExecutors;
using Daldarix.Rendering.RenderExecutors.Helpers;
using Daldarix.Rendering.RenderExecutors.Manage;
using Daldarix.Tests.RendererApi;
using Moq;
using Xunit;
using Bitmap = System.Drawing.Bitmap;
using OutputSettings = Daldarix.RenderOutputSettings.Settings.RenderOutputSettings;

namespace Daldarix.Tests.OfflineRenderer
{
	/// <summary>
	/// The console offline renderer's bootstrap services, as its program declares them.
	/// </summary>
	[Parent(typeof(IRootContext))]
	public interface IOfflineRendererTestBootstrapContext : IAssetBootstrapContext, IAppFrameworkBootstrapContext
	{
		/// <summary>
		/// Each member binds a service interface to the class the context builds for it; Launch
		/// promotes this context as the default bootstrap, so these are the bindings every offline
		/// run in this file uses.
		/// </summary>
		[Implementation(typeof(FalseSystemTrayIcon))]
		ISystemTrayIcon SystemTrayIcon { get; }

		[Implementation(typeof(ConsoleUserWarnings))]
		IUserWarnings UserWarnings { get; }

		[Implementation(typeof(FakeCudaInfo))]
		ICudaInfo CudaInfo { get; }

		[Implementation(typeof(DummyDirectXInfo))]
		IDirectXInfo DirectXInfo { get; }

		[Implementation(typeof(LoggingOnlyNotifications))]
		INotifications Notifications { get; }
	}

	/// <summary>
	/// A saved project (two models, a camera, a background) rendered as the console offline renderer's
	/// Launch does once its licence check has passed: shell and document contexts, then DoOfflineRendering.
	/// </summary>
	public class OfflineRenderingTests : IDisposable
	{
		/// <summary>
		/// A unique folder is created while the field is initialised, before the constructor body
		/// runs, so the constructor can save the project into it; xUnit makes a new instance per
		/// test, so each test gets its own folder.
		/// </summary>
		private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "offline-" + Guid.NewGuid().ToString("N"))).FullName;
		/// <summary>
		/// Full path of the saved project, which tests pass after "-file".
		/// </summary>
		private readonly string project;
		/// <summary>
		/// Set through Render's out parameter, so after a run a test can read the document
		/// context's RenderDefinitionProv output settings; Launch called from SeparateRenderer
		/// discards it.
		/// </summary>
		private IOfflineRenderingConsoleDocumentContext document;

		/// <summary>
		/// Carries the argument array into CommandLine; IsRunningFromSourceTree is always false.
		/// </summary>
		private class Arguments : IRuntimeEnvironment
		{
			public bool IsRunningFromSourceTree => false;
			public string[] CommandLineArguments { get; set; }
		}

		public OfflineRenderingTests()
		{
			// The scratch contexts are the renderer test contexts, not the offline ones; the two
			// mocks are registered on the shell before the document context is created beneath it.
			var shell = ContextManager.CreateStandaloneManager().PromoteDefault<IRendererTestBootstrapContext>().CreateChildContext<IRendererTestShellContext>();
			shell.RegisterService(Mock.Of<IProjectAssetAcquisitionManager>());
			shell.RegisterService(Mock.Of<IMaterialFileOperator>());
			var scratch = shell.CreateChildContext<IRendererTestDocumentContext>();
			// Fills scratch with a project stored under folder; the first world then gets a camera
			// named "Side", giving the all-cameras test two cameras, "Front" and "Side".
			RendererMappingTests.OpenProject(scratch, folder);
			((WorldDataModel)scratch.Get<IUndoRedoDataProvider>().Project.Worlds.First()).AddCamera(new CameraDataModel { Name = "Side" });
			project = Path.Combine(folder, "Showroom.svpj");
			// The project currents come from a view context created under scratch, and the project
			// is written to the path in project.
			scratch.Get<IProjectDocument>().SaveProjectFile(scratch.CreateChildContext<Common.DataModel.Contexts.IDataModelViewContext>().Get<IProjectCurrents>(), project, false);
		}

		/// <summary>
		/// Recursive delete, so the output of every render goes with the folder.
		/// </summary>
		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// Runs in this application domain and keeps the document context for the test to inspect.
		/// </summary>
		private int Render(params string[] arguments)
		{
			return Launch(arguments, out document);
		}

		/// <summary>
		/// Each call makes its own standalone manager, so runs share no contexts. CommandLine and
		/// the product settings are registered on the bootstrap before the shell and document are
		/// created beneath it. The result is DoOfflineRendering's exit code: the tests expect 0 for
		/// a finished job and -1 when "-file" is missing or names an absent file.
		/// </summary>
		private static int Launch(string[] arguments, out IOfflineRenderingConsoleDocumentContext document)
		{
			var boot = ContextManager.CreateStandaloneManager().PromoteDefault<IOfflineRendererTestBootstrapContext>();
			boot.RegisterService(new CommandLine(new Arguments { CommandLineArguments = arguments }));
			// Only RenderingSettings is set up, returning a mocked IRenderingSettings; other
			// members keep Moq's default values.
			boot.RegisterService(Mock.Of<IRenderingProductSettings>(p => p.RenderingSettings == Mock.Of<IRenderingSettings>()));
			var shell = boot.CreateChildContext<IOfflineRendererShellContext>();
			document = shell.CreateChildContext<IOfflineRenderingConsoleDocumentContext>();
			return document.GetService<RenderingExecutor>().DoOfflineRendering();
		}

		/// <summary>
		/// The renderer in an application domain of its own, as in a process of its own: each side
		/// of a -tcp link then has its own network listener thread, as the two programs do.
		/// </summary>
		public class SeparateRenderer : MarshalByRefObject
		{
			/// <summary>
			/// Called through a proxy from the other domain; only the arguments and the int result
			/// cross the boundary.
			/// </summary>
			public int Render(params string[] arguments)
			{
				return Launch(arguments, out _);
			}
		}

		/// <summary>
		/// The path asked for with "-out"; tests do not open it directly but rebuild the job path
		/// with RenderOutputNamingHelper from the settings the run used.
		/// </summary>
		private string Out => Path.Combine(folder, "out", "Job.png");

		[Fact]
		public void Project_IsRenderedToAnImageOfTheAskedSize()
		{
			// Asks for 320 by 200 pixels and 4 frames; 0 means the job finished, and the image it
			// wrote must have exactly that size.
			Assert.Equal(0, Render("-file", project, "-res", "320", "200", "-frames", "4", "-out", Out));

			var settings = document.RenderDefinitionProv.RenderOutputSettings;
			var file = Path.Combine(RenderOutputNamingHelper.BuildJobOutputPath(settings), "Job.png");
			using (var image = new Bitmap(file))
			{
				Assert.Equal(new System.Drawing.Size(320, 200), image.Size);
			}
		}

		[Fact]
		public void AllCameras_GiveOneImagePerCamera()
		{
			// With "-allcameras" each camera gets its own file, named from the job path and the
			// camera name.
			Assert.Equal(0, Render("-file", project, "-res", "320", "200", "-frames", "1", "-out", Out, "-allcameras"));

			var settings = document.RenderDefinitionProv.RenderOutputSettings;
			var jobPath = RenderOutputNamingHelper.BuildJobOutputPath(settings);
			Assert.True(File.Exists(RenderOutputNamingHelper.BuildCameraOutputFilename(jobPath, settings, "Front")));
			Assert.True(File.Exists(RenderOutputNamingHelper.BuildCameraOutputFilename(jobPath, settings, "Side")));
		}

		[Fact]
		public void OutputPasses_GiveOneFilePerPass()
		{
			// Beauty, alpha and depth.
			Assert.Equal(0, Render("-file", project, "-res", "320", "200", "-frames", "1", "-out", Out, "-outputpasses", "7"));

			// Every file in the job folder is counted, so three passes must give exactly three
			// files.
			Assert.Equal(3, Directory.GetFiles(RenderOutputNamingHelper.BuildJobOutputPath(document.RenderDefinitionProv.RenderOutputSettings)).Length);
		}

		[Fact]
		public void MissingFile_EndsTheJobWithoutOutput()
		{
			// The first run gives no "-file" at all, the second names a file that was never saved;
			// both must fail before the out folder under folder is created.
			Assert.Equal(-1, Render("-res", "320", "200", "-out", Out));
			Assert.Equal(-1, Render("-file", Path.Combine(folder, "Absent.svpj"), "-out", Out));
			Assert.False(Directory.Exists(Path.Combine(folder, "out")));
		}

		[Fact]
		public void Tcp_RendersTheDefinitionSentByTheConnectedRenderer_AndReportsTheFinishedJob()
		{
			// The same job the command-line tests describe: project file, output folder
			// folder/out, job name "Job", 4 frames, 320 by 200.
			var settings = new OutputSettings { Filename = project, RenderEngine = RenderEngine.Stellar };
			settings.OutputSettings.OutputFolder = Path.Combine(folder, "out");
			settings.OutputSettings.JobName = "Job";
			settings.QualitySettings.TerminationCriterion = RefineUntils.FrameCount;
			settings.QualitySettings.FrameCount = 4;
			settings.SizeSettings.ReferenceWidthPixels = 320;
			settings.SizeSettings.ReferenceHeightPixels = 200;

			// The renderer listens on this port and the client connects to it.
			int port = TCPListener.FindOpenListeningPort(34567);
			// Starts at 1 so that a renderer thread that never assigns it fails the check for 0.
			int exitCode = 1;
			// The second domain reuses this domain's setup information; SeparateRenderer derives
			// from MarshalByRefObject, so CreateInstanceAndUnwrap gives a proxy and Render runs
			// inside the other domain.
			var domain = AppDomain.CreateDomain("OfflineRenderer", null, AppDomain.CurrentDomain.SetupInformation);
			var renderer = (SeparateRenderer)domain.CreateInstanceAndUnwrap(typeof(SeparateRenderer).Assembly.FullName, typeof(SeparateRenderer).FullName);
			var rendering = new Thread(() => exitCode = renderer.Render("-tcp", port.ToString()));
			rendering.Start();

			var client = new ConnectedOfflineRenderer { DispatchEvents = false };
			RenderCompletionEventArgs completion = null;
			// The handler only stores the arguments; the test polls for them after the renderer
			// thread ends.
			client.RenderComplete += (sender, e) => completion = e;
			try
			{
				// Sends the settings to the renderer listening on port, with a device
				// configuration that enables the CPU.
				client.ProcessStartAndInitiateMonitoreThread(port, settings, null, null, OfflineRendererClientTests.RendererProcess(folder), new RenderDeviceConfiguration { IsCpuEnabled = true });

				// Up to 120 seconds for the renderer thread, then up to 20000 ms in 10 ms steps
				// for the completion event, which may come after the thread has returned.
				Assert.True(rendering.Join(TimeSpan.FromSeconds(120)));
				Assert.Equal(0, exitCode);
				for (var waited = 0; completion == null && waited < 20000; waited += 10)
					Thread.Sleep(10);
				// Assert.Single requires exactly one output filename, and that image must be 320
				// by 200.
				using (var image = new Bitmap(Assert.Single(completion.YieldOutputFilenameList)))
				{
					Assert.Equal(new System.Drawing.Size(320, 200), image.Size);
				}
			}
			finally
			{
				// Runs even when an assertion fails, so neither the client nor the second domain
				// outlives the test.
				OfflineRendererClientTests.Stop(client);
				AppDomain.Unload(domain);
			}
		}
	}
}
