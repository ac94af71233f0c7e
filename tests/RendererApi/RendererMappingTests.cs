/*
 * Builds a headless context chain (bootstrap, then shell, then document, then view) and opens a
 * two-car project that is saved to a temporary folder and loaded again. It then maps that project
 * into the renderer and checks the declared scene, how changes reach it, camera mapper restarts,
 * texture ownership in DocumentMapper, and rendered frames. The order of setup matters: the
 * constructor registers services before the project is opened and the view is created.
 * InitializeRenderer then sets up the manager and the document manager before MapView declares the
 * view inside one transaction. xUnit creates a new class instance for each test, so every test
 * gets fresh contexts and its own folder, which Dispose deletes.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Daldarix.Cloud.Common;
using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Contexts;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Forms;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using SRT = Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Project.Base;
using Daldarix.LorbeTra.Drawing.Shell;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Raytrace.RendererApi.Mapper.Contexts;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Raytrace.RendererApi.Mapper.Mappers;
using Daldarix.Raytrace.RendererApis.Scene;
using Daldarix.Tests.Animation;
using Moq;
using Xunit;

namespace Daldarix.Tests.RendererApi
{
	/// <summary>
	/// The bootstrap services of a program without a display, as the console offline renderer's.
	/// </summary>
	[Parent(typeof(IRootContext))]
	public interface IRendererTestBootstrapContext : IAppFrameworkBootstrapContext
	{
		/// <summary>
		/// The attribute names the class the context supplies for this service, here a dummy
		/// because there is no display.
		/// </summary>
		[Implementation(typeof(DummyDirectXInfo))]
		IDirectXInfo DirectXInfo { get; }
	}

	/// <summary>
	/// The application shell with the renderer mapper's and drawing services, as the offline renderer's shell
	/// holds them.
	/// </summary>
	[Parent(typeof(IRendererTestBootstrapContext))]
	public interface IRendererTestShellContext : IAppFrameworkContext, IRendererMapperContext, IDrawingBaseContext, IHierarchicalContext
	{
		/// <summary>
		/// The shell's progress, notification and warning services are likewise fixed by attribute
		/// to implementations that need no window.
		/// </summary>
		[Implementation(typeof(DummyProgressManager))]
		IProgressManager ProgressManager { get; }

		[Implementation(typeof(LoggingOnlyNotifications))]
		INotifications Notifications { get; }

		[Implementation(typeof(ConsoleUserWarnings))]
		IUserWarnings UserWarnings { get; }
	}

	/// <summary>
	/// An open document mapped into the renderer, as the offline renderer's document context joins them.
	/// </summary>
	public interface IRendererTestDocumentContext : IAnimationTestDocumentContext, IRendererDocumentContext
	{
		DocumentToRenderBuilder DocumentToRenderBuilder { get; }
	}

	/// <summary>
	/// Joins the data model view services with the renderer mapper view services; MapView creates
	/// the camera and environment mappers from it.
	/// </summary>
	public interface IRendererTestViewContext : IDataModelViewContext, IRendererMapperViewContext
	{
	}

	/// <summary>
	/// The names the view gives its scene.
	/// </summary>
	public class SceneNames : ISceneSetupNamesSource
	{
		/// <summary>
		/// MapView declares the scene and options under these names, and the last test creates its
		/// renderer by the scene name.
		/// </summary>
		public string SceneName => "scene";
		public string OptionsName => "options";
		/// <summary>
		/// MapView sets both mapper properties, so tests can reach the live mappers later through
		/// this object.
		/// </summary>
		public IEnvironmentMapper CurrentEnvironmentMapper { get; set; }
		public ICameraMapper CurrentCameraMapper { get; set; }
	}

	public class RendererMappingTests : IDisposable
	{
		/// <summary>
		/// The field initializer runs before the constructor, so the folder exists when OpenProject
		/// saves into it; the GUID in "N" form makes the name unique for each test instance.
		/// </summary>
		private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "renderer-" + Guid.NewGuid().ToString("N"))).FullName;
		private readonly IRendererTestShellContext shell;
		private readonly IRendererTestDocumentContext document;
		private readonly IRendererTestViewContext view;
		private readonly IAnimationCurrents currents;
		/// <summary>
		/// The same object is registered as the document's ISceneSetupNamesSource and used by
		/// MapView, so mappers set there are seen through the service too.
		/// </summary>
		private readonly SceneNames names = new SceneNames();

		public RendererMappingTests()
		{
			// The standalone manager promotes the bootstrap context, and the shell is created as
			// its child, as the Parent attributes declare.
			shell = ContextManager.CreateStandaloneManager().PromoteDefault<IRendererTestBootstrapContext>().CreateChildContext<IRendererTestShellContext>();
			shell.RegisterService(Mock.Of<IProjectAssetAcquisitionManager>());
			shell.RegisterService(Mock.Of<IMaterialFileOperator>());
			document = shell.CreateChildContext<IRendererTestDocumentContext>();
			document.RegisterService<ISceneSetupNamesSource>(names);
			// Both the pixel dimensions and the size are 320 by 200, the same size the last test
			// gives its render target.
			document.RegisterService(Mock.Of<IViewportInformation>(v => v.CurrentPixelDimensions == new Int2(320, 200) && v.CurrentSize == new Int2(320, 200)));
			document.RegisterService(Mock.Of<ISlowFrameManager>());

			// The project is opened before the view context exists, so the view is created over
			// the reloaded document.
			OpenProject(document, folder);
			view = document.CreateChildContext<IRendererTestViewContext>();
			// These currents are handed to the document manager and to both mappers in
			// InitializeRenderer and MapView.
			currents = view.Get<IAnimationCurrents>();
		}

		public void Dispose()
		{
			// The recursive delete also removes the saved project file.
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// Two models with a material each, a light, a camera and a background, saved and opened again; the
		/// meshes are acquired as the asset acquisition manager does.
		/// </summary>
		internal static void OpenProject(IHierarchicalContext document, string folder)
		{
			var project = new ProjectDataModel { Name = "Showroom", Inventory = new InventoryDataModel() };
			var world = new WorldDataModel { Name = "World" };
			var modelSet = new ModelSetDataModel { Name = "Cars" };
			// Each name gets its own material, inventory part and model instance with one part, so
			// two meshes and two plastic shader graphs are expected, both red at first.
			foreach (var name in new[] { "Coupe", "Van" })
			{
				var material = new InventoryMaterialDataModel { Name = name + " paint", Material = new PlasticMaterial { DiffuseColor = new Color3F(0.8f, 0.1f, 0.1f) } };
				project.Inventory.AddMaterial(material);
				var part = new InventoryPartDataModel { Name = name + " body" };
				project.Inventory.AddPart(part);
				var model = new ModelInstanceDataModel { Name = name };
				model.AddPart(new PartInstanceDataModel { Name = name + " body", InventoryPart = part, Material = material });
				modelSet.AddModel(model);
			}

			world.AddModelSet(modelSet);
			var scene = new SceneDataModel { Name = "Studio" };
			var lightSet = new LightSetDataModel { Name = "Lights" };
			lightSet.AddLight(new LightDataModel { Name = "Key", LightType = LightTypes.Spot });
			scene.AddLightSet(lightSet);
			// The 0.5 grey here is the value the tests later expect as the background colour after
			// gamma and scaling.
			scene.AddBackground(new BackgroundDataModel { Name = "Grey", BackgroundColor = new Color4F(0.5f, 0.5f, 0.5f, 1f), ShowInEnvironmentOnly = true });
			world.AddScene(scene);
			// The camera starts at Z = 6; CameraMapper_FollowsTheCameraAfterMappingIsStartedAgain
			// moves it to 9.
			world.AddCamera(new CameraDataModel { Name = "Front", Position = Matrix34.Translation(new Float3(0, 1.5f, 6)) });
			project.AddWorld(world);

			var projectDocument = document.Get<IProjectDocument>();
			projectDocument.Initialize(project);
			var file = Path.Combine(folder, "Showroom.svpj");
			var saving = document.CreateChildContext<IDataModelViewContext>();
			// Saving takes its project currents from a separate child view context; the load that
			// follows replaces the data, so tests work on the loaded project through
			// IUndoRedoDataProvider.
			projectDocument.SaveProjectFile(saving.Get<IProjectCurrents>(), file, false);
			projectDocument.LoadProjectFile(file, false);

			var assets = document.Get<IProjectPackageDataStoreProvider>().ProjectDataStore.AssetWrapperStore;
			// Every inventory part gets a unit box mesh stored under that part, one mesh for each
			// of the two parts, which gives the TriangleMesh count of 2.
			foreach (var part in document.Get<IUndoRedoDataProvider>().Project.Inventory.Parts)
			{
				var mesh = new MeshWrapper();
				mesh.InitializeProceduralMesh(ProceduralMeshType.Box, new ProceduralBoxData(new Float3(1, 1, 1)));
				assets.UpdateValue(part, mesh);
			}
		}

		/// <summary>
		/// What the view declares around the mapped document: the options, the camera and the environment, the
		/// root group of the model set and scene instances, and the scene.
		/// </summary>
		private void MapView(ITransactionApi transaction)
		{
			// The options are declared first because the environment mapper and the scene refer to
			// them by name.
			transaction.DeclareOptions(names.OptionsName, new Options());
			names.CurrentCameraMapper = view.CreateCameraMapper();
			names.CurrentCameraMapper.MapCurrentCamera("scene_camera", currents, transaction, true);
			names.CurrentEnvironmentMapper = view.CreateEnvironmentMapper();
			names.CurrentEnvironmentMapper.MapCurrentBackground("scene_camera", names.OptionsName, currents, transaction);
			var contents = document.Get<ISceneContents>();
			var root = new Group();
			// The root group attaches the instances of the current model set and the current
			// scene, and then the camera instance.
			root.Attached.AddRange(contents.GetInstancesOf(currents.CurrentModelSet).Concat(contents.GetInstancesOf(currents.CurrentScene)));
			root.Attached.Add(names.CurrentCameraMapper.CameraInstance);
			transaction.DeclareGroup("root", root);
			// The full type name keeps Scene apart from the imported namespace ending in Scene.
			transaction.DeclareScene(names.SceneName, new Daldarix.Common.Interfaces.Raytrace.Data.Scene { Options = names.OptionsName, RootGroup = "root", CameraInstance = names.CurrentCameraMapper.CameraInstance });
		}

		private IRendererApiManager InitializeRenderer()
		{
			var manager = shell.Get<IRendererApiManager>();
			// CPU rendering is enabled at full load.
			manager.InitializeRenderer(new RenderDeviceConfiguration { IsCpuEnabled = true, CpuLoad = 1f }, false, false);
			// The document manager gets the currents before the transaction, so the mapping done
			// inside it sees the document.
			document.Get<IRendererDocumentManager>().Initialize(currents);
			// Disposing the transaction at the end of the using block closes it after every
			// declaration in MapView.
			using (var transaction = document.Get<ITransactor>().PushTransaction())
			{
				MapView(transaction);
			}

			return manager;
		}

		[Fact]
		public void Document_IsMappedIntoTheRenderer_AndFollowsItsChanges()
		{
			// The cast gives access to GetScene, whose contents are inspected directly.
			var renderer = (StandInRendererApi)InitializeRenderer().RendererApi;
			var scene = renderer.GetScene();

			Assert.Equal(2, scene.All<SRT.TriangleMesh>().Count);
			Assert.Equal(2, scene.All<ShaderGraph>().Count(g => g.Value.ShaderGraphDecl.Contains("PlasticMaterial")));
			Assert.Single(scene.All<SRT.Light>());
			Assert.Single(scene.All<SRT.Camera>());
			// The background colour, in the camera's gamma, scaled as the environment mapper does.
			Assert.Equal(Math.Pow(0.5, 2.2) * 0.96, scene.BackgroundColor(names.SceneName).r, 4);

			var changer = document.Get<IUndoRedoChanger>();
			var project = document.Get<IUndoRedoDataProvider>().Project;
			var van = project.Worlds.Single().ModelSets.Single().Models.Single(m => m.Name == "Van");
			// Transforms are captured by key before the change, so that only those which differ
			// afterwards are counted.
			var instancesBefore = scene.Transforms.ToDictionary(t => t.Key, t => t.Value.Transform);
			changer.ChangeProperty(van, "Position", Matrix34.Translation(new Float3(3, 0, 0)));
			// The delayed invocations are run here so the new position reaches the renderer's
			// transforms before they are compared.
			document.Get<IDelayedBatchOperator>().ExecuteInvocations();
			var moved = scene.Transforms.Where(t => !Equals(instancesBefore[t.Key], t.Value.Transform)).ToList();
			// Only the Van's transform should differ, and its translation column d carries the X =
			// 3 set above.
			Assert.Equal(3f, Assert.Single(moved).Value.Transform.d.X);

			var paint = project.Inventory.Materials.Single(m => m.Name == "Van paint");
			changer.ChangeProperty(paint, "Material", new PlasticMaterial { DiffuseColor = new Color3F(0.1f, 0.1f, 0.8f) });
			// After the change one plastic graph is blue-dominant (the Van, 0.1, 0.1, 0.8) and the
			// other stays red-dominant (the Coupe, 0.8, 0.1, 0.1); the two asserts check both.
			var graphs = scene.All<ShaderGraph>().Values.Where(g => g.ShaderGraphDecl.Contains("PlasticMaterial")).Select(g => (Color3F)g.Attributes["diffuse"].Value).ToList();
			Assert.Contains(graphs, c => c.B > c.R);
			Assert.Contains(graphs, c => c.R > c.B);
		}

		[Fact]
		public void CameraMapper_FollowsTheCameraAfterMappingIsStartedAgain()
		{
			var scene = ((StandInRendererApi)InitializeRenderer().RendererApi).GetScene();
			var mapper = names.CurrentCameraMapper;
			// Mapping is started, ceased and started again; the mapper must still follow the
			// camera afterwards.
			mapper.StartMapping();
			mapper.CeaseMapping();
			mapper.StartMapping();

			var camera = document.Get<IUndoRedoDataProvider>().Project.Worlds.Single().Cameras.Single();
			document.Get<IUndoRedoChanger>().ChangeProperty(camera, "Position", Matrix34.Translation(new Float3(0, 1.5f, 9)));

			// The camera's Z moves from 6 to 9.
			Assert.Equal(9f, scene.Transforms[mapper.CameraInstance].Transform.d.Z, 4);
		}

		[Fact]
		public void DocumentMapper_KeepsTheDefaultWhiteTextureWhileASecondOwnerUsesIt()
		{
			var white = new Mock<ITextureMapper>();
			var documentMapper = new DocumentMapper(Mock.Of<IContext>(c => c.Get<ITextureMapper>() == white.Object), Mock.Of<IAnimationDataProvider>());
			var transaction = Mock.Of<ITransactionApi>();
			var first = Mock.Of<INodeMapper>();

			// The first owner registers the white texture; the second owner's request must return
			// the same mapper.
			documentMapper.FindOrBuildDefaultWhiteTexture(first, transaction);
			Assert.Same(white.Object, documentMapper.FindOrBuildDefaultWhiteTexture(Mock.Of<INodeMapper>(), transaction));
			// Unregistering the first owner must not destroy the texture while the second owner
			// still uses it.
			documentMapper.UnRegisterMap(transaction, first, white.Object);

			white.Verify(t => t.Destroy(It.IsAny<ITransactionApi>()), Times.Never());
		}

		[Fact]
		public void DocumentMapper_KeepsATextureMapNotYetRegisteredWhenAnotherIsUnregistered()
		{
			var fresh = new Mock<ITextureMapper>();
			var white = new Mock<ITextureMapper>();
			var context = new Mock<IContext>();
			// The first Get returns the fresh mapper, which CreateTextureMap takes, and the second
			// returns the white one, which FindOrBuildDefaultWhiteTexture takes; swapping the next
			// two calls would swap them.
			context.SetupSequence(c => c.Get<ITextureMapper>()).Returns(fresh.Object).Returns(white.Object);
			var documentMapper = new DocumentMapper(context.Object, Mock.Of<IAnimationDataProvider>());
			var transaction = Mock.Of<ITransactionApi>();
			var owner = Mock.Of<INodeMapper>();

			documentMapper.CreateTextureMap(Mock.Of<IInventoryTextureDataModel>(), default, null, transaction);
			documentMapper.FindOrBuildDefaultWhiteTexture(owner, transaction);
			// With its only owner gone, the white map is destroyed once, while the fresh map,
			// never registered to an owner, is left alone.
			documentMapper.UnRegisterMap(transaction, owner, white.Object);

			white.Verify(t => t.Destroy(It.IsAny<ITransactionApi>()), Times.Once());
			fresh.Verify(t => t.Destroy(It.IsAny<ITransactionApi>()), Times.Never());
		}

		[Fact]
		public void Renderer_DeliversFramesOfTheTargetsSize()
		{
			var api = InitializeRenderer().RendererApi;
			var target = api.CreateRenderTarget(RenderTargetOptions.Hdr);
			target.SetSize(320, 200);
			var renderer = api.CreateRenderer(names.SceneName, RenderingMethodEnum.Accurate, false);
			var frames = 0;
			var frameReady = new ManualResetEventSlim();
			// Only successful frames count: the first one starts another render, and the second
			// releases the wait. Failed frames do neither.
			renderer.FrameReady += (sender, e) =>
			{
				if (e.IsSuccessful && ++frames == 2)
					frameReady.Set();
				else if (e.IsSuccessful)
					renderer.BeginRender(target, false);
			};

			Assert.True(renderer.BeginRender(target, true));
			// Wait returns false after 10 seconds without a second frame, which fails the test.
			Assert.True(frameReady.Wait(10000));

			Assert.Equal(320, target.Width);
			Assert.Equal(200, target.Height);
			// The buffer holds 320 × 200 pixels times the component count of layer 0.
			var pixels = new float[320 * 200 * target.GetComponentsPerPixel(0)];
			Marshal.Copy(target.GetData(0, 0), pixels, 0, pixels.Length);
			// Components whose index modulo 4 equals 3 are skipped, so with four components per
			// pixel only the first three of each pixel are checked. Each must equal the background
			// value asserted in the first test.
			Assert.All(pixels.Where((p, i) => i % 4 < 3), p => Assert.Equal(Math.Pow(0.5, 2.2) * 0.96, p, 4));
		}
	}
}
