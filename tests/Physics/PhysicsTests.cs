using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldarix.Common.Animation.Physics.Contexts;
using Daldarix.Common.Animation.Physics.Manage;
using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Contexts;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics.Physics;
using Daldarix.Common.Interaction.Contexts;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Project.Base;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Moq;
using Xunit;

namespace Daldarix.Tests.Physics
{
	/// <summary>
	/// An application shell with the input devices, as the main shell context joins them.
	/// </summary>
	[Obfuscation(Exclude = true)]
	[Parent(typeof(IAppFrameworkBootstrapContext))]
	public interface IPhysicsTestShellContext : IShellBaseContext, IAppFrameworkContext, IInteractionContext
	{
		[Implementation(typeof(DummyProgressManager))]
		IProgressManager ProgressManager { get; }
	}

	/// <summary>
	/// An open document with its data model and physics, as the main document context joins them.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public interface IPhysicsTestDocumentContext : IDocumentBaseContext, IDataModelDocumentContext, IPhysicsDocumentContext
	{
	}

	[Obfuscation(Exclude = true)]
	public interface IPhysicsTestViewContext : IViewBaseContext, IDataModelViewContext
	{
	}

	/// <summary>
	/// A document of one model set: a crate (a rigid body), a ramp (a static body), a lamp (no
	/// physics) and a car of a body and four wheels. The transient changer and the vehicle builder,
	/// which the application's document context takes from 052, are mocks here.
	/// </summary>
	public class PhysicsTests
	{
		private readonly IPhysicsTestShellContext _shell;
		private readonly IPhysicsTestDocumentContext _document;
		private readonly IAnimationCurrents _currents;
		private readonly Mock<ITransientDataChanger> _transientChanger = new Mock<ITransientDataChanger>();
		private readonly ModelInstanceDataModel _crate = Model("Crate", new RigidBodyPhysics(), Matrix34.Translation(new Float3(0, 2, 0)));
		private readonly ModelInstanceDataModel _ramp = Model("Ramp", new StaticBodyPhysics(), Matrix34.Translation(new Float3(4, 0, 0)));
		private readonly ModelInstanceDataModel _lamp = Model("Lamp", new NullUserPhysics(), Matrix34.Identity);
		private readonly ModelInstanceDataModel _car;

		public PhysicsTests()
		{
			_shell = ContextManager.CreateStandaloneManager().PromoteDefault<IAppFrameworkBootstrapContext>().CreateChildContext<IPhysicsTestShellContext>();
			_shell.RegisterService(Mock.Of<INotifications>());
			_shell.RegisterService(Mock.Of<IProjectAssetAcquisitionManager>());
			_shell.RegisterService(Mock.Of<IMaterialFileOperator>());
			_document = _shell.CreateChildContext<IPhysicsTestDocumentContext>();
			_document.RegisterService(_transientChanger.Object);
			_document.RegisterService(Mock.Of<IVehicleBuilder>());

			_car = new ModelInstanceDataModel { Name = "Coupe", Position = Matrix34.Translation(new Float3(-4, 0, 0)), UserPhysics = new CarPhysics() };
			foreach (var joint in new[] { JointTypes.Body, JointTypes.FrontLeftWheel, JointTypes.FrontRightWheel, JointTypes.RearLeftWheel, JointTypes.RearRightWheel })
				_car.AddPart(new PartInstanceDataModel { Name = joint.ToString(), Model = _car, JointType = joint });

			var project = new ProjectDataModel { Inventory = new InventoryDataModel() };
			var modelSet = new ModelSetDataModel();
			foreach (var model in new[] { _crate, _ramp, _lamp, _car })
				modelSet.AddModel(model);
			var world = new WorldDataModel();
			world.AddModelSet(modelSet);
			project.AddWorld(world);
			_document.Get<IProjectDocument>().Initialize(project);
			var view = _document.CreateChildContext<IPhysicsTestViewContext>();
			view.Get<IProjectCurrents>().CurrentWorld = world;
			view.Get<IProjectCurrents>().CurrentModelSet = modelSet;
			_currents = view.Get<IAnimationCurrents>();
		}

		private static ModelInstanceDataModel Model(string name, UserPhysics physics, Matrix34 position)
		{
			var model = new ModelInstanceDataModel { Name = name, Position = position, UserPhysics = physics };
			model.AddPart(new PartInstanceDataModel { Name = name + " body", Model = model });
			return model;
		}

		private T Animated<T>(T documentModel) where T : class, IBaseDataModel
		{
			return _document.Get<IAnimationDataProvider>().GetMappedDataModelDocumentToAnimation(documentModel);
		}

		private PhysicsManager StartRun()
		{
			// The command handlers use the concrete manager and set the run active once Start is done.
			var manager = (PhysicsManager)_document.PhysicsManager;
			manager.Start(_currents);
			manager.IsPhysicsActive = true;
			return manager;
		}

