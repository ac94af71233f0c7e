/*
 * Covers the asset layer. Mesh handles, image handles and import settings make an XML round trip
 * through XmlSerializer. AssetLoader resolves a mix of file, procedural, stored and missing
 * handles, MeshWrapper reports closure and planarity for procedural meshes, and the versioning
 * manager runs a chain of XSLT converters. The loader and versioning tests write into a GUID-named
 * temporary folder made in the constructor and deleted in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Asset.Import;
using Daldarix.Common.Asset.Repository;
using Daldarix.Common.Asset.Streams;
using Daldarix.Common.Asset.Versioning;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.DataStore;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Progress;
using HierarchicalName = Daldarix.Exchange.Common.Types.HierarchicalName;
using Daldarix.Exchange.Scene;
using Xunit;

namespace Daldarix.Tests.Asset
{
	public class AssetHandleXmlTests
	{
		/// <summary>
		/// Serializes to a string and reads it back with the same serializer, so a property lost in
		/// either direction shows up as a changed value on the copy.
		/// </summary>
		private static T RoundTrip<T>(T value)
		{
			var serializer = new XmlSerializer(typeof(T));
			var text = new StringWriter();
			serializer.Serialize(text, value);
			return (T)serializer.Deserialize(new StringReader(text.ToString()));
		}

		[Fact]
		public void MeshConstructionInfo_WithUriMeshHandle_RoundTrips()
		{
			var handle = new UriMeshHandle { Uri = new Uri("file:///models/chair.bmd") };
			// The copy must keep the concrete UriMeshHandle type behind MeshHandle, its Guid and
			// Uri, and exactly one UV set.
			var info = new MeshConstructionInfo(handle, new MeshSettings(), new MeshOperations());

			var back = RoundTrip(info);

			var backHandle = Assert.IsType<UriMeshHandle>(back.MeshHandle);
			Assert.Equal(handle.Guid, backHandle.Guid);
			Assert.Equal(handle.Uri, backHandle.Uri);
			Assert.Single(back.MeshSettings.UvSets);
		}

		[Fact]
		public void UriImageHandle_KeepsARelativeUri()
		{
			// The relative Uri contains a space; after the round trip it must still be relative
			// and must resolve against a project base.
			var handle = new UriImageHandle { Uri = new Uri("textures/oak floor.png", UriKind.Relative) };

			var back = RoundTrip(handle);

			Assert.Equal(handle.Guid, back.Guid);
			Assert.False(back.Uri.IsAbsoluteUri);
			Assert.Equal("/project/textures/oak floor.png", new Uri(new Uri("file:///project/"), back.Uri).LocalPath);
		}

		[Fact]
		public void UriImageHandle_CloneKeepsARelativeUri()
		{
			var handle = new UriImageHandle { Uri = new Uri("textures/oak floor.png", UriKind.Relative) };

			// Clone(false) must produce a separate Uri object that is equal to the source.
			var clone = (UriImageHandle)handle.Clone(false);

			Assert.Equal(handle.Uri, clone.Uri);
			Assert.NotSame(handle.Uri, clone.Uri);
		}

		[Fact]
		public void ImportSettings_MappingsRoundTrip()
		{
			var file = new Uri("file:///cad/engine.step");
			// Every node id refers to the same source file, with a name split on the bar
			// character.
			SceneNodeId Node(string name) => new SceneNodeId(file, new HierarchicalName(name, '|'));
			var settings = new ImportSettings { ModelName = "engine", ImportDataProcessorSettings = ImportDataProcessorSettings.Create("root") };
			settings.MaterialMapping.GroupingMode = ImportMaterialMappingGroupingTypes.Material;
			// Two nodes go into a single material group named Steel.
			settings.MaterialMapping.CreateGroup("Steel").AssignNodeIds(new[] { Node("engine|block"), Node("engine|head") });
			var top = settings.JointMapping.CreateGroup("engine");
			// crank is created as a child of the engine group and takes the crank node as its root
			// id.
			settings.JointMapping.AssignSceneNodeIdToGroup(settings.JointMapping.CreateGroup("crank", top), Node("engine|crank"));

			var back = RoundTrip(settings);

			Assert.Equal("engine", back.ModelName);
			Assert.Equal("root", back.ImportDataProcessorSettings.RootNodeName);
			Assert.Equal(ImportMaterialMappingGroupingTypes.Material, back.MaterialMapping.GroupingMode);
			// Group Guids must come back as written, not be regenerated on read.
			Assert.Equal(settings.MaterialMapping.GetRootGroup(0).Guid, back.MaterialMapping.GetRootGroup(0).Guid);
			Assert.Equal("Steel", back.MaterialMapping.GetGroups(Node("engine|head")).Single().Name);
			// The crank is a root id of its group, so the nodes below it belong to the group too.
			Assert.Equal("crank", back.JointMapping.GetGroups(Node("engine|crank|pin")).Single().Name);
			// The parent link is rebuilt as a reference to the deserialized root group object
			// itself.
			Assert.Same(back.JointMapping.GetRootGroup(0), back.JointMapping.GetGroup("crank").Parent);
			// The only referenced Uri is the file shared by every node id.
			Assert.Equal(new[] { file }, back.GetReferencedUris());
		}
	}

	public class AssetLoaderTests : IDisposable
	{
		/// <summary>
		/// A minimal in-memory store: values live in the dictionary itself, the events never fire,
		/// and key renaming and selective flushing throw NotSupportedException.
		/// </summary>
		private class AssetStore : Dictionary<IAssetHandle, object>, IDataStore<IAssetHandle, object>
		{
			public event EventHandler<DataStoreEventArgs<IAssetHandle>> ItemUpdated { add { } remove { } }
			public event EventHandler<DataStoreEventArgs<IAssetHandle>> ItemFlushed { add { } remove { } }
			public bool CanStore(IAssetHandle key) => true;
			public object GetValue(IAssetHandle key) => this[key];
			public void UpdateKey(IAssetHandle source, IAssetHandle target) => throw new NotSupportedException();
			public void UpdateValue(IAssetHandle key, object value) => this[key] = value;
			public void Flush(IAssetHandle key) => Remove(key);
			public void FlushAll() => Clear();
			public void FlushAllExcept(IEnumerable<IAssetHandle> keys) => throw new NotSupportedException();
		}

		private readonly string _dir = Path.Combine(Path.GetTempPath(), "asset-" + Guid.NewGuid().ToString("N"));

		public AssetLoaderTests()
		{
			Directory.CreateDirectory(_dir);
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		[Fact]
		public void LoadAssets_MeshFromFile_ProceduralMesh_StoredAndMissing()
		{
			// A 1 by 2 by 3 box is written to disk, so the loader has to read it back through a
			// file Uri.
			var box = ProceduralMeshCreator.GenerateProcedural(ProceduralMeshType.Box, new ProceduralBoxData(new Float3(1, 2, 3)));
			var path = Path.Combine(_dir, "box.bmd");
			MeshIO.WriteMesh(box, path);
			var fromFile = new UriMeshHandle { Uri = new Uri(path) };
			// A procedural plane handle carries its own creation data and needs no file.
			var procedural = new ProceduralMeshHandle(ProceduralMeshType.Plane, new ProceduralPlaneData(Plane.FromNormalAndPoint(Float3.YAxis, new Float3(0, 0, 0)), new Float2(2, 2)));
			var stored = new UriMeshHandle { Uri = new Uri(Path.Combine(_dir, "stored.bmd")) };
			var missing = new UriMeshHandle { Uri = new Uri(Path.Combine(_dir, "missing.bmd")) };
			// Only the stored handle has an entry, holding a plain string, so the test can see the
			// loader return the store's value as it is instead of reading a file.
			var store = new AssetStore { { stored, "from the store" } };

			var loaded = new AssetLoader(null, new UriFileSystemWindows()).LoadAssets(new IAssetHandle[] { fromFile, procedural, stored, missing }, store, new DummyProgressState());

			var mesh = Assert.IsType<MeshInstanceInfo>(loaded[fromFile]).Mesh;
			Assert.Equal(box.PrimitiveCount, mesh.PrimitiveCount);
			Assert.Equal(box.Vertices.Count, mesh.Vertices.Count);
			var plane = Assert.IsType<MeshInstanceInfo>(loaded[procedural]);
			Assert.True(plane.IsMeshPlanar);
			Assert.False(plane.IsMeshClosed);
			Assert.Equal("from the store", loaded[stored]);
			// A missing file does not throw out of LoadAssets; its entry holds the exception, and
			// the other handles still load.
			Assert.IsAssignableFrom<Exception>(loaded[missing]);
		}
	}

	public class MeshWrapperTests
	{
		[Fact]
		public void ProceduralMeshes_ReportClosureAndPlanarity()
		{
			// A unit box is expected closed and not planar, and a 4 by 4 plane open and planar;
			// IsMeshPlanar writes the plane it finds into its ref argument.
			var box = new MeshWrapper();
			box.InitializeProceduralMesh(ProceduralMeshType.Box, new ProceduralBoxData(new Float3(1, 1, 1)));
			var floor = new MeshWrapper();
			floor.InitializeProceduralMesh(ProceduralMeshType.Plane, new ProceduralPlaneData(Plane.FromNormalAndPoint(Float3.YAxis, new Float3(0, 0, 0)), new Float2(4, 4)));
			var plane = new Plane();

			Assert.True(box.IsMeshClosed);
			Assert.False(box.IsMeshPlanar(ref plane));
			Assert.False(floor.IsMeshClosed);
			Assert.True(floor.IsMeshPlanar(ref plane));
			// Precision 5 compares after rounding to five decimals, confirming that the plane's
			// normal points along +Y.
			Assert.Equal(1f, plane.Normal.Y, 5);
		}

		[Fact]
		public void Clone_KeepsTheSourcePlane()
		{
			var floor = new MeshWrapper();
			floor.InitializeProceduralMesh(ProceduralMeshType.Plane, new ProceduralPlaneData(Plane.FromNormalAndPoint(Float3.YAxis, new Float3(0, 0, 0)), new Float2(4, 4)));
			var plane = new Plane();

			// The clone was never initialized itself, yet it must report the source's plane.
			Assert.True(((MeshWrapper)floor.Clone()).IsMeshPlanar(ref plane));
			Assert.Equal(1f, plane.Normal.Y, 5);
		}

		[Fact]
		public void IsMeshPlanar_SymmetryPlaneMustStandAcrossTheMeshPlane()
		{
			var floor = new MeshWrapper();
			floor.InitializeProceduralMesh(ProceduralMeshType.Plane, new ProceduralPlaneData(Plane.FromNormalAndPoint(Float3.YAxis, new Float3(0, 0, 0)), new Float2(4, 4)));
			// With forced symmetry, the floor counts as planar only while the symmetry plane
			// stands across it.
			floor.ForceSymmetry = true;
			var plane = new Plane();

			// An X-axis symmetry plane is perpendicular to the Y-up floor, so the floor stays
			// planar.
			floor.ForcedSymmetricPlane = Plane.FromNormalAndPoint(Float3.XAxis, new Float3(0, 0, 0));
			Assert.True(floor.IsMeshPlanar(ref plane));
			// A symmetry plane equal to the floor's own plane makes IsMeshPlanar return false.
			floor.ForcedSymmetricPlane = Plane.FromNormalAndPoint(Float3.YAxis, new Float3(0, 0, 0));
			Assert.False(floor.IsMeshPlanar(ref plane));
		}
	}

	public class VersioningTests : IDisposable
	{
		/// <summary>
		/// An XSLT extension object; the stylesheet binds urn:test-units to the u prefix and calls
		/// ToMetres through it.
		/// </summary>
		public class Units : IVersionConverterXslExtension
		{
			public Uri XmlNamespace => new Uri("urn:test-units");

			/// <summary>
			/// For example, 2500 becomes 2.5.
			/// </summary>
			public double ToMetres(double millimetres) => millimetres / 1000;
		}

		private readonly string _dir = Path.Combine(Path.GetTempPath(), "xsl-" + Guid.NewGuid().ToString("N"));

		public VersioningTests()
		{
			Directory.CreateDirectory(_dir);
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		/// <summary>
		/// The first template copies every node and attribute unchanged. The appended templates are
		/// more specific, so they win for the nodes they match.
		/// </summary>
		private IStreamProvider Stylesheet(string name, string templates)
		{
			var path = Path.Combine(_dir, name);
			File.WriteAllText(path, "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\" xmlns:u=\"urn:test-units\">" +
				"<xsl:template match=\"@*|node()\"><xsl:copy><xsl:apply-templates select=\"@*|node()\"/></xsl:copy></xsl:template>" + templates + "</xsl:stylesheet>");
			return new FileStreamProvider(path, FileMode.Open, FileAccess.Read);
		}

		[Fact]
		public void Convert_RunsTheChainOfStylesheets()
		{
			var manager = new VersioningManager();
			// The first converter takes version 1.0 to 1.1 and renames Part elements to Component.
			manager.AddVersionConverter(new VersionConverterXsl(1.0f, 1.1f, Stylesheet("a.xslt",
				"<xsl:template match=\"Part\"><Component><xsl:apply-templates select=\"@*|node()\"/></Component></xsl:template>")));
			// The second takes 1.1 to 2.0 and rewrites each Length attribute through the Units
			// extension.
			var toMetres = new VersionConverterXsl(1.1f, 2.0f, Stylesheet("b.xslt",
				"<xsl:template match=\"@Length\"><xsl:attribute name=\"Length\"><xsl:value-of select=\"u:ToMetres(number(.))\"/></xsl:attribute></xsl:template>"));
			toMetres.AddExtensionObject(new Units());
			manager.AddVersionConverter(toMetres);
			var output = new MemoryStream();

			// Converting from 1.0 to 2.0 runs both stylesheets in order, so Part with Length 2500
			// becomes Component with Length 2.5.
			manager.Convert(new MemoryStream(Encoding.UTF8.GetBytes("<Project><Part Length=\"2500\"/></Project>")), output, 1.0f, 2.0f);

			var text = new StreamReader(output).ReadToEnd();
			Assert.Contains("<Component Length=\"2.5\"", text);
			Assert.True(manager.CanConvert(1.0f, 2.0f));
			// Asking for a version beyond the last converter throws FutureVersionException instead
			// of returning false.
			Assert.Throws<FutureVersionException>(() => manager.CanConvert(2.0f, 3.0f));
		}
	}
}
