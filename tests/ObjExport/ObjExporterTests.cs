/*
 * Tests the OBJ exporter on scenes imported by the OBJ importer or built by hand in
 * TestSceneProvider, then checks the .obj and .mtl text it writes. The round trip re-imports the
 * export and compares each group's counts. Textures are copied beside the export, with clashing
 * names made unique. Vertices and normals are written in world space through the parent chain,
 * numbers stay invariant under a comma culture, and a non-triangle face stops the export.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Interfaces;
using Daldarix.Exchange.Scene.Types;
using Daldarix.ImportExport.ObjSceneExporter;
using Daldarix.ImportExport.SceneExportUtility;
using Daldarix.Importers.ObjImporter;
using Xunit;

namespace Daldarix.Tests.ObjExport
{
	public class ObjExporterTests : IDisposable
	{
		/// <summary>
		/// Two groups share six positions, four texture coordinates and two normals. Box has two
		/// red triangles and plane has one blue triangle, and every face is a triangle because the
		/// exporter rejects anything else.
		/// </summary>
		const string TwoGroupObj =
			"mtllib scene.mtl\n" +
			"v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nv 0 0 1\nv 1 0 1\n" +
			"vt 0 0\nvt 1 0\nvt 1 1\nvt 0 1\n" +
			"vn 0 0 1\nvn 0 1 0\n" +
			"g box\n" +
			"usemtl red\n" +
			"f 1/1/1 2/2/1 3/3/1\n" +
			"f 1/1/1 3/3/1 4/4/1\n" +
			"g plane\n" +
			"usemtl blue\n" +
			"f 1/1/2 5/2/2 6/3/2\n";

		/// <summary>
		/// Only red has a texture, given relative to the .obj's folder. Blue comes last, so any
		/// line appended to this text belongs to blue.
		/// </summary>
		const string TwoMaterialMtl =
			"newmtl red\n" +
			"Kd 0.8 0.1 0.1\n" +
			"map_Kd textures/red.png\n" +
			"newmtl blue\n" +
			"Kd 0.1 0.2 0.9\n";

		readonly string folder;

		public ObjExporterTests()
		{
			folder = Path.Combine(Path.GetTempPath(), "ObjExport_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "textures"));
			Directory.CreateDirectory(Path.Combine(folder, "out"));
			// red.png has to exist on disk so the export can be checked for its copy in out.
			File.WriteAllBytes(Path.Combine(folder, "textures", "red.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47 });
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		[Fact]
		public void ImportedObjExportsAndImportsBackWithSameCounts()
		{
			string objPath = Path.Combine(folder, "scene.obj");
			File.WriteAllText(objPath, TwoGroupObj);
			File.WriteAllText(Path.Combine(folder, "scene.mtl"), TwoMaterialMtl);
			var source = new ObjImporter();
			Assert.True(source.Load(objPath, null, null));

			string exportPath = Path.Combine(folder, "out", "export.obj");
			var progress = new List<float>();
			new ObjExporter().Save(exportPath, source, (fraction, message) => progress.Add(fraction));

			Assert.Equal(1f, progress.Last());
			// The material file takes the export's base name, export.mtl. Its map_Kd points at the
			// texture's copy in the export folder as an absolute path.
			string mtl = File.ReadAllText(Path.Combine(folder, "out", "export.mtl"));
			Assert.Contains("newmtl red", mtl);
			Assert.Contains("newmtl blue", mtl);
			Assert.Contains("map_Kd " + Path.Combine(folder, "out", "red.png"), mtl);
			Assert.True(File.Exists(Path.Combine(folder, "out", "red.png")));

			var result = new ObjImporter();
			Assert.True(result.Load(exportPath, null, null));
			SceneNode[] before = source.FetchTree().Children.ToArray();
			SceneNode[] after = result.FetchTree().Children.ToArray();
			Assert.Equal(2, after.Length);
			// Children are paired by index, so this relies on the re-import keeping the source's
			// group order.
			for (int i = 0; i < before.Length; i++)
			{
				MeshData expected = source.FetchData(before[i]).MeshData;
				MeshData actual = result.FetchData(after[i]).MeshData;
				Assert.Equal(expected.Vertices.Count, actual.Vertices.Count);
				Assert.Equal(expected.Polygons.Count, actual.Polygons.Count);
				Assert.Equal(expected.GeometryLayerData[0].Materials.Data[0].Name, actual.GeometryLayerData[0].Materials.Data[0].Name);
			}
		}

		[Fact]
		public void TexturesOfOneNameFromTwoFoldersAreBothExported()
		{
			Directory.CreateDirectory(Path.Combine(folder, "other"));
			File.WriteAllBytes(Path.Combine(folder, "other", "red.png"), new byte[] { 1, 2, 3 });
			string objPath = Path.Combine(folder, "scene.obj");
			File.WriteAllText(objPath, TwoGroupObj);
			// The appended map_Kd goes to blue, so red and blue each use a file named red.png,
			// from different folders.
			File.WriteAllText(Path.Combine(folder, "scene.mtl"), TwoMaterialMtl + "map_Kd other/red.png\n");
			var source = new ObjImporter();
			Assert.True(source.Load(objPath, null, null));

			new ObjExporter().Save(Path.Combine(folder, "out", "export.obj"), source, (fraction, message) => { });

			string mtl = File.ReadAllText(Path.Combine(folder, "out", "export.mtl"));
			Assert.Contains("map_Kd " + Path.Combine(folder, "out", "red.png"), mtl);
			// The second red.png is copied as red_1.png instead of overwriting the first, and its
			// bytes show it is the copy from other.
			Assert.Contains("map_Kd " + Path.Combine(folder, "out", "red_1.png"), mtl);
			Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(folder, "out", "red_1.png")));
		}

		[Fact]
		public void VerticesAreWrittenInWorldSpaceThroughTheParentChain()
		{
			var scene = new TestSceneProvider();
			SceneNode root = scene.Add("root", null, Matrix34.BuildTranslationMatrix(new Float3(10, 0, 0)));
			// group is created directly through SceneNode and never added to Data. FetchData
			// therefore returns null for it, and it adds no transform of its own.
			SceneNode group = SceneNode.CreateNode("group", root);
			SceneNode leaf = scene.Add("leaf", group, Matrix34.BuildRotationMatrixZ((float)Math.PI / 2));
			var mesh = new MeshData();
			mesh.Vertices.AddRange(new[] { new Float4(1, 0, 0, 1), new Float4(0, 1, 0, 1), new Float4(0, 0, 1, 1) });
			var triangle = new PolygonData();
			triangle.VertexIndices.AddRange(new[] { 0, 1, 2 });
			mesh.Polygons.Add(triangle);
			var layer = new GeometryLayerData { Normals = new LayerElementData<Float4>(LayerMappingModeType.ControlPoint, LayerReferenceModeType.Direct) };
			layer.Normals.Data.AddRange(new[] { new Float4(1, 0, 0, 0), new Float4(1, 0, 0, 0), new Float4(1, 0, 0, 0) });
			mesh.GeometryLayerData.Add(layer);
			scene.Data[leaf].MeshData = mesh;

			// A node without data adds nothing to the chain, and its own mesh matrix is identity.
			Assert.Equal(Matrix34.Identity, TransformationDataUtility.CalculateMeshAdjustmentMatrix(group, scene));
			// Worked example: the leaf's rotation of π/2 about Z turns (1, 0, 0) into (0, 1, 0),
			// and the root's translation adds 10 to X, giving (10, 1, 0). The float rotation
			// leaves tiny residues, hence the precision of four digits.
			Float3 worldX = Matrix34.Transform(TransformationDataUtility.CalculateGlobalTransformationMatrix(leaf, scene), new Float3(1, 0, 0));
			Assert.Equal(10f, worldX.X, 4);
			Assert.Equal(1f, worldX.Y, 4);

			string path = Path.Combine(folder, "out", "chain.obj");
			new ObjExporter().Save(path, scene, (fraction, message) => { });

			string[] lines = File.ReadAllLines(path);
			float[][] vertices = lines.Where(l => l.StartsWith("v ")).Select(Numbers).ToArray();
			float[] normal = lines.Where(l => l.StartsWith("vn ")).Select(Numbers).First();
			Assert.Equal(new[] { 10f, 1f, 0f }, vertices[0].Select(v => (float)Math.Round(v, 4)));
			// (0, 1, 0) rotates to (-1, 0, 0) and is moved to (9, 0, 0). The normal (1, 0, 0) is
			// only rotated, to (0, 1, 0), because translation does not apply to directions.
			Assert.Equal(new[] { 9f, 0f, 0f }, vertices[1].Select(v => (float)Math.Round(v, 4)));
			Assert.Equal(new[] { 0f, 1f, 0f }, normal.Select(v => (float)Math.Round(v, 4)));
			// With no texture coordinates the middle slot stays empty, and control-point normals
			// give one normal index per vertex. The group line joins the node path with '|'.
			Assert.Contains("f 1//1 2//2 3//3", lines);
			Assert.Contains("g root|group|leaf", lines);
		}

		[Fact]
		public void WritesInvariantNumbersUnderACommaCulture()
		{
			string objPath = Path.Combine(folder, "scene.obj");
			// The importer reads the values with a decimal point, and under de-DE the exporter
			// must still write them with points.
			File.WriteAllText(objPath, TwoGroupObj.Replace("v 1 1 0", "v 1.5 0.25 0"));
			File.WriteAllText(Path.Combine(folder, "scene.mtl"), TwoMaterialMtl);
			var source = new ObjImporter();
			Assert.True(source.Load(objPath, null, null));

			string exportPath = Path.Combine(folder, "out", "comma.obj");
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			try
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				new ObjExporter().Save(exportPath, source, (fraction, message) => { });
			}
			finally
			{
				// Restoring the culture in finally keeps it from carrying into later tests on the
				// same thread.
				Thread.CurrentThread.CurrentCulture = culture;
			}

			Assert.Contains("v 1.5 0.25 0", File.ReadAllLines(exportPath));
			Assert.Contains("Kd 0.1 0.2 0.9", File.ReadAllLines(Path.Combine(folder, "out", "comma.mtl")));
		}

		[Fact]
		public void QuadFaceStopsTheExport()
		{
			var scene = new TestSceneProvider();
			SceneNode root = scene.Add("root", null, Matrix34.Identity);
			var mesh = new MeshData();
			mesh.Vertices.AddRange(new[] { new Float4(0, 0, 0, 1), new Float4(1, 0, 0, 1), new Float4(1, 1, 0, 1), new Float4(0, 1, 0, 1) });
			var quad = new PolygonData();
			quad.VertexIndices.AddRange(new[] { 0, 1, 2, 3 });
			mesh.Polygons.Add(quad);
			scene.Data[root].MeshData = mesh;

			var error = Assert.Throws<ApplicationException>(() => new ObjExporter().Save(Path.Combine(folder, "out", "quad.obj"), scene, (fraction, message) => { }));
			Assert.Contains("triangulated", error.Message);
		}

		static float[] Numbers(string line)
		{
			// Drops the leading keyword and parses the rest with the invariant culture, so the
			// file is read the same way under any culture.
			return line.Split(' ').Skip(1).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
		}

		/// <summary>
		/// A minimal in-memory scene. Each node added through Add gets data whose inheritable
		/// transformation matrix defaults to the given local matrix. The last node added without a
		/// parent becomes the root that FetchTree returns for any configuration.
		/// </summary>
		class TestSceneProvider : ISceneProvider
		{
			public readonly Dictionary<SceneNode, SceneNodeData> Data = new Dictionary<SceneNode, SceneNodeData>();
			SceneNode root;

			public SceneNode Add(string name, SceneNode parent, Matrix34 local)
			{
				SceneNode node = SceneNode.CreateNode(name, parent);
				var data = new SceneNodeData(node.NodeId) { LocalTransformationData = new LocalTransformationData() };
				data.LocalTransformationData.InheritableTransformationMatrix.DefaultValue = local;
				Data.Add(node, data);
				if (parent == null)
				{
					root = node;
				}
				return node;
			}

			public Matrix34 CoordinateSystemMatrix
			{
				get { return Matrix34.Identity; }
			}

			public SceneNode FetchTree()
			{
				return root;
			}

			public SceneNode FetchTree(string configName)
			{
				return root;
			}

			public IDictionary<string, SceneNode> FetchRootNodeList()
			{
				return new Dictionary<string, SceneNode> { { "Default", root } };
			}

			public SceneNodeData FetchData(SceneNode node)
			{
				SceneNodeData data;
				return Data.TryGetValue(node, out data) ? data : null;
			}

			public IDictionary<SceneNodeId, SceneNodeData> FetchData(IList<SceneNode> nodes)
			{
				// Keys are node ids, and unknown nodes map to null instead of being left out.
				return nodes.ToDictionary(n => n.NodeId, FetchData);
			}
		}
	}
}
