/*
 * Tests that build a small project in memory, open it in a document context and check how the data
 * model services handle it. They cover merging materials that look the same, name uniqueness,
 * moving models inside and across model sets, change events raised on undo and to the animation
 * copy, converting configurations to project nodes, and selection events. Each document test
 * builds its own standalone context manager and shell and registers mocked asset acquisition and
 * material file services. It then creates a document child context and initializes that document's
 * project before it acts. Changes go through the document's services and are undone through its
 * undo-redo manager.
 */
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Contexts;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Material;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Common.Interfaces.Selection;
using Daldarix.Common.Project.Nodes;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Tests.Project;
using Moq;
using Xunit;

namespace Daldarix.Tests.DataModel
{
	/// <summary>
	/// A document with the material manager, as the main application's document context names it.
	/// </summary>
	public interface IMaterialTestDocumentContext : IDataModelDocumentContext
	{
		/// <summary>
		/// The Implementation attribute ties this property to MaterialManager, and the material
		/// test reaches the manager through document.MaterialManager.
		/// </summary>
		[Implementation(typeof(MaterialManager))]
		IMaterialManager MaterialManager { get; }
	}

	/// <summary>
	/// Checks that unifying materials that look the same drops the duplicates from the inventory
	/// and points their users at the kept material, and that one undo restores both.
	/// </summary>
	public class MaterialManagerTests
	{
		/// <summary>
		/// Only the plastic diffuse colour is set, so two calls with the same colour and different
		/// names give materials that look alike but are named differently.
		/// </summary>
		private static InventoryMaterialDataModel Plastic(string name, Color3F color)
		{
			return new InventoryMaterialDataModel { Name = name, Material = new PlasticMaterial { DiffuseColor = color } };
		}

		[Fact]
		public void IdenticalAppearances_BecomeOne_AndUndoSplitsThemAgain()
		{
			// Mock.Of gives default results for every member, which is enough for the services the
			// document context asks the shell for.
			var shell = ContextManager.CreateStandaloneManager().PromoteDefault<IDocumentTestShellContext>();
			shell.RegisterService(Mock.Of<IProjectAssetAcquisitionManager>());
			shell.RegisterService(Mock.Of<IMaterialFileOperator>());
			var document = shell.CreateChildContext<IMaterialTestDocumentContext>();
			var project = new ProjectDataModel { Name = "Showroom", Inventory = new InventoryDataModel() };
			var red = Plastic("Red", new Color3F(0.8f, 0.1f, 0.1f));
			// redCopy has red's exact colour and is added after it; blue differs, so it must
			// survive the merge.
			var redCopy = Plastic("Red (2)", new Color3F(0.8f, 0.1f, 0.1f));
			var blue = Plastic("Blue", new Color3F(0.1f, 0.1f, 0.8f));
			project.Inventory.AddMaterial(red);
			project.Inventory.AddMaterial(redCopy);
			project.Inventory.AddMaterial(blue);
			var crate = new ModelInstanceDataModel { Name = "Crate" };
			// lid is kept in a variable because its material, redCopy, is the one expected to be
			// replaced.
			var lid = new PartInstanceDataModel { Name = "Lid", Model = crate, Material = redCopy };
			crate.AddPart(new PartInstanceDataModel { Name = "Box", Model = crate, Material = red });
			crate.AddPart(lid);
			crate.AddPart(new PartInstanceDataModel { Name = "Label", Model = crate, Material = blue });
			var modelSet = new ModelSetDataModel { Name = "Crates" };
			modelSet.AddModel(crate);
			var world = new WorldDataModel { Name = "World" };
			world.AddModelSet(modelSet);
			project.AddWorld(world);
			// Initialize runs after the whole world, model set and part tree is built, so the
			// document starts from the complete project.
			document.Get<IProjectDocument>().Initialize(project);

			document.MaterialManager.UnifyIdenticalMaterials();

			// redCopy is removed while red and blue stay in insertion order, and lid now uses red.
			Assert.Equal(new[] { red, blue }, project.Inventory.Materials);
			Assert.Same(red, lid.Material);
			document.Get<IUndoRedoManager>().Undo();
			// Both lists are sorted by name, so the check does not depend on where undo puts
			// redCopy back in the inventory.
			Assert.Equal(new[] { red, blue, redCopy }.OrderBy(m => m.Name), project.Inventory.Materials.OrderBy(m => m.Name));
			Assert.Same(redCopy, lid.Material);
		}
	}

