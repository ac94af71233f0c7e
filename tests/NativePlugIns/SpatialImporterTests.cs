/*
 * Checks the poly-only Spatial importer without a Spatial licence. It still lists its six file
 * patterns, and Load throws an exception recognised only by its type name. FetchTree then throws
 * InvalidOperationException after the failed load.
 */
using System;
using System.Linq;
using Daldarix.Common.PlugIns;
using Daldarix.Exchange.Scene.Interfaces;
using Daldarix.Tests.PlugIns;
using Xunit;

namespace Daldarix.Tests.NativePlugIns
{
	public class SpatialImporterTests
	{
		[Fact]
		public void PolyOnlyImporter_ListsItsFileKinds_AndLoadIsRefusedWithoutSpatialLicence()
		{
			var token = PlugInStore.FindPlugIns(typeof(ISceneImporter), PlugInStoreTests.BuildPlugInsFolder).Single(t => t.FriendlyName == "Spatial Importer (poly-only)");
			var importer = token.CreateInstance<ISceneImporter>();

			// part.stl is never created. Record.Exception keeps the failure so the patterns can be
			// compared first.
			var ex = Record.Exception(() => importer.Load("part.stl", null, null));

			Assert.Equal(new[] { "*.3dxml", "*.stl", "*.dae", "*.fbx", "*.obj", "*.3mf" }, importer.SceneImporterInfo.FileTypeDescriptionToFilePatternListDictionary.Values.SelectMany(p => p));
			Assert.Equal("SpatialImportException", ex.GetType().Name);
			Assert.Equal("Could not initialize Spatial Importer, check Spatial license!", ex.Message);
			Assert.Throws<InvalidOperationException>(() => importer.FetchTree());
		}
	}
}
