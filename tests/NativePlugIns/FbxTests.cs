/*
 * Checks the FBX plug-ins in a build that has no FBX SDK. The plug-in store finds the importer and
 * the exporter by friendly name in the build's plug-ins folder, and both list *.fbx, yet loading
 * through an import session and saving through the exporter both fail. Each test instance owns a
 * fresh temporary folder, which Dispose deletes with everything in it.
 */
using System;
using System.IO;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Import.Requests;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.PlugIns;
using Daldarix.Exchange.Scene.Interfaces;
using Daldarix.Tests.Import;
using Daldarix.Tests.PlugIns;
using Xunit;

namespace Daldarix.Tests.NativePlugIns
{
	public class FbxTests : IDisposable
	{
		/// <summary>
		/// A GUID in the name keeps folders apart, and xUnit creates one instance per test, so each
		/// test gets its own folder.
		/// </summary>
		private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fbx-" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		[Fact]
		public void PlugInStore_FindsTheFbxImporterAndExporter_WithTheirFileKinds()
		{
			var importer = PlugInStore.FindPlugIns(typeof(ISceneImporter), PlugInStoreTests.BuildPlugInsFolder).Single(t => t.FriendlyName == "Autodesk FBX Importer").CreateInstance<ISceneImporter>();
			var exporter = PlugInStore.FindPlugIns(typeof(ISceneExporter), PlugInStoreTests.BuildPlugInsFolder).Single(t => t.FriendlyName == "Autodesk FBX Exporter").CreateInstance<ISceneExporter>();

			Assert.Equal(new[] { "*.fbx" }, importer.SceneImporterInfo.FileTypeDescriptionToFilePatternListDictionary["Autodesk FBX Scene"]);
			Assert.Equal(new[] { "*.fbx" }, exporter.SceneExporterInfo.FileTypeDescriptionToFilePatternListDictionary["Autodesk FBX Scene"]);
		}

		[Fact]
		public void FbxFile_ImportedThroughASession_FailsAsTheImporterCannotLoadIt()
		{
			var file = Path.Combine(_dir, "car.fbx");
			// The file holds only a header line, and the failure must report exactly the path
			// passed in as its FileName.
			File.WriteAllText(file, "; FBX 7.4.0 project file\n");
			var shell = ImportPipelineTests.CreateShell();

			using (var session = shell.CreateSession())
			{
				var error = Assert.Throws<FileLoadException>(() => session.ProcessRequest(new ImportRequestImportSettings(new[] { new Uri(file) }, null, ImportMaterialMappingGroupingTypes.Material, false, ImporterHint.Priority, ""), new DummyProgressState()));

				Assert.Equal("The importer could not load the file!", error.Message);
				Assert.Equal(file, error.FileName);
			}
		}

		[Fact]
		public void Save_ThroughTheExporterPlugIn_FailsWithTheSdksError()
		{
			var file = Path.Combine(_dir, "car.fbx");
			var exporter = PlugInStore.FindPlugIns(typeof(ISceneExporter), PlugInStoreTests.BuildPlugInsFolder).Single(t => t.FriendlyName == "Autodesk FBX Exporter").CreateInstance<ISceneExporter>();

			// Save gets no scene and no progress callback. The error must name the target path,
			// and the file must not be created.
			var error = Assert.Throws<IOException>(() => exporter.Save(file, null, null));

			Assert.Equal("Could not export to " + file + ": This build has no FBX SDK: it reads and writes no FBX files.", error.Message);
			Assert.False(File.Exists(file));
		}
	}
}
