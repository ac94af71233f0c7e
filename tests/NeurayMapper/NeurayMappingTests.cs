/*
 * Drives the neuray mapper inside a standalone context tree: a shell context that carries the
 * neuray API manager beside the renderer test services, and a document context that opens a
 * project in a temporary folder. One test starts ProRender, maps a view through a transaction,
 * reads the ProRender renderer's shapes and camera by reflection, then moves a model and checks
 * that one instance follows. Other tests build the offline renderer's command line, map a view
 * without a current camera, and check the transactor's commit when initialisation comes after a
 * scope was opened.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Daldarix.Cloud.Common;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Contexts;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Raytrace.Neuray.Mapper;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using Daldarix.Raytrace.Neuray.Mapper.Mappers;
using Daldarix.Raytrace.Neuray.Mapper.Offline;
using Daldarix.Tests.Animation;
using Daldarix.Tests.RendererApi;
using LANLETRA.ProRender.Framework.Data;
using LANLETRA.ProRender.Visualize.Api;
using Moq;
using Xunit;
using GpuDevice = Daldarix.Cloud.Common.GpuDevice;
using IDelayedBatchOperator = Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IDelayedBatchOperator;

namespace Daldarix.Tests.NeurayMapper
{
	/// <summary>
	/// The application shell with the renderer of the neuray generation beside the renderer api's.
	/// </summary>
	[Parent(typeof(IRendererTestBootstrapContext))]
	public interface INeurayTestShellContext : IRendererTestShellContext
	{
		/// <summary>
		/// Both Provides attributes sit on this one property, so it answers lookups of
		/// INeurayProvider and of INeurayApiManager. Dispose and the ProRender test rely on the
		/// latter.
		/// </summary>
		[Provides(typeof(INeurayProvider))]
		[Provides(typeof(INeurayApiManager))]
		NeurayApiManager NeurayApiManager { get; }
	}

	/// <summary>
	/// An open document mapped through the neuray mapper contexts.
	/// </summary>
	public interface INeurayTestDocumentContext : IAnimationTestDocumentContext, INeurayDocumentContext
	{
	}

	public class NeurayMappingTests : IDisposable
	{
		private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "neuray-" + Guid.NewGuid().ToString("N"))).FullName;
		private readonly INeurayTestShellContext shell;
		private readonly INeurayTestDocumentContext document;

		public NeurayMappingTests()
		{
			shell = ContextManager.CreateStandaloneManager().PromoteDefault<IRendererTestBootstrapContext>().CreateChildContext<INeurayTestShellContext>();
			shell.RegisterService(Mock.Of<IProjectAssetAcquisitionManager>());
			shell.RegisterService(Mock.Of<IMaterialFileOperator>());
			document = shell.CreateChildContext<INeurayTestDocumentContext>();
			document.RegisterService(Mock.Of<ISceneSetupNamesSource>(n => n.SceneName == "scene" && n.OptionsName == "options"));
			document.RegisterService(Mock.Of<IViewportInformation>(v => v.CurrentPixelDimensions == new Int2(320, 200) && v.CurrentSize == new Int2(320, 200)));
			document.RegisterService(Mock.Of<ISlowFrameManager>());
			RendererMappingTests.OpenProject(document, folder);
		}

		public void Dispose()
		{
			// Neuray is shut down before the folder is deleted. This runs for every test,
			// including those that never called InitializeNeuray.
			shell.Get<INeurayApiManager>().ShutdownNeuray();
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// The scene a view declares around the mapped document: its options, the current camera and background,
		/// and a root group of the current model set's and scene's instances and the camera.
		/// </summary>
		private void MapView(IAnimationCurrents currents, ITransactionApi transaction)
		{
			// The names tie the declarations together. The background is mapped against
			// "scene_camera" and "options", and the scene declared last refers to "options" and
			// "root" by name.
			transaction.DeclareOptions("options", new Options());
			var camera = document.CreateCameraMapper();
			camera.MapCurrentCamera("scene_camera", currents, transaction, false);
			document.CreateEnvironmentMapper().MapCurrentBackground("scene_camera", "options", currents, transaction);
			var contents = document.Get<INeuraySceneContents>();
			var root = new Group();
			// The root group holds the instances of the current model set and of the current
			// scene, then the camera instance. That instance is read from the mapper after
			// MapCurrentCamera has run above.
			root.Attached.AddRange(contents.GetInstancesOf(currents.CurrentModelSet).Concat(contents.GetInstancesOf(currents.CurrentScene)));
			root.Attached.Add(camera.CameraInstance);
			transaction.DeclareGroup("root", root);
			transaction.DeclareScene("scene", new Scene { Options = "options", RootGroup = "root", CameraInstance = camera.CameraInstance });
		}

		[Fact]
		public void Document_IsMappedIntoProRender_AndFollowsAMovedModel()
		{
			var manager = shell.Get<INeurayApiManager>();
			// ProRender is switched on before InitializeNeuray, and the assertion below expects
			// manager.Neuray to be an RprVizApi.
			manager.EnableProRender = true;
			manager.InitializeNeuray(new NeurayDeviceConfiguration(), false, false);
			var currents = document.CreateChildContext<IDataModelViewContext>().Get<IAnimationCurrents>();
			document.Get<INeurayDocumentManager>().Initialize();
			using (var transaction = document.Get<ITransactor>().PushTransaction())
			{
				MapView(currents, transaction);
			}

			Assert.IsType<RprVizApi>(manager.Neuray);
			// The renderer of ProRender's main context, which holds the shape groups and camera it is given.
			var context = (RprVizContext)typeof(RprVizApi).GetMethod("GetContext", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(manager.Neuray, new object[] { null });
			var shapes = context.Renderer.Systems.Model.ShapeGroups;
			// The opened project gives two base meshes and two instances of them, all of them
			// visible.
			Assert.Equal(2, shapes.Values.Count(s => s.Mesh.Type == MeshDataType.BASE));
			var instances = shapes.Where(s => s.Value.Mesh.Type == MeshDataType.INSTANCE).ToList();
			Assert.Equal(2, instances.Count);
			Assert.All(instances, s => Assert.True(s.Value.Visible));
			// The document's camera stands at (0, 1.5, 6).
			Assert.Equal(1.5f, context.Renderer.Camera.Position.Y);
			Assert.Equal(6f, context.Renderer.Camera.Position.Z);

			var project = document.Get<IUndoRedoDataProvider>().Project;
			var van = project.Worlds.Single().ModelSets.Single().Models.Single(m => m.Name == "Van");
			var before = instances.ToDictionary(s => s.Key, s => s.Value.Transform);
			// Moving Van by (3, 0, 0) goes through the undo/redo changer. Once ExecuteInvocations
			// runs the delayed batch, exactly one of the two instance transforms must differ from
			// the snapshot.
			document.Get<IUndoRedoChanger>().ChangeProperty(van, "Position", Matrix34.Translation(new Float3(3, 0, 0)));
			document.Get<IDelayedBatchOperator>().ExecuteInvocations();
			Assert.Single(instances, s => !Equals(before[s.Key], s.Value.Transform));
		}

		[Fact]
		public void OfflineRendererCommandLine_IsBuiltFromTheRenderDefinition()
		{
			var definition = new RenderDefinition
			{
				Filename = Path.Combine(folder, "Showroom.svpj"),
				OutputPath = folder,
				OutputPrefix = "front",
				OutputExtension = ".png",
				Resolution = new Int2(320, 200),
				RenderEngine = RenderEngine.ProRender,
				Command = new TurntableRenderDefinitionCommand { StartAngle = 0, EndAngle = (float)Math.PI, TotalFrames = 10, StartFrame = 0, EndFrame = 9, OutputFPS = 25 }
			};
			var devices = new NeurayDeviceConfiguration { CpuLoad = 0.5f };
			devices.GpuDevices.Add(new GpuDevice { Id = 0, IsEnabled = true });
			devices.GpuDevices.Add(new GpuDevice { Id = 1, IsEnabled = false });

			var parameters = OfflineRendererStarter.GetParametersFromRenderDefAndProductSettings(definition, null, devices, Mock.Of<ICommandLine>());

			// The output path is OutputPath joined with OutputPrefix plus OutputExtension, giving
			// front.png. The turntable end angle of π radians is written as 180 degrees, followed
			// by the frame values 10, 0 and 9. GPU 0 appears as enabled and GPU 1, whose IsEnabled
			// is false, as disabled.
			Assert.Equal($"-file \"{definition.Filename}\" -out \"{Path.Combine(folder, "front.png")}\" -frames 100 -res 320 200 -prorender -renderer iray"
				+ " -turntable 0 180 10 0 9 n 25 -cpuload 0.5 -maxCpuload 1 -enabledGpus 0 -disabledGpus 1", parameters);
		}

		[Fact]
		public void CameraMapper_MapsAViewWithoutACurrentCamera()
		{
			var transaction = new Mock<ITransactionApi>();

			// A bare mock of IAnimationCurrents offers no current camera, so the mapper must
			// declare no camera at all.
			document.CreateCameraMapper().MapCurrentCamera("scene_camera", Mock.Of<IAnimationCurrents>(), transaction.Object, false);

			transaction.Verify(t => t.DeclareCamera(It.IsAny<string>(), It.IsAny<Camera>()), Times.Never());
		}

		[Fact]
		public void Transactor_StillCommits_AfterAScopeOpenedBeforeTheRendererStarted()
		{
			var transaction = new Mock<ITransactionApi>();
			var provider = new Mock<INeurayProvider>();
			// Every CreateTransaction call returns the same transaction mock, so Commit calls from
			// both scopes are counted together.
			provider.SetupGet(p => p.Neuray).Returns(Mock.Of<INeurayApi>(a => a.CreateTransaction(It.IsAny<string>()) == transaction.Object));
			var transactor = new Transactor(provider.Object);

			// The first scope opens while IsInitialized still returns false, which is a loose
			// mock's default. Initialisation is switched on before that scope is disposed.
			var early = transactor.PushTransaction();
			provider.SetupGet(p => p.IsInitialized).Returns(true);
			early.Dispose();
			transactor.PushTransaction().Dispose();

			// Commit runs exactly once over the early scope and the later one together.
			transaction.Verify(t => t.Commit(), Times.Once());
		}
	}
}