	/// <summary>
	/// Tests of the data model services reached through an opened document.
	/// </summary>
	public class DataModelTests
	{
		/// <summary>
		/// Every call creates a new manager and shell, so tests share no context state; the
		/// returned document already holds the initialized project.
		/// </summary>
		private static IHierarchicalContext OpenDocument(ProjectDataModel project)
		{
			var shell = ContextManager.CreateStandaloneManager().PromoteDefault<IDocumentTestShellContext>();
			shell.RegisterService(Mock.Of<IProjectAssetAcquisitionManager>());
			shell.RegisterService(Mock.Of<IMaterialFileOperator>());
			var document = shell.CreateChildContext<IDataModelDocumentContext>();
			document.Get<IProjectDocument>().Initialize(project);
			return document;
		}

		/// <summary>
		/// Builds one world with a single model set "Cars" holding one model, opens it, and hands
		/// the set out so the caller can change it.
		/// </summary>
		private static IHierarchicalContext OpenDocumentWithCars(out ModelSetDataModel cars)
		{
			var project = new ProjectDataModel { Name = "Showroom", Inventory = new InventoryDataModel() };
			cars = new ModelSetDataModel { Name = "Cars" };
			cars.AddModel(new ModelInstanceDataModel { Name = "Coupe" });
			var world = new WorldDataModel { Name = "World" };
			world.AddModelSet(cars);
			project.AddWorld(world);
			return OpenDocument(project);
		}

		[Fact]
		public void NameOfAnExistingCamera_IsNotUnique_WhenNothingIsExcluded()
		{
			var project = new ProjectDataModel { Name = "Showroom", Inventory = new InventoryDataModel() };
			var world = new WorldDataModel { Name = "World" };
			world.AddCamera(new CameraDataModel { Name = "Front" });
			project.AddWorld(world);
			var names = OpenDocument(project).Get<IObjectNameManager>();

			// With null as the exclusion the existing camera counts, so "Front" is taken both for
			// the camera type and across all types, while "Side" is free.
			Assert.False(names.IsNamedObjectProjectUnique(typeof(CameraDataModel), "Front", null));
			Assert.False(names.IsNamedObjectProjectUnique("Front", null));
			Assert.True(names.IsNamedObjectProjectUnique(typeof(CameraDataModel), "Side", null));
		}

		[Fact]
		public void MovingAModelAboveOneInAnotherModelSet_KeepsIt_AndUndoPutsItBack()
		{
			var project = new ProjectDataModel { Name = "Showroom", Inventory = new InventoryDataModel() };
			var cars = new ModelSetDataModel { Name = "Cars" };
			var coupe = new ModelInstanceDataModel { Name = "Coupe" };
			var van = new ModelInstanceDataModel { Name = "Van" };
			cars.AddModel(coupe);
			cars.AddModel(van);
			var trucks = new ModelSetDataModel { Name = "Trucks" };
			var lorry = new ModelInstanceDataModel { Name = "Lorry" };
			trucks.AddModel(lorry);
			var world = new WorldDataModel { Name = "World" };
			world.AddModelSet(cars);
			world.AddModelSet(trucks);
			project.AddWorld(world);
			var document = OpenDocument(project);

			// lorry is in Trucks, not in Cars; the test expects van to stay in Cars and move to
			// its front.
			document.Get<IChanger>().MoveReference(cars, "Models", van, lorry, ReorderType.Above);

			Assert.Equal(new IModelInstanceDataModel[] { van, coupe }, cars.Models);
			document.Get<IUndoRedoManager>().Undo();
			Assert.Equal(new IModelInstanceDataModel[] { coupe, van }, cars.Models);
		}

