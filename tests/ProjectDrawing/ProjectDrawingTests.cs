/*
 * Tests the project drawing layer: what the viewport drawing strategy puts into world, picking and
 * selection passes, which data changes invalidate cached shadow and environment maps, how frame
 * queueing calls draw controllers, and how a view controller stops queueing frames after
 * tear-down. The constructor builds a shell with mocked services, a document of one world with its
 * view currents set, and a device adapter context whose drawing bridge is pointed at that
 * document. Strategy initializes a viewport strategy on the animation currents, a selection and a
 * mesh accessor that returns one procedural box for any part; Frame readies a 64 by 32 offscreen
 * frame on the adapter; WorldPass generates the frame's passes and returns the world pass. Drawn
 * items are compared against the animation copies that Animated looks up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Contexts;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Project.Base;
using Daldarix.LocalizationResources.DrawingResources;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.MapStorage;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.LorbeTra.Drawing.Shell;
using Daldarix.LorbeTra.ProjectDrawing.Controls;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Manage;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Moq;
using Xunit;

namespace Daldarix.Tests.ProjectDrawing
{
	/// <summary>
	/// An application shell with the drawing services, as the main application's shell joins them.
	/// </summary>
	[Obfuscation(Exclude = true)]
	[Parent(typeof(IAppFrameworkBootstrapContext))]
	public interface IProjectDrawingTestShellContext : IShellBaseContext, IAppFrameworkContext, IDrawingBaseContext, IProjectDrawingContext
	{
		[Implementation(typeof(DummyProgressManager))]
		IProgressManager ProgressManager { get; }
	}

	/// <summary>
	/// An open document with its data model and project drawing parts.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public interface IProjectDrawingTestDocumentContext : IDocumentBaseContext, IDataModelDocumentContext, IAppFrameworkDocumentContext, IProjectDrawingDocumentContext
	{
	}

	/// <summary>
	/// A document of one world: a camera looked through, a scene with a background and a shown
	/// light, and two models of one box part each. The drawing works on the document's animation
	/// copy, as the viewport does; a device adapter context stands where the device manager would
	/// make one, which it cannot here without Direct3D 11.
	/// </summary>
	public class ProjectDrawingTests
	{
		private readonly IProjectDrawingTestShellContext shell;
		private readonly IProjectDrawingTestDocumentContext document;
		private readonly IDeviceAdapterContext adapter;
		private readonly IDocumentDrawingBridgeContext bridge;
		private readonly IAnimationCurrents currents;
		private readonly IAnimationDataProvider animation;
		private readonly IAssetAccessor meshes;
		/// <summary>
		/// Document-side objects; the drawing reads their animation copies, so asserts pass them
		/// through Animated first.
		/// </summary>
		private readonly ModelInstanceDataModel coupe = new ModelInstanceDataModel { Name = "Coupe" };
		private readonly ModelInstanceDataModel van = new ModelInstanceDataModel { Name = "Van" };
		/// <summary>
		/// Visible is set so the viewport draws a marker for the light.
		/// </summary>
		private readonly LightDataModel lamp = new LightDataModel { Name = "Lamp", Visible = true };
		private readonly BackgroundDataModel background = new BackgroundDataModel { Name = "Studio" };
		private readonly CameraDataModel camera = new CameraDataModel { Name = "Front", Position = Matrix34.Translation(new Float3(0, 1.5f, 6)) };

		public ProjectDrawingTests()
		{
			shell = ContextManager.CreateStandaloneManager().PromoteDefault<IAppFrameworkBootstrapContext>().CreateChildContext<IProjectDrawingTestShellContext>();
			shell.RegisterService(Mock.Of<INotifications>());
			shell.RegisterService(Mock.Of<IUserApplicationDataFolders>(f => f.ProductFolder == Path.GetTempPath()));
			shell.RegisterService(Mock.Of<IProjectAssetAcquisitionManager>());
			shell.RegisterService(Mock.Of<IMaterialFileOperator>());
			shell.GlobalDrawingSettings.EnableBandingRemovalNoise = false;

			var project = new ProjectDataModel { Inventory = new InventoryDataModel() };
			// One inventory part shared by both model parts; the mesh mock returns the same box
			// for it.
			var body = new InventoryPartDataModel { Name = "Body" };
			project.Inventory.AddPart(body);
			var world = new WorldDataModel();
			world.AddCamera(camera);
			var scene = new SceneDataModel();
			scene.AddBackground(background);
			var lights = new LightSetDataModel();
			lights.AddLight(lamp);
			scene.AddLightSet(lights);
			world.AddScene(scene);
			var modelSet = new ModelSetDataModel();
			foreach (var model in new[] { coupe, van })
			{
				// Each model gets exactly one part, which the asserts rely on when they call
				// Single on a model's parts.
				model.AddPart(new PartInstanceDataModel { Name = model.Name + " body", InventoryPart = body, Model = model });
				modelSet.AddModel(model);
			}
			world.AddModelSet(modelSet);
			project.AddWorld(world);

			document = shell.CreateChildContext<IProjectDrawingTestDocumentContext>();
			// The project is initialized before the view is created, and the animation currents
			// are read only after every project current is set.
			document.Get<IProjectDocument>().Initialize(project);
			var view = document.CreateChildContext<IDataModelViewContext>();
			var projectCurrents = view.Get<IProjectCurrents>();
			projectCurrents.CurrentWorld = world;
			projectCurrents.CurrentModelSet = modelSet;
			projectCurrents.CurrentScene = scene;
			projectCurrents.CurrentBackground = background;
			projectCurrents.CurrentLightSet = lights;
			projectCurrents.CurrentCamera = camera;
			currents = view.Get<IAnimationCurrents>();
			animation = document.Get<IAnimationDataProvider>();

			// The box is made once; Mock.Of with this setup returns it for any inventory part
			// passed to GetAsset.
			var box = new MeshWrapper();
			box.InitializeProceduralMesh(ProceduralMeshType.Box, null);
			meshes = Mock.Of<IAssetAccessor>(a => a.GetAsset(It.IsAny<IInventoryPartDataModel>()) == box);

			// The adapter context is a child of the shell and the bridge a child of the adapter;
			// SetDocumentContext tells the bridge's provider which document to draw.
			adapter = shell.CreateChildContext<IDeviceAdapterContext>();
			bridge = adapter.CreateChildContext<IDocumentDrawingBridgeContext>();
			((ProjectDocumentContextProvider)bridge.DocumentContextProvider).SetDocumentContext(document);
		}

		/// <summary>
		/// Maps a document data model to its animation copy, the instance the drawing strategies
		/// work on.
		/// </summary>
		private T Animated<T>(T documentDataModel) where T : class, IBaseDataModel
		{
			return animation.GetMappedDataModelDocumentToAnimation(documentDataModel);
		}

		/// <summary>
		/// HDR output is switched off and a small offscreen target is set so pass generation can
		/// run without a window; the device context and draw target manager come from the adapter.
		/// </summary>
		private BaseFrameContext Frame(IProjectDrawingStrategy strategy)
		{
			var frame = new BaseFrameContext { DrawingStrategy = strategy };
			frame.DrawingSettings.EnableHdrOutputDefault = false;
			frame.DrawIntoOffscreenTarget(new Int32Rect(0, 0, 64, 32), Format.R8G8B8A8_UNorm);
			frame.SetDeviceContext(adapter, adapter.DeviceContext);
			frame.DrawTargetManager = adapter.DrawTargetManager;
			return frame;
		}

		private IViewportProjectDrawingStrategy Strategy(params IBaseDataModel[] selection)
		{
			var strategy = bridge.CreateViewportDrawingStrategy();
			strategy.Initialize(currents, selection, meshes);
			return strategy;
		}

		/// <summary>
		/// Flattens the pass's lists to drawable entries and then to drawables, keeping list order.
		/// </summary>
		private static IDrawable[] Drawables(IDrawingPass pass)
		{
			return pass.DrawList.Lists.SelectMany(list => list.DrawableList).SelectMany(entry => entry.Drawables).ToArray();
		}

		/// <summary>
		/// The drawn parts of the two models, in the order drawn.
		/// </summary>
		private IPartInstanceDataModel[] DrawnParts(IDrawingPass pass)
		{
			// Parts are taken from the animation currents, so the GUIDs match the animation copies
			// the drawables refer to.
			var parts = currents.CurrentModelSet.Models.SelectMany(model => model.Parts).ToList();
			// Drawables whose PartNodeGuid matches no part, such as light markers, map to null and
			// are filtered out.
			return Drawables(pass).Select(d => parts.SingleOrDefault(part => part.Guid == d.PartNodeGuid)).Where(part => part != null).ToArray();
		}

		/// <summary>
		/// The optional setUp runs on the frame before pass generation, so setting changes it makes
		/// reach the generated passes.
		/// </summary>
		private IDrawingPass WorldPass(IProjectDrawingStrategy strategy, Action<BaseFrameContext> setUp = null)
		{
			var frame = Frame(strategy);
			setUp?.Invoke(frame);
			return adapter.PassGeneration.PassGenerateFrame(frame).Passes.First(pass => pass.DrawingPassType == DrawingPassTypes.World);
		}

		[Fact]
		public void ViewportStrategy_DrawsBothModelsAndTheLight_NotTheCameraLookedThrough()
		{
			var strategy = Strategy();

			var pass = WorldPass(strategy);

			// The coupe's part is drawn before the van's, and the camera the view looks through
			// gets no marker.
			Assert.Equal(new[] { Animated(coupe).Parts.Single(), Animated(van).Parts.Single() }, DrawnParts(pass));
			var drawn = Drawables(pass);
			Assert.Equal(Animated(lamp), drawn.Select(d => d.Pickable).OfType<LightPickable>().Select(p => p.Data).Distinct().Single());
			Assert.Empty(drawn.Select(d => d.Pickable).OfType<CameraPickable>());
		}

		[Fact]
		public void ViewportStrategy_DrawsADirectionalLightMarkerAtItsFullSize()
		{
			// Only the animation copy is changed, which is the instance the drawing reads.
			Animated(lamp).LightType = LightTypes.Directional;

			var pass = WorldPass(Strategy());

			var marker = Drawables(pass).Single(d => d.Pickable is LightPickable);
			// A non-zero determinant means the marker's world matrix does not collapse it to a
			// plane, line or point.
			Assert.NotEqual(0f, marker.WorldMatrix.CalculateDeterminant());
		}

		[Fact]
		public void ViewportStrategy_LeavesOutIgnoredNodesAndWhatTheSettingsHide()
		{
			var strategy = Strategy();
			// The ignore list takes the animation copy, the instance the strategy compares
			// against.
			strategy.IgnoreNodes.Add(Animated(van));

			// Lights are hidden through the frame's settings before the pass is generated.
			var pass = WorldPass(strategy, frame => frame.DrawingSettings.ShowLights = false);

			Assert.Equal(Animated(coupe).Parts.Single(), DrawnParts(pass).Single());
			Assert.Empty(Drawables(pass).Select(d => d.Pickable).OfType<LightPickable>());
		}

		[Fact]
		public void ViewportStrategy_DrawsADecalOnItsPart()
		{
			var part = Animated(coupe).Parts.Single();
			// The decal is added to the animation model set and attached to the animation copy's
			// part.
			var decal = new DecalDataModel { Name = "Stripe", Texture = new InventoryTextureDataModel { Name = "Stripe" }, Part = part };
			((ModelSetDataModel)currents.CurrentModelSet).AddDecal(decal);

			var pass = WorldPass(Strategy());

			// The decal's drawable carries the GUID of the part it lies on.
			Assert.Equal(part.Guid, Drawables(pass).Single(d => d.Pickable is DecalPickable p && p.Data == decal).PartNodeGuid);
		}

		[Fact]
		public void RoughnessSnapshot_LeavesADrawableAddedAfterTheModelsAsItIs()
		{
			var strategy = bridge.Get<RoughnessSnapshotDrawingStrategy>();
			// The roughness snapshot strategy is initialized with no selection.
			strategy.Initialize(currents, null, meshes);
			var pass = WorldPass(strategy);

			// The drawable is added after the pass was built; its material must stay the
			// ColorMaterial it was given.
			var noise = pass.DrawList.AddDrawable(new ColorMaterial(), adapter.ToolKit.ScreenQuad, Matrix34.Identity);

			Assert.IsType<ColorMaterial>(noise.Drawables.Single().Material);
		}

		/// <summary>
		/// The picking pass generator readies its pass on the device (pick buffers, pick-id
		/// materials), so the pass is set up here as it would leave it: models picked as models.
		/// </summary>
		[Fact]
		public void PickingPass_CarriesTheModelsAndTheLightAsPickables()
		{
			var strategy = Strategy();
			var pass = new DrawingPass(Frame(strategy), adapter.PassGeneration, DrawingPassTypes.Picking);
			pass.DrawingState.PickTarget = PickTarget.Model;

			strategy.BuildPickingPassData(pass);

			var pickables = Drawables(pass).Select(d => d.Pickable).ToList();
			// Model pickables hold the animation copies, in the order coupe then van.
			Assert.Equal(new IBaseDataModel[] { Animated(coupe), Animated(van) }, pickables.OfType<ModelPickable>().Select(p => p.Data).ToArray());
			Assert.Contains(pickables.OfType<LightPickable>(), p => p.Data == Animated(lamp));
		}

		[Fact]
		public void PartPickingPass_WithDecalsHidden_IsClippedByTheActiveCutPlane()
		{
			((ModelSetDataModel)currents.CurrentModelSet).AddCutPlane(new CutPlaneDataModel { Name = "Section" });
			var strategy = Strategy();
			var frame = Frame(strategy);
			// A part pick hides decals so that it reaches the part beneath them.
			frame.DrawingSettings.ShowDecals = false;
			var pass = new DrawingPass(frame, adapter.PassGeneration, DrawingPassTypes.Picking);

			strategy.BuildPickingPassData(pass);

			// The one cut plane in the model set becomes the pass's one clipping plane.
			Assert.Equal(1, pass.DrawingState.NumClippingPlanes);
		}

		[Fact]
		public void SelectionPass_OutlinesTheSelectedModelOnly()
		{
			// The selection holds only the van's animation copy.
			var strategy = Strategy(Animated(van));

			var frame = Frame(strategy);
			var selection = adapter.PassGeneration.PassGenerateFrame(frame).Passes.First(pass => pass.DrawingPassType == DrawingPassTypes.Selection);

			// The selection pass holds a single drawable, the van's part, and uses the shell's
			// model selection colour.
			Assert.Equal(Animated(van).Parts.Single().Guid, Drawables(selection).Single().PartNodeGuid);
			Assert.Equal(shell.GlobalDrawingSettings.ObjectModelSelectionColor, selection.DrawingState.ObjectSelectionColor);
		}

		[Fact]
		public void MapInvalidation_FollowsTheChangedNodes()
		{
			// A world pass is generated first so the light and the scene get their IDs; one light
			// and one scene give one ID each.
			WorldPass(Strategy());
			var lightId = bridge.LightIDMapping.AllLightIDs.Single().LightID;
			var shadows = adapter.ShadowMapStorage.AcquireCacheEntry(new LightData { LightID = lightId });
			var sceneId = bridge.SceneIDMapping.AllSceneIDs.Single().SceneID;
			var environment = adapter.EnvironmentMapStorage.GetSceneEnvironmentMapCache(new SceneEnvironmentMapBasisNodes { SceneGuid = sceneId });
			// Both flags are cleared so the asserts below only see invalidation caused by the
			// changes that follow.
			shadows.Invalidated = false;
			environment.Invalidated = false;
			var changer = document.Get<IUndoRedoManager>();

			// Renaming the camera touches neither cache.
			changer.ChangeProperty(camera, "Name", "Side");
			Assert.False(shadows.Invalidated);
			Assert.False(environment.Invalidated);

			// A light colour change invalidates the light's shadow map but not the scene's
			// environment map.
			changer.ChangeProperty(lamp, "Color", new Color3(255, 200, 100));
			Assert.True(shadows.Invalidated);
			Assert.False(environment.Invalidated);

			// A background colour change invalidates the scene's environment map.
			changer.ChangeProperty(background, "BackgroundColor", new Color4F(0.2f, 0.2f, 0.2f, 1f));
			Assert.True(environment.Invalidated);
		}

		[Fact]
		public void FrameQueueing_DrawsAControllerOncePerFrame_CountingAccumulationFrames()
		{
			var drawn = new List<Tuple<QueueFrameType, int>>();
			var controller = new Mock<IDrawController>();
			// Only draws with the present flag true are recorded; each entry is the frame type and
			// count the controller was asked to draw.
			controller.Setup(c => c.DoDrawing(It.IsAny<QueueFrameType>(), It.IsAny<int>(), true, It.IsAny<IProgressState>()))
				.Callback((QueueFrameType type, int count, bool present, IProgressState progress) => drawn.Add(Tuple.Create(type, count)));
			var queueing = shell.FrameQueueing;

			queueing.RegisterDrawController(controller.Object, null);
			// The first draw after registering reaches the controller as FullRedraw with count 0,
			// although SelectionOnly was queued.
			queueing.QueueFrameFor(controller.Object, QueueFrameType.SelectionOnly);
			queueing.DrawFrameImmediately();
			// Two requests queued before one draw give a single call, again as FullRedraw with
			// count 0.
			queueing.QueueFrameFor(controller.Object, QueueFrameType.SelectionOnly);
			queueing.QueueFrameFor(controller.Object, QueueFrameType.MouseOverDraw);
			queueing.DrawFrameImmediately();
			// Consecutive accumulation frames are counted from 0, giving 0 and then 1.
			for (int i = 0; i < 2; i++)
			{
				queueing.QueueFrameFor(controller.Object, QueueFrameType.AccumulationFrameVisible);
				queueing.DrawFrameImmediately();
			}
			// After unregistering, a further draw adds nothing to the list.
			queueing.UnregisterDrawController(controller.Object, null);
			queueing.DrawFrameImmediately();

			Assert.Equal(new[] { Tuple.Create(QueueFrameType.FullRedraw, 0), Tuple.Create(QueueFrameType.FullRedraw, 0),
				Tuple.Create(QueueFrameType.AccumulationFrameVisible, 0), Tuple.Create(QueueFrameType.AccumulationFrameVisible, 1) }, drawn);
		}

		[Fact]
		public void ViewController_QueuesNoFrameAfterTearDown()
		{
			var queueing = new Mock<IFrameQueueing>();
			var controller = new ProjectViewDrawingControllerWpf(Mock.Of<IProjectSelection>(), queueing.Object, Mock.Of<IProjectCurrents>(),
				document.Get<IProjectDocument>(), document.Get<IChanges>(), null, null, null);
			var changer = document.Get<IUndoRedoManager>();
			// After OnBuiltUp a document change queues one frame for the controller.
			controller.OnBuiltUp(null);
			changer.ChangeProperty(camera, "Name", "Side");
			queueing.Verify(q => q.QueueFrameFor(controller), Times.Once());

			// After OnTearingDown the next change queues nothing, so the count stays at one.
			controller.OnTearingDown();
			changer.ChangeProperty(camera, "Name", "Top");

			queueing.Verify(q => q.QueueFrameFor(controller), Times.Once());
		}

		[Fact]
		public void Picking_StopsAtDeviceCreation()
		{
			var manager = document.Get<IProjectDrawingManager>();

			// No Direct3D device can be created here, so PickNode throws an ApplicationException
			// whose message is the localized device failure text.
			var error = Assert.Throws<ApplicationException>(() => manager.PickNode(currents, meshes, null, new Point(10, 10), PickTarget.Model, false, null, new DummyProgressState()));

			Assert.Equal(DrawingResource.DeviceManager_Failed_To_Initialize_Direct3D_NotificationText, error.Message);
		}
	}
}
