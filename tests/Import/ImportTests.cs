using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Asset.Import;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Mesh;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Common.DataModel.ViewModels;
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
		[Implementation(typeof(DocumentNames))]
		IObjectNameManager ObjectNameManager { get; }
	}

	public class DocumentNames : ObjectNameManager
	{
	}

	/// <summary>
	/// The import dialog's choices: everything imported, coordinate options left to the importer.
	/// </summary>
	public class ImportChoices : IImportSettingsViewModel
	{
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
		public List<CoordinateAxes> GetAvailableDepthAxes() => AvailableDepthAxes;
		public List<Units> Units { get; set; }
		public Units Unit { get; set; }
		public string FileExtention { get; set; }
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
		const string Obj =
			"mtllib car.mtl\n" +
			"v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nv 0 0 1\nv 1 0 1\nv 1 1 1\n" +
			"vn 0 0 1\n" +
			"g body\nusemtl red\nf 1//1 2//1 3//1 4//1\n" +
			"g glass\nusemtl blue\nf 5//1 6//1 7//1\n";

		const string Mtl = "newmtl red\nKd 0.8 0.1 0.1\nnewmtl blue\nKd 0.1 0.2 0.9\n";

		private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "import-" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		private static ImportRequestProcessedMesh ToMeshRequest(ImportedMeshHandle handle)
		{
			return new ImportRequestProcessedMesh { SceneNodeIds = handle.SceneNodeIds, MaterialGroupName = handle.MaterialName, Portion = handle.Portion, ImportDataProcessorSettings = handle.ImportDataProcessorSettings };
		}

		[Fact]
		public void ObjFile_ImportedThroughASession_GivesItsMeshesAndMaterials()
		{
			var obj = Path.Combine(_dir, "car.obj");
			File.WriteAllText(obj, Obj);
			File.WriteAllText(Path.Combine(_dir, "car.mtl"), Mtl);
			var shell = ContextManager.CreateStandaloneManager().PromoteDefault<IAppFrameworkBootstrapContext>().CreateChildContext<IImportTestShellContext>();
			shell.CreateChildContext<IImportTestDocumentContext>();

			using (var session = shell.CreateSession())
			{
				var settings = (ImportSettings)session.ProcessRequest(new ImportRequestImportSettings(new[] { new Uri(obj) }, null, ImportMaterialMappingGroupingTypes.Material, false, ImporterHint.Priority, ""), new DummyProgressState());
				var set = (DataModelSet)session.ProcessRequest(new ImportRequestDataModelCollection { ImportSettings = settings, ImportSettingsViewModel = new ImportChoices() }, new DummyProgressState());

				var model = Assert.Single(set.ModelInstances);
				var parts = model.Parts.Where(p => p.Material != null).OrderBy(p => p.Material.Name).ToList();
				var meshes = parts.Select(p => (MeshInstanceInfo)session.ProcessRequest(ToMeshRequest((ImportedMeshHandle)p.InventoryPart.AssetHandle), new DummyProgressState())).ToList();

				Assert.Equal("car", model.Name);
				Assert.Equal(new[] { "blue", "red" }, set.InventoryMaterials.Select(m => m.Name).OrderBy(n => n));
				Assert.All(set.InventoryMaterials, m => Assert.IsType<DsPbrMaterial>(m.Material));
				Assert.Equal(new[] { "blue", "red" }, parts.Select(p => p.Material.Name));
				Assert.Equal(new Color3F(0.8f, 0.1f, 0.1f), ((DsPbrMaterial)parts[1].Material.Material).MaterialParameterItemList.Single(x => x.ParameterName == "albedo").ParameterValue);
				// The glass triangle and the body quad, as triangles.
				Assert.Equal(new[] { 3, 4 }, meshes.Select(m => m.Mesh.Vertices.Count));
				Assert.Equal(new[] { 1, 2 }, meshes.Select(m => m.Mesh.PrimitiveCount));
			}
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
			using (var parent = Process.Start(new ProcessStartInfo("sleep", "3") { UseShellExecute = false }))
			using (var process = Process.Start(new ProcessStartInfo("mono", "\"" + host + "\" --parentPID " + parent.Id) { UseShellExecute = false }))
			{
				Assert.True(process.WaitForExit(60000));

				var log = File.ReadAllText(Path.Combine(LogManager.LogDirectory, "sleep - PluginHost." + process.Id + ".log"));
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

			Assert.True(admin.LoadPlugin(Path.Combine(PlugIns.PlugInStoreTests.BuildPlugInsFolder, "Daldarix.Importers.ObjImporter.plugin", "Daldarix.Importers.ObjImporter.bplugin")));
			var served = Assert.Single(admin.GetAvailablePlugins());

			Assert.Equal("OBJ Importer", served.Value);
			Assert.Equal("net.pipe://localhost/BSPluginHost" + Process.GetCurrentProcess().Id + "/ImporterServices/ObjImporter", served.Key.ToString());
			Assert.False(admin.LoadPlugin(Path.Combine(_dir, "missing.bplugin")));
		}
	}
}
