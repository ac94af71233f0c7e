/*
 * Exercises the import pipeline from an OBJ file to data models. A session turns a file into
 * import settings and a DataModelSet, gives each part's mesh on request, and live-updates a
 * changed file. A project document imports into its project as one undo step. Builders turn light,
 * camera and material data into scene objects, saved import settings go to and from XML, and the
 * plug-in host serves importers. The context interfaces declare the services the test shells and
 * documents hold. Test classes that take a temporary folder delete it in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Asset.Import;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Mesh;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Import.Builders;
using Daldarix.Common.Import.Processors;
using Daldarix.Common.Project.Base;
using Daldarix.Exchange.Common.Types.Animatable;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Common.Import.SavedSettings;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.DataModel.Contexts;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Graphics.Interfaces.Asset;
using Moq;
using Daldarix.Common.Image;
using Daldarix.Common.Import.Contexts;
using Daldarix.Common.Import.Manage;
using Daldarix.Common.Import.Requests;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Forms;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces;
using Daldarix.Common.PlugIns;
using Daldarix.Exchange.PluginHost;
using Daldarix.Exchange.Scene.Interfaces;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Xunit;
using IImportSettingsViewModel = Daldarix.Common.DataModel.ViewModels.IImportSettingsViewModel;

namespace Daldarix.Tests.Import
{
	/// <summary>
	/// The services an application shell gives the import pipeline, below the application's bootstrap context.
	/// </summary>
	[Parent(typeof(IAppFrameworkBootstrapContext))]
	public interface IImportTestShellContext : IShellBaseContext, IAssetContext, IImageShellContext, IImportContext, IHyperImportContext
	{
		[Implementation(typeof(ConsoleUserWarnings))]
		IUserWarnings UserWarnings { get; }

		[Implementation(typeof(TempDirectoryManager))]
		ITempDirectoryManager TempDirectoryManager { get; }
	}

	/// <summary>
	/// The open document the import goes into; it names the new parts.
	/// </summary>
	public interface IImportTestDocumentContext : IDocumentBaseContext
	{
		/// <summary>
		/// The document's object names come from DocumentNames, a plain ObjectNameManager subclass.
		/// </summary>
		[Implementation(typeof(DocumentNames))]
		IObjectNameManager ObjectNameManager { get; }
	}

	/// <summary>
	/// The import shell with the application framework's services a project document needs.
	/// </summary>
	[Parent(typeof(IAppFrameworkBootstrapContext))]
	public interface IImportAppShellContext : IShellBaseContext, IAssetContext, IImageShellContext, IImportContext, IHyperImportContext, IAppFrameworkContext
	{
		[Implementation(typeof(ConsoleUserWarnings))]
		IUserWarnings UserWarnings { get; }

		/// <summary>
		/// Differs from the import test shell by adding IAppFrameworkContext and a progress
		/// manager, and by giving no temp-directory manager of its own.
		/// </summary>
		[Implementation(typeof(DummyProgressManager))]
		IProgressManager ProgressManager { get; }
	}

	/// <summary>
	/// An open document that imports files into its project, as the application's document does.
	/// </summary>
	public interface IImportTestProjectDocumentContext : IDocumentBaseContext, IDataModelDocumentContext, IImportDocumentContext
	{
		/// <summary>
		/// Each settings data context this document creates is an ImportChoices.
		/// </summary>
		[Implementation(typeof(ImportChoices))]
		IImportSettingsViewModel CreateImportSettingsDataContext();
	}

	public class DocumentNames : ObjectNameManager
	{
	}

	/// <summary>
	/// The import dialog's choices: everything imported, coordinate options left to the importer.
	/// </summary>
	public class ImportChoices : IImportSettingsViewModel
	{
		/// <summary>
		/// The accessors are empty, so subscribers are dropped and no change is ever announced.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
		public bool ImporterProvidesGeometryData { get; set; }
		public bool ImporterProvidesTessellatableGeometryData { get; set; }
		public bool ImporterProvidesInternalTessellation { get; set; }
		public bool ImporterProvidesMaterialData { get; set; }
		public bool ImporterProvidesTextureReferenceData { get; set; }
		public bool ImporterProvidesAnimationData { get; set; }
		public bool ImporterProvidesCameraData { get; set; }
		public bool ImporterProvidesLightData { get; set; }
		public bool ImporterProvidesEnvironmentData { get; set; }
		public bool ImporterProvidesDecalData { get; set; }
		/// <summary>
		/// The nine Import flags start true so every kind of content comes through; the
		/// ImporterProvides flags and coordinate options keep their defaults.
		/// </summary>
		public bool ImportGeometry { get; set; } = true;
		public bool ImportMaterials { get; set; } = true;
		public bool ImportAnimations { get; set; } = true;
		public bool ImportCameras { get; set; } = true;
		public bool ImportScenes { get; set; } = true;
		public bool ImportHdriBackgrounds { get; set; } = true;
		public bool ImportLights { get; set; } = true;
		public bool ImportBackplates { get; set; } = true;
		public bool ImportDecals { get; set; } = true;
		public List<ImportMaterialMappingGroupingTypes> MaterialGroupingModes { get; set; }
		public ImportMaterialMappingGroupingTypes MaterialGroupingMode { get; set; }
		public bool ShowCordinateOptions { get; set; }
		public List<CoordinateAxes> VerticalAxes { get; set; }
		public CoordinateAxes VerticalAxis { get; set; }
		public List<CoordinateAxes> AvailableDepthAxes { get; set; }
		public CoordinateAxes AvailableDepthAxis { get; set; }
		public CoordinateAxes DepthAxis { get; set; }
		/// <summary>
		/// Returns the list property as set, which is null unless a caller assigns it.
		/// </summary>
		public List<CoordinateAxes> GetAvailableDepthAxes() => AvailableDepthAxes;
		public List<Units> Units { get; set; }
		public Units Unit { get; set; }
		public string FileExtention { get; set; }
		public double TessellationQuality { get; set; }
		public bool AutomaticallyReimportFile { get; set; }
		public bool SnapToFloor { get; set; }
		public bool IgnoreTextureReferences { get; set; }
		public bool AutoSearchForMissingTextures { get; set; }
		public bool ManualSearchForMissingTextures { get; set; }
		public bool AllowAutoPaint { get; set; }
		public bool AutoPaintDataPresent { get; set; }
		public bool AutoPaint { get; set; }
		public bool EnableInstancing { get; set; }
		public bool AllowEnableInstancing { get; set; }
		public bool IsSWImport { get; set; }
		public bool ImportAnimationsIntoCurrentAnimationSet { get; set; }
		public AnimationBakingModes AnimationBakingMode { get; set; }
		public float KeyDensityThreshold { get; set; }
		public void AddTextureSearchPath(string path) => TextureSearchPaths.Add(path);
		public void RemoveTextureSearchPath(int index) => TextureSearchPaths.RemoveAt(index);
		public void SetTextureSearchPaths(StringCollection paths) { }
		public CountableObservableCollection<string> TextureSearchPaths { get; } = new CountableObservableCollection<string>();
		public bool IsPlatformImport { get; set; }
		public bool Is3DXWorks => false;
		public IMeshRefinementViewModel MeshRefinementViewModel => null;
		public bool DisableRetessellation { get; set; }
	}

	public class ImportPipelineTests : IDisposable
	{
		/// <summary>
		/// Seven vertices and one normal. Group body is a red quad on vertices 1 to 4 and group
		/// glass a blue triangle on 5 to 7, with each face corner written as vertex//normal.
		/// </summary>
		const string Obj =
			"mtllib car.mtl\n" +
			"v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nv 0 0 1\nv 1 0 1\nv 1 1 1\n" +
			"vn 0 0 1\n" +
			"g body\nusemtl red\nf 1//1 2//1 3//1 4//1\n" +
			"g glass\nusemtl blue\nf 5//1 6//1 7//1\n";

		/// <summary>
		/// red also names a diffuse texture, paint.png, which is never written to disk. green is
		/// defined but used by no face until the live-update test adds a roof.
		/// </summary>
		const string Mtl = "newmtl red\nKd 0.8 0.1 0.1\nmap_Kd paint.png\nnewmtl blue\nKd 0.1 0.2 0.9\nnewmtl green\nKd 0.1 0.7 0.1\n";

		/// <summary>
		/// Created as the field initialises, so the folder exists before the test runs, and
		/// FullName keeps its absolute path.
		/// </summary>
		private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "import-" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		/// <summary>
		/// The shell of a running application with one open document.
		/// </summary>
		internal static IImportTestShellContext CreateShell()
		{
			// A document context is created under the shell but not returned; callers reach
			// everything through the shell.
			var shell = ContextManager.CreateStandaloneManager().PromoteDefault<IAppFrameworkBootstrapContext>().CreateChildContext<IImportTestShellContext>();
			shell.CreateChildContext<IImportTestDocumentContext>();
			return shell;
		}

		/// <summary>
		/// Sends two requests in order. The first reads the file's Uri into ImportSettings with
		/// Material grouping and the Priority importer hint. The second builds the data models from
		/// those settings with every ImportChoices flag on. The settings are passed out so a test
		/// can edit or reuse them.
		/// </summary>
		private static DataModelSet Import(IImportSession session, string file, out ImportSettings settings)
		{
			settings = (ImportSettings)session.ProcessRequest(new ImportRequestImportSettings(new[] { new Uri(file) }, null, ImportMaterialMappingGroupingTypes.Material, false, ImporterHint.Priority, ""), new DummyProgressState());
			return (DataModelSet)session.ProcessRequest(new ImportRequestDataModelCollection { ImportSettings = settings, ImportSettingsViewModel = new ImportChoices() }, new DummyProgressState());
		}

		/// <summary>
		/// Copies the handle's scene nodes, material name, portion and processor settings into the
		/// request the session answers with that part's MeshInstanceInfo. The acquisition mock in
		/// DataModelImporterTests uses it too.
		/// </summary>
		internal static ImportRequestProcessedMesh ToMeshRequest(ImportedMeshHandle handle)
		{
			return new ImportRequestProcessedMesh { SceneNodeIds = handle.SceneNodeIds, MaterialGroupName = handle.MaterialName, Portion = handle.Portion, ImportDataProcessorSettings = handle.ImportDataProcessorSettings };
		}

		private string WriteObj(string obj)
		{
			// The OBJ is always car.obj beside car.mtl, so its mtllib line resolves, and a second
			// call overwrites both files in place.
			var file = Path.Combine(_dir, "car.obj");
			File.WriteAllText(file, obj);
			File.WriteAllText(Path.Combine(_dir, "car.mtl"), Mtl);
			return file;
		}

		[Fact]
		public void ObjFile_ImportedThroughASession_GivesItsMeshesAndMaterials()
		{
			var shell = CreateShell();

			using (var session = shell.CreateSession())
			{
				var set = Import(session, WriteObj(Obj), out var settings);

				var model = Assert.Single(set.ModelInstances);
				// Parts without an inventory part are left out. Sorting by material name puts the
				// glass (blue) before the body (red), which fixes the order of the meshes.
				var parts = model.Parts.Where(p => p.InventoryPart != null).OrderBy(p => p.Material?.Name).ToList();
				var meshes = parts.Select(p => (MeshInstanceInfo)session.ProcessRequest(ToMeshRequest((ImportedMeshHandle)p.InventoryPart.AssetHandle), new DummyProgressState())).ToList();

				// Ordinal order puts "Default Material" first, since 'D' (0x44) sorts before
				// lowercase 'b'; the unused green gets no group.
				Assert.Equal(new[] { "Default Material", "blue", "red" }, settings.MaterialMapping.GetAllGroups().Select(g => g.Name).OrderBy(n => n, StringComparer.Ordinal));
				Assert.Equal("car", model.Name);
				Assert.Equal(new[] { "blue", "red" }, set.InventoryMaterials.Select(m => m.Name).OrderBy(n => n));
				Assert.All(set.InventoryMaterials, m => Assert.IsType<DsPbrMaterial>(m.Material));
				Assert.Equal(new[] { "blue", "red" }, parts.Select(p => p.Material?.Name));
				// The texture is referenced by its path next to the OBJ even though no such file
				// exists.
				Assert.Equal(new Uri(Path.Combine(_dir, "paint.png")), ((UriImageHandle)Assert.Single(set.InventoryTextures).AssetHandle).Uri);
				// parts[0] is the blue glass, so its albedo is blue's Kd of 0.1 0.2 0.9.
				Assert.Equal(new Color3F(0.1f, 0.2f, 0.9f), ((DsPbrMaterial)parts[0].Material.Material).MaterialParameterItemList.Single(x => x.ParameterName == "albedo").ParameterValue);
				// The glass triangle and the body quad, as triangles.
				Assert.Equal(new[] { 3, 4 }, meshes.Select(m => m.Mesh.Vertices.Count));
				// The triangle stays 1 primitive, and the quad becomes 2 triangles on its 4
				// vertices.
				Assert.Equal(new[] { 1, 2 }, meshes.Select(m => m.Mesh.PrimitiveCount));
			}
		}

		[Fact]
		public void SavedImportSettings_ImportTheFileAgainInANewSession()
		{
			var shell = CreateShell();
			var file = WriteObj(Obj);
			ImportSettings settings;
			using (var session = shell.CreateSession())
			{
				Import(session, file, out settings);
			}

			using (var session = shell.CreateSession())
			{
				// Only the data-model request is sent; the settings from the first, already
				// disposed session are enough to import the file again.
				var set = (DataModelSet)session.ProcessRequest(new ImportRequestDataModelCollection { ImportSettings = settings, ImportSettingsViewModel = new ImportChoices() }, new DummyProgressState());

				Assert.Equal(new[] { "blue", "red" }, set.InventoryMaterials.Select(m => m.Name).OrderBy(n => n));
			}
		}

		[Fact]
		public void MaterialGrouping_UnderTheWildcardJoint_GivesAPartPerMaterial()
		{
			var shell = CreateShell();

			using (var session = shell.CreateSession())
			{
				Import(session, WriteObj(Obj), out var settings);
				// With grouping by material under a root joint named "*", the model still splits
				// into one part per material used.
				settings.JointMapping.GroupingMode = ImportMaterialMappingGroupingTypes.Material;
				settings.JointMapping.GetRootGroup(0).Name = "*";

				var set = (DataModelSet)session.ProcessRequest(new ImportRequestDataModelCollection { ImportSettings = settings, ImportSettingsViewModel = new ImportChoices() }, new DummyProgressState());

				Assert.Equal(new[] { "blue", "red" }, set.ModelInstances.Single().Parts.Where(p => p.InventoryPart != null).Select(p => p.Material?.Name).OrderBy(n => n));
			}
		}

		[Fact]
		public void ChangedObjFile_LiveUpdate_KeepsTheMatchedPartsAndAddsTheNewOne()
		{
			var shell = CreateShell();
			var file = WriteObj(Obj);
			ModelInstanceDataModel model;
			using (var session = shell.CreateSession())
			{
				// The model outlives its session, and the second session matches its parts against
				// the changed file.
				model = Import(session, file, out _).ModelInstances[0];
			}
			// Before the file changes, the model is given material mapping in its settings, and a
			// project with one world is made for OpenDocument to hand to the request.
			model.ImportSettings = new ImportSettingsDataModel { ImportMapping = ImportMaterialMappingGroupingTypes.Material };
			var project = new ProjectDataModel();
			project.AddWorld(new WorldDataModel());
			// Captured before the rewrite so the result can be looked up by the original red part.
			var red = model.Parts.Single(p => p.Material?.Name == "red");
			// The body gets a second quad and a roof comes in.
			WriteObj(Obj.Replace("f 1//1 2//1 3//1 4//1\n", "f 1//1 2//1 3//1 4//1\nf 1//1 4//1 7//1 6//1\n") + "g roof\nusemtl green\nf 4//1 3//1 7//1\n");

			LiveUpdateRequestResults results;
			using (var session = shell.CreateSession())
			{
				results = (LiveUpdateRequestResults)session.ProcessRequest(new ImportRequestLiveUpdate(null, session, new Uri(file)) { Model = model, DataProvider = new OpenDocument { Project = project }, ImportSettingsViewModel = new ImportChoices() }, new DummyProgressState());
			}

			var kept = results.NewParts[red];
			// Exactly one new part has scene nodes, and it is the roof.
			var added = results.NewParts.Values.Single(p => p.IsNewPart && p.SceneNodeIds != null);
			Assert.All(results.ExistingSceneNodes.Values, n => Assert.True(n.Found));
			Assert.False(kept.IsNewPart);
			// The body's two quads make 2 + 2 = 4 triangles in the kept part's new mesh.
			Assert.Equal(4, kept.NewMesh.Mesh.PrimitiveCount);
			// The node name joins the file name, group and material as file|group:material.
			Assert.Equal("car.obj|roof:green", Assert.Single(added.SceneNodeIds).Name.ToString());
			Assert.Equal(3, added.NewMesh.Mesh.Vertices.Count);
		}
	}

	public class DataModelImporterTests : IDisposable
	{
		private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "docimport-" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		[Fact]
		public void ObjFile_ImportedIntoTheDocument_GoesIntoItsProject()
		{
			// The acquisition manager and material file operator are mocks registered on the
			// shell; the acquisition mock is kept so it can be set up and verified.
			var shell = ContextManager.CreateStandaloneManager().PromoteDefault<IAppFrameworkBootstrapContext>().CreateChildContext<IImportAppShellContext>();
			var acquisition = new Mock<IProjectAssetAcquisitionManager>();
			shell.RegisterService(acquisition.Object);
			shell.RegisterService(Mock.Of<IMaterialFileOperator>());
			var document = shell.CreateChildContext<IImportTestProjectDocumentContext>();
			// The project starts with an empty inventory and one world, where the import's
			// materials, parts and model set are checked afterwards.
			var project = new ProjectDataModel { Inventory = new InventoryDataModel() };
			project.AddWorld(new WorldDataModel());
			document.Get<IProjectDocument>().Initialize(project);
			// The document is shown in a view, whose deletion watcher follows the import's changes.
			document.CreateChildContext<IDataModelViewContext>();
			// The parts' meshes go into the document's store, as the application's acquisition puts them.
			var store = document.Get<IProjectPackageDataStoreProvider>().ProjectDataStore.AssetWrapperStore;
			// For each handle, the mock asks the import session for the part's mesh, wraps it in a
			// MeshWrapper and stores it under that handle. That is where GetMeshAssetOfPart finds
			// it later.
			acquisition.Setup(a => a.AcquireAssets(It.IsAny<IImportSession>(), It.IsAny<IEnumerable<IAssetHandleDataModel>>(), It.IsAny<IProgressState>()))
				.Callback((IImportSession session, IEnumerable<IAssetHandleDataModel> handles, IProgressState progress) =>
				{
					foreach (var handle in handles)
					{
						var wrapper = new MeshWrapper();
						wrapper.InitializeDirectMesh(((MeshInstanceInfo)session.ProcessRequest(ImportPipelineTests.ToMeshRequest((ImportedMeshHandle)handle.AssetHandle), progress)).Mesh, false, false, null);
						store.UpdateValue(handle, wrapper);
					}
				});
			var file = Path.Combine(_dir, "car.obj");
			// Four vertices and no normals. Body is a red triangle 1 2 3 and glass a blue triangle
			// 1 3 4, so each part has one primitive.
			File.WriteAllText(file, "mtllib car.mtl\nv 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\ng body\nusemtl red\nf 1 2 3\ng glass\nusemtl blue\nf 1 3 4\n");
			File.WriteAllText(Path.Combine(_dir, "car.mtl"), "newmtl red\nKd 0.8 0.1 0.1\nnewmtl blue\nKd 0.1 0.2 0.9\n");
			var importer = document.Get<IDataModelImporter>();
			var events = new List<string>();
			importer.ImportStarted += (s, e) => events.Add("started");
			// Records the event order; a failed import would show "failed" in place of "finished".
			importer.ImportFinished += (s, e) => events.Add(e.ImportFailed ? "failed" : "finished");

			Assert.True(importer.FileLoadSupportInfo.SupportsFilePath(file));
			// The events are checked right after Import returns, so both fire before it does.
			importer.Import(new DataModelImporterOptions(file));

			Assert.Equal(new[] { "started", "finished" }, events);
			var opened = document.Get<IUndoRedoDataProvider>().Project;
			var model = opened.Worlds.Single().ModelSets.Single().Models.Single();
			Assert.Equal("car", model.Name);
			Assert.Equal(new[] { "blue", "red" }, opened.Inventory.Materials.Select(m => m.Name).OrderBy(n => n));
			// One part with geometry a group, each with its material, below the model's own part.
			var parts = model.Parts.Where(p => p.InventoryPart != null).ToList();
			Assert.Equal(new[] { "blue", "red" }, parts.Select(p => p.Material?.Name).OrderBy(n => n));
			Assert.Equal(2, opened.Inventory.Parts.Count);
			Assert.All(parts, p => Assert.Contains(p.InventoryPart, opened.Inventory.Parts));
			Assert.All(parts, p => Assert.Equal(1, document.Get<IModelHelpers>().GetMeshAssetOfPart(p.InventoryPart).Mesh.PrimitiveCount));
			// The acquisition is called with as many handles as the inventory has parts, here 2.
			acquisition.Verify(a => a.AcquireAssets(It.IsAny<IImportSession>(), It.Is<IEnumerable<IAssetHandleDataModel>>(h => h.Count() == opened.Inventory.Parts.Count), It.IsAny<IProgressState>()));
			// The whole import is one undo step, so a single Undo removes the model set again.
			Assert.True(document.Get<IUndoRedoManager>().IsModified);
			document.Get<IUndoRedoManager>().Undo();
			Assert.Empty(opened.Worlds.Single().ModelSets);
		}

		[Fact]
		public void ImportedLights_GoIntoTheCurrentScene_InTheImportsUndoStep()
		{
			var shell = ContextManager.CreateStandaloneManager().PromoteDefault<IAppFrameworkBootstrapContext>().CreateChildContext<IImportAppShellContext>();
			shell.RegisterService(Mock.Of<IProjectAssetAcquisitionManager>());
			shell.RegisterService(Mock.Of<IMaterialFileOperator>());
			var lightSet = new LightSetDataModel { Name = "Imported Light Set" };
			lightSet.AddLight(new LightDataModel { Name = "key" });
			var importedScene = new SceneDataModel();
			importedScene.AddLightSet(lightSet);
			var session = new Mock<IImportSession>();
			// The mocked session answers the data-model request with one imported scene holding a
			// light set, so no file is read and lamp.obj need not exist.
			session.Setup(s => s.ProcessRequest(It.IsAny<ImportRequestDataModelCollection>(), It.IsAny<IProgressState>())).Returns(new DataModelSet { Scenes = { importedScene } });
			var document = shell.CreateChildContext<IImportTestProjectDocumentContext>();
			// Registered on the document, this import context hands out the mocked session.
			document.RegisterService(Mock.Of<IImportContext>(c => c.CreateSession() == session.Object));
			var project = new ProjectDataModel { Inventory = new InventoryDataModel() };
			var world = new WorldDataModel();
			var scene = new SceneDataModel();
			world.AddScene(scene);
			project.AddWorld(world);
			document.Get<IProjectDocument>().Initialize(project);

			// The imported lights join the project's existing scene. After Undo, both that scene's
			// light sets and the world's model sets are empty.
			document.Get<IDataModelImporter>().Import(new DataModelImporterOptions(Path.Combine(_dir, "lamp.obj")));

			Assert.Equal("key", scene.LightSets.Single().Lights.Single().Name);
			document.Get<IUndoRedoManager>().Undo();
			Assert.Empty(scene.LightSets);
			Assert.Empty(world.ModelSets);
		}
	}

	public class SceneObjectBuilderTests
	{
		[Fact]
		public void Lights_SpotStaysSpotAndOtherKindsBecomeAreaLights()
		{
			var builder = ImportPipelineTests.CreateShell().Get<LightBuilder>();
			// The Rgba values are (0.5, 1, 0.25, 4). The largest, 4, becomes the positional
			// intensity and divides the colour, giving 0.125, 0.25 and 0.0625.
			var intensity = new AnimatableFloat4 { DefaultValue = new Daldarix.Exchange.Common.Types.Float4(0.5f, 1f, 0.25f, 4f), ColorMode = AnimatableFloat4.ColorModes.Rgba };

			var spot = builder.BuildLight(new LightData { Name = "key", Type = LightData.LightType.Spot, LightIntensity = intensity });
			var sphere = builder.BuildLight(new LightData { Type = LightData.LightType.Sphere, LightIntensity = intensity });

			Assert.Equal("key", spot.Name);
			Assert.Equal(LightTypes.Spot, spot.LightType);
			Assert.Equal(4f, spot.PositionalIntensity);
			// The colour is scaled by the largest of the four values, the intensity included.
			Assert.Equal(new Color3(0.125f, 0.25f, 0.0625f), spot.Color);
			Assert.Equal(LightTypes.Area, sphere.LightType);
			Assert.Equal(AreaLightShapes.Rectangle, sphere.AreaLightShape);
		}

		[Fact]
		public void Cameras_KeepTheirFieldOfViewOrOrthographicHeight()
		{
			var builder = ImportPipelineTests.CreateShell().Get<CameraBuilder>();

			// The perspective camera keeps its vertical field of view of 40, and the orthographic
			// flag switches the type and carries OrthographicHeight over as OrthoHeight.
			var perspective = builder.BuildCamera(new CameraData { Name = "front", VerticalFieldOfView = new BakedAnimatableFloat { DefaultValue = 40f } });
			var ortho = builder.BuildCamera(new CameraData { IsOrthographic = true, OrthographicHeight = 3f });

			Assert.Equal("front", perspective.Name);
			Assert.Equal(CameraTypes.Perspective, perspective.CameraType);
			Assert.Equal(40f, perspective.PerspectiveVFieldOfView);
			Assert.Equal(CameraTypes.Ortho, ortho.CameraType);
			Assert.Equal(3f, ortho.OrthoHeight);
		}

		[Fact]
		public void AnisotropicMaterial_AnimatedRotationIsInTurnsLikeItsValue()
		{
			// A quarter turn, animated to half a turn.
			var data = new Daldarix.Exchange.Scene.Types.Materials.AnisotropicMaterialData();
			// PI/2 radians is a quarter turn and the key's PI is half a turn. The static value and
			// the animation key both come out divided by 2π: 0.25 and 0.5.
			data.AnisotropyRotation.DefaultValue = (float)Math.PI / 2;
			var curve = new Daldarix.Exchange.Common.Types.Animation.AnimationCurveData();
			curve.Keys.Add(new Daldarix.Exchange.Common.Types.Animation.AnimationKeyData { Time = 1f, Value = (float)Math.PI });
			data.AnisotropyRotation.AnimationSetNameToAnimationCurveDataDictionary["take"] = curve;
			// The material starts from the predefined metal definition, with its defaults copied
			// into its parameters before the registrar writes the rotation.
			var material = new DsPbrMaterial { IsPredefined = true, MaterialSubType = "metal", MaterialDefinitionInfo = Daldarix.Common.Interfaces.Raytrace.Data.DsPbr.DsPbrMaterialDefinitionParser.GetMaterialDefinitionInfo("metal") };
			material.CopyDefaultsToMaterialParameters(null);
			var dictionaries = new AnimatablePropertyDictionaries();

			Daldarix.Common.Import.PropertyRegistrars.MaterialDataRegistrar.RegisterProperties(dictionaries, data, material);

			Assert.Equal(0.25f, material.AnisotropyRotation, 5);
			Assert.Equal(0.5f, dictionaries.ChannelIdToFloat["Material-anisotropyRotation"].AnimationSetNameToAnimationCurveDataDictionary["take"].Keys.Single().Value, 5);
		}
	}

	public class GeometryImportDataProcessorTests
	{
		[Fact]
		public void MeshOfTheSecondMaterial_TakesTheUVsOfItsOwnCorners()
		{
			// Two triangles, the first red and the second blue, with one UV per polygon corner.
			var meshData = new MeshData();
			// Vertices at (i % 2, i / 2): 0 is (0,0), 1 is (1,0), 2 is (0,1) and 3 is (1,1).
			for (int i = 0; i < 4; i++)
				meshData.Vertices.Add(new Daldarix.Exchange.Common.Types.Float4(i % 2, i / 2, 0, 1));
			meshData.Polygons.Add(new PolygonData { VertexIndices = { 0, 1, 2 } });
			meshData.Polygons.Add(new PolygonData { VertexIndices = { 1, 3, 2 } });
			// Materials are mapped per polygon, so polygon 0 is red and polygon 1 blue. UVs are
			// mapped per polygon corner, six in all.
			var layer = new GeometryLayerData
			{
				Materials = new LayerElementData<MaterialData>(LayerMappingModeType.Polygon, LayerReferenceModeType.Direct),
				TextureCoordinates = new LayerElementData<Daldarix.Exchange.Common.Types.Float2>(LayerMappingModeType.PolygonVertex, LayerReferenceModeType.Direct)
			};
			layer.Materials.Data.Add(new Daldarix.Exchange.Scene.Types.Materials.PhongMaterialData { Name = "red" });
			layer.Materials.Data.Add(new Daldarix.Exchange.Scene.Types.Materials.PhongMaterialData { Name = "blue" });
			// Corner k gets U = k / 10, and the blue polygon's corners are 3, 4 and 5.
			for (int corner = 0; corner < 6; corner++)
				layer.TextureCoordinates.Data.Add(new Daldarix.Exchange.Common.Types.Float2(corner / 10f, 0));
			meshData.GeometryLayerData.Add(layer);

			var blue = GeometryImportDataProcessor.BuildMeshFromFacesWithMaterial(meshData, "blue", 0);

			// The blue mesh takes 0.3, 0.4 and 0.5, not the red polygon's 0, 0.1 and 0.2.
			Assert.Equal(new[] { 0.3f, 0.4f, 0.5f }, blue.TextureCoordinates.GetChannel(0).Tex2.Select(t => t.X));
		}
	}

	/// <summary>
	/// Hands the live-update request its project; PropertyChanged never fires.
	/// </summary>
	public class OpenDocument : IDataProvider
	{
		public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
		public IProjectDataModel Project { get; set; }
	}

	public class SavedImportSettingsTests : IDisposable
	{
		private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "importsettings-" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		private class UserData : IUserApplicationDataFolders
		{
			public string ProductFolder { get; set; }
		}

		[Fact]
		public void ShippedDefaults_AreGivenWhateverTheExtensionsCase()
		{
			// The provider reads from ProductFolder, here the test's empty temporary folder, so
			// only the shipped defaults are there.
			var provider = new ImportSettingsDataProvider(new UserData { ProductFolder = _dir });

			var obj = provider.GetImportSettingsFor("OBJ");

			// The extension comes back as asked, in upper case, while the lookup found the obj
			// defaults. stl has no shipped default and gives null.
			Assert.Equal("OBJ", obj.FileExtension);
			Assert.Equal(ImportMaterialMappingGroupingTypes.Material, obj.MaterialGroupingMode);
			Assert.Equal(CoordinateAxes.Y_Axis, obj.VerticalAxis);
			Assert.True(obj.ImportMaterials);
			Assert.Null(provider.GetImportSettingsFor("stl"));
		}

		[Fact]
		public void SavedSettings_AreReadBackOverTheDefaults()
		{
			var folder = new UserData { ProductFolder = _dir };
			var obj = new ImportSettingsDataProvider(folder).GetImportSettingsFor("obj");
			obj.Unit = Units.Millimeters;
			obj.ImportCameras = false;
			// Each step uses a new provider, so the values read at the end come from the saved
			// file, not from memory. STL gets an entry although it had no default.
			new ImportSettingsDataProvider(folder).SaveImportSettingsFor(obj);
			new ImportSettingsDataProvider(folder).SaveImportSettingsFor(new ImportSettingsData { FileExtension = "STL", SnapToFloor = true });

			var read = new ImportSettingsDataProvider(folder);

			Assert.Equal(Units.Millimeters, read.GetImportSettingsFor("obj").Unit);
			Assert.False(read.GetImportSettingsFor("obj").ImportCameras);
			Assert.True(read.GetImportSettingsFor("stl").SnapToFloor);
			// fbx was never saved, so its shipped default unit, centimetres, still holds beside
			// the saved entries.
			Assert.Equal(Units.Centimeters, read.GetImportSettingsFor("fbx").Unit);
			// The providers wrote ImportSettings_v1.xml in the product folder, and reading it as a
			// custom file gives the same STL entry.
			Assert.True(read.GetImportSettingsFromCustomXml("STL", new Uri(Path.Combine(_dir, "ImportSettings_v1.xml"))).SnapToFloor);
		}

		[Fact]
		public void BrokenSavedFile_LeavesTheDefaults()
		{
			// An XML file cut off after its opening elements; obj's default unit, metres, still
			// comes through.
			File.WriteAllText(Path.Combine(_dir, "ImportSettings_v1.xml"), "<ArrayOfImportSettingsData><ImportSettingsData>");

			var provider = new ImportSettingsDataProvider(new UserData { ProductFolder = _dir });

			Assert.Equal(Units.Meters, provider.GetImportSettingsFor("obj").Unit);
		}
	}

	public class PluginHostTests : IDisposable
	{
		private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pluginhost-" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		[Fact]
		public void Host_ServesItsAdminServiceUntilItsParentEnds()
		{
			var host = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VelroRo.Exchange.PluginHost.exe");
			// The parent is a 3-second sleep. The host, run under mono with that process's id, is
			// expected to exit on its own once the parent ends, within the 60-second wait.
			using (var parent = Process.Start(new ProcessStartInfo("sleep", "3") { UseShellExecute = false }))
			using (var process = Process.Start(new ProcessStartInfo("mono", "\"" + host + "\" --parentPID " + parent.Id) { UseShellExecute = false }))
			{
				Assert.True(process.WaitForExit(60000));

				// The host's log is named after the parent's process name and the host's own
				// process id.
				var log = File.ReadAllText(Path.Combine(LogManager.LogDirectory, "sleep - PluginHost." + process.Id + ".log"));
				// The admin service address carries the host's process id, and the next line
				// checks that the log records the parent's end.
				Assert.Contains("Admin Service running on net.pipe://localhost/BSPluginHost" + process.Id + "/AdminService", log);
				Assert.Contains("Parent process has teminated", log);
			}
		}

		[Fact]
		public void AdminService_LoadsAnImporterAndServesItUnderItsTypeName()
		{
			// An empty plug-ins folder clears what other tests left in the store.
			PlugInStore.FindPlugIns(typeof(ISceneImporter), _dir);
			var admin = new AdminService();

			// LoadPlugin returns true for the OBJ importer and false for a missing file.
			Assert.True(admin.LoadPlugin(Path.Combine(PlugIns.PlugInStoreTests.BuildPlugInsFolder, "Daldarix.Importers.ObjImporter.plugin", "Daldarix.Importers.ObjImporter.bplugin")));
			var served = Assert.Single(admin.GetAvailablePlugins());

			Assert.Equal("OBJ Importer", served.Value);
			// The plug-in is loaded in this test process, so the served address carries the
			// current process id and the importer's type name.
			Assert.Equal("net.pipe://localhost/BSPluginHost" + Process.GetCurrentProcess().Id + "/ImporterServices/ObjImporter", served.Key.ToString());
			Assert.False(admin.LoadPlugin(Path.Combine(_dir, "missing.bplugin")));
		}
	}
}
