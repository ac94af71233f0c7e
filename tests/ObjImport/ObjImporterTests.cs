/*
 * Tests the OBJ importer through Load, FetchTree and FetchData. A file becomes a root node named
 * after it, with one child per group and material pair. Each child carries a mesh with a single
 * layer of texture coordinates, normals, group and PBR material read from the .mtl file. Further
 * tests cover a missing .mtl, faces before any group, opacity keys, and a face index too large for
 * an int failing the load.
 */
using System;
using System.IO;
using System.Linq;
using ImporterHint = Daldarix.Common.Base.Types.ImporterHint;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;
using Daldarix.Importers.ObjImporter;
using Xunit;

namespace Daldarix.Tests.ObjImport
{
	public class ObjImporterTests : IDisposable
	{
		/// <summary>
		/// Box has a quad and a triangle that share corners, and plane has two triangles over
		/// positions 5 to 8. The last texture coordinate, with v = 0.25, is the one checked after
		/// import.
		/// </summary>
		const string TwoGroupObj =
			"# two groups, two materials\n" +
			"mtllib scene.mtl\n" +
			"v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nv 0 0 1\nv 1 0 1\nv 1 1 1\nv 0 1 1\n" +
			"vt 0 0\nvt 1 0\nvt 1 1\nvt 0 0.25\n" +
			"vn 0 0 1\nvn 0 1 0\n" +
			"g box\n" +
			"usemtl red\n" +
			"f 1/1/1 2/2/1 3/3/1 4/4/1\n" +
			"f 1/1/1 3/3/1 5/4/1\n" +
			"g plane\n" +
			"usemtl blue\n" +
			"f 5/1/2 6/2/2 7/3/2\n" +
			"f 5/1/2 7/3/2 8/4/2\n";

		const string TwoMaterialMtl =
			"newmtl red\n" +
			"Kd 0.8 0.1 0.1\n" +
			"Ks 0.5 0.5 0.5\n" +
			"map_Kd -clamp on textures/red.png\n" +
			"newmtl blue\n" +
			"Kd 0.1 0.2 0.9\n";

		readonly string folder;

