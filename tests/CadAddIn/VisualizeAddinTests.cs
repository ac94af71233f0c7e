/*
 * Drives the visualize add-in against in-memory host objects. Each test builds host documents,
 * connects the add-in and saves through its add-in manager. Where a project is expected, the test
 * loads the file back through a standalone document context whose asset and material services are
 * mocks. The checks read the loaded project's inventory and world, so they cover what a saved file
 * carries rather than the add-in's own state.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using CadHost;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Contexts;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Tests.Project;
using Moq;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Visualize.Interfaces;
using Xunit;

namespace Daldarix.Tests.CadAddIn
{
	public class VisualizeAddinTests : PackageTestBase
	{
		/// <summary>
		/// A square face of two triangles at height z.
		/// </summary>
		private static HostFace Quad(float z)
		{
			// Six vertices of three floats: (0,0),(0.1,0),(0.1,0.1) and (0,0),(0.1,0.1),(0,0.1),
			// all at height z, so each quad is two triangles.
			return new HostFace(new[] { 0f, 0, z, 0.1f, 0, z, 0.1f, 0.1f, z, 0, 0, z, 0.1f, 0.1f, z, 0, 0.1f, z });
		}

		[Fact]
		public void HostDocument_SavedByTheAddin_OpensWithItsMeshesMaterialsDecalAndCamera()
		{
			var logo = Path.Combine(Folder, "logo.png");
			using (var bitmap = new Bitmap(4, 4))
			{
				bitmap.Save(logo);
			}
			var host = new HostApplication();
			var part = new HostDocument(swDocumentTypes_e.swDocPART, "Bracket", Path.Combine(Folder, "Bracket.sldprt"), string.Empty);
			// The label face belongs to the plate, giving the plate four triangles, and the decal
			// is applied to that face; the pin has three quads, six triangles.
			var label = Quad(0.01f);
			var plate = new HostBody("Plate", Quad(0), label);
			var pin = new HostBody("Pin", Quad(0.02f), Quad(0.03f), Quad(0.04f));
			part.Bodies.Add(plate);
			part.Bodies.Add(pin);
			part.Appearances.Add(new HostRenderMaterial("steel.p2m", plate) { PrimaryColor = 0x808080 });
			part.Appearances.Add(new HostRenderMaterial("red plastic.p2m", pin) { PrimaryColor = 0x0000FF });
			var decal = new HostDecal(logo, label);
			label.DecalProperties[decal] = new HostFaceDecalProperties { TextureFilename = logo };
			part.Decals.Add(decal);
			part.Cameras.Add(new HostCamera("Front", new HostMathVector(0.05, 0.05, 0.3), new HostMathVector(0.05, 0.05, 0)));
			host.Open(part);
			var addin = new VisualizeAddin.VisualizeAddin();
			Assert.True(addin.ConnectToSW(host, 1));
			var manager = addin.GetAddinManager();

			var shell = ContextManager.CreateStandaloneManager().PromoteDefault<IDocumentTestShellContext>();
			shell.RegisterService(Mock.Of<IProjectAssetAcquisitionManager>());
			shell.RegisterService(Mock.Of<IMaterialFileOperator>());
			var document = shell.CreateChildContext<IDataModelDocumentContext>();
			// GetValues returns one entry per enum name, so Distinct drops repeated values. One
			// mode goes through plain Save and the rest through the grouping overload, and every
			// file must load with the same content.
			foreach (var mode in Enum.GetValues(typeof(PartGroupingMode_e)).Cast<PartGroupingMode_e>().Distinct())
			{
				var file = Path.Combine(Folder, mode + ".svpj");
				if (mode == PartGroupingMode_e.SeparateJsonAndEachScene)
					manager.Save(file);
				else
					manager.SaveWithPartGrouping(file, mode);

				document.Get<IProjectDocument>().LoadProjectFile(file, false);
				var provider = document.Get<IUndoRedoDataProvider>();
				var project = provider.Project;
				var world = project.Worlds.Single();
				// Counts triangles per part and sorts them: the plate's 4 triangles become 2 and
				// 2, and the pin keeps its 6.
				var triangles = project.Inventory.Parts
					.Select(p => ((MeshInstanceInfo)provider.ProjectDataStore.AssetStore.GetValue(p.AssetHandle)).Mesh.Faces.Count)
					.OrderBy(count => count);
				// The face under the decal is a mesh of its own.
				Assert.Equal(new[] { 2, 2, 6 }, triangles);
				// Material names are the appearance file names without the .p2m extension, and the
				// decal is named after its image file.
				Assert.Equal(new[] { "red plastic", "steel" }, project.Inventory.Materials.Select(m => m.Name).OrderBy(n => n));
				Assert.Equal("logo", world.ModelSets.Single().Decals.Single().Name);
				Assert.Contains(world.Cameras, c => c.Name == "Front");
			}
			Assert.True(addin.DisconnectFromSW());
		}

		[Fact]
		public void HostDrawing_SavedByTheAddin_WritesNoProject()
		{
			var host = new HostApplication();
			host.Open(new HostDocument(swDocumentTypes_e.swDocDRAWING, "Bracket", Path.Combine(Folder, "Bracket.slddrw"), string.Empty));
			var addin = new VisualizeAddin.VisualizeAddin();
			Assert.True(addin.ConnectToSW(host, 1));
			var file = Path.Combine(Folder, "Bracket.svpj");

			addin.GetAddinManager().Save(file);

			Assert.False(File.Exists(file));
			Assert.True(addin.DisconnectFromSW());
		}

		/// <summary>
		/// An assembly with the feature tree that the host stand-in does not give.
		/// </summary>
		private class TreeDocument : HostDocument, ModelDoc2
		{
			public TreeDocument(string pathName, TreeControlItem root)
				: base(swDocumentTypes_e.swDocASSEMBLY, "Rack", pathName, string.Empty)
			{
				FeatureManager = Mock.Of<FeatureManager>(m => m.GetFeatureTreeRootItem2(It.IsAny<int>()) == root);
			}

			/// <summary>
			/// Hides the base property, and listing ModelDoc2 again among the bases maps the
			/// interface's FeatureManager to this one, so calls through the interface reach the
			/// mocked tree.
			/// </summary>
			public new FeatureManager FeatureManager { get; }
		}

		[Fact]
		public void HostAssembly_ComponentAfterHistoryFolder_IsSavedOnce()
		{
			var bolt = Mock.Of<TreeControlItem>(i => i.Object == Mock.Of<Component2>(c => c.Name2 == "Bolt-1"));
			// The tree runs from the root to a history-folder feature as its first child, then to
			// the bolt component as the folder's next sibling. The walk must reach the bolt past
			// the folder and record it once.
			var history = Mock.Of<TreeControlItem>(i => i.Object == Mock.Of<Feature>(f => f.GetTypeName2() == "HistoryFolder") && i.GetNext() == bolt);
			var host = new HostApplication();
			host.Open(new TreeDocument(Path.Combine(Folder, "Rack.sldasm"), Mock.Of<TreeControlItem>(i => i.GetFirstChild() == history)));
			var addin = new VisualizeAddin.VisualizeAddin();
			Assert.True(addin.ConnectToSW(host, 1));
			var file = Path.Combine(Folder, "Rack.svpj");
			addin.GetAddinManager().SaveWithPartGrouping(file, PartGroupingMode_e.Hierarchical);

			var shell = ContextManager.CreateStandaloneManager().PromoteDefault<IDocumentTestShellContext>();
			shell.RegisterService(Mock.Of<IProjectAssetAcquisitionManager>());
			shell.RegisterService(Mock.Of<IMaterialFileOperator>());
			var document = shell.CreateChildContext<IDataModelDocumentContext>();
			document.Get<IProjectDocument>().LoadProjectFile(file, false);
			var model = document.Get<IUndoRedoDataProvider>().Project.Worlds.Single().ModelSets.Single().Models.Single();
			// Exactly one part named from the bolt; a second would mean the component was
			// collected twice.
			Assert.Single(model.Parts, p => p.Name.StartsWith("Bolt"));
			Assert.True(addin.DisconnectFromSW());
		}
	}
}