		/// <summary>
		/// The stand-in engine moves nothing, so each step writes every body back where it was and
		/// recording finds nothing to record.
		/// </summary>
		[Fact]
		public void Run_StartsStepsAndStops_AndRecordsNothing()
		{
			var manager = (PhysicsManager)_document.PhysicsManager;
			manager.EnableRecording(_currents);
			StartRun();
			var scene = _document.PhysXDotNetEngine.Scene;

			Assert.Equal(new[] { "Ground", "Crate", "Ramp", "Vehicle Actor" }, scene.Actors.Select(actor => actor.Name).ToArray());

			// At most one fixed step (1/60 s) per update, the rest carried on.
			for (int i = 0; i < 30; i++)
				manager.Update(0.05f);
			manager.TogglePause();
			manager.Update(0.05f);

			Assert.Equal(30u, scene.Timestamp);
			var crate = Animated(_crate);
			_transientChanger.Verify(changer => changer.ChangeWorldPosition(crate, crate.GetWorldMatrix()), Times.Exactly(30));
			Assert.Empty(manager.SimulationStates);

			manager.Stop(false);

			_transientChanger.Verify(changer => changer.CancelChanges(), Times.Once);
			_transientChanger.Verify(changer => changer.CommitChanges(), Times.Never);
			Assert.Null(_document.PhysXDotNetEngine.Physics);
			Assert.False(manager.IsPhysicsActive);
			Assert.False(manager.DoRecording);
		}

		[Fact]
		public void SimulationState_PutsTheDocumentBackWhereTheRunWas()
		{
			var manager = StartRun();
			manager.RecordSimulationState();
			_document.Get<IChanger>().ChangeProperty(_crate, "Position", Matrix34.Translation(new Float3(9, 9, 9)));

			manager.ApplySimulationState(manager.SimulationStates.Single());

			Assert.Equal(new Float3(0, 2, 0), _crate.Position.d);
			manager.DeleteSimulationState(manager.SimulationStates.Single());
			Assert.Empty(manager.SimulationStates);
		}

		/// <summary>
		/// A flat box (a floor) gets a quad before its eight corners; the box's triangles use its
		/// own corners, not the quad's.
		/// </summary>
		[Fact]
		public void FlatBox_TrianglesUseTheBoxCorners()
		{
			var vertices = new List<Float3>();
			var indices = new List<int>();
			_document.PhysicsHelpers.ExtractPhysicsMeshFromBox(new AxisAlignedBoundingBox(new Float3(0, 0, 0), new Float3(2, 0, 2)), Matrix34.Identity, ref vertices, ref indices);

			Assert.Equal(12, vertices.Count);
			Assert.Equal(42, indices.Count);
			Assert.All(indices.Skip(6), index => Assert.InRange(index, 4, 11));
		}

		/// <summary>
		/// The user's device (the keyboard here) as the run polls it, a fixed behaviour, and a path
		/// point ahead and to the right of the car.
		/// </summary>
		[Fact]
		public void DrivingControllers_GiveThrottleAndSteering()
		{
			var manager = StartRun();
			var keyboard = _shell.WPFInputManager.KeyboardDrivingAdapter;
			keyboard.ThrottleFront = true;
			keyboard.SteerRight = true;
			System.Threading.Thread.Sleep(150);
			manager.Update(0.05f);
			var car = Animated(_car);
			var carPhysics = (CarPhysics)car.UserPhysics;

			var bridge = _document.Get<CarPhysicsBridge>();
			bridge.SetModel(car);
			var device = bridge.DrivingController.Update(bridge).Single();
			Assert.Same(_shell.VirtualInputDeviceManager.DefaultDrivingDeviceState, device);
			Assert.Equal(1f, device.Throttle);
			Assert.Equal(1f, device.Steering);

			carPhysics.Behavior = AutoDrivingBehavior.Turn;
			bridge.SetModel(car);
			var turn = bridge.DrivingController.Update(bridge).Single();
			Assert.Equal(1f, turn.Throttle);
			Assert.Equal(1f, turn.Steering);

			carPhysics.Behavior = AutoDrivingBehavior.Path;
			((ModelInstanceDataModel)car).AddPhysicsPoint(new PhysicsPointDataModel { Position = Matrix34.Translation(new Float3(6, 0, -10)) });
			bridge.SetModel(car);
			bridge.InitializePhysics(_document.PhysXDotNetEngine.Scene, new List<Float3> { Float3.Origin, Float3.XAxis, Float3.YAxis }, new List<int> { 0, 1, 2 });
			var path = bridge.DrivingController.Update(bridge).Single();
			// The car stands at (-4, 0, 0) facing -Z: the point is 45 degrees to its right.
			Assert.Equal(0.5f + 0.5f * (float)Math.Sqrt(0.5), path.Throttle, 4);
			Assert.Equal((float)Math.Sqrt(Math.Sqrt(0.5)), path.Steering, 4);
			Assert.Equal(0f, path.Brake);
		}
	}
}
