/*
 * Tests the document's manipulation services against a small project, each test building its own
 * context hierarchy: a shell with mocked services, a document initialized with the project, and a
 * view whose currents point at the project's world. InOpenDocument opens that hierarchy on a new
 * thread and runs the test body there. The tests cover camera drag actors, object creation, camera
 * packages, the DSPBR material reader, swatch palette readers and export, mesh splitting and OBJ
 * export, model merging, auto-scale and vehicle part splitting. Most tests walk back the
 * document's undo stack at the end and check that the data model is as it was. xUnit makes a new
 * instance per test, so the field models are fresh for every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using Daldarix.Common.Animation.AnimationCore.Manage;
using Daldarix.Common.AppFramework;
using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Contexts;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.DataStore;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.DataStore;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Project.Base;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Exchange.FFmpeg;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.LorbeTra.Clipboard.Contexts;
using Daldarix.LorbeTra.Drawing.Shell;
using Daldarix.LorbeTra.Manipulate.Camera;
using Daldarix.LorbeTra.Manipulate.Contexts;
using Daldarix.LorbeTra.Manipulate.Geometry;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LorbeTra.Manipulate.Manage;
using Daldarix.LorbeTra.Manipulate.Manipulator;
using Daldarix.LorbeTra.Manipulate.Materials;
using Daldarix.LorbeTra.Manipulate.Operations;
using Daldarix.LorbeTra.Manipulate.SwatchPalettes;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls.ColorControls;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Moq;
using Xunit;

namespace Daldarix.Tests.Manipulate
{
	/// <summary>
	/// An application shell with the drawing services, as the main application's shell joins them.
	/// </summary>
	[Parent(typeof(IAppFrameworkBootstrapContext))]
	public interface IManipulateTestShellContext : IShellBaseContext, IAppFrameworkContext, IDrawingBaseContext
	{
		/// <summary>
		/// Binds the shell's IProgressManager to DummyProgressManager, so code resolving the
		/// progress manager from the shell gets that class.
		/// </summary>
		[Implementation(typeof(DummyProgressManager))]
		IProgressManager ProgressManager { get; }
	}

	/// <summary>
	/// An open document with its data model, animation playback and the manipulation parts that
	/// load without WPF, declared as the product's document contexts declare them (the mouse, key
	/// and manipulator managers hold WPF input types, which Mono lacks).
	/// </summary>
	public interface IManipulateTestDocumentContext : IDocumentBaseContext, IDataModelDocumentContext, IAppFrameworkDocumentContext, IProjectDrawingDocumentContext
	{
		/// <summary>
		/// Each Implementation attribute below names the concrete class the context builds for the
		/// declared interface; the tests reach these through document.Get.
		/// </summary>
		[Implementation(typeof(AnimationPoserManager))]
		IAnimationPoserManager AnimationPoserManager { get; }

		[Implementation(typeof(MiscPluginManager<IFFmpegDecoder>))]
		IMiscPluginManager<IFFmpegDecoder> FFmpegDecoderManager { get; }

		[Implementation(typeof(UiChanger))]
		IUiChanger UiChanger { get; }

		[Implementation(typeof(UiPositionChanger))]
		IUiPositionChanger UiPositionChanger { get; }

		/// <summary>
		/// The two Provides attributes let lookups for ICameraFocusManager and
		/// ICameraManipulationManager answer with this one CameraManipulationManager.
		/// </summary>
		[Provides(typeof(ICameraFocusManager))]
		[Provides(typeof(ICameraManipulationManager))]
		CameraManipulationManager CameraManipulationManager { get; }

		/// <summary>
		/// Declared by its concrete type, which is how the camera tests resolve it:
		/// document.Get&lt;CameraActors&gt;().
		/// </summary>
		[Implementation(typeof(CameraActors))]
		CameraActors CameraActors { get; }

		[Implementation(typeof(TransformMath))]
		ITransformMath TransformMath { get; }

		/// <summary>
		/// ModelScaleOperator backs the AutoScale call in
		/// ModelOperations_MergeByMaterial_AndAutoScale_ChangeTheModelUndoably.
		/// </summary>
		[Implementation(typeof(ModelScaleOperator))]
		IModelScaleOperator ModelScaleOperator { get; }

		/// <summary>
		/// CameraFileOperator backs ApplyCameraPackage, which the camera package test calls on a
		/// second document context.
		/// </summary>
		[Implementation(typeof(CameraFileOperator))]
		ICameraFileOperator CameraFileOperator { get; }
	}

	/// <summary>
	/// The view context from which the tests resolve IObjectCreationManager, IPartSplitter,
	/// IPartMerger, IProjectCurrents and ISimpleCurrents.
	/// </summary>
	public interface IManipulateTestViewContext : IViewBaseContext, IDataModelViewContext, IManipulateViewContext, IClipboardViewContext
	{
	}

	/// <summary>
	/// A document of one world with a camera looking from (0, 3, 10) at (0, 1, 0), an empty model
	/// set "Cars", a model set "Crates" and a scene, and a view on it that the draw control manager
	/// holds as current, as the viewport makes it when it gets the focus.
	/// </summary>
	public class ManipulateTests
	{
		/// <summary>
		/// The three contexts stay null until OpenDocument runs, so test bodies may touch them only
		/// inside InOpenDocument.
		/// </summary>
		private IManipulateTestShellContext shell;
		private IManipulateTestDocumentContext document;
		private IManipulateTestViewContext view;
		/// <summary>
		/// The inventory starts empty; Crates adds the two materials and three inventory parts, and
		/// later tests compare against these lists.
		/// </summary>
		private readonly ProjectDataModel project = new ProjectDataModel { Name = "Showroom", Inventory = new InventoryDataModel() };
		private readonly WorldDataModel world = new WorldDataModel { Name = "World" };
		private readonly ModelSetDataModel cars = new ModelSetDataModel { Name = "Cars" };
		private readonly CameraDataModel camera = new CameraDataModel { Name = "Front" };
		/// <summary>
		/// The crate's first part is the root joint, without an inventory part; tests skip it with
		/// Parts.Skip(1) to reach the three meshed parts.
		/// </summary>
		private readonly ModelInstanceDataModel crate = new ModelInstanceDataModel { Name = "Crate" };
		/// <summary>
		/// The point the camera aims at; camera tests check that the aim target stays here or moves
		/// by a known step.
		/// </summary>
		private readonly Float3 target = new Float3(0, 1, 0);

		/// <summary>
		/// Opens the document on a thread of its own and runs the test there.
		/// </summary>
		private void InOpenDocument(Action test)
		{
			// Opening and the test body run on the same new thread, so the contexts are used on
			// the thread that created them.
			FreshThread.Run(() =>
			{
				OpenDocument();
				test();
			});
		}

		private void OpenDocument()
		{
			// A standalone manager promotes the bootstrap context as its default, and the test
			// shell is created as its child, matching the shell's Parent attribute.
			shell = ContextManager.CreateStandaloneManager().PromoteDefault<IAppFrameworkBootstrapContext>().CreateChildContext<IManipulateTestShellContext>();
			// Mock.Of gives services whose members return defaults unless set up, so the code
			// under test can resolve them without their real implementations.
			shell.RegisterService(Mock.Of<INotifications>());
			shell.RegisterService(Mock.Of<IProjectAssetAcquisitionManager>());
			shell.RegisterService(Mock.Of<IMaterialFileOperator>());
			shell.RegisterService(Mock.Of<IKeyframeCreator>());
			// ProductFolder is the only member set up, pointing at the temp folder so anything
			// stored under the product folder goes there.
			shell.RegisterService(Mock.Of<IUserApplicationDataFolders>(f => f.ProductFolder == Path.GetTempPath()));
			shell.RegisterService(Mock.Of<IFileDialogManager>());
			shell.RegisterService(Mock.Of<ILongJobManager>());
			// 009's playback runs on a DispatcherTimer, whose dispatcher on this thread would make
			// Mono's VerifyAccess throw in the selection.
			shell.RegisterService(Mock.Of<IAnimationPlaybackManager>());

			// Places the camera at (0, 3, 10) aimed at (0, 1, 0): an eye-to-target offset of (0,
			// 2, 10), about 10.198 units long.
			CameraHelpers.LookAt(camera, new Float3(0, 3, 10), target);
			world.AddCamera(camera);
			world.AddModelSet(cars);
			// Crates registers its materials and parts in project.Inventory, so it must run before
			// the project is handed to the document.
			world.AddModelSet(Crates());
			var scene = new SceneDataModel { Name = "Studio" };
			scene.AddLightSet(new LightSetDataModel());
			world.AddScene(scene);
			world.AddAnimationSet(new AnimationSetDataModel { Name = "Motion" });
			// The world is complete before AddWorld and before Initialize below, so the document
			// starts from the full project.
			project.AddWorld(world);

			// The document must be initialized before the view is created and before the currents
			// are set on the project's objects.
			document = shell.CreateChildContext<IManipulateTestDocumentContext>();
			document.Get<IProjectDocument>().Initialize(project);
			view = document.CreateChildContext<IManipulateTestViewContext>();
			// The draw controls are WPF controls; the manager answers the view as the current one.
			document.RegisterService(Mock.Of<IDrawControlManager>(m => m.CurrentViewContext == view));
			// CurrentModelSet is "Cars", so models created in the tests land in cars.Models, which
			// the asserts check.
			var currents = view.Get<IProjectCurrents>();
			currents.CurrentWorld = world;
			currents.CurrentModelSet = cars;
			currents.CurrentScene = scene;
			currents.CurrentLightSet = scene.LightSets.Single();
			currents.CurrentCamera = camera;
			// Camera moves go through undo only with this user setting on.
			document.Get<IUserSettings>().EnableCameraMoveUndo = true;
		}

		/// <summary>
		/// A model set holding a crate of three parts under one root joint, two painted red and
		/// one blue.
		/// </summary>
		private ModelSetDataModel Crates()
		{
			// Red is added first and Blue last, so tests take them as Materials.First() and
			// Materials.Last().
			var red = new InventoryMaterialDataModel { Name = "Red" };
			var blue = new InventoryMaterialDataModel { Name = "Blue" };
			project.Inventory.AddMaterial(red);
			project.Inventory.AddMaterial(blue);
			// Added first so it stays Parts.First(); the three parts below name it as their
			// Parent.
			var root = new PartInstanceDataModel { Name = "Root", Model = crate };
			crate.AddPart(root);
			// Two parts share Red and one uses Blue, so a merge by material should leave two
			// parts.
			foreach (var (name, material) in new[] { ("Lid", red), ("Side", red), ("Base", blue) })
			{
				var inventoryPart = new InventoryPartDataModel { Name = name };
				project.Inventory.AddPart(inventoryPart);
				crate.AddPart(new PartInstanceDataModel { Name = name, Model = crate, Parent = root, InventoryPart = inventoryPart, Material = material });
			}
			var crates = new ModelSetDataModel { Name = "Crates" };
			crates.AddModel(crate);
			return crates;
		}

		/// <summary>
		/// The eye is the translation row d of the camera's world matrix.
		/// </summary>
		private static Float3 Eye(ICameraDataModel camera) => camera.GetWorldMatrix().d;

		/// <summary>
		/// The aim target is the translation row d of the aim target matrix.
		/// </summary>
		private static Float3 Target(ICameraDataModel camera) => camera.GetAimTargetMatrix().d;

		private static void AssertNear(Float3 expected, Float3 actual)
		{
			// Passes when the two points are less than 0.001 apart; the message prints both.
			Assert.True((expected - actual).Magnitude() < 1e-3f, $"expected {expected}, got {actual}");
		}

		/// <summary>
		/// A drag starts at the centre of an 800 by 600 viewport, moves once by the given motion
		/// and stops; the orbit test undoes three drags with three Undo calls, one step per drag.
		/// </summary>
		private static void Drag(CameraMouseMotionActor actor, IViewport viewport, Vector motion)
		{
			actor.StartDragging(viewport, new Point(400, 300));
			actor.MouseMotion(viewport, motion);
			actor.StopDragging();
		}

		[Fact]
		public void CameraActors_OrbitPanAndDolly_MoveTheCameraAsComputed_AndUndoBringsItBack() => InOpenDocument(() =>
		{
			// The actors read the current camera from the view the mocked draw control manager
			// reports as current.
			var actors = document.Get<CameraActors>();
			var viewport = Mock.Of<IViewport>(v => v.Width == 800 && v.Height == 600);
			// Kept so that undoing every drag can be checked against the starting eye.
			var eye = Eye(camera);

			// An orbit of 100 px turns the eye by 0.3 rad about the target, at the same distance.
			Drag(actors.PolarRotate, viewport, new Vector(100, 0));
			// An orbit turns the eye about the target, so the target must not move.
			AssertNear(target, Target(camera));
			var offset = eye - target;
			var turned = Eye(camera) - target;
			Assert.Equal(offset.Magnitude(), turned.Magnitude(), 3);
			// Projects both offsets onto the XZ plane and takes the angle between them: 0.3 rad
			// for 100 px, that is 0.003 rad per pixel, at the same distance.
			Assert.Equal(0.3, Math.Acos(Float3.Dot(new Float3(offset.x, 0, offset.z).Normalize(), new Float3(turned.x, 0, turned.z).Normalize())), 3);

			// A pan moves eye and target by the same step, a quarter of the view's width at the
			// target for 200 of 800 px.
			Drag(actors.DollyPan, viewport, new Vector(200, 0));
			// The pan's step is how far the target moved; the eye must move by the same vector.
			var step = Target(camera) - target;
			// Eye(camera) - target - turned equals the eye's new position minus its position after
			// the orbit, which is the eye's own displacement.
			AssertNear(step, Eye(camera) - target - turned);
			// The view height at distance d is 2 d tan(fov / 2) and its width is that times 800 /
			// 600; 200 of 800 px gives a quarter of that width.
			Assert.Equal(0.25 * 800 / 600 * turned.Magnitude() * 2 * Math.Tan(camera.PerspectiveVFieldOfView / 2), step.Magnitude(), 3);

			// A dolly of 20 px brings the eye 10 % closer to the target.
			Drag(actors.DollyZoom, viewport, new Vector(20, 0));
			// A pan keeps the distance at about 10.198, so the 20 px dolly should leave about
			// 9.178 between eye and target.
			Assert.Equal(turned.Magnitude() * 0.9, (Eye(camera) - Target(camera)).Magnitude(), 3);
			// A dolly moves only the eye; the target stays where the pan left it.
			AssertNear(target + step, Target(camera));

			var undo = document.Get<IUndoRedoManager>();
			// Three undos reverse the dolly, the pan and the orbit in that order.
			undo.Undo();
			undo.Undo();
			undo.Undo();
			AssertNear(eye, Eye(camera));
			AssertNear(target, Target(camera));
		});

		[Fact]
		public void CameraActors_DollyAndAngleZoom_KeepsTheViewHeightAtTheTarget() => InOpenDocument(() =>
		{
			var actors = document.Get<CameraActors>();
			var viewport = Mock.Of<IViewport>(v => v.Width == 800 && v.Height == 600);
			var before = (Eye(camera) - target).Magnitude();
			// The view height at the target before the zoom: 2 d tan(fov / 2).
			var height = 2 * before * Math.Tan(camera.PerspectiveVFieldOfView / 2);

			// 20 px bring the eye 10 % closer and widen the angle to match.
			Drag(actors.DollyAndAngleZoom, viewport, new Vector(20, 0));
			var distance = (Eye(camera) - Target(camera)).Magnitude();
			Assert.Equal(before * 0.9, distance, 3);
			// The eye is at 0.9 of the distance, so the field of view must widen until tan(fov /
			// 2) is the old value divided by 0.9, keeping the height.
			Assert.Equal(height, 2 * distance * Math.Tan(camera.PerspectiveVFieldOfView / 2), 3);
		});

		[Fact]
		public void ObjectCreation_CameraLightPlaneDecalAndModelSet_AppearInTheDocument_AndUndoTakesThemOut() => InOpenDocument(() =>
		{
			var creation = view.Get<IObjectCreationManager>();
			// The scene's one light set, set as current in OpenDocument, is where a created light
			// should go.
			var lights = world.Scenes.Single().LightSets.Single();
			// A snapshot taken before creation: "Cars", then "Crates".
			var modelSets = world.ModelSets.ToList();
			var inventoryParts = project.Inventory.Parts.ToList();

			var newCamera = creation.CreateCamera();
			var light = creation.CreateLight();
			var plane = creation.CreateProceduralModel(ProceduralTypes.Plane, false);
			// The file is never written; the asserts check only the decal's name and where it is
			// placed.
			var decal = creation.CreateDecal(Path.Combine(Path.GetTempPath(), "Logo.png"));
			var modelSet = creation.CreateModelSet();

			Assert.Equal(new ICameraDataModel[] { camera, newCamera }, world.Cameras);
			Assert.Equal(new[] { light }, lights.Lights);
			// The plane goes into the current model set, cars, which started empty.
			Assert.Equal(new[] { plane }, cars.Models);
			// The plane's inventory parts, without its null ones, are appended after the parts
			// that were already in the inventory.
			Assert.Equal(inventoryParts.Concat(plane.Parts.Select(part => part.InventoryPart).Where(part => part != null)), project.Inventory.Parts);
			// The decal is named after the file name without its extension.
			Assert.Equal("Logo", decal.Name);
			Assert.Equal(new[] { decal }, cars.Decals);
			// The new model set sits right after the current one, giving "Cars", the new set, then
			// "Crates".
			Assert.Equal(new IModelSetDataModel[] { cars, modelSet }.Concat(modelSets.Skip(1)), world.ModelSets);
			// Creating a model set also makes it the current one.
			Assert.Same(modelSet, view.Get<IProjectCurrents>().CurrentModelSet);

			var undo = document.Get<IUndoRedoManager>();
			// Undoes every creation, including the switch of the current model set, until the
			// stack is empty.
			while (undo.CanUndo())
			{
				undo.Undo();
			}
			Assert.Equal(new[] { camera }, world.Cameras);
			Assert.Empty(lights.Lights);
			Assert.Empty(cars.Models);
			Assert.Equal(inventoryParts, project.Inventory.Parts);
			Assert.Empty(cars.Decals);
			Assert.Equal(modelSets, world.ModelSets);
		});

		/// <summary>
		/// The operator's own save needs WPF for the package thumbnail (a stored thumbnail is
		/// decoded as PNG, else the application's camera icon is looked up), so the package is
		/// written here with the document's camera package store, as the operator writes it.
		/// </summary>
		[Fact]
		public void CameraPackage_AppliedToAnotherDocument_AddsTheCameraUnderTheFileName_AndUndoTakesItOut() => InOpenDocument(() =>
		{
			// A distinct field of view, so the assert on the applied camera shows that it
			// travelled through the package.
			camera.PerspectiveVFieldOfView = 0.35f;
			// A directory named by a new GUID keeps runs from sharing files.
			var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
			var path = Path.Combine(directory, "Hero.svcm");
			var packages = document.Get<IPackageLoadSave<IPackageDataStore<ICameraDataModel>>>();
			var package = new CameraPackageDataStore(Path.Combine(directory, "staging"));
			package.DataModelStore.UpdateValue((ICameraDataModel)camera.Clone(true));
			// Writes the package with the document's package store; the camera put in it is a
			// clone of the document camera.
			packages.Save(path, package, new DummyProgressState(), document.Get<IUserSettings>());

			// A second document under the same shell, with its own project and undo stack.
			var other = shell.CreateChildContext<IManipulateTestDocumentContext>();
			var otherWorld = new WorldDataModel { Name = "Other" };
			// Named "Hero", like the package file, so the applied camera must get the next free
			// name, "Hero (2)".
			var hero = new CameraDataModel { Name = "Hero" };
			otherWorld.AddCamera(hero);
			var motion = new AnimationSetDataModel { Name = "Motion" };
			otherWorld.AddAnimationSet(motion);
			var otherProject = new ProjectDataModel { Inventory = new InventoryDataModel() };
			otherProject.AddWorld(otherWorld);
			other.Get<IProjectDocument>().Initialize(otherProject);

			// ApplyCameraPackage returns true when it adds the camera, and false for a file that
			// does not exist, as checked at the end.
			Assert.True(other.Get<ICameraFileOperator>().ApplyCameraPackage(path, otherWorld, motion));

			var applied = otherWorld.Cameras.Last();
			Assert.Equal(new[] { "Hero", "Hero (2)" }, otherWorld.Cameras.Select(c => c.Name));
			// The applied camera gets a new Guid, but keeps the eye, aim target and field of view
			// of the saved camera.
			Assert.NotEqual(camera.Guid, applied.Guid);
			AssertNear(Eye(camera), Eye(applied));
			AssertNear(target, Target(applied));
			Assert.Equal(0.35f, applied.PerspectiveVFieldOfView);
			// A single undo takes the applied camera out again.
			other.Get<IUndoRedoManager>().Undo();
			Assert.Equal(new[] { hero }, otherWorld.Cameras);
			Assert.False(other.Get<ICameraFileOperator>().ApplyCameraPackage(Path.Combine(directory, "Missing.svcm"), otherWorld, motion));
		});

		/// <summary>
		/// A DSPBR text material: one "name value" pair a line, colours as three floats, texture
		/// names quoted and looked up in a "textures" folder beside the file.
		/// </summary>
		[Fact]
		public void DspbrMaterial_IsReadIntoTheInventory_AndAFileNamingAParameterTwiceIsRefused() => InOpenDocument(() =>
		{
			var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
			Directory.CreateDirectory(Path.Combine(directory, "textures"));
			// Writes scratches.png into the textures folder beside the material file, where the
			// quoted roughness value is looked up.
			File.WriteAllBytes(Path.Combine(directory, "textures", "scratches.png"), new byte[] { 0 });
			var path = Path.Combine(directory, "red_car_paint.txt");
			// Covers a quoted string, a colour with a double space between values, a number, a
			// quoted texture name and a parameter the reader does not know, which must not fail
			// the read.
			File.WriteAllLines(path, new[] { "materialSubType \"generic\"", "albedo 0.8  0.1 0.1", "metallic 1", "roughness \"scratches.png\"", "unknownKnob 3" });
			var reader = document.Get<ReaderDspbr>();

			var imported = reader.ReadDspbrMaterial(path);

			// The read material is added at the end of the project's inventory.
			Assert.Same(imported, project.Inventory.Materials.Last());
			// The name comes from the file name: "red_car_paint" becomes "Red Car Paint".
			Assert.Equal("Red Car Paint", imported.Name);
			var material = Assert.IsType<DsPbrMaterial>(imported.Material);
			Assert.Equal("generic", material.MaterialSubType);
			Assert.Equal(new Color3F(0.8f, 0.1f, 0.1f), material.BaseColor);
			Assert.Equal(1f, material.PbrMetallic);
			// The quoted roughness value becomes one texture operation on "roughness" and one
			// texture named after the file without its extension.
			Assert.Equal("roughness", imported.TextureOperationsList.Single().ParameterName);
			Assert.Equal("scratches", imported.Textures.Single().Name);

			// Naming metallic twice makes the reader throw ArgumentException.
			File.WriteAllLines(path, new[] { "metallic 1", "metallic 0" });
			Assert.Throws<ArgumentException>(() => reader.ReadDspbrMaterial(path));
			// The refused file adds nothing: the last material is still the one read before.
			Assert.Same(imported, project.Inventory.Materials.Last());
		});

		/// <summary>
		/// The palette readers the swatch palette file operator routes to by extension; the
		/// operator hands the palette on to the colour picker's shared state, a WPF view model.
		/// </summary>
		[Fact]
		public void SwatchPalettes_SldclrSvgAndAco_AreReadAsNamedPalettes_AndABrokenSldclrThrows() => InOpenDocument(() =>
		{
			var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
			var sldclr = Path.Combine(directory, "Paints.sldclr");
			// Three colours: named with RGB, unnamed with lower-case RGB, and named without RGB.
			File.WriteAllText(sldclr, "<ColorSwatch xmlns=\"http://www.solidworks.com/sldcolorswatch\" DisplayName=\"Paints\"><Color RGB=\"FF0000\" NAME=\"Signal red\"/><Color RGB=\"00ff80\"/><Color NAME=\"No value\"/></ColorSwatch>");
			var svg = Path.Combine(directory, "Logo.svg");
			// Colours sit in fill, stroke and color attributes, with both quote styles.
			File.WriteAllText(svg, "<svg><rect fill=\"#102030\"/><circle stroke=\"Red\"/><text color='Blue'/></svg>");
			var aco = Path.Combine(directory, "Inks.aco");
			File.WriteAllBytes(aco, new byte[] { 0, 1, 0, 1, 0, 0, 255, 255, 128, 0, 0, 0, 0, 0, 0, 2, 0, 1, 0, 0, 255, 255, 128, 0, 0, 0, 0, 0, 0, 0, 0, 4, 0, (byte)'I', 0, (byte)'n', 0, (byte)'k', 0, 0 });

			// Each reader is resolved from the document and returns a palette named after its
			// source.
			var paints = document.Get<ReaderSldclr>().ImportColors(sldclr);
			var logo = document.Get<ReaderSvg>().ImportColors(svg);
			var inks = document.Get<ReaderAco>().ImportColors(aco);

			// Each palette starts with the placeholder swatch the colour picker shows for "add".
			Assert.Equal(new[] { "Paints", "Logo", "Inks" }, new[] { paints, logo, inks }.Select(p => p.Name));
			// The colour without RGB is left out, and the unnamed one is named by its hex value in
			// upper case.
			Assert.Equal(new[] { "Signal red", "00FF80" }, paints.Swatches.Skip(1).Select(s => s.Name));
			Assert.Equal(Color.FromRgb(255, 0, 0), paints.Swatches[1].Color);
			// Hex colours are named without the '#'; the expected order is not the file's, where
			// Red comes before Blue.
			Assert.Equal(new[] { "102030", "Blue", "Red" }, logo.Swatches.Skip(1).Select(s => s.Name));
			Assert.Equal("Ink", inks.Swatches.Skip(1).Single().Name);
			Assert.Equal(Color.FromRgb(255, 128, 0), inks.Swatches[1].Color);

			File.WriteAllText(sldclr, "FF0000");
			// Text that is not XML makes the .sldclr reader throw XmlException.
			Assert.Throws<XmlException>(() => document.Get<ReaderSldclr>().ImportColors(sldclr));
		});

		/// <summary>
		/// A palette exported to .sldclr and read again keeps its colour names. The operator exports
		/// the colour picker's selected palette; the picker (a WPF view model) is set up without its
		/// view here.
		/// </summary>
		[Fact]
		public void SwatchPalette_ExportedToSldclr_IsReadBackWithItsNames() => InOpenDocument(() =>
		{
			var palette = new SwatchPalette(true) { Name = "Paints" };
			palette.AddSwatchToPallet(Swatch.FromColorAndName(Color.FromRgb(255, 0, 0), "Signal red"));
			// GetUninitializedObject makes the picker without running its constructor, so no WPF
			// view model setup runs.
			var picker = (ColorPickerControlSharedStateManager)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(ColorPickerControlSharedStateManager));
			// The operator exports the picker's selected palette, held in this private field.
			typeof(ColorPickerControlSharedStateManager).GetField("_selectedSwatchPalette", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(picker, palette);
			// The static instance field is set so the operator finds this picker.
			typeof(ColorPickerControlSharedStateManager).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, picker);
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sldclr");
			try
			{
				document.Get<SwatchPaletteFileOperator>().ExportSwatchPalette(path);
				var read = document.Get<ReaderSldclr>().ImportColors(path);
				Assert.Equal("Signal red", read.Swatches.Skip(1).Single().Name);
			}
			finally
			{
				// Clears the static instance in finally so no later test sees this picker, even
				// when an assert fails.
				typeof(ColorPickerControlSharedStateManager).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
				File.Delete(path);
			}
		});

		/// <summary>
		/// A unit box; the OBJ test expects its coordinates to run from -0.5 to 0.5, so it is
		/// centred on the origin.
		/// </summary>
		private static MeshWrapper Box()
		{
			var box = new MeshWrapper();
			box.InitializeProceduralMesh(ProceduralMeshType.Box, new ProceduralBoxData(new Float3(1, 1, 1), false));
			return box;
		}

		/// <summary>
		/// A strip of three unit squares, two triangles each: flat, then rising by 20 degrees, then
		/// standing upright, 70 degrees on from the second.
		/// </summary>
		private static Mesh Strip()
		{
			// Cosine and sine of 20 degrees (π / 9), the slope of the strip's second square.
			float c = (float)Math.Cos(Math.PI / 9), s = (float)Math.Sin(Math.PI / 9);
			var strip = new Mesh();
			strip.CreateVertexList();
			// Vertices 0 to 3 form the flat square at y = 0, 4 and 5 end the 20-degree rise from
			// edge 1 to 2, and 6 and 7 stand one unit above 4 and 5.
			foreach (var v in new[] { new Float3(0, 0, 0), new Float3(1, 0, 0), new Float3(1, 0, 1), new Float3(0, 0, 1), new Float3(1 + c, s, 0), new Float3(1 + c, s, 1), new Float3(1 + c, s + 1, 0), new Float3(1 + c, s + 1, 1) })
			{
				strip.Vertices.Add(v);
			}
			strip.CreateFacesList();
			// Two triangles per square: faces 0 and 1 are flat, 2 and 3 rise, 4 and 5 stand
			// upright.
			strip.AddTriangles(new[] { new Int3(0, 1, 2), new Int3(0, 2, 3), new Int3(1, 4, 5), new Int3(1, 5, 2), new Int3(4, 6, 7), new Int3(4, 7, 5) });
			return strip;
		}

		[Fact]
		public void MeshOperations_SplitByAngleTolerance_AndWrittenToObj_KeepCountsAndBounds() => InOpenDocument(() =>
		{
			var splitter = view.Get<IPartSplitter>();

			// From the first face, 30 degrees reach across the 20-degree crease but not the
			// 70-degree one; 100 degrees reach every face.
			var flat = splitter.SplitSinglePartMesh(Strip(), new[] { 0 }, (float)(Math.PI / 6), true, out var flatFaces);
			// 100 degrees passes the 70-degree crease too, so all six faces and eight vertices are
			// taken.
			var whole = splitter.SplitSinglePartMesh(Strip(), new[] { 0 }, (float)(Math.PI * 100 / 180), true, out var allFaces);
			Assert.Equal(new[] { 0, 1, 2, 3 }, flatFaces.OrderBy(f => f));
			Assert.Equal(6, flat.Vertices.Count);
			Assert.Equal(6, allFaces.Count);
			Assert.Equal(8, whole.Vertices.Count);

			var box = Box().Mesh;
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".obj");
			// Write returns true on success and false for the empty mesh below, which has a vertex
			// list but no faces.
			Assert.True(new Mesh2Obj().Write(box, path));
			var lines = File.ReadAllLines(path);
			// Splits each "v" line at spaces and parses the coordinates after the tag.
			var vertices = lines.Where(l => l.StartsWith("v ")).Select(l => l.Split(' ').Skip(1).Select(float.Parse).ToArray()).ToList();
			Assert.Equal(box.Vertices.Count, vertices.Count);
			Assert.Equal(box.Normals.Count, lines.Count(l => l.StartsWith("vn ")));
			Assert.Equal(box.Faces.Count, lines.Count(l => l.StartsWith("f ")));
			// The smallest and largest coordinate over all axes, -0.5 and 0.5 for the unit box.
			Assert.Equal(new[] { -0.5f, 0.5f }, new[] { vertices.Min(v => v.Min()), vertices.Max(v => v.Max()) });
			var empty = new Mesh();
			empty.CreateVertexList();
			Assert.False(new Mesh2Obj().Write(empty, path));
		});

		[Fact]
		public void Mesh2Obj_UnderACommaCulture_WritesPointDecimals_AndFacesWithoutNormalsForAMeshWithoutThem() => FreshThread.Run(() =>
		{
			// de-DE formats decimals with a comma; the vertices are parsed with the invariant
			// culture to check that the file uses points.
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".obj");
			Assert.True(new Mesh2Obj().Write(Strip(), path));
			var lines = File.ReadAllLines(path);
			File.Delete(path);

			var vertices = lines.Where(l => l.StartsWith("v ")).Select(l => l.Split(' ').Skip(1).Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray()).ToList();
			// The farthest x is vertex 4 or 5, at 1 + cos(20°), about 1.93969.
			Assert.Equal(1 + Math.Cos(Math.PI / 9), vertices.Max(v => v[0]), 5);
			Assert.Empty(lines.Where(l => l.StartsWith("vn ")));
			// The Strip has no normals, so faces carry only vertex indices, counted from 1:
			// triangle (0, 1, 2) is written "f 1 2 3".
			Assert.Equal("f 1 2 3", lines.First(l => l.StartsWith("f ")));
		});

		/// <summary>
		/// Merge Models as the multi-model selection runs it: each model mapped from the animation
		/// to the document, then merged by the model helpers into the current model set.
		/// </summary>
		[Fact]
		public void MergedModels_BecomeOneModelOfTheCurrentSet_WithThePartsInPlace_AndOneUndoSplitsThem() => InOpenDocument(() =>
		{
			var creation = view.Get<IObjectCreationManager>();
			var undo = document.Get<IUndoRedoManager>();
			var cube = creation.CreateProceduralModel(ProceduralTypes.Cube, false);
			var sphere = creation.CreateProceduralModel(ProceduralTypes.Sphere, false);
			// The move goes through the undo manager, so it is undoable and the sphere sits at x =
			// 3.
			undo.ChangeProperty(sphere, nameof(sphere.Position), Matrix34.Translation(3, 0.5f, 0));
			// The selected view models hold the animation copies of the models.
			var animations = document.Get<IAnimationDataProvider>();
			// Each model goes from the document to its animation copy and back, as the multi-model
			// selection maps it.
			var selected = new[] { cube, sphere }.Select(m => animations.GetMappedDataModelDocumentToAnimation<IBaseDataModel>(m));
			var models = selected.Select(m => (IModelInstanceDataModel)animations.GetMappedDataModelAnimationToDocument(m)).ToList();

			// The merged model goes into the current model set, cars, and takes the resource name,
			// "Merged Model" in the asserts.
			document.Get<IModelHelpers>().MergeModelsByInstances(models, ApplicationLayerResource.MCH_Merged_Model_MergedModelName, view.Get<ISimpleCurrents>().CurrentModelSet);

			var merged = Assert.Single(cars.Models);
			Assert.Equal("Merged Model", merged.Name);
			var parts = merged.Parts.Where(p => p.InventoryPart != null).ToList();
			// The merged parts keep their inventory parts in the order given, cube first, then
			// sphere.
			Assert.Equal(new[] { cube, sphere }.Select(m => m.Parts.Single(p => p.InventoryPart != null).InventoryPart), parts.Select(p => p.InventoryPart));
			// Both parts keep their world positions: the cube's at (0, 0.5, 0), the sphere's moved
			// by (3, 0, 0).
			AssertNear(new Float3(0, 0.5f, 0), parts[0].GetWorldMatrix().d);
			AssertNear(new Float3(3, 0.5f, 0), parts[1].GetWorldMatrix().d);

			// A single undo restores both models in place of the merged one.
			undo.Undo();
			Assert.Equal(new[] { cube, sphere }, cars.Models);
		});

		[Fact]
		public void ModelOperations_MergeByMaterial_AndAutoScale_ChangeTheModelUndoably() => InOpenDocument(() =>
		{
			var assets = document.Get<IProjectPackageDataStoreProvider>().ProjectDataStore.AssetWrapperStore;
			// Gives Lid, Side and Base a unit box each, shifted to x = 0, 2 and 4.
			foreach (var (part, x) in crate.Parts.Skip(1).Select((part, i) => (part, 2f * i)))
			{
				var box = Box();
				box.Mesh.Transform(Matrix34.Translation(new Float3(x, 0, 0)));
				assets.UpdateValue(part.InventoryPart, box);
			}
			var model = crate;
			var root = crate.Parts.First();
			var red = project.Inventory.Materials.First();
			var blue = project.Inventory.Materials.Last();
			var boxVertices = Box().Mesh.Vertices.Count;

			// Lid and Side share Red and merge into one part with both boxes' vertices; Base,
			// alone in Blue, keeps one box.
			view.Get<IPartMerger>().MergeAllPartsByMaterial(model, new DummyProgressState());

			var merged = model.Parts.Where(p => p.InventoryPart != null).ToList();
			Assert.Equal(new[] { red, blue }, merged.Select(p => p.Material));
			Assert.All(merged, p => Assert.Same(root, p.Parent));
			Assert.Equal(new[] { 2 * boxVertices, boxVertices }, merged.Select(p => ((IMeshWrapper)assets.GetValue(p.InventoryPart)).Mesh.Vertices.Count));
			// Only the merged parts' inventory parts remain in the inventory.
			Assert.Equal(merged.Select(p => p.InventoryPart), project.Inventory.Parts);

			// Five units long from the first box to the last, scaled into 1 to 2.5 units: by half.
			var user = document.Get<IUserSettings>();
			user.AutoSizeMinLongestEdge = 1;
			user.AutoSizeMaxLongestEdge = 2.5f;
			user.AutoSizeUsingPowerOfTenFactors = false;
			// The boxes span x from -0.5 to 4.5, a longest edge of 5; with power-of-ten factors
			// off, 0.5 brings it to 2.5, the top of the allowed range.
			Assert.Equal(0.5f, document.Get<IModelScaleOperator>().AutoScale(model));
			Assert.Equal(2.5f, document.Get<IModelHelpers>().GetModelInstanceWorldSpaceBoundingBox(model).GetBoundingBox().GetMaxEdgeSize(), 3);

			var changer = document.Get<IUndoRedoManager>();
			while (changer.CanUndo())
			{
				changer.Undo();
			}
			Assert.Equal(new[] { "Root", "Lid", "Side", "Base" }, model.Parts.Select(p => p.Name));
			// Undoing all steps brings back the four parts and an identity mesh offset, so the
			// scaling is undone as well.
			Assert.Equal(Matrix34.Identity, model.MeshOffset);
		});

		[Fact]
		public void MergeByMaterial_APartUnderAPartOfAnotherMaterial_IsMergedOnlyWithItsOwnMaterial() => InOpenDocument(() =>
		{
			var assets = document.Get<IProjectPackageDataStoreProvider>().ProjectDataStore.AssetWrapperStore;
			foreach (var part in crate.Parts.Skip(1))
			{
				assets.UpdateValue(part.InventoryPart, Box());
			}
			var lid = crate.Parts.Single(p => p.Name == "Lid");
			// Base now sits under Lid, a part of the other material, through an undoable property
			// change.
			document.Get<IUndoRedoManager>().ChangeProperty(crate.Parts.Single(p => p.Name == "Base"), "Parent", lid);
			var boxVertices = Box().Mesh.Vertices.Count;

			view.Get<IPartMerger>().MergeAllPartsByMaterial(crate, new DummyProgressState());

			var merged = crate.Parts.Where(p => p.InventoryPart != null).ToList();
			Assert.Equal(new[] { project.Inventory.Materials.First(), project.Inventory.Materials.Last() }, merged.Select(p => p.Material));
			// Base is still merged only with Blue parts: Lid and Side give two boxes' vertices,
			// Base one.
			Assert.Equal(new[] { 2 * boxVertices, boxVertices }, merged.Select(p => ((IMeshWrapper)assets.GetValue(p.InventoryPart)).Mesh.Vertices.Count));
		});

		[Fact]
		public void VehicleBuilder_APartWithoutMeshToSplitIntoWheels_StaysInTheModel() => InOpenDocument(() =>
		{
			var builder = document.Get<VehicleBuilder>();
			// No mesh is stored for Lid in this test, so there is nothing to split into wheels.
			var lid = new List<IPartInstanceDataModel> { crate.Parts.Single(p => p.Name == "Lid") };

			var split = builder.GetSplittableParts(lid, true);
			builder.ApplySplitPartsOnModelTree(lid, true, split);

			// The split result has one entry for the given part, and it is empty; applying it
			// leaves Lid in the model.
			Assert.Empty(split.Single());
			Assert.Contains(lid.Single(), crate.Parts);
		});
	}
}
