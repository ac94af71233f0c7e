/*
 * Runs the application's export path end to end on a small two-model project. Each test builds a
 * shell context and a document context under it. OpenShowroom fills the document with a box, a
 * floor, their materials, a texture and the meshes. Export then drives the exporter manager and
 * the scene builder in the same order as the export command. The tests read the written OBJ, MTL,
 * glTF and GLB files back, and also cover a failed export, a missing texture file, a turned part
 * and an unknown extension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Contexts;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Export;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Interfaces;
using Daldarix.LorbeTra.Drawing.Shell;
using Daldarix.LorbeTra.Export;
using Daldarix.LorbeTra.Export.Contexts;
using Daldarix.LorbeTra.Export.SceneAssembly;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Moq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Daldarix.Tests.Export
{
	/// <summary>
	/// The services the application's shell gives the export: temp folders, files, images, drawing
	/// settings and the exporter manager.
	/// </summary>
	[Parent(typeof(IAppFrameworkBootstrapContext))]
	public interface IExportTestShellContext : IShellBaseContext, IAppFrameworkContext, IAssetContext, IImageShellContext, IDrawingBaseContext, IExportContext
	{
		[Implementation(typeof(DummyProgressManager))]
		IProgressManager ProgressManager { get; }
	}

	/// <summary>
	/// An open document with the export's scene builders, as the application's document has them.
	/// </summary>
	public interface IExportTestDocumentContext : IDocumentBaseContext, IDataModelDocumentContext, IExportDocumentContext
	{
	}

	public class ExportTests : IDisposable
	{
		/// <summary>
		/// xUnit builds one instance per test, so each test writes under its own GUID-named folder,
		/// and Dispose deletes that folder with all its contents.
		/// </summary>
		private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N"))).FullName;
		private readonly IExportTestShellContext _shell;
		private readonly IExportTestDocumentContext _document;

		public ExportTests()
		{
			_shell = ContextManager.CreateStandaloneManager().PromoteDefault<IAppFrameworkBootstrapContext>().CreateChildContext<IExportTestShellContext>();
			// Registers Moq mocks of the asset-acquisition and material-file services in the shell
			// before the document context is created under it.
			_shell.RegisterService(Mock.Of<IProjectAssetAcquisitionManager>());
			_shell.RegisterService(Mock.Of<IMaterialFileOperator>());
			_document = _shell.CreateChildContext<IExportTestDocumentContext>();
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		/// <summary>
		/// A box in red plastic with a diffuse map and a floor in blue metal, their meshes in the
		/// document's asset store as an opened project has them.
		/// </summary>
		private List<IBaseDataModel> OpenShowroom()
		{
			var project = new ProjectDataModel { Name = "Showroom", Inventory = new InventoryDataModel() };
			var paint = new InventoryTextureDataModel { Name = "paint", AssetHandle = new UriImageHandle { Uri = new Uri(Path.Combine(_dir, "paint.png")) } };
			// Writes bytes at the texture's path so that the file exists. TextureWhoseFileIsGone
			// deletes it again.
			File.WriteAllBytes(Path.Combine(_dir, "paint.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47 });
			var red = new InventoryMaterialDataModel { Name = "red", Material = new PlasticMaterial { DiffuseColor = new Color3F(0.8f, 0.1f, 0.1f) }, DiffuseMap = paint };
			var blue = new InventoryMaterialDataModel { Name = "blue", Material = new MetalMaterial { SpecularColor = new Color3F(0.1f, 0.2f, 0.9f) } };
			project.Inventory.AddTexture(paint);
			project.Inventory.AddMaterial(red);
			project.Inventory.AddMaterial(blue);
			var modelSet = new ModelSetDataModel { Name = "Cars" };
			var world = new WorldDataModel { Name = "World" };
			world.AddModelSet(modelSet);
			project.AddWorld(world);
			_document.Get<IProjectDocument>().Initialize(project);
			var assets = _document.Get<IProjectPackageDataStoreProvider>().ProjectDataStore.AssetWrapperStore;
			assets.UpdateValue(paint, new TextureWrapper());

			var box = new MeshWrapper();
			// The unit box has 24 vertices and 12 triangles, four corners and two triangles per
			// side. The 4 by 4 plane facing +Y has 4 vertices and 2 triangles. These are the
			// counts the first test expects in every output file.
			box.InitializeProceduralMesh(ProceduralMeshType.Box, new ProceduralBoxData(new Float3(1, 1, 1)));
			var floor = new MeshWrapper();
			floor.InitializeProceduralMesh(ProceduralMeshType.Plane, new ProceduralPlaneData(Plane.FromNormalAndPoint(Float3.YAxis, new Float3(0, 0, 0)), new Float2(4, 4)));
			// Each model gets one inventory part, one part instance named with a " body" suffix
			// and the given material, and its mesh stored in the asset store under that inventory
			// part.
			foreach (var (name, mesh, material) in new[] { ("Box", box, red), ("Floor", floor, blue) })
			{
				var model = new ModelInstanceDataModel { Name = name };
				var inventoryPart = new InventoryPartDataModel { Name = name };
				project.Inventory.AddPart(inventoryPart);
				model.AddPart(new PartInstanceDataModel { Name = name + " body", Model = model, InventoryPart = inventoryPart, Material = material });
				modelSet.AddModel(model);
				assets.UpdateValue(inventoryPart, mesh);
			}
			// Models come back in the order they were added, Box then Floor. Tests that cast
			// models[0] rely on it being the box with the textured red material.
			return modelSet.Models.Cast<IBaseDataModel>().ToList();
		}

		/// <summary>
		/// What the export command does once a file is chosen: check the file kind, assemble the
		/// scene, write it, clean up.
		/// </summary>
		private void Export(string file, IEnumerable<IBaseDataModel> nodes)
		{
			var exporterManager = _document.Get<ExporterManager>();
			var builder = _document.Get<ExchangeSceneProviderBuilder>();
			var uri = new Uri(file);
			Assert.True(exporterManager.FileSaveSupportInfo.SupportsUri(uri));
			var progress = new DummyProgressState();
			// The exporter info looked up by URI goes to both the scene builder and the export.
			ISceneProvider scene = builder.BuildSceneProvider(nodes, false, exporterManager.GetSceneExporterInfo(uri), progress);
			exporterManager.Export(uri, scene, exporterManager.GetSceneExporterInfo(uri), progress);
			// Cleanup runs only when building and exporting both succeed. The FBX test checks that
			// the document still exports after a throw skips this step.
			builder.Cleanup();
		}

		[Fact]
		public void DocumentWithTwoModels_ExportsToObjAndGltfWithItsMeshesAndMaterials()
		{
			var models = OpenShowroom();
			Directory.CreateDirectory(Path.Combine(_dir, "out"));
			// All three files go to one folder. The OBJ export also writes showroom.mtl and a copy
			// of the diffuse map beside it.
			Export(Path.Combine(_dir, "out", "showroom.obj"), models);
			Export(Path.Combine(_dir, "out", "showroom.gltf"), models);
			Export(Path.Combine(_dir, "out", "showroom.glb"), models);

			string[] obj = File.ReadAllLines(Path.Combine(_dir, "out", "showroom.obj"));
			string mtl = File.ReadAllText(Path.Combine(_dir, "out", "showroom.mtl"));
			// Each part becomes one OBJ group named by its path from the root joined with '|', and
			// the space in "Box body" is written as an underscore.
			Assert.Equal(new[] { "g Root|Box|Box_body", "g Root|Floor|Floor_body" }, obj.Where(l => l.StartsWith("g ")));
			Assert.Equal(24 + 4, obj.Count(l => l.StartsWith("v ")));
			Assert.Equal(12 + 2, obj.Count(l => l.StartsWith("f ")));
			Assert.Contains("usemtl red", obj);
			Assert.Contains("usemtl blue", obj);
			Assert.Contains("newmtl red", mtl);
			// The map line names the copy in the output folder, not the source file.
			Assert.Contains("map_Kd " + Path.Combine(_dir, "out", "paint.png"), mtl);
			Assert.True(File.Exists(Path.Combine(_dir, "out", "paint.png")));

			byte[] glb = File.ReadAllBytes(Path.Combine(_dir, "out", "showroom.glb"));
			// The GLB's JSON starts at byte 20, after the 12-byte header and the 8-byte chunk
			// header, and runs for the chunk length stored at byte 12. Both files must describe
			// the same materials and meshes.
			foreach (JObject gltf in new[] { JObject.Parse(File.ReadAllText(Path.Combine(_dir, "out", "showroom.gltf"))), JObject.Parse(Encoding.UTF8.GetString(glb, 20, BitConverter.ToInt32(glb, 12))) })
			{
				Assert.Equal(new[] { "blue", "red" }, gltf["materials"].Select(m => (string)m["name"]).OrderBy(n => n));
				// POSITION counts per primitive are 4 for the floor and 24 for the box, compared
				// after sorting.
				var positions = gltf["meshes"].SelectMany(m => m["primitives"]).Select(p => (int)gltf["accessors"][(int)p["attributes"]["POSITION"]]["count"]);
				Assert.Equal(new[] { 4, 24 }, positions.OrderBy(c => c));
			}
		}

		[Fact]
		public void FailedFbxExport_DoesNotSpoilTheNextExportOfTheDocument()
		{
			var models = OpenShowroom();
			// The FBX export throws IOException here, which leaves the helper before Cleanup runs.
			Assert.Throws<IOException>(() => Export(Path.Combine(_dir, "showroom.fbx"), models));

			Export(Path.Combine(_dir, "showroom.obj"), models);

			Assert.Equal(new[] { "g Root|Box|Box_body", "g Root|Floor|Floor_body" }, File.ReadAllLines(Path.Combine(_dir, "showroom.obj")).Where(l => l.StartsWith("g ")));
		}

		[Fact]
		public void TextureWhoseFileIsGone_IsExportedWithoutItsMap()
		{
			var models = OpenShowroom();
			File.Delete(Path.Combine(_dir, "paint.png"));

			Export(Path.Combine(_dir, "showroom.obj"), models);

			string mtl = File.ReadAllText(Path.Combine(_dir, "showroom.mtl"));
			Assert.Contains("newmtl red", mtl);
			// With its file gone, the red material is still written, but with no diffuse map line.
			Assert.DoesNotContain("map_Kd", mtl);
		}

		[Fact]
		public void MovedAndTurnedPart_ExportsUnitNormals()
		{
			var models = OpenShowroom();
			((PartInstanceDataModel)((IModelInstanceDataModel)models[0]).Parts.First()).MeshOffset = Matrix34.RotationY(0.5f) * Matrix34.Translation(5, 0, 0);

			Export(Path.Combine(_dir, "showroom.obj"), models);

			// Each 'vn' line's components are parsed with the invariant culture, so the runner's
			// culture cannot change the parse.
			var normals = File.ReadAllLines(Path.Combine(_dir, "showroom.obj")).Where(l => l.StartsWith("vn ")).Select(l => l.Split(' ').Skip(1).Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray()).ToList();
			Assert.Equal(24 + 4, normals.Count);
			// Turning and moving the box part must not scale its normals: each must have length 1
			// to four decimal places.
			Assert.All(normals, n => Assert.Equal(1.0, Math.Sqrt(n.Sum(c => c * c)), 4));
		}

		[Fact]
		public void TextureWithABorderColour_IsExportedWithItAndKeepsIt()
		{
			var models = OpenShowroom();
			var paint = ((PartInstanceDataModel)((IModelInstanceDataModel)models[0]).Parts.First()).Material.DiffuseMap;
			// Sets a pure red border on the box's diffuse map, which is OpenShowroom's paint
			// texture.
			paint.TextureSettings.BorderColor = new Color4(255, 0, 0, 255);

			var textureData = _document.Get<TextureDataBuilder>().BuildTextureData(paint, new TextureOperations());

			// Byte channels map to 0..1, so (255, 0, 0, 255) becomes (1, 0, 0, 1). The document's
			// own settings must stay in bytes.
			Assert.Equal(new Daldarix.Exchange.Common.Types.Float4(1, 0, 0, 1), textureData.BorderColorRgba);
			Assert.Equal(255, paint.TextureSettings.BorderColor.R);
		}

		[Fact]
		public void UnknownExtension_IsRefused()
		{
			var exporterManager = _shell.Get<ISceneExporterManager>();
			var uri = new Uri(Path.Combine(_dir, "showroom.xyz"));
			// The scene is built before any extension check, so the refusal below comes from the
			// exporter manager itself.
			ISceneProvider scene = _document.Get<ExchangeSceneProviderBuilder>().BuildSceneProvider(OpenShowroom(), false, exporterManager.GetSceneExporterInfo(uri), new DummyProgressState());

			Assert.False(exporterManager.FileSaveSupportInfo.SupportsUri(uri));
			// The export throws NotSupportedException even when handed an empty SceneExporterInfo,
			// and no showroom.* file may be left behind.
			Assert.Throws<NotSupportedException>(() => exporterManager.Export(uri, scene, new SceneExporterInfo(), new DummyProgressState()));
			Assert.Empty(Directory.GetFiles(_dir, "showroom.*"));
		}
	}
}
