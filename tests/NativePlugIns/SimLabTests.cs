/*
 * Checks the two SimLab scene importers that share one friendly name. Each is created and keyed by
 * its type name with its flattened file patterns: one lists none and the other lists nine. An
 * empty SketchUp file imported through a session fails with a FileLoadException that names the
 * file.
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
	public class SimLabTests : IDisposable
	{
		private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "simlab-" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		[Fact]
		public void SimLabImporters_ListTheirFileKinds_AndASketchUpLoadFails()
		{
			// ToDictionary throws if two plug-ins share a type name, so this step also requires
			// the SimLab importers to be distinct types.
			var importers = PlugInStore.FindPlugIns(typeof(ISceneImporter), PlugInStoreTests.BuildPlugInsFolder).Where(t => t.FriendlyName == "SimLab Importers")
				.ToDictionary(t => t.Type.Name, t => t.CreateInstance<ISceneImporter>().SceneImporterInfo.FileTypeDescriptionToFilePatternListDictionary.Values.SelectMany(p => p));
			var file = Path.Combine(_dir, "house.skp");
			File.WriteAllText(file, "");

			using (var session = ImportPipelineTests.CreateShell().CreateSession())
			{
				// IsType rejects null, so this also fails the test when nothing is thrown.
				var ex = Assert.IsType<FileLoadException>(Record.Exception(() => session.ProcessRequest(new ImportRequestImportSettings(new[] { new Uri(file) }, null, ImportMaterialMappingGroupingTypes.Material, false, ImporterHint.Priority, ""), new DummyProgressState())));

				Assert.Equal("The importer could not load the file!", ex.Message);
				Assert.Equal(file, ex.FileName);
			}

			Assert.Empty(importers["SimLabImporters"]);
			Assert.Equal(new[] { "*.pdf", "*.skp", "*.3ds", "*.dwf", "*.dwfx", "*.u3d", "*.usdz", "*.gltf", "*.glb" }, importers["SimLabImportersNoTess"]);
		}
	}
}
