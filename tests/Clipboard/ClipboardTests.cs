/*
 * Tests copy, paste, duplicate and delete on a small project through view and document services.
 * The nested context interfaces tell the context manager which base contexts and services a shell,
 * document and view combine. Every test opens a fresh document on a thread of its own and checks
 * the data models directly, often after an undo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Clipboard;
using Daldarix.Common.DataModel.Contexts;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LorbeTra.Clipboard.Contexts;
using Daldarix.LorbeTra.Clipboard.Manage;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Moq;
using Xunit;

namespace Daldarix.Tests.Clipboard
{
	/// <summary>
	/// The Parent attribute places this shell under the bootstrap context that OpenDocument
	/// promotes first.
	/// </summary>
	[Parent(typeof(IAppFrameworkBootstrapContext))]
	public interface IClipboardTestShellContext : IShellBaseContext, IAppFrameworkContext, IClipboardContext
	{
		/// <summary>
		/// The shell is given DummyProgressManager as its progress manager.
		/// </summary>
		[Implementation(typeof(DummyProgressManager))]
		IProgressManager ProgressManager { get; }
	}

	public interface IClipboardTestDocumentContext : IDocumentBaseContext, IDataModelDocumentContext, IClipboardDocumentContext
	{
	}

	public interface IClipboardTestViewContext : IViewBaseContext, IDataModelViewContext, IClipboardViewContext
	{
	}

	/// <summary>
	/// A document with a view, as the application opens one: model set "Cars" holds "Coupe" (an animated body) and "Van";
	/// "Trucks" is empty.
	/// </summary>
	public class ClipboardTests
	{
		/// <summary>
		/// The document and view are created by OpenDocument for each test.
		/// </summary>
		private IClipboardTestDocumentContext document;
		private IClipboardTestViewContext view;
		/// <summary>
		/// xUnit makes a new instance for each test, so these models never carry changes from one
		/// test to another.
		/// </summary>
		private readonly ProjectDataModel project = new ProjectDataModel { Name = "Showroom", Inventory = new InventoryDataModel() };
		private readonly ModelSetDataModel cars = new ModelSetDataModel { Name = "Cars" };
		private readonly ModelSetDataModel trucks = new ModelSetDataModel { Name = "Trucks" };
		private readonly AnimationSetDataModel motion = new AnimationSetDataModel { Name = "Motion" };
		/// <summary>
		/// Filled in by OpenDocument through Model.
		/// </summary>
		private ModelInstanceDataModel coupe;
		private ModelInstanceDataModel van;

		/// <summary>
		/// Opens the document on a thread of its own and runs the test there.
		/// </summary>
		private void InOpenDocument(Action test)
		{
			FreshThread.Run(() =>
			{
				OpenDocument();
				test();
			});
		}

		private void OpenDocument()
		{
			// Mocked notifications, asset acquisition and material file services are registered on
			// the shell before the document is created.
			var shell = ContextManager.CreateStandaloneManager().PromoteDefault<IAppFrameworkBootstrapContext>().CreateChildContext<IClipboardTestShellContext>();
			shell.RegisterService(Mock.Of<INotifications>());
			shell.RegisterService(Mock.Of<IProjectAssetAcquisitionManager>());
			shell.RegisterService(Mock.Of<IMaterialFileOperator>());
			document = shell.CreateChildContext<IClipboardTestDocumentContext>();

			var material = new InventoryMaterialDataModel { Name = "Red plastic", Material = new PlasticMaterial { DiffuseColor = new Color3F(0.8f, 0.1f, 0.1f) } };
			project.Inventory.AddMaterial(material);
			coupe = Model("Coupe", material, new Float3(1, 0, 0));
			van = Model("Van", material, new Float3(0, 0, 5));
			var turn = new KeyframedAnimationDataModel { Name = "Turn" };
			((PartInstanceDataModel)coupe.Parts.Single()).AddAnimation(turn);
			motion.AddAnimation(turn);
			cars.AddModel(coupe);
			cars.AddModel(van);
			var world = new WorldDataModel { Name = "World" };
			world.AddModelSet(cars);
			world.AddModelSet(trucks);
			world.AddAnimationSet(motion);
			project.AddWorld(world);
			// The project must be initialised before the view is created. The view then makes Cars
			// its current model set.
			document.Get<IProjectDocument>().Initialize(project);
			view = document.CreateChildContext<IClipboardTestViewContext>();
			view.Get<IProjectCurrents>().CurrentModelSet = cars;
		}

		private ModelInstanceDataModel Model(string name, IInventoryMaterialDataModel material, Float3 position)
		{
			// Each model gets its own inventory part, so the inventory holds two parts.
			var inventoryPart = new InventoryPartDataModel { Name = name + " body" };
			project.Inventory.AddPart(inventoryPart);
			var model = new ModelInstanceDataModel { Name = name, Position = Matrix34.Translation(position) };
			// The part's back-reference to its model is set by hand.
			model.AddPart(new PartInstanceDataModel { Name = "Body", Model = model, InventoryPart = inventoryPart, Material = material });
			return model;
		}

		[Fact]
		public void TwoModelsCopied_ArePastedIntoTheSelectedModelSet_AsNewNodesWithTheSameContent() => InOpenDocument(() =>
		{
			var selection = view.Get<IProjectSelection>();
			var copyPaste = view.Get<ICopyPasteManager>();
			selection.Select(new List<IBaseDataModel> { coupe, van });
			Assert.True(copyPaste.CanCopySelectedToClipboard());
			copyPaste.CopySelectedToClipboard();
			// Selecting the empty Trucks set makes it the paste target.
			selection.SelectOnly(trucks);

			Assert.True(copyPaste.CanPasteClipboardToSelected());
			copyPaste.PasteClipboardToSelected();

			// Pasted models get a " 2" suffix, in the order they were copied.
			Assert.Equal(new[] { "Coupe 2", "Van 2" }, trucks.Models.Select(m => m.Name));
			// Pairs each source model with its copy by position.
			foreach (var (source, copy) in new[] { coupe, van }.Zip(trucks.Models, (source, copy) => (source, copy)))
			{
				Assert.NotEqual(source.Guid, copy.Guid);
				Assert.Equal(source.Position.d, copy.Position.d);
				var part = source.Parts.Single();
				var copiedPart = copy.Parts.Single();
				Assert.NotEqual(part.Guid, copiedPart.Guid);
				Assert.Same(copy, copiedPart.Model);
				// Copies get new Guids but share the inventory part and material with their
				// source.
				Assert.Same(part.InventoryPart, copiedPart.InventoryPart);
				Assert.Same(part.Material, copiedPart.Material);
			}
			// The coupe's animation is duplicated into its set for the copy; the original keeps its own.
			var turn = coupe.Parts.Single().Animations.Single();
			var copiedTurn = trucks.Models.First().Parts.Single().Animations.Single();
			Assert.NotSame(turn, copiedTurn);
			// The copied animation is appended to the same Motion set.
			Assert.Equal(new[] { turn, copiedTurn }, motion.Animations);
			Assert.Equal(2, cars.Models.Count);
			// Pasting added no inventory parts and left Cars unchanged.
			Assert.Equal(2, project.Inventory.Parts.Count);

			// A single undo removes both pasted models and the copied animation.
			document.Get<IUndoRedoManager>().Undo();
			Assert.Empty(trucks.Models);
			Assert.Equal(new[] { turn }, motion.Animations);
		});

		[Fact]
		public void CameraCopiedWithItsAnimation_IsPastedIntoAnotherWorld() => InOpenDocument(() =>
		{
			var changer = view.Get<IChanger>();
			var world = project.Worlds.Single();
			var camera = new CameraDataModel { Name = "Front" };
			var pan = new KeyframedAnimationDataModel { Name = "Pan" };
			camera.AddAnimation(pan);
			var studio = new WorldDataModel { Name = "Studio" };
			studio.AddAnimationSet(new AnimationSetDataModel { Name = "Takes" });
			// Pan joins Motion, the camera joins World, and Studio is added to the project, all
			// through the changer.
			changer.AddReference(motion, "Animations", pan);
			changer.AddReference(world, "Cameras", camera);
			changer.AddReference(project, "Worlds", studio);
			var selection = view.Get<IProjectSelection>();
			var copyPaste = view.Get<ICopyPasteManager>();
			selection.SelectOnly(camera);
			copyPaste.CopySelectedToClipboard();
			selection.SelectOnly(studio);

			copyPaste.PasteClipboardToSelected();

			var copy = studio.Cameras.Single();
			Assert.NotSame(camera, copy);
			// The pasted camera arrives without animations, although Studio has an animation set.
			// The original camera and its animation are untouched.
			Assert.Empty(copy.Animations);
			Assert.Equal(new[] { camera }, world.Cameras);
			Assert.Equal(new[] { pan }, camera.Animations);
		});

		[Fact]
		public void DuplicatedModelSet_HoldsCopiesOfItsModels() => InOpenDocument(() =>
		{
			// Duplicating goes through the node's action from the document's node-actions manager.
			var copy = (IModelSetDataModel)document.Get<INodeActionsManager>().GetActionForNode(cars).Duplicate(cars, view);

			// Unlike a paste, the duplicate keeps the name "Cars" and is placed after Trucks.
			Assert.Equal(new[] { "Cars", "Trucks", "Cars" }, project.Worlds.Single().ModelSets.Select(s => s.Name));
			Assert.NotEqual(cars.Guid, copy.Guid);
			Assert.Equal(new[] { "Coupe", "Van" }, copy.Models.Select(m => m.Name));
			// The duplicate shares no model or part objects with the original.
			Assert.Empty(copy.Models.Intersect(cars.Models));
			Assert.Empty(copy.Models.SelectMany(m => m.Parts).Intersect(cars.Models.SelectMany(m => m.Parts)));
		});

		[Fact]
		public void SelectedModels_AreDeletedWithTheirAnimations_AndUndoBringsThemBack() => InOpenDocument(() =>
		{
			var selection = view.Get<IProjectSelection>();
			selection.Select(new List<IBaseDataModel> { coupe, van });
			Assert.True(view.Get<ICopyPasteManager>().CanDeleteSelected());

			view.Get<IDeletionManager>().DeleteSelected();

			Assert.Empty(cars.Models);
			// Deleting the coupe also removes its Turn animation from Motion.
			Assert.Empty(motion.Animations);
			document.Get<IUndoRedoManager>().Undo();
			Assert.Equal(new[] { coupe, van }, cars.Models);
			// Undo restores both models in their order, and the single animation.
			Assert.Single(motion.Animations);
		});
	}
}
