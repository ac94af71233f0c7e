using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows;
using Daldarix.Common.Animation.AnimationCore.Manage;
using Daldarix.Common.AppFramework;
using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Contexts;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Project.Base;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Exchange.FFmpeg;
using Daldarix.LorbeTra.Drawing.Shell;
using Daldarix.LorbeTra.Manipulate.Camera;
using Daldarix.LorbeTra.Manipulate.Contexts;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LorbeTra.Manipulate.Manage;
using Daldarix.LorbeTra.Manipulate.Manipulator;
using Daldarix.LorbeTra.Manipulate.Operations;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.ObjectPanarchy.Panarchy;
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
		[Implementation(typeof(AnimationPoserManager))]
		IAnimationPoserManager AnimationPoserManager { get; }

		[Implementation(typeof(MiscPluginManager<IFFmpegDecoder>))]
		IMiscPluginManager<IFFmpegDecoder> FFmpegDecoderManager { get; }

		[Implementation(typeof(UiChanger))]
		IUiChanger UiChanger { get; }

		[Implementation(typeof(UiPositionChanger))]
		IUiPositionChanger UiPositionChanger { get; }

		[Provides(typeof(ICameraFocusManager))]
		[Provides(typeof(ICameraManipulationManager))]
		CameraManipulationManager CameraManipulationManager { get; }

		[Implementation(typeof(CameraActors))]
		CameraActors CameraActors { get; }

		[Implementation(typeof(TransformMath))]
		ITransformMath TransformMath { get; }

		[Implementation(typeof(ModelScaleOperator))]
		IModelScaleOperator ModelScaleOperator { get; }

		[Implementation(typeof(CameraFileOperator))]
		ICameraFileOperator CameraFileOperator { get; }
	}

	public interface IManipulateTestViewContext : IViewBaseContext, IDataModelViewContext, IManipulateViewContext
	{
	}

	/// <summary>
	/// A document of one world with a camera looking from (0, 3, 10) at (0, 1, 0), a model set and
	/// a scene, and a view on it that the draw control manager holds as current, as the viewport
	/// makes it when it gets the focus.
	/// </summary>
	public class ManipulateTests
	{
		private IManipulateTestDocumentContext document;
		private IManipulateTestViewContext view;
		private readonly ProjectDataModel project = new ProjectDataModel { Name = "Showroom", Inventory = new InventoryDataModel() };
		private readonly WorldDataModel world = new WorldDataModel { Name = "World" };
		private readonly ModelSetDataModel cars = new ModelSetDataModel { Name = "Cars" };
		private readonly CameraDataModel camera = new CameraDataModel { Name = "Front" };
		private readonly Float3 target = new Float3(0, 1, 0);

		/// <summary>
		/// Opens the document on a thread of its own and runs the test there: Mono's
		/// DispatcherObject.VerifyAccess throws on a thread that has a dispatcher (other tests leave
		/// one on the runner's threads), and a new thread has none.
		/// </summary>
		private void InOpenDocument(Action test)
		{
			Exception error = null;
			var thread = new Thread(() =>
			{
				try
				{
					OpenDocument();
					test();
				}
				catch (Exception e)
				{
					error = e;
				}
			});
			thread.Start();
			thread.Join();
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
		}

		private void OpenDocument()
		{
			var shell = ContextManager.CreateStandaloneManager().PromoteDefault<IAppFrameworkBootstrapContext>().CreateChildContext<IManipulateTestShellContext>();
			shell.RegisterService(Mock.Of<INotifications>());
			shell.RegisterService(Mock.Of<IProjectAssetAcquisitionManager>());
			shell.RegisterService(Mock.Of<IMaterialFileOperator>());
			shell.RegisterService(Mock.Of<IKeyframeCreator>());
			shell.RegisterService(Mock.Of<IUserApplicationDataFolders>(f => f.ProductFolder == Path.GetTempPath()));
			shell.RegisterService(Mock.Of<IFileDialogManager>());
			shell.RegisterService(Mock.Of<ILongJobManager>());
			shell.RegisterService(Mock.Of<IAnimationPlaybackManager>());

			CameraHelpers.LookAt(camera, new Float3(0, 3, 10), target);
			world.AddCamera(camera);
			world.AddModelSet(cars);
			var scene = new SceneDataModel { Name = "Studio" };
			scene.AddLightSet(new LightSetDataModel());
			world.AddScene(scene);
			world.AddAnimationSet(new AnimationSetDataModel { Name = "Motion" });
			project.AddWorld(world);

			document = shell.CreateChildContext<IManipulateTestDocumentContext>();
			document.Get<IProjectDocument>().Initialize(project);
			view = document.CreateChildContext<IManipulateTestViewContext>();
			document.RegisterService(Mock.Of<IDrawControlManager>(m => m.CurrentViewContext == view));
			view.Get<IProjectSelection>();
			var currents = view.Get<IProjectCurrents>();
			currents.CurrentWorld = world;
			currents.CurrentModelSet = cars;
			currents.CurrentScene = scene;
			currents.CurrentLightSet = scene.LightSets.Single();
			currents.CurrentCamera = camera;
			document.Get<IUserSettings>().EnableCameraMoveUndo = true;
		}

		private static Float3 Eye(ICameraDataModel camera) => camera.GetWorldMatrix().d;

		private static Float3 Target(ICameraDataModel camera) => camera.GetAimTargetMatrix().d;

		private static void AssertNear(Float3 expected, Float3 actual)
		{
			Assert.True((expected - actual).Magnitude() < 1e-3f, $"expected {expected}, got {actual}");
		}

		private static void Drag(CameraMouseMotionActor actor, IViewport viewport, Vector motion)
		{
			actor.StartDragging(viewport, new Point(400, 300));
			actor.MouseMotion(viewport, motion);
			actor.StopDragging();
		}

		[Fact]
		public void CameraActors_OrbitPanAndDolly_MoveTheCameraAsComputed_AndUndoBringsItBack() => InOpenDocument(() =>
		{
			var actors = document.Get<CameraActors>();
			var viewport = Mock.Of<IViewport>(v => v.Width == 800 && v.Height == 600);
			var eye = Eye(camera);

			// An orbit of 100 px turns the eye by 0.3 rad about the target, at the same distance.
			Drag(actors.PolarRotate, viewport, new Vector(100, 0));
			AssertNear(target, Target(camera));
			var offset = eye - target;
			var turned = Eye(camera) - target;
			Assert.Equal(offset.Magnitude(), turned.Magnitude(), 3);
			Assert.Equal(0.3, Math.Acos(Float3.Dot(new Float3(offset.x, 0, offset.z).Normalize(), new Float3(turned.x, 0, turned.z).Normalize())), 3);

			// A pan moves eye and target by the same step, a quarter of the view's width at the
			// target for 200 of 800 px.
			Drag(actors.DollyPan, viewport, new Vector(200, 0));
			var step = Target(camera) - target;
			AssertNear(step, Eye(camera) - target - turned);
			Assert.Equal(0.25 * 800 / 600 * turned.Magnitude() * Math.Tan(camera.PerspectiveVFieldOfView), step.Magnitude(), 3);

			// A dolly of 20 px brings the eye 10 % closer to the target.
			Drag(actors.DollyZoom, viewport, new Vector(20, 0));
			Assert.Equal(turned.Magnitude() * 0.9, (Eye(camera) - Target(camera)).Magnitude(), 3);
			AssertNear(target + step, Target(camera));

			var undo = document.Get<IUndoRedoManager>();
			undo.Undo();
			undo.Undo();
			undo.Undo();
			AssertNear(eye, Eye(camera));
			AssertNear(target, Target(camera));
		});
	
		[Fact]
		public void ObjectCreation_CameraLightPlaneDecalAndModelSet_AppearInTheDocument_AndUndoTakesThemOut() => InOpenDocument(() =>
		{
			var creation = view.Get<IObjectCreationManager>();
			var lights = world.Scenes.Single().LightSets.Single();

			var newCamera = creation.CreateCamera();
			var light = creation.CreateLight();
			var plane = creation.CreateProceduralModel(ProceduralTypes.Plane, false);
			var decal = creation.CreateDecal(Path.Combine(Path.GetTempPath(), "Logo.png"));
			var modelSet = creation.CreateModelSet();

			Assert.Equal(new ICameraDataModel[] { camera, newCamera }, world.Cameras);
			Assert.Equal(new[] { light }, lights.Lights);
			Assert.Equal(new[] { plane }, cars.Models);
			Assert.Equal(project.Inventory.Parts, plane.Parts.Select(part => part.InventoryPart).Where(part => part != null));
			Assert.Equal("Logo", decal.Name);
			Assert.Equal(new[] { decal }, cars.Decals);
			Assert.Equal(new IModelSetDataModel[] { cars, modelSet }, world.ModelSets);
			Assert.Same(modelSet, view.Get<IProjectCurrents>().CurrentModelSet);

			var undo = document.Get<IUndoRedoManager>();
			while (undo.CanUndo())
			{
				undo.Undo();
			}
			Assert.Equal(new[] { camera }, world.Cameras);
			Assert.Empty(lights.Lights);
			Assert.Empty(cars.Models);
			Assert.Empty(project.Inventory.Parts);
			Assert.Empty(cars.Decals);
			Assert.Equal(new[] { cars }, world.ModelSets);
		});
	}
}