		public ObjImporterTests()
		{
			folder = Path.Combine(Path.GetTempPath(), "ObjImport_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "textures"));
			File.WriteAllBytes(Path.Combine(folder, "textures", "red.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47 });
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		[Fact]
		public void LoadFetchTreeFetchDataGivesOneMeshPerGroupWithItsMaterial()
		{
			string objPath = Path.Combine(folder, "scene.obj");
			File.WriteAllText(objPath, TwoGroupObj);
			File.WriteAllText(Path.Combine(folder, "scene.mtl"), TwoMaterialMtl);

			var importer = new ObjImporter();
			Assert.True(importer.AcceptsHint(ImporterHint.Priority));
			Assert.True(importer.Load(objPath, null, null));

			SceneNode root = importer.FetchTree();
			Assert.Equal("scene.obj", root.Name);
			// Child nodes are named group:material, in file order.
			Assert.Equal(new[] { "box:red", "plane:blue" }, root.Children.Select(c => c.Name).ToArray());
			Assert.Equal("scene", importer.FetchData(root).ModelData.Name);

			var data = importer.FetchData(root.Children);
			MeshData box = data[root.Children[0].NodeId].MeshData;
			MeshData plane = data[root.Children[1].NodeId].MeshData;

			// One vertex per distinct position/uv/normal corner.
			Assert.Equal(5, box.Vertices.Count);
			Assert.Equal(new[] { 4, 3 }, box.Polygons.Select(p => p.VertexIndices.Count).ToArray());
			Assert.Equal(4, plane.Vertices.Count);
			Assert.Equal(2, plane.Polygons.Count);

			GeometryLayerData boxLayer = box.GeometryLayerData.Single();
			Assert.Equal(5, boxLayer.TextureCoordinates.Data.Count);
			// Index 4 is corner 5/4/1, whose vt 0 0.25 is stored as (0, 0.75) because v becomes 1
			// − v.
			Assert.Equal(new Float2(0, 0.75f), boxLayer.TextureCoordinates.Data[4]);
			// Normals are stored as Float4 with w = 1.
			Assert.Equal(new Float4(0, 0, 1, 1), boxLayer.Normals.Data[0]);
			Assert.Equal(new Float4(0, 1, 0, 1), plane.GeometryLayerData.Single().Normals.Data[0]);
			Assert.Equal("box", boxLayer.Groups.Data.Single().Name);

			var red = Assert.IsType<DsPBRMaterialData>(boxLayer.Materials.Data.Single());
			Assert.Equal("red", red.Name);
			Assert.Equal(new Float4(0.8f, 0.1f, 0.1f, 1), red.BaseColor.DefaultValue);
			Assert.Equal(new Float4(0.5f, 0.5f, 0.5f, 1), red.PbrSpecularColor.DefaultValue);
			// The texture path is resolved against the .obj's folder into an absolute local path.
			Assert.Equal(Path.Combine(folder, "textures", "red.png"), red.DiffuseTextureData.Source.LocalPath);
			Assert.Equal(TextureData.AddressType.Clamp, red.DiffuseTextureData.AddressU);

			var blue = Assert.IsType<DsPBRMaterialData>(plane.GeometryLayerData.Single().Materials.Data.Single());
			Assert.Equal("blue", blue.Name);
			Assert.Equal(new Float4(0.1f, 0.2f, 0.9f, 1), blue.BaseColor.DefaultValue);
			Assert.Null(blue.DiffuseTextureData);
		}

		[Fact]
		public void MissingMtlKeepsMaterialNamesWithDefaultColourAndNoWarning()
		{
			string objPath = Path.Combine(folder, "scene.obj");
			File.WriteAllText(objPath, TwoGroupObj);

			var importer = new ObjImporter();
			Assert.True(importer.Load(objPath, null, null));

			SceneNode boxNode = importer.FetchTree().Children[0];
			var red = Assert.IsType<DsPBRMaterialData>(importer.FetchData(boxNode).MeshData.GeometryLayerData.Single().Materials.Data.Single());
			Assert.Equal("red", red.Name);
			// Without the .mtl file each used material still exists under its name, with a
			// mid-grey base colour, no texture and no warning.
			Assert.Equal(new Float4(0.5f, 0.5f, 0.5f, 1), red.BaseColor.DefaultValue);
			Assert.Null(red.DiffuseTextureData);
			Assert.Empty(importer.GetWarningMessages());
		}

		[Fact]
		public void FacesBeforeAnyGroupComeOnceAndTrKeepsAnOpaqueMaterialOpaque()
		{
			string objPath = Path.Combine(folder, "plain.obj");
			File.WriteAllText(objPath,
				"mtllib plain.mtl\n" +
				"v 0 0 0\nv 1 0 0\nv 1 1 0\n" +
				"f 1 2 3\n" +
				"usemtl solid\n" +
				"f 1 3 2\n");
			// Written as many exporters do: dissolve 1 and transparency 0 both mean opaque.
			File.WriteAllText(Path.Combine(folder, "plain.mtl"), "newmtl solid\nKd 0.8 0.8 0.8\nd 1\nTr 0\n");

			var importer = new ObjImporter();
			Assert.True(importer.Load(objPath, null, null));

			SceneNode root = importer.FetchTree();
			// Faces before any g or usemtl go into default:default, and the face after usemtl
			// solid goes into default:solid. The root itself holds no mesh.
			Assert.Equal(new[] { "default:default", "default:solid" }, root.Children.Select(c => c.Name).ToArray());
			Assert.Null(importer.FetchData(root).MeshData);
			Assert.Single(importer.FetchData(root.Children[0]).MeshData.Polygons);

			MeshData solid = importer.FetchData(root.Children[1]).MeshData;
			var material = Assert.IsType<DsPBRMaterialData>(solid.GeometryLayerData.Single().Materials.Data.Single());
			Assert.Equal(1f, material.CutOutOpacity.DefaultValue);
		}

		[Fact]
		public void FaceIndexOutOfIntegerRangeFailsLoadWithFileLoadException()
		{
			string objPath = Path.Combine(folder, "broken.obj");
			// 99999999999 is larger than int.MaxValue, 2147483647, so parsing this index
			// overflows.
			File.WriteAllText(objPath, "v 0 0 0\nv 1 0 0\nv 1 1 0\nf 1 2 99999999999\n");

			var importer = new ObjImporter();
			var error = Assert.Throws<FileLoadException>(() => importer.Load(objPath, null, null));
			// Load wraps the overflow in a FileLoadException that carries the file's path. After
			// the failed load, FetchTree throws.
			Assert.Equal(objPath, error.FileName);
			Assert.IsType<OverflowException>(error.InnerException);
			Assert.Throws<ApplicationException>(() => importer.FetchTree());
		}
	}
}