		[Fact]
		public void UndoingAMoveAcrossModelSets_IsReportedAsUndo()
		{
			var project = new ProjectDataModel { Name = "Showroom", Inventory = new InventoryDataModel() };
			var cars = new ModelSetDataModel { Name = "Cars" };
			var van = new ModelInstanceDataModel { Name = "Van" };
			cars.AddModel(van);
			var trucks = new ModelSetDataModel { Name = "Trucks" };
			var world = new WorldDataModel { Name = "World" };
			world.AddModelSet(cars);
			world.AddModelSet(trucks);
			project.AddWorld(world);
			var document = OpenDocument(project);
			// The move happens before the handler is attached, so only the event raised by the
			// undo is captured.
			document.Get<IChanger>().MoveReferenceAcross(trucks, cars, "Models", van);
			ReferenceMovedAcrossEventArgs reported = null;
			// reported holds the last event raised; if undo raised none it stays null and the
			// assert fails with a NullReferenceException.
			document.Get<IUndoRedoChanges>().ReferenceMovedAcross += (sender, e) => reported = e;

			document.Get<IUndoRedoManager>().Undo();

			Assert.Equal(ChangeType.Undo, reported.ChangeType);
		}

		[Fact]
		public void UndoingAnInsertedReference_IsReportedAsUndo()
		{
			var document = OpenDocumentWithCars(out var cars);
			// Undoing an insert is expected to raise ReferenceRemoved marked as an undo, not as a
			// plain change.
			document.Get<IChanger>().InsertReference(cars, "Models", new ModelInstanceDataModel { Name = "Van" }, 0);
			ReferenceRemovedEventArgs reported = null;
			document.Get<IUndoRedoChanges>().ReferenceRemoved += (sender, e) => reported = e;

			document.Get<IUndoRedoManager>().Undo();

			Assert.Equal(ChangeType.Undo, reported.ChangeType);
		}

		[Fact]
		public void ReferenceInsertedAtTheFront_IsReportedAtTheFrontOfTheAnimationCopy()
		{
			var document = OpenDocumentWithCars(out var cars);
			// The result is discarded; the provider is requested before the insert so that the
			// animation changes exist in the document when the insert happens.
			document.Get<IAnimationDataProvider>();
			ReferenceAddedEventArgs reported = null;
			document.Get<IAnimationChanges>().ReferenceAdded += (sender, e) => reported = e;

			document.Get<IChanger>().InsertReference(cars, "Models", new ModelInstanceDataModel { Name = "Van" }, 0);

			Assert.Equal(0, reported.Index);
			// The reported index must point into the referrer's Models after the insertion: index
			// 0 holds the inserted van.
			Assert.Same(reported.Referent, ((IModelSetDataModel)reported.Referrer).Models.ElementAt(reported.Index));
		}

		[Fact]
		public void ConvertingAConfiguration_KeepsItsCutPlaneAndModelRecords()
		{
			var plane = new CutPlaneDataModel { Name = "Section" };
			var van = new ModelInstanceDataModel { Name = "Van" };
			var config = new ConfigurationDataModel { Name = "Cutaway" };
			config.ModelRecords.Add(new ConfigurationDataModelModelRecord { ModelDataModel = van, Visible = true });
			config.CutPlaneRecords.Add(new ConfigurationDataModelCutPlaneRecord { CutPlaneDataModel = plane, Active = true });

			// The conversion is expected to keep each record as a Guid of its model or cut plane
			// and to carry the Active flag over.
			var node = (ConfigurationNode)DataModelToProjectSubtreeConverter.Convert(config).RootNode;

			Assert.Equal(new[] { van.Guid }, node.ModelRecords.Select(r => r.ModelGuid));
			Assert.Equal(new[] { plane.Guid }, node.CutPlaneRecords.Select(r => r.CutPlaneGuid));
			Assert.True(node.CutPlaneRecords[0].Active);
		}

		[Fact]
		public void AddingToTheSelection_ReportsTheNewItemsAsAdded()
		{
			FreshThread.Run(() =>
			{
				var coupe = new ModelInstanceDataModel { Name = "Coupe" };
				var van = new ModelInstanceDataModel { Name = "Van" };
				var selection = new ProjectSelection();
				selection.SetSelectedComponents(new List<IBaseDataModel> { coupe }, SelectTypes.Replace);
				SelectionEventArgs<IBaseDataModel> reported = null;
				selection.SelectionChanged += (sender, e) => reported = e;

				// Replace first selects coupe alone; Add then reports only van as added and
				// nothing as removed.
				selection.SetSelectedComponents(new List<IBaseDataModel> { van }, SelectTypes.Add);

				Assert.Equal(new IBaseDataModel[] { van }, reported.WhatWasAdded);
				Assert.Empty(reported.WhatWasRemoved);
			});
		}
	}
}
